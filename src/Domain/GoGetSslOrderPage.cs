namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// One page of an order listing.
/// </summary>
/// <param name="Orders">
/// The page's orders. May be empty.
/// </param>
/// <param name="HoldsEveryOrder">
/// <c>True</c> when this page cannot have missed an order.
/// </param>
public sealed record GoGetSslOrderPage(
    IReadOnlyList<GoGetSslOrderSummary> Orders,
    bool HoldsEveryOrder);
