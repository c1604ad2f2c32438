using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Utilities.Services;

namespace  BRITELIX.Utilities.WebSocketClient;

/// <summary>
/// Holds shared state snapshots for connected screens.
/// </summary>
public class SharedConnectionState
{
    public ConcurrentDictionary<int, List<OperationDto>> OperationsByScreenId { get; } = new();

    public ConcurrentDictionary<int, ConcurrentDictionary<string, byte>> SavedWellMeasurementKeysByScreenId { get; } = new();

    public void ClearScreenState(int screenId, int delaySeconds = 10)
    {
        Task.Run(async () =>
        {
            await Task.Delay(Math.Max(0, delaySeconds) * 1000);
            OperationsByScreenId.TryRemove(screenId, out _);
            SavedWellMeasurementKeysByScreenId.TryRemove(screenId, out _);
        });
    }

    public void ClearAll(int delaySeconds = 10)
    {
        Task.Run(async () =>
        {
            await Task.Delay(Math.Max(0, delaySeconds) * 1000);
            OperationsByScreenId.Clear();
            SavedWellMeasurementKeysByScreenId.Clear();
        });
    }
}
