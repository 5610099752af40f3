namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// The fixed coordinates of the GoGetSSL reseller API.
/// </summary>
public static class GoGetSslConnectionDefaults
{
    /// <summary>The API host.</summary>
    public const string Host = "my.gogetssl.com";

    /// <summary>The API port.</summary>
    public const int Port = 443;

    /// <summary>The path every method posts to.</summary>
    public const string BasePath = "/api/";
}
