using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// One SAN row nested inside <see cref="GoGetSslOrderStatusWire.San"/>.
/// </summary>
/// <remarks>
/// <see cref="Status"/> and <see cref="Validation"/> may arrive as a string
/// or as an object, so both are captured as <see cref="JsonElement"/>.
/// </remarks>
internal sealed record GoGetSslSanWire
{
    /// <summary>FQDN being validated.</summary>
    [JsonPropertyName("san_name")]
    public string SanName { get; init; }

    /// <summary>Chosen DCV method for this SAN.</summary>
    [JsonPropertyName("validation_method")]
    public string ValidationMethod { get; init; }

    /// <summary>SAN-level status value.</summary>
    [JsonPropertyName("status")]
    public JsonElement Status { get; init; }

    /// <summary>Per-method validation artefacts.</summary>
    [JsonPropertyName("validation")]
    public JsonElement Validation { get; init; }
}
