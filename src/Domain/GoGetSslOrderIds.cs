using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// Order ids GoGetSSL hands back. They are kept as digit strings with a
/// width ceiling; nothing does arithmetic on one beyond comparing two.
/// </summary>
public static class GoGetSslOrderIds
{
    /// <summary>
    /// The widest order id accepted.
    /// </summary>
    public const int MaxLength = 18;

    /// <summary>
    /// Whether the value is a non-empty digit string no wider than
    /// <see cref="MaxLength"/>.
    /// </summary>
    public static bool IsValid(string? value) =>
        value is { Length: > 0 and <= MaxLength }
        && value.All(char.IsAsciiDigit);

    /// <summary>
    /// Whether <paramref name="orderId"/> is newer, that is numerically
    /// greater, than <paramref name="than"/>. Both must be valid order ids.
    /// </summary>
    public static bool IsNewer(string orderId, string than)
    {
        // Checking first means neither parse below can fail on format or overflow.
        if (!IsValid(orderId) || !IsValid(than))
        {
            throw new ArgumentException("An order id is not valid.");
        }

        // Compared as numbers, not text, so "9" is older than "10". Eighteen digits stay below
        // long.MaxValue, and NumberStyles.None refuses signs and spaces.
        return long.Parse(orderId, NumberStyles.None, CultureInfo.InvariantCulture)
            > long.Parse(than, NumberStyles.None, CultureInfo.InvariantCulture);
    }
}
