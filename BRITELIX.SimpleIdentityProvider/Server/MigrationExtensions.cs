/*
 * Maps three GET endpoints under the migration group that report Entity Framework migrations for
 * SimpleIdpDbContext: those compiled into the assembly, those recorded as applied in the database,
 * and the pending difference between them.
 */
using BRITELIX.SimpleIdentityProvider.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.SimpleIdentityProvider.Server;

public static class MigrationExtensions
{
    public static IEndpointRouteBuilder UseMigrationRouting(this IEndpointRouteBuilder app)
    {
        var group = app.MapGroup("migration");

        // The context is resolved per request from dependency injection. Only the applied and
        // pending lists query the database.
        group.MapMethods("code-migrations", new[]
        {
            HttpMethods.Get
        }, (SimpleIdpDbContext context) =>
        {
            return Results.Ok(context.Database.GetMigrations());
        });

        group.MapMethods("applied-migrations", new[]
        {
            HttpMethods.Get
        }, (SimpleIdpDbContext context) =>
        {
            return Results.Ok(context.Database.GetAppliedMigrations());
        });

        group.MapMethods("pending-migrations", new[]
        {
            HttpMethods.Get
        }, (SimpleIdpDbContext context) =>
        {
            return Results.Ok(context.Database.GetPendingMigrations());
        });


        return app;
    }
}
