using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>GoGetSSL's customer key; the record's printout never shows it.</summary>
internal sealed record GoGetSslAuthWire
{
    [JsonPropertyName("key")]
    public required string Key { get; init; }

    /// <summary>
    /// With this, the record prints as "GoGetSslAuthWire { Key = *** }".
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Key = ***");
        return true;
    }
}
