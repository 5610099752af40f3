namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;

/// <summary>
/// The parameter names the API takes — named once, here, so no caller hand-writes the string they mean.
/// </summary>
internal static class GoGetSslFields
{
    /// <summary>The reseller account's API key.</summary>
    public const string AuthKey = "auth_key";

    /// <summary>The account login.</summary>
    public const string User = "user";

    /// <summary>The password paired with <see cref="User"/>.</summary>
    public const string Pass = "pass";

    /// <summary>The page size for a list call.</summary>
    public const string Limit = "limit";

    /// <summary>The page offset — the zero-based count of rows to skip.</summary>
    public const string Offset = "offset";

    /// <summary>The product identifier an order is placed against.</summary>
    public const string ProductId = "product_id";

    /// <summary>The validity period, in years.</summary>
    public const string Period = "period";

    /// <summary>The certificate signing request a new order is signed against.</summary>
    public const string Csr = "csr";

    /// <summary>The server count, required by the server-licence-priced products.</summary>
    public const string ServerCount = "server_count";

    /// <summary>The validation method the order asks for.</summary>
    public const string DcvMethod = "dcv_method";

    /// <summary>The approver e-mail a single <c>dcv_method=email</c> validation sends its approval mail to.</summary>
    public const string ApproverEmail = "approver_email";

    /// <summary>The per-host approver map — one address for each validation-DCV host.</summary>
    public const string ApproverEmails = "approver_emails";

    /// <summary>The subject alternative names the order asks for, comma-separated.</summary>
    public const string DnsNames = "dns_names";

    /// <summary>The API order id an order-level call acts on.</summary>
    public const string OrderId = "order_id";

    /// <summary>The cancellation reason the API records.</summary>
    public const string Reason = "reason";

    /// <summary>The prefix the administrative contact's fields share.</summary>
    public const string AdminPrefix = "admin_";
    
    /// <summary>The prefix the technical contact's fields share.</summary>
    public const string TechPrefix = "tech_";

    /// <summary>The contact's given name.</summary>
    public const string FirstName = "firstname";
    
    /// <summary>The contact's surname.</summary>
    public const string LastName = "lastname";
    
    /// <summary>The contact's phone number.</summary>
    public const string Phone = "phone";
    
    /// <summary>The contact's job title.</summary>
    public const string Title = "title";

    /// <summary>The contact's e-mail address.</summary>
    public const string Email = "email";
    
    /// <summary>The contact's postal city.</summary>
    public const string City = "city";
    
    /// <summary>The contact's ISO-3166 country code.</summary>
    public const string Country = "country";
    
    /// <summary>The contact's organisation, where the subject is one.</summary>
    public const string Organization = "organization";

    /// <summary>The contact's postal address line.</summary>
    public const string AddressLine = "addressline1";

    /// <summary>The organisation's legal name.</summary>
    public const string OrgName = "org_name";

    /// <summary>The organisation's postal address line.</summary>
    public const string OrgAddressLine = "org_addressline1";

    /// <summary>The organisation's city.</summary>
    public const string OrgCity = "org_city";

    /// <summary>The organisation's ISO-3166 country code.</summary>
    public const string OrgCountry = "org_country";

    /// <summary>The organisation's phone number.</summary>
    public const string OrgPhone = "org_phone";

    /// <summary>The organisation's postal code.</summary>
    public const string OrgPostalCode = "org_postalcode";

    /// <summary>The organisation's administrative division — a Canadian province or an Australian or US state.</summary>
    public const string OrgDivision = "org_division";

    /// <summary>The organisation's region — a Chinese province or a UAE emirate.</summary>
    public const string OrgRegion = "org_region";

    /// <summary>The value that stands for a single server.</summary>
    public const string OneServer = "1";

    /// <summary>The separator a list of names is joined with.</summary>
    public const string NameSeparator = ",";
}
