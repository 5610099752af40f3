using System;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>The row that guards one order's placement; <paramref name="CsrFingerprint"/> names that order.</summary>
/// <remarks><paramref name="ReservedAt"/> is when the attempt now sending the order took the row.</remarks>
public sealed record GoGetSslPlacement(
    GoGetSslPlacementState State,
    string? OrderId,
    string CsrFingerprint,
    string CommonName,
    string? RenewedOrderId,
    string? Watermark,
    DateTimeOffset ReservedAt = default)
{
    /// <summary>The row opened before the placement request leaves; nothing has answered yet.</summary>
    public static GoGetSslPlacement Reserve(
        string csrFingerprint,
        string commonName,
        string? renewedOrderId,
        string? watermark,
        DateTimeOffset reservedAt) =>
        new GoGetSslPlacement(GoGetSslPlacementState.Placing, null, csrFingerprint, commonName, renewedOrderId, watermark, reservedAt);

    /// <summary>The row once the remote accepts, bound to the order it named.</summary>
    public GoGetSslPlacement Complete(string orderId) =>
        this with { State = GoGetSslPlacementState.Placed, OrderId = orderId };

    /// <summary>Whether an order could have been issued inside this row's window.</summary>
    public bool MayHaveSent(string orderId) =>
        Watermark is null || GoGetSslOrderIds.IsNewer(orderId, Watermark);

    /// <summary>Whether <paramref name="order"/> is the issue this row named, not its predecessor's reissue.</summary>
    /// <remarks>
    /// An order carrying the renewed order's id is never a match, even when its CSR and common name agree.
    /// Common names compare ignoring case, as host names do.
    /// </remarks>
    public bool Matches(GoGetSslOrder order)
    {
        // A null order throws instead of reading as "no match".
        ArgumentNullException.ThrowIfNull(order);

        // Excluding the renewed order's id comes first. A reissue of the predecessor can share
        // this row's CSR and common name, and without this check the row would bind to the old
        // order. Fingerprints and ids compare exactly; only the common name ignores case.
        return !string.Equals(order.OrderId, RenewedOrderId, StringComparison.Ordinal)
            && string.Equals(order.CsrFingerprint, CsrFingerprint, StringComparison.Ordinal)
            && string.Equals(order.CommonName, CommonName, StringComparison.OrdinalIgnoreCase);
    }
}
