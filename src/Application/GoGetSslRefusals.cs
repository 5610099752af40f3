using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Application;

internal static class GoGetSslRefusals
{
    /// <summary>The panel's reason for a GoGetSSL refusal; one the panel has no name for is a general refusal.</summary>
    public static PanelRefusalReason ToReason(GoGetSslFailure failure) => failure switch
    {
        GoGetSslFailure.AuthenticationRequired or GoGetSslFailure.AuthenticationFailed
            => PanelRefusalReason.BadCredentials,
        GoGetSslFailure.ProductUnknown => PanelRefusalReason.UnsupportedCertificateType,
        GoGetSslFailure.CsrInvalid => PanelRefusalReason.InvalidCsr,
        GoGetSslFailure.NotReissuable => PanelRefusalReason.CertificateNotIssued,
        _ => PanelRefusalReason.ProviderRefused,
    };
}
