using System.Security.Cryptography;
using System.Text;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;

/// <summary>
/// Where GoGetSSL is called, and who authenticates the call.
/// It looks at the connection the panel gave the plugin and
/// decides whether that connection is one the plugin is willing
/// to speak GoGetSSL on.
/// </summary>
internal sealed class GoGetSslEndpoint
{
    private const string ArgumentSeparator = "&";
    private const string ValueSeparator = "=";

    /// <summary>The single host GoGetSSL accepts credentials for.</summary>
    private static readonly Uri ApiAddress = new UriBuilder(
            Uri.UriSchemeHttps,
            GoGetSslConnectionDefaults.Host,
            GoGetSslConnectionDefaults.Port)
        .Uri;

    /// <summary>
    /// The username and password the endpoint was created with.
    /// </summary>
    private readonly string _user;
    private readonly string _password;

    private GoGetSslEndpoint(string user, string password)
    {
        _user = user;
        _password = password;
        // The newline between user and password keeps "ab"+"c" and "a"+"bc" from hashing alike.
        // TryCreate refuses control characters, so neither part can hold a newline itself.
        CredentialId = Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(user + "\n" + password)));
    }

    /// <summary>
    /// The fixed address GoGetSSL's API is called at.
    /// </summary>
    public Uri BaseAddress => ApiAddress;

    /// <summary>
    /// A hash of the credential pair the panel handed us, for
    /// keying a cache so a sign-in done under one connection is
    /// never reused under another.
    /// </summary>
    /// <remarks>
    /// Not secret: it is a hash of two strings the operator has
    /// already typed, it is never sent anywhere in that form,
    /// and two of them are equal only when the credentials are
    /// identical bytes.
    /// </remarks>
    public string CredentialId { get; }

    /// <summary>
    /// Reads the panel's connection and decides whether it is one
    /// GoGetSSL will accept the plugin's credentials on.
    /// </summary>
    public static GoGetSslEndpoint? TryCreate(PanelServerConnection server)
    {
        ArgumentNullException.ThrowIfNull(server);

        // An empty password is refused, but one made only of spaces passes and is kept untrimmed.
        // The username must have something besides whitespace.
        if (!server.UseSsl || string.IsNullOrWhiteSpace(server.Username)
            || string.IsNullOrEmpty(server.Password)
            || server.Username.Any(char.IsControl)
            || server.Password.Any(char.IsControl))
        {
            return null;
        }

        // The hostname is trimmed and compared ignoring case. Any other host gives null, so these
        // credentials are only ever paired with the one API address.
        var accepted = string.Equals(
            server.Hostname?.Trim(),
            GoGetSslConnectionDefaults.Host,
            StringComparison.OrdinalIgnoreCase);

        // An unset port counts as the default; any explicit port other than 443 is refused.
        var defaultPort = !server.Port.HasValue || server.Port.Value == GoGetSslConnectionDefaults.Port;

        return accepted && defaultPort
            ? new GoGetSslEndpoint(server.Username.Trim(), server.Password)
            : null;
    }

    /// <summary>
    /// Renders one API address from a path and its query, with
    /// every key and value escaped.
    /// </summary>
    public Uri Resolve(
        string path,
        IEnumerable<KeyValuePair<string, string>> query)
    {
        // Keys and values are escaped one by one, so an "&" or "=" inside a value cannot start a
        // new pair. For example, "a&b" becomes "a%26b".
        var rendered = string.Join(
            ArgumentSeparator,
            query.Select(pair => Uri.EscapeDataString(pair.Key) + ValueSeparator
                                 + Uri.EscapeDataString(pair.Value)));

        var builder = new UriBuilder(BaseAddress)
        {
            Path = GoGetSslConnectionDefaults.BasePath + path,
            Query = rendered
        };

        return builder.Uri;
    }

    /// <summary>
    /// The pair <c>auth</c> is sent as a form, user first and
    /// password second.
    /// </summary>
    public IReadOnlyList<KeyValuePair<string, string>> LoginForm()
    {
        return
        [
            new KeyValuePair<string, string>(GoGetSslFields.User, _user),
            new KeyValuePair<string, string>(GoGetSslFields.Pass, _password)
        ];
    }

    /// <summary>
    /// Credentials are masked so that logging the endpoint never writes them.
    /// </summary>
    public override string ToString() =>
        $"GoGetSslEndpoint {{ BaseAddress = {BaseAddress}, User = ***, Password = *** }}";
}
