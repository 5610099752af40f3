using System.Collections.Generic;
using Hostpanel.Sdk.Plugins.Diagnostics;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>The fields a customer verifies to replace an issued certificate.</summary>
public sealed partial record GoGetSslReissueForm(
    string OrderId,
    [property: SecretMember] string? CsrPem,
    string? DcvMethod,
    [property: SecretMember] string? ApproverEmail,
    IReadOnlyList<string>? AdditionalNames,
    [property: SecretMember] IReadOnlyList<string>? AdditionalApproverEmails);
