/*
 * Runs the lock check once at host startup by awaiting LockHelper.CheckAllLocks; stopping does
 * nothing, and the injected service provider is only stored, never used.
 */
using Microsoft.Extensions.Hosting;


namespace BRITELIX.ControlService.Helpers;

public class RegisterCheckLocksWorker : IHostedService
{
    private readonly IServiceProvider _serviceProvider;

    public RegisterCheckLocksWorker(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        await LockHelper.CheckAllLocks();
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
