using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Diagnostics;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// What sending an order to GoGetSSL carries: the fields the module reads
/// and nothing else.
/// </summary>
/// <param name="ProductId">
/// The GoGetSSL product id.
/// </param>
/// <param name="PeriodMonths">
/// The validity to order.
/// </param>
/// <param name="CsrPem">
/// The PKCS#10 request.
/// </param>
/// <param name="DcvMethod">
/// How the name is validated, by the tag GoGetSSL gave it.
/// </param>
/// <param name="ApproverEmail">
/// The address of the approver.
/// </param>
/// <param name="AdditionalNames">
/// The second and later names, in order.
/// </param>
/// <param name="AdditionalApproverEmails">
/// The matching approver addresses for the names above.
/// </param>
/// <param name="Contact">
/// Whoever GoGetSSL may call about this order.
/// </param>
/// <param name="Organization">
/// The customer's own organisation.
/// </param>
public sealed record GoGetSslOrderForm(
    string ProductId,
    int PeriodMonths,
    [property: SecretMember] string CsrPem,
    string DcvMethod,
    [property: SecretMember] string ApproverEmail,
    IReadOnlyList<string> AdditionalNames,
    [property: SecretMember] IReadOnlyList<string> AdditionalApproverEmails,
    GoGetSslContact Contact,
    CertificateOrganizationContact Organization);
