using System.Text.RegularExpressions;
using Hostpanel.Sdk.Plugins.Diagnostics;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// The administrative contact GoGetSSL's order must carry, which the
/// customer supplies on the order form.
/// </summary>
public sealed partial record GoGetSslContact(
    [property: SecretMember] string FirstName,
    [property: SecretMember] string LastName,
    string Title,
    [property: SecretMember] string Email,
    [property: SecretMember] string Phone,
    string City,
    string CountryCode)
{
    private const int MaxNameLength = 100;
    private const int MinTitleLength = 2;
    private const int MaxEmailLength = 200;

    /// <summary>
    /// A phone number of 5 to 20 digits, spaces, dots or dashes, with an
    /// optional leading plus.
    /// </summary>
    [GeneratedRegex(@"^\+?[0-9 .\-]{5,20}$", RegexOptions.CultureInvariant)]
    private static partial Regex PhonePattern();

    /// <summary>
    /// The match is case-sensitive: "DE" passes, "de" does not.
    /// </summary>
    [GeneratedRegex(@"^[A-Z]{2}$", RegexOptions.CultureInvariant)]
    private static partial Regex CountryPattern();

    /// <summary>
    /// Builds the contact from a request reader, or returns nothing
    /// when a field is missing or malformed.
    /// </summary>
    /// <remarks>
    /// Nothing when any field is missing or malformed, so an order the
    /// API would reject is never sent.
    /// </remarks>
    public static GoGetSslContact? TryCreate(Func<string, string?> read)
    {
        ArgumentNullException.ThrowIfNull(read);

        // Every field is trimmed and a missing one becomes empty, so IsValid judges presence by
        // length alone.
        var contact = new GoGetSslContact(
            read("contactFirstName")?.Trim() ?? string.Empty,
            read("contactLastName")?.Trim() ?? string.Empty,
            read("contactTitle")?.Trim() ?? string.Empty,
            read("contactEmail")?.Trim() ?? string.Empty,
            read("contactPhone")?.Trim() ?? string.Empty,
            read("contactCity")?.Trim() ?? string.Empty,
            read("contactCountry")?.Trim() ?? string.Empty);

        return contact.IsValid() ? contact : null;
    }

    private bool IsValid()
    {
        // Names must be 1–100 characters and the title 2–100. The email must be 1–200 characters
        // and contain "@". The city only has to be non-empty. The phone allows 5–20 characters
        // after an optional plus, so "+12345" passes and "1234" fails.
        return FirstName.Length > 0 && FirstName.Length <= MaxNameLength
               && LastName.Length > 0 && LastName.Length <= MaxNameLength
               && Title.Length >= MinTitleLength && Title.Length <= MaxNameLength
               && Email.Length > 0 && Email.Length <= MaxEmailLength
               && Email.Contains('@', StringComparison.Ordinal)
               && PhonePattern().IsMatch(Phone)
               && City.Length > 0
               && CountryPattern().IsMatch(CountryCode);
    }
}
