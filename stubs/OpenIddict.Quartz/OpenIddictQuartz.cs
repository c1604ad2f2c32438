// Stands in for OpenIddict.Quartz (OpenIddictQuartzExtensions.UseQuartz), which the package feed does not serve:
// schedules through Quartz an hourly job that prunes the expired and revoked tokens and authorizations
// that are older than 14 days from the OpenIddict stores.
using OpenIddict.Abstractions;
using OpenIddict.Core;
using Quartz;

namespace Microsoft.Extensions.DependencyInjection;

public static class OpenIddictQuartzExtensions
{
    public static OpenIddictCoreBuilder UseQuartz(this OpenIddictCoreBuilder builder)
    {
        builder.Services.AddQuartz(options =>
        {
            options.AddJob<OpenIddictQuartzJob>(job => job.WithIdentity(OpenIddictQuartzJob.Identity).StoreDurably());
            options.AddTrigger(trigger => trigger
                .ForJob(OpenIddictQuartzJob.Identity)
                .WithSimpleSchedule(schedule => schedule.WithInterval(TimeSpan.FromHours(1)).RepeatForever())
                .StartAt(DateTimeOffset.UtcNow.AddMinutes(Random.Shared.Next(1, 10))));
        });

        return builder;
    }
}

[DisallowConcurrentExecution]
public sealed class OpenIddictQuartzJob(IOpenIddictTokenManager tokenManager, IOpenIddictAuthorizationManager authorizationManager) : IJob
{
    public static readonly JobKey Identity = new(nameof(OpenIddictQuartzJob), "OpenIddict.Quartz");

    public static readonly TimeSpan MinimumLifespan = TimeSpan.FromDays(14);

    public async ValueTask Execute(IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        var threshold = DateTimeOffset.UtcNow - MinimumLifespan;
        await tokenManager.PruneAsync(threshold, cancellationToken);
        await authorizationManager.PruneAsync(threshold, cancellationToken);
    }
}
