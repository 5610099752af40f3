using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>The validation words the remote catalog quotes for an SSL type.</summary>
/// <remarks>
/// A catalog may quote words outright, and where it does they are the facet the certificate is bought
/// under. The comparison is exact on purpose: the remote's spelling is the contract.
/// </remarks>
public static class GoGetSslValidationLevels
{
    /// <summary>
    /// FromWire matches these strings by exact case and spelling. Any other variant of a word maps
    /// to null rather than to a level.
    /// </summary>
    public const string Domain = "domain_validation";

    public const string Business = "business_validation";

    public const string Extended = "extended_validation";

    /// <summary>The level a catalog word names, or <c>null</c> for one the facet has no word for.</summary>
    public static CertificateValidationLevel? FromWire(string word) => word switch
    {
        Domain => CertificateValidationLevel.Dv,
        Business => CertificateValidationLevel.Ov,
        Extended => CertificateValidationLevel.Ev,
        _ => null,
    };
}
