using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// The exact error texts the GoGetSSL JSON API answers with, classified
/// into the failure kind a caller acts on.
/// </summary>
/// <remarks>
/// The texts are matched exactly.
/// </remarks>
public static class GoGetSslErrors
{
    /// <summary>
    /// A method without an authentication key received none.
    /// </summary>
    public const string AuthKeyRequired = "Auth key required for this method";

    /// <summary>
    /// The key was offered and is wrong.
    /// </summary>
    public const string WrongCredentials = "Wrong username/password";

    /// <summary>
    /// The reseller does not own the order.
    /// </summary>
    public const string OrderNotFound = "Order not found.";

    /// <summary>
    /// The order could not be found by its code.
    /// </summary>
    public const string InvalidOrderCode = "120";

    /// <summary>
    /// An order has been placed without a valid product.
    /// </summary>
    public const string ProductIdRequired = "Valid product ID is required";

    /// <summary>
    /// The SSL type does not provide the requested validity period.
    /// </summary>
    public const string PeriodUnsupportedCode = "106";

    /// <summary>
    /// The key cannot be read.
    /// </summary>
    public const string CsrInvalid = "CSR is invalid";

    /// <summary>
    /// The order cannot be reissued in its current state.
    /// </summary>
    public const string NotReissuableCode = "122";

    /// <summary>
    /// Maps an API message to the failure kind a service raises. A message
    /// that is not listed here is <see cref="GoGetSslFailure.Other"/>.
    /// </summary>
    public static GoGetSslFailure Classify(string message) => message switch
    {
        AuthKeyRequired => GoGetSslFailure.AuthenticationRequired,
        WrongCredentials => GoGetSslFailure.AuthenticationFailed,
        OrderNotFound or InvalidOrderCode => GoGetSslFailure.NotFound,
        PeriodUnsupportedCode or ProductIdRequired => GoGetSslFailure.ProductUnknown,
        CsrInvalid => GoGetSslFailure.CsrInvalid,
        NotReissuableCode => GoGetSslFailure.NotReissuable,
        _ => GoGetSslFailure.Other,
    };
}
