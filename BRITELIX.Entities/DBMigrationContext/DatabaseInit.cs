/*
 * Runs pending EF Core migrations for ProtocolDBContext when the MigrateDatabase setting is true,
 * then returns the provider for chaining.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BRITELIX.Entities.DBMigrationContext;

public static class DatabaseInit
{
    public static IServiceProvider MigrateDatabase(this IServiceProvider services, IConfiguration configuration)
    {
        // A missing setting counts as false; any text other than true or false makes
        // Convert.ToBoolean throw.
        if (Convert.ToBoolean(configuration["MigrateDatabase"] ?? "false"))
        {
            using (var scope = services.CreateScope())
                scope.ServiceProvider.GetRequiredService<ProtocolDBContext>()
                    .Database.Migrate();
        }

        return services;
    }
}
