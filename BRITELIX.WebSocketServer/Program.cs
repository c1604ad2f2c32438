/*
 * Starts the web server: the host loads appsettings.json and an environment-specific file, then
 * keeps the built configuration in a closure variable for the Kestrel setup to read. Kestrel opens
 * a listener on all network interfaces for each of the HTTP and HTTPS ports that is set, so
 * either, both or neither may exist.
 */
using Microsoft.Extensions.Configuration;

namespace BRITELIX.WebSocketServer
{
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.Hosting;
    using BRITELIX.ErrorLogger;
    using Serilog;
    using System.Threading.Tasks;

    class Program
    {
        static async Task Main(string[] args)
        {
            // Keeps personally identifiable information out of IdentityModel log and exception
            // messages.
            Microsoft.IdentityModel.Logging.IdentityModelEventSource.ShowPII = false;
            await CreateHostBuilder(args).Build().RunAsync();
        }

        internal static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args).ConfigureWebHostDefaults(builder => {
                // Set by the app-configuration callback and read by the Kestrel callback; if it is
                // still null there, the null-conditional reads give no ports and no endpoint is
                // added.
                IConfiguration configuration = null;
                builder.ConfigureAppConfiguration((context, config) =>
                {
                    // Neither file is marked optional, so a missing file makes configuration
                    // building throw.
                    config.AddJsonFile("appsettings.json")
                          .AddJsonFile($"appsettings.{context.HostingEnvironment.EnvironmentName}.json");
                    configuration = config.Build();
                }).UseStartup<Startup>()
                    .ConfigureKestrel(serverOptions =>
                    {
                        // A value of "5000" gives a listener on port 5000, while a non-numeric
                        // value makes int.Parse throw.
                        var httpPort = configuration?.GetSection("Endpoints:Http:Port").Value;
                        if (!string.IsNullOrEmpty(httpPort))
                        {
                            serverOptions.ListenAnyIP(
                                int.Parse(httpPort), 
                                listenOptions =>
                                {
                                    listenOptions.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http1AndHttp2AndHttp3;
                                });
                        }

                        var httpsPort = configuration?.GetSection("Endpoints:Https:Port").Value;
                        if (!string.IsNullOrEmpty(httpsPort))
                        {
                            serverOptions.ListenAnyIP(
                                int.Parse(httpsPort),
                                listenOptions =>
                                {
                                    listenOptions.UseHttps(httpsOptions =>
                                    {
                                        // Limits HTTPS handshakes on this port to TLS 1.2.
                                        httpsOptions.SslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                                    });
                                    listenOptions.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http1AndHttp2AndHttp3;
                                });
                        }
                    }
                );
            });
        }
    }
}
