using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Hostpanel.Sdk.Plugins.Store;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Storage;

internal sealed class GoGetSslPlacementStore : IGoGetSslPlacements
{
    // 'gogetssl.' is the namespace every key this plugin writes shares, so unrelated
    // plugins sharing the store can never trample a placement.
    private const string PlacementPrefix = "gogetssl.order.";

    // The cancel marker keeps its own prefix, clear of the placements.
    private const string CancelPrefix = "gogetssl.cancel.";

    // A retry's claim on a stale attempt keeps its own prefix too.
    private const string TakeOverPrefix = "gogetssl.takeover.";

    private const string Requested = "requested";

    private const string Separator = ".";

    // Enums are stored as their names.
    private static readonly JsonSerializerOptions Options = new()
    {
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly IPluginStore _store;

    public GoGetSslPlacementStore(IPluginStore store)
    {
        _store = store;
    }

    public async Task<GoGetSslPlacement?> FindAsync(
        int serverId,
        string serviceReference,
        CancellationToken ct)
    {
        var text = await _store.GetAsync(PlacementKey(serverId, serviceReference), ct);
        // A missing key means no placement.
        return text is null ? null : JsonSerializer.Deserialize<GoGetSslPlacement>(text, Options);
    }

    /// <summary>
    /// Returns true only when this call wrote the placement, and false when one already exists
    /// under the key.
    /// </summary>
    public Task<bool> ReserveAsync(
        int serverId,
        string serviceReference,
        GoGetSslPlacement placement,
        CancellationToken ct) =>
        WriteIfAbsentAsync(PlacementKey(serverId, serviceReference), JsonSerializer.Serialize(placement, Options), ct);

    /// <summary>
    /// Returns true only for the first call that claims the stale attempt, named by its placement
    /// key and reservation time; that call's placement is then saved over the stale one.
    /// </summary>
    public async Task<bool> TakeOverAsync(
        int serverId,
        string serviceReference,
        GoGetSslPlacement stale,
        GoGetSslPlacement placement,
        CancellationToken ct)
    {
        var key = TakeOverPrefix + PlacementKey(serverId, serviceReference)[PlacementPrefix.Length..] + Separator
                  + stale.ReservedAt.UtcTicks.ToString(CultureInfo.InvariantCulture);

        if (!await WriteIfAbsentAsync(key, Requested, ct)) return false;

        await SaveAsync(serverId, serviceReference, placement, ct);
        return true;
    }

    /// <summary>
    /// Overwrites whatever is stored, unlike ReserveAsync.
    /// </summary>
    public Task SaveAsync(
        int serverId,
        string serviceReference,
        GoGetSslPlacement placement,
        CancellationToken ct) =>
        WriteAsync(
            PlacementKey(serverId, serviceReference),
            JsonSerializer.Serialize(placement, Options),
            ct);

    /// <summary>
    /// The cancel marker lives under its own key and is left in place.
    /// </summary>
    public Task RemoveAsync(int serverId, string serviceReference, CancellationToken ct) =>
        _store.RemoveAsync(PlacementKey(serverId, serviceReference), ct);

    public async Task<bool> IsCancelRequestedAsync(int serverId, string orderId, CancellationToken ct) =>
        await _store.GetAsync(CancelKey(serverId, orderId), ct) is not null;

    /// <summary>
    /// Only the key's presence is read back; the value itself is never checked.
    /// </summary>
    public Task MarkCancelRequestedAsync(int serverId, string orderId, CancellationToken ct) =>
        WriteAsync(CancelKey(serverId, orderId), Requested, ct);

    // True only when this call wrote the key. A store that can set atomically does so; otherwise
    // the write is a get-then-set.
    private async Task<bool> WriteIfAbsentAsync(string key, string value, CancellationToken ct)
    {
        if (_store is IPluginStoreAdvanced advanced)
        {
            return await advanced.SetIfAbsentAsync(key, value, PluginStoreLimits.MaxTimeToLive, ct);
        }

        if (await _store.GetAsync(key, ct) is not null)
        {
            return false;
        }

        await _store.SetAsync(key, value, ct);
        return true;
    }

    // Writes with the longest time to live the store allows, where the store supports one.
    private Task WriteAsync(string key, string value, CancellationToken ct) =>
        _store is IPluginStoreAdvanced advanced
            ? advanced.SetAsync(key, value, PluginStoreLimits.MaxTimeToLive, ct)
            : _store.SetAsync(key, value, ct);

    // The service reference is an arbitrary caller string, so the key holds its SHA-256 hash instead.
    internal static string PlacementKey(int serverId, string serviceReference)
    {
        // The hash is 64 lower-case hex characters, so server 7 gives "gogetssl.order.7." followed
        // by those 64 characters. The same reference on another server gets a different key.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(serviceReference))).ToLowerInvariant();
        return PlacementPrefix + serverId.ToString(CultureInfo.InvariantCulture) + Separator + hash;
    }

    /// <summary>
    /// The order id goes in as given, so order 123 on server 7 gives "gogetssl.cancel.7.123".
    /// </summary>
    internal static string CancelKey(int serverId, string orderId) =>
        CancelPrefix + serverId.ToString(CultureInfo.InvariantCulture) + Separator + orderId;
}
