using Hostpanel.Sdk.Plugins.Certificates;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// What the module reads off an order. Not the full order: every other
/// field is dropped here.
/// </summary>
/// <param name="OrderId">
/// GoGetSSL's identifier.
/// </param>
/// <param name="StatusWord">
/// GoGetSSL's status, the word itself. Mapped to a
/// <c>CertificateStatus</c> where the order is read.
/// </param>
/// <param name="CommonName">
/// The name the certificate is placed on.
/// </param>
/// <param name="CsrFingerprint">
/// Identifies the request the order was placed with.
/// </param>
/// <param name="CertificatePem">
/// The leaf, present once GoGetSSL holds one.
/// </param>
/// <param name="ChainPem">
/// The issuer chain, present with the leaf.
/// </param>
/// <param name="ValidationSteps">
/// The challenges that validate the order's names.
/// </param>
public sealed record GoGetSslOrder(
    string OrderId,
    string StatusWord,
    string CommonName,
    string CsrFingerprint,
    string CertificatePem,
    string ChainPem,
    IReadOnlyList<CertificateValidationStep> ValidationSteps)
{
    /// <summary>
    /// Whether GoGetSSL holds the files yet. Until it does, only the
    /// validation steps are worth reading.
    /// </summary>
    public bool HasCertificate => !string.IsNullOrWhiteSpace(CertificatePem);
}
