using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// Single row in the <c>ORDER MANAGEMENT :: LIST ORDERS</c> response.
/// </summary>
/// <remarks>
/// <see cref="OrderId"/> is stored as <see cref="JsonElement"/>
/// so the caller stringifies once rather than this DTO committing to a
/// specific CLR type for every consumer.
/// </remarks>
internal sealed record GoGetSslOrderListItemWire
{
    /// <summary>Provider-assigned order identifier.</summary>
    [JsonPropertyName("order_id")]
    public JsonElement OrderId { get; init; }

    /// <summary>Status string. Free-form on the provider — normalisation lives in the caller.</summary>
    [JsonPropertyName("status")]
    public string Status { get; init; }
}
