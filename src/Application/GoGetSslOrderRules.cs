/*
 * Checks an order request before anything is sent and derives the approver emails the order form
 * carries. The Check methods return null when the request is acceptable and a refusal reason
 * otherwise.
 */
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Application;

internal static class GoGetSslOrderRules
{
    private const string WildcardPrefix = "*.";
    private const int MaxProductIdLength = 10;

    public static PanelRefusalReason? CheckProduct(string? productId, int termMonths)
    {
        // The product id must be 1 to 10 ASCII digits, so "1234" passes while "12a" or an 11-digit
        // id is refused; a term of zero or fewer months is refused too.
        var numeric = productId is { Length: > 0 and <= MaxProductIdLength } &&
                      productId.All(char.IsAsciiDigit);
        if (!numeric || termMonths <= 0) return PanelRefusalReason.UnsupportedCertificateType;

        return null;
    }

    public static PanelRefusalReason? CheckValidation(
        string commonName,
        IReadOnlyList<string> sans,
        CertificateDcvChoice dcv)
    {
        switch (dcv.Method)
        {
            // Email needs a non-blank approver for the common name and for every SAN.
            case CertificateDcvMethod.Email:
                return !string.IsNullOrWhiteSpace(dcv.ApproverEmailFor(commonName)) &&
                       !sans.Any(name => string.IsNullOrWhiteSpace(dcv.ApproverEmailFor(name)))
                    ? null
                    : PanelRefusalReason.InvalidDcvChoice;

            // DNS validation is refused when any name starts with "*.".
            case CertificateDcvMethod.Dns:
                return IsWildcard(commonName) || sans.Any(IsWildcard)
                    ? PanelRefusalReason.InvalidDcvChoice
                    : null;

            case CertificateDcvMethod.Http:
                return null;

            // HTTPS and any unknown method are refused.
            case CertificateDcvMethod.Https:
            default:
                return PanelRefusalReason.InvalidDcvChoice;
        }
    }

    public static string? PrimaryApprover(string commonName, CertificateDcvChoice dcv)
        => dcv.Method == CertificateDcvMethod.Email ? dcv.ApproverEmailFor(commonName) : null;

    /// <summary>
    /// Gives one approver per SAN, in order. The throw is reached only if CheckValidation was
    /// skipped, since it refuses a missing approver.
    /// </summary>
    public static IReadOnlyList<string> AdditionalApprovers(IReadOnlyList<string> sans, CertificateDcvChoice dcv)
        => dcv.Method != CertificateDcvMethod.Email
            ? []
            : sans.Select(name => dcv.ApproverEmailFor(name)
                                  ?? throw new InvalidOperationException("The validation was not checked.")).ToArray();

    private static bool IsWildcard(string name) => name.StartsWith(WildcardPrefix, StringComparison.Ordinal);
}
