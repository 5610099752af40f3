using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// Body of a <c>parse_success</c> response from <c>PRODUCTS :: PRODUCTS LIST</c>.
/// </summary>
/// <remarks>
/// Numeric / boolean fields of the rows are declared as <see cref="JsonElement"/>
/// rather than CLR primitives because the payload mixes booleans, JSON
/// numbers, JSON strings, and the empty string within the same column family.
/// Capturing as <see cref="JsonElement"/> defers parsing to the caller.
/// </remarks>
internal sealed record GoGetSslProductsWire
{
    /// <summary>Product rows of the <c>products</c> array.</summary>
    [JsonPropertyName("products")]
    public IReadOnlyList<GoGetSslProductWire> Products { get; init; }
}
