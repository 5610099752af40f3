using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// Body of a <c>parse_success</c> response from
/// <c>ORDER MANAGEMENT :: LIST ORDERS</c>.
/// </summary>
/// <remarks>
/// The wire field is <c>"orders"</c>.
/// </remarks>
internal sealed record GoGetSslOrderListWire
{
    /// <summary>All orders bound to the customer's GoGetSSL account.</summary>
    [JsonPropertyName("orders")]
    public IReadOnlyList<GoGetSslOrderListItemWire> Orders { get; init; }
}
