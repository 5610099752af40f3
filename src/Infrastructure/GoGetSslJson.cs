using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;

/// <summary>Reads answers into the Json layout of the platform, with nothing renamed.</summary>
internal static class GoGetSslJson
{
    /// <summary>
    /// Default options: property names match case-sensitively, so wire classes must spell names
    /// exactly.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new();
}
