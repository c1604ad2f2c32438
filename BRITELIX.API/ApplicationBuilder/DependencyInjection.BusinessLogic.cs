/*
 * Registers the business-layer services with the dependency injection container through an
 * extension method on IServiceCollection. It adds the HTTP client factory and binds the web bridge
 * interfaces, the user resolver and the PDF report generator with scoped lifetime. It also adds
 * one shared connection state object.
 */
using BRITELIX.BusinessLogic.Export.Utilities;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.BusinessLogic.WebBridge;
using BRITELIX.Entities.AuthInfoService;
using BRITELIX.Entities.Interfaces;
using BRITELIX.Utilities.WebSocketClient;

namespace BRITELIX.API.ApplicationBuilder
{
    public static partial class DependencyInjection
    {
        public static IServiceCollection AddBusinessDependencies(this IServiceCollection services)
        {
            services.AddHttpClient();
            services.AddScoped<IProtocolWebBridge, ProtocolWebBridge>();
            services.AddScoped<IOperationWebBridge, OperationWebBridge>();
            services.AddScoped<IPlateTypeWebBridge, PlateTypeWebBridge>();
            services.AddScoped<IOpticalFilterWebBridge, OpticalFilterWebBridge>();
            services.AddScoped<IMirrorWebBridge, MirrorWebBridge>();
            services.AddScoped<ICalculationWebBridge, CalculationWebBridge>();
            services.AddScoped<IScreenWebBridge, ScreenWebBridge>();
            services.AddScoped<ISeedingWebBridge , SeedingWebBridge>();
            services.AddScoped<IOperationResultWebBridge, OperationResultWebBridge>();
            services.AddScoped<IExportWebBridge, ExportWebBridge>();
            services.AddScoped<ILanguageWebBridge, LanguageWebBridge>();
            // Scoped, so every bridge resolved in the same request scope gets the same user
            // resolver instance.
            services.AddScoped<IUserResolverService, UserResolverService>();
            services.AddScoped<PDFReportGenerator>();
            // Singleton, so one instance is shared by all requests and scopes, unlike the scoped
            // services above.
            services.AddSingleton<SharedConnectionState>();
            // Returns the same collection so registrations can be chained.
            return services;
        }
    }
}
