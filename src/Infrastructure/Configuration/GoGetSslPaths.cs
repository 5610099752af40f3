namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;

/// <summary>
/// The API paths every adapter call goes to. Kept as named routes
/// rather than spelled at each call site, so the one table of what
/// this plugin calls is one file.
/// </summary>
internal static class GoGetSslPaths
{
    public const string Auth = "auth";

    public const string SslProducts = "products/ssl";

    /// <summary>
    /// The account's balance.
    /// </summary>
    public const string Balance = "account/balance";

    public const string AddOrder = "orders/add_ssl_order";

    public const string AddRenewOrder = "orders/add_ssl_renew_order";

    public const string AllOrders = "orders/ssl/all";

    /// <summary>
    /// Unlike the other constants, Cancel ends in a slash, so whatever is appended to it follows
    /// the slash directly.
    /// </summary>
    public const string Cancel = "orders/cancel_ssl_order/";

    /// <summary>
    /// Status("42") gives "orders/status/42", which Resolve places under "/api/".
    /// </summary>
    public static string Status(string orderId) => "orders/status/" + orderId;

    public static string Reissue(string orderId) => "orders/ssl/reissue/" + orderId;
}
