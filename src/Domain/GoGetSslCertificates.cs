using System.Security.Cryptography.X509Certificates;
using Hostpanel.Sdk.Plugins.Certificates;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// Reads the certificate a GoGetSSL answer carries, with the framework's
/// own reader rather than a parser of this plugin's making.
/// </summary>
public static class GoGetSslCertificates
{
    private const string CertificateHeader = "-----BEGIN CERTIFICATE-----";

    /// <summary>
    /// A certificate answer that holds this marker carries a private key
    /// and is refused.
    /// </summary>
    private const string PrivateKeyMarker = "PRIVATE KEY";

    /// <summary>
    /// Reads the leaf, the chain, the serial and the validity dates out
    /// of a certificate answer.
    /// </summary>
    public static IssuedCertificate Read(string certificatePem, string chainPem)
    {
        // Line endings are unified and the text is trimmed first, so the key check, the block
        // count and the reader all see the same text.
        var leaf = Normalize(certificatePem);
        var chain = Normalize(chainPem ?? string.Empty);

        // This runs before any parsing and covers the chain too, so key material is refused even
        // when the leaf would read. Ignoring case also catches "RSA PRIVATE KEY" and "ENCRYPTED
        // PRIVATE KEY".
        if (leaf.Contains(PrivateKeyMarker, StringComparison.OrdinalIgnoreCase)
            || chain.Contains(PrivateKeyMarker, StringComparison.OrdinalIgnoreCase))
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected,
                "the certificate answer holds a private key");
        }

        // No certificate at all is refused, and so is a leaf with its chain pasted after it. The
        // reader would not reject either on this ground.
        if (CountBlocks(leaf) != 1)
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected,
                "the certificate answer is not one certificate");
        }

        try
        {
            using var certificate = X509Certificate2.CreateFromPem(leaf);
            // The serial is uppercased so comparisons do not depend on its casing. The validity
            // dates come back as local time and are stored as UTC with a zero offset.
            return new IssuedCertificate(
                leaf,
                chain,
                certificate.SerialNumber.ToUpperInvariant(),
                new DateTimeOffset(certificate.NotBefore.ToUniversalTime(), TimeSpan.Zero),
                new DateTimeOffset(certificate.NotAfter.ToUniversalTime(), TimeSpan.Zero));
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected,
                "the certificate answer cannot be read");
        }
    }

    /// <summary>
    /// The expiry of a single certificate, or nothing when the answer is
    /// not one certificate or cannot be read.
    /// </summary>
    public static DateTimeOffset? TryReadNotAfter(string certificatePem)
    {
        var pem = Normalize(certificatePem);
        // Same one-block rule as Read, but a failure gives null instead of an error. There is no
        // private-key check here.
        if (CountBlocks(pem) != 1)
        {
            return null;
        }

        try
        {
            using var certificate = X509Certificate2.CreateFromPem(pem);
            return new DateTimeOffset(certificate.NotAfter.ToUniversalTime(), TimeSpan.Zero);
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }

    private static string Normalize(string pem) =>
        pem.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Trim();

    /// <summary>
    /// This counts non-overlapping BEGIN CERTIFICATE headers only. END lines and other block types
    /// are not counted.
    /// </summary>
    private static int CountBlocks(string pem)
    {
        var count = 0;
        for (var index = pem.IndexOf(CertificateHeader, StringComparison.Ordinal);
             index >= 0;
             index = pem.IndexOf(CertificateHeader, index + CertificateHeader.Length, StringComparison.Ordinal))
        {
            count++;
        }

        return count;
    }
}
