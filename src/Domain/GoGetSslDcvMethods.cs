using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// How GoGetSSL names validation methods on the wire, and how the panel
/// therefore names them.
/// </summary>
/// <remarks>
/// Both directions live here so the order and the reissue cannot
/// disagree about what a word means.
/// </remarks>
public static class GoGetSslDcvMethods
{
    /// <summary>GoGetSSL's word for DCV by email.</summary>
    public const string Email = "email";

    /// <summary>
    /// GoGetSSL's word for HTTP-01.
    /// </summary>
    public const string Http = "http";

    /// <summary>
    /// GoGetSSL's word for validation over HTTPS, read as the panel's
    /// HTTP method.
    /// </summary>
    public const string Https = "https";

    /// <summary>GoGetSSL's word for DCV by DNS.</summary>
    public const string Dns = "dns";

    /// <summary>
    /// The wire's word for a method the panel already holds.
    /// </summary>
    public static string ToWire(CertificateDcvMethod method) => method switch
    {
        CertificateDcvMethod.Email => Email,
        CertificateDcvMethod.Http => Http,
        CertificateDcvMethod.Dns => Dns,
        _ => throw new ArgumentOutOfRangeException(nameof(method), method, "Unknown validation method.")
    };

    /// <summary>
    /// The panel's value for a wire word, or nothing when the word is not
    /// one this plugin knows.
    /// </summary>
    public static CertificateDcvMethod? FromWire(string word) => word switch
    {
        Email => CertificateDcvMethod.Email,
        Http or Https => CertificateDcvMethod.Http,
        Dns => CertificateDcvMethod.Dns,
        _ => null
    };
}
