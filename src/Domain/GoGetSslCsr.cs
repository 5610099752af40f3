using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// A fingerprint of a PEM value that ignores its line breaks.
/// </summary>
/// <remarks>
/// Comparing values literally would miss matches that differ only in
/// their line breaks, so the comparison strips the noise instead.
/// </remarks>
public static class GoGetSslCsr
{
    private const string PemBoundary = "-----";

    /// <summary>
    /// SHA-256 over the content lines only, in order, each trimmed of
    /// whitespace and with the BEGIN/END boundary lines removed; or
    /// nothing when the value holds no content lines at all.
    /// </summary>
    public static string? Fingerprint(string? pem)
    {
        if (string.IsNullOrWhiteSpace(pem))
        {
            return null;
        }

        var body = new StringBuilder(pem.Length);
        // Splitting only on "\n" is enough, because Trim removes a trailing "\r". CRLF and LF
        // values therefore give the same fingerprint.
        foreach (var line in pem.Split('\n'))
        {
            var trimmed = line.Trim();
            // Any line starting with five dashes is dropped, not just BEGIN and END.
            if (trimmed.StartsWith(PemBoundary, StringComparison.Ordinal))
            {
                continue;
            }

            // Whitespace inside a line is dropped too, so wrapping at a different width gives the
            // same fingerprint.
            foreach (var character in trimmed)
            {
                if (!char.IsWhiteSpace(character))
                {
                    body.Append(character);
                }
            }
        }

        // The result is 64 lowercase hex characters. A value holding only boundary lines gives
        // null.
        return body.Length == 0
            ? null
            : Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(body.ToString())))
                .ToLowerInvariant();
    }
}
