// Stands in for the hosting panel's plug-in SDK: the persistent key-value store the panel gives a plug-in.
namespace Hostpanel.Sdk.Plugins.Store;

/// <summary>Text values under text keys, kept by the panel across calls.</summary>
public interface IPluginStore
{
    Task<string?> GetAsync(string key, CancellationToken ct);

    Task SetAsync(string key, string value, CancellationToken ct);

    Task RemoveAsync(string key, CancellationToken ct);
}

/// <summary>A store that also writes atomically and with a time to live.</summary>
public interface IPluginStoreAdvanced : IPluginStore
{
    /// <summary>Writes the value only when the key holds none; true when this call wrote it.</summary>
    Task<bool> SetIfAbsentAsync(string key, string value, TimeSpan timeToLive, CancellationToken ct);

    Task SetAsync(string key, string value, TimeSpan timeToLive, CancellationToken ct);
}

public static class PluginStoreLimits
{
    /// <summary>The longest a value may be kept.</summary>
    public static readonly TimeSpan MaxTimeToLive = TimeSpan.FromDays(3650);
}
