using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// The answer to an action that returns only whether it worked. The answer is read
/// as the loose element it is rather than pinned to one type.
/// </summary>
internal sealed record GoGetSslActionWire
{
    /// <summary>
    /// Required, so an answer with no "success" member fails to deserialize.
    /// </summary>
    [JsonPropertyName("success")]
    public required JsonElement Success { get; init; }
}
