using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// Body of a <c>parse_success</c> response from <c>SSL ORDERS :: ADD SSL ORDER</c>.
/// </summary>
/// <remarks>
/// The identifier may arrive as a JSON number or a JSON string; it is kept as
/// <see cref="JsonElement"/> and the caller stringifies it based on the value's
/// <see cref="JsonValueKind"/>.
/// </remarks>
internal sealed record GoGetSslOrderPlacedWire
{
    /// <summary>Provider-assigned identifier; stringified by the caller before persistence.</summary>
    [JsonPropertyName("order_id")]
    public JsonElement OrderId { get; init; }
}
