using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Diagnostics;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// The administrator's first and last name as GoGetSSL's order form
/// takes them — two separate fields, each at most 100 characters, which
/// a person's whole name on one line is not.
/// </summary>
public sealed partial record GoGetSslContactNames(
    [property: SecretMember] string FirstName,
    [property: SecretMember] string LastName)
{
    private const int MaxNameLength = 100;

    /// <summary>
    /// The names, when the contact carries a usable pair of them.
    /// </summary>
    /// <remarks>
    /// Given name and surname are used, trimmed, when both are present.
    /// Otherwise the contact name is split at its first space or tab.
    /// Nothing when either part is empty or longer than the field allows.
    /// </remarks>
    public static GoGetSslContactNames? TryFrom(CertificateOrganizationContact organization)
    {
        ArgumentNullException.ThrowIfNull(organization);

        // Both parts must be non-blank. If only one is, the structured fields are ignored and the
        // one-line contact name is used.
        if (!string.IsNullOrWhiteSpace(organization.GivenName)
            && !string.IsNullOrWhiteSpace(organization.FamilyName))
        {
            return Fit(organization.GivenName.Trim(), organization.FamilyName.Trim());
        }

        var whole = organization.ContactName?.Trim() ?? string.Empty;
        var boundary = whole.IndexOfAny([' ', '\t']);
        // The name is already trimmed, so a boundary of 0 cannot occur; -1 means a single word,
        // which cannot be split.
        if (boundary <= 0)
        {
            return null;
        }

        // "First Middle Last" gives "First" and "Middle Last". Trimming the rest absorbs extra
        // spaces between the parts.
        return Fit(whole[..boundary], whole[(boundary + 1)..].Trim());
    }

    private static GoGetSslContactNames? Fit(string firstName, string lastName)
    {
        // Lengths are counted in UTF-16 characters, the same 100 limit as the contact form.
        return firstName.Length is > 0 and <= MaxNameLength
               && lastName.Length is > 0 and <= MaxNameLength
            ? new GoGetSslContactNames(firstName, lastName)
            : null;
    }
}
