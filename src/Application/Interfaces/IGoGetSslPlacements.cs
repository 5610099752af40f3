using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Application.Interfaces;

/// <summary>The placement records and cancel marks, kept per server.</summary>
internal interface IGoGetSslPlacements
{
    Task<GoGetSslPlacement?> FindAsync(int serverId, string serviceReference, CancellationToken ct);

    Task<bool> ReserveAsync(int serverId, string serviceReference, GoGetSslPlacement placement, CancellationToken ct);

    /// <summary>Hands a stale attempt on to one retry only: true when this call took it over.</summary>
    Task<bool> TakeOverAsync(int serverId, string serviceReference, GoGetSslPlacement stale, GoGetSslPlacement placement, CancellationToken ct);

    Task SaveAsync(int serverId, string serviceReference, GoGetSslPlacement placement, CancellationToken ct);

    Task RemoveAsync(int serverId, string serviceReference, CancellationToken ct);

    Task<bool> IsCancelRequestedAsync(int serverId, string orderId, CancellationToken ct);

    Task MarkCancelRequestedAsync(int serverId, string orderId, CancellationToken ct);
}
