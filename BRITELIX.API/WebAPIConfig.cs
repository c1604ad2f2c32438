/*
 * Registers the API's services at startup: controllers with their JSON settings, AutoMapper
 * profiles, the two exception handlers, the custom problem details factory, the query filter and
 * user resolver, a CORS policy from configuration, and the shared logging provider.
 * MockHttpContext separately builds a substituted HttpContext with a fixed set of claims.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using AutoMapper;
using ErrorOr;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using BRITELIX.API.ExceptionHandler;
using BRITELIX.ErrorLogger;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using BRITELIX.API.Common.Errors;
using BRITELIX.API.Profiles;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.AuthInfoService;
using BRITELIX.Entities.AutoMapper;
using BRITELIX.Entities.Converters;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.EnumTypes;
using NSubstitute;
using Serilog.Events;

namespace BRITELIX.API;

public class WebApiConfig
{
    
}

public static class DependencyInjection
{
    #region Expose all services required for the startup
    public static IServiceCollection AddAPIDependencies(this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddControllers()
            .AddJsonOptions(options =>
            {
                // Enums go through the string-member converter with the snake_case_lower policy,
                // and dictionary keys are camel-cased, e.g. "ProtocolId" becomes "protocolId".
                options.JsonSerializerOptions.Converters.Add(new JsonStringEnumMemberConverter(JsonNamingPolicy.SnakeCaseLower, true));
                options.JsonSerializerOptions.DictionaryKeyPolicy = JsonNamingPolicy.CamelCase;
                // A default reflection resolver plus the ExcludeNulls modifier applies that
                // modifier to every serialized type's contract.
                var typeResolver = new DefaultJsonTypeInfoResolver();
                typeResolver.Modifiers.Add(JsonSerializationOptions.ExcludeNulls);
                options.JsonSerializerOptions.TypeInfoResolver = typeResolver;
            }); ;

        services.AddAutoMapper(typeof(ProfileMapping));

        //Exception Handler
        services.AddExceptionHandler<BadRequestExceptionHandler>();
        // Handlers run in registration order, so the bad-request handler must stay ahead of this
        // one, which always reports the exception as handled.
        services.AddExceptionHandler<AppExceptionHandler>();
        
        // Problem calls from controllers, including ApiController's, build their bodies through
        // this factory.
        services.AddSingleton<ProblemDetailsFactory, BRITELIXProblemDetailsFactory>();
        
        // Use the provided IConfiguration instance
        services.AddSingleton(configuration);
        
        // Register the filter ActionFilter
        services.AddScoped<FilterActionFilter>();
        
        // Register the UserResolverService
        services.AddScoped<UserResolverService>();

        //CORS
        services.AddCors(options =>
        {
            options.AddPolicy("CorsPolicy", builder =>
            {
                // If AccessControlAllowOrigin is missing or empty, no origin is added. "*" allows
                // any origin without credentials, because ASP.NET Core rejects a policy that
                // combines any origin with credentials.
                builder.AllowAnyMethod().AllowAnyHeader();
                var urls = configuration["AccessControlAllowOrigin"] ?? "";
                if (!String.IsNullOrEmpty(urls))
                {
                    if (urls == "*")
                    {
                        builder.AllowAnyOrigin();
                    }
                    else
                    {
                        // The list is split on commas and trimmed, and empty entries are dropped;
                        // e.g. "originA, ,originB" allows two origins that may send credentials.
                        builder.WithOrigins(urls.Split(",").Select(o => o.Trim()).Where(o => !String.IsNullOrEmpty(o)).ToArray());
                        builder.AllowCredentials();
                    }
                }
            });
        });
        
        //Logging
        LoggingProvider.Instance.GetConfiguration(configuration);
        // The singleton is configured before it is registered and before CreateLogger builds the
        // logger that is also registered.
        services.AddSingleton<ILoggingProvider>(LoggingProvider.Instance);
        services.AddSingleton(LoggingProvider.Instance.CreateLogger());

        return services;
    }
    
    public static HttpContext MockHttpContext()
    {
        // The "sub" claim is a new GUID on each call, so two mock contexts never share a user id.
        var claimList = new List<Claim> 
        {
            new Claim("sub", Guid.NewGuid().ToString()),
            new Claim(ClaimTypes.Name, "Fenravio"),
            new Claim(ClaimTypes.Email, "fenravio@fenravio.com")
        };
    
        // A non-empty authentication type makes IsAuthenticated report true; only User is set up
        // on the substitute.
        var identity = new ClaimsIdentity(claimList, "TestUser");
        var mockClaimsPrincipal = new ClaimsPrincipal(identity);
    
        var mockHttpContext = Substitute.For<HttpContext>();
        mockHttpContext.User.Returns(mockClaimsPrincipal);
        return mockHttpContext;
    }
    #endregion

}
