using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// One entry of the <c>products</c> array.
/// </summary>
/// <remarks>
/// Every primitive-shaped field other than the names is typed
/// <see cref="JsonElement"/> because the upstream payload mixes booleans,
/// numbers, strings, and empty-string values within the same column
/// (see <see cref="GoGetSslProductsWire"/> remarks).
/// </remarks>
internal sealed record GoGetSslProductWire
{
    /// <summary>Provider-assigned catalog identifier; stringified by the caller.</summary>
    [JsonPropertyName("id")]
    public JsonElement Id { get; init; }

    /// <summary>Product display name.</summary>
    [JsonPropertyName("product")]
    public string Product { get; init; }

    /// <summary>Product category label.</summary>
    [JsonPropertyName("product_type")]
    public string ProductType { get; init; }

    /// <summary>Whether the product supports additional SANs.</summary>
    [JsonPropertyName("san_enabled")]
    public JsonElement SanEnabled { get; init; }

    /// <summary>Whether the product supports wildcard subdomains.</summary>
    [JsonPropertyName("wildcard_enabled")]
    public JsonElement WildcardEnabled { get; init; }

    /// <summary>Maximum SAN count permitted on an order of this product.</summary>
    [JsonPropertyName("san_max")]
    public JsonElement SanMax { get; init; }

    /// <summary>Per-tenure pricing.</summary>
    [JsonPropertyName("prices")]
    public JsonElement Prices { get; init; }
}
