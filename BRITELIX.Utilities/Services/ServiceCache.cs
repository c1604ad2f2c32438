using BRITELIX.ErrorLogger;
using BRITELIX.Utilities.Interface;
using BRITELIX.Utilities.WebSocketClient;
using System.Reflection.Metadata.Ecma335;

namespace BRITELIX.Utilities.Services;

/// <summary>
/// Represents a service cache.
/// </summary>
public sealed class ServiceCache
{
    /// <summary>
    /// Dictionary to store cached services.
    /// </summary>
    private static Dictionary<Type, object> _cachedServices = [];

    /// <summary>
    /// Flag to indicate whether the service cache is disposed.
    /// </summary>
    private static bool _isDisposed = false;

    /// <summary>
    /// Lock object for thread safety.
    /// </summary>
    private static readonly object Lock = new object();
    /// <summary>
    /// Disposes the service cache and clears all cached services.
    /// </summary>
    public static void Dispose()
    {
        _isDisposed = true;
        ClearCache();
    }

    /// <summary>
    /// Clears the cache by removing all cached services.
    /// </summary>
    public static void ClearCache()
    {
        lock (Lock)
        {
            _cachedServices = [];
        }
    }

    /// <summary>
    /// Retrieves a cached service of the specified type.
    /// </summary>
    /// <typeparam name="T">The type of the service to retrieve.</typeparam>
    /// <returns>The cached service of the specified type, or null if the service is not found or disabled.</returns>
    public static T? GetCachedService<T>() where T : class
    {
        Type type = typeof(T);

        lock (Lock)
        {
            if (_cachedServices.TryGetValue(type, out object? obj))
            {
                if (obj is IService service && service.IsDisabled == true)
                {
                    return null;
                }
                return (T)obj;
            }
        }
        return null;
    }

    /// <summary>
    /// Retrieves the cached BRITELIX.ErrorLogger.LoggingProvider instance.
    /// </summary>
    /// <typeparam name="T">The type parameter is not used.</typeparam>
    /// <returns>The cached LoggingProvider instance, or null if it is not found.</returns>
    public static LoggingProvider? GetClassLogger<T>()
    {
        return GetCachedService<LoggingProvider>();
    }
    public static Notify? GetClassNotify<T>()
    {
        return GetCachedService<Notify>();
    }
    public static WebSocketManager? GetClassSocketManager<T>()
    {
        return GetCachedService<WebSocketManager>();
    }
    public static ExceptionThrower? GetClassExceptionThrower<T>()
    {
        return GetCachedService<ExceptionThrower>();
    }
    /// <summary>
    /// Sets a cached service of the specified type.
    /// </summary>
    /// <typeparam name="TRegisterAs">The type to cache the service under.</typeparam>
    /// <param name="service">The service to cache.</param>
    public static void SetCachedService<TRegisterAs>(TRegisterAs service)
    {
        Type type = typeof(TRegisterAs);
        lock (Lock)
        {
            if (!_cachedServices.TryGetValue(type, out _))
            {
                _cachedServices[typeof(TRegisterAs)] = service!;
            }
        }
    }
}
