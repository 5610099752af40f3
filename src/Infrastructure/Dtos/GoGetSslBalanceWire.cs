/*
 * Holds the optional "currency" member of a vendor answer.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

internal sealed record GoGetSslBalanceWire
{
    /// <summary>
    /// Null or any text; ToCurrency keeps only three capital letters, such as "USD".
    /// </summary>
    [JsonPropertyName("currency")]
    public string? Currency { get; init; }
}
