namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;

/// <summary>
/// The API operation names — the single spelling every call builds on.
/// </summary>
internal static class GoGetSslOperations
{
    /// <summary>Authenticate an account.</summary>
    public const string Login = "login";

    /// <summary>List the products the account can order.</summary>
    public const string ListProducts = "list products";

    /// <summary>Read the account balance.</summary>
    public const string ReadBalance = "read balance";

    /// <summary>Place a new certificate order.</summary>
    public const string AddOrder = "add order";

    /// <summary>Place a renewal order.</summary>
    public const string AddRenewOrder = "add renewal order";

    /// <summary>Read one order's status.</summary>
    public const string GetOrder = "get order status";

    /// <summary>List the account's orders, either kind.</summary>
    public const string ListOrders = "list orders";

    /// <summary>Reissue an order onto a fresh certificate.</summary>
    public const string Reissue = "reissue order";

    /// <summary>Cancel an order.</summary>
    public const string Cancel = "cancel order";
}
