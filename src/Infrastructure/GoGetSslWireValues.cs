using System.Globalization;
using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;

/// <summary>
/// Reads a loosely typed wire answer into what it holds.
///
/// A value may arrive as text or as a JSON number; these read whichever the answer used.
/// </summary>
internal static class GoGetSslWireValues
{
    private const string FlagOn = "1";

    /// <summary>The element as text, or null when it holds nothing readable.</summary>
    public static string? Text(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.String => element.GetString(),
        JsonValueKind.Number => element.GetRawText(),
        _ => null,
    };

    /// <summary>
    /// GoGetSSL's yes/no: JSON true, or 1 as a number or as text. Anything else is no.
    /// </summary>
    public static bool Flag(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.True => true,
        JsonValueKind.String or JsonValueKind.Number => string.Equals(
            Text(element),
            FlagOn,
            StringComparison.Ordinal),
        _ => false,
    };

    /// <summary>A whole number out of the element, or null when it names none.</summary>
    public static int? Count(JsonElement element) =>
        int.TryParse(Text(element), NumberStyles.None, CultureInfo.InvariantCulture, out var count)
            ? count
            : null;

    /// <summary>An amount out of the element, or null when it names none.</summary>
    public static decimal? Money(JsonElement element) =>
        decimal.TryParse(
            Text(element),
            NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture,
            out var amount)
            ? amount
            : null;
}
