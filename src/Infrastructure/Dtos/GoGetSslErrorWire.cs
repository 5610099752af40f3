using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// The body GoGetSSL sends with a reported failure. "error" is the machine class;
/// "message" is its plain text. Both are kept as loose elements.
/// </summary>
internal sealed record GoGetSslErrorWire
{
    /// <summary>
    /// Neither member is required, and an absent one is left with ValueKind Undefined.
    /// </summary>
    [JsonPropertyName("error")]
    public JsonElement Error { get; init; }

    [JsonPropertyName("message")]
    public JsonElement Message { get; init; }
}
