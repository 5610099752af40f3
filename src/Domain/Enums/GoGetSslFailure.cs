namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

/// <summary>
/// A machine-readable reason an API error can carry — the classification seam.
/// </summary>
public enum GoGetSslFailure
{
    /// <summary>The API answered STATUS_ERROR_AUTH_REQUIRED — the account is not logged in and the login did not repair it.</summary>
    AuthenticationRequired = 1,

    /// <summary>The API accepted the login but refused the credentials.</summary>
    AuthenticationFailed = 2,

    /// <summary>The API answered that the thing asked for does not exist.</summary>
    NotFound = 3,

    /// <summary>The product asked for is not one the API publishes.</summary>
    ProductUnknown = 4,

    /// <summary>The API could not derive the key for the signing request — the CSR is malformed.</summary>
    CsrInvalid = 5,

    /// <summary>The certificate is not in a state that takes a reissue.</summary>
    NotReissuable = 6,

    /// <summary>The API refused the call for no reason the module knows yet.</summary>
    Other = 7,

    /// <summary>The reseller account is not active.</summary>
    AccountInactive = 8
}
