// Stands in for the hosting panel's plug-in SDK: the certificate records a plug-in reads and answers with,
// and the interface through which the panel calls a certificate plug-in.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;

namespace Hostpanel.Sdk.Plugins.Certificates;

/// <summary>A certificate the provider sells, with the terms it is sold for.</summary>
public sealed record CertificateProduct(
    string Id,
    string Name,
    CertificateValidationLevel ValidationLevel,
    CertificateCoverage Coverage,
    int MaxSans,
    IReadOnlyList<int> TermsMonths)
{
    /// <summary>The price of the shortest term, in <see cref="Currency"/>.</summary>
    public decimal? Cost { get; init; }

    public string? Currency { get; init; }
}

/// <summary>What shows control of one name, and whether it is done.</summary>
public sealed record CertificateValidationStep(
    string Name,
    CertificateDcvMethod? Method,
    CertificateValidationStepStatus Status)
{
    public string? HttpUrl { get; init; }

    public string? HttpContent { get; init; }

    public string? CnameHost { get; init; }

    public string? CnameTarget { get; init; }

    public string? ApproverEmail { get; init; }
}

/// <summary>Where an order stands.</summary>
public sealed record CertificateOrderState(
    string OrderId,
    CertificateStatus Status,
    IReadOnlyList<CertificateValidationStep> ValidationSteps)
{
    public DateTimeOffset? NotAfter { get; init; }
}

/// <summary>An issued certificate and its chain.</summary>
public sealed record IssuedCertificate(
    string CertificatePem,
    string ChainPem,
    string SerialNumber,
    DateTimeOffset NotBefore,
    DateTimeOffset NotAfter);

/// <summary>The customer's organisation, as the order form took it.</summary>
public sealed record CertificateOrganizationContact(
    string OrganizationName,
    string AddressLine,
    string City,
    string CountryCode,
    string Phone,
    string? PostalCode = null,
    string? OrganizationDivision = null,
    string? Region = null,
    string? ContactName = null,
    string? GivenName = null,
    string? FamilyName = null);

/// <summary>How the customer chose to show control of the names, with an approver per name for email.</summary>
public sealed record CertificateDcvChoice(
    CertificateDcvMethod Method,
    IReadOnlyDictionary<string, string>? ApproverEmails = null)
{
    public string? ApproverEmailFor(string name) => ApproverEmails?.GetValueOrDefault(name);
}

/// <summary>An order, or a renewal when <paramref name="RenewsProvisioningRef"/> names the order it renews.</summary>
/// <param name="OrderFields">The order form's own fields, by name.</param>
public sealed record CertificateOrderContext(
    PanelServerConnection Server,
    string ServiceReference,
    string ProductId,
    int TermMonths,
    string CommonName,
    IReadOnlyList<string> Sans,
    string CsrPem,
    CertificateDcvChoice Dcv,
    IReadOnlyDictionary<string, string> OrderFields,
    CertificateOrganizationContact? Organization = null,
    string? RenewsProvisioningRef = null);

/// <summary>Asks for the order placed for a service, when the panel lost the answer.</summary>
public sealed record CertificateFindContext(PanelServerConnection Server, string ServiceReference);

public sealed record CertificateReissueContext(
    PanelServerConnection Server,
    PanelService Service,
    string CommonName,
    IReadOnlyList<string> Sans,
    string CsrPem,
    CertificateDcvChoice Dcv);

public sealed record CertificateActionContext(PanelServerConnection Server, PanelService Service, string Reason);

/// <summary>The calls the panel makes on a plug-in that sells certificates.</summary>
public interface ICertificatePlugin
{
    Task<PanelConnectionTestResult> TestConnectionAsync(PanelServerConnection server, CancellationToken ct);

    Task<ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>> ListProductsAsync(
        PanelServerConnection server, CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> OrderAsync(
        CertificateOrderContext context, CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> FindAsync(
        CertificateFindContext context, CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> StatusAsync(
        PanelServerConnection server, PanelService service, CancellationToken ct);

    Task<ValueResult<IssuedCertificate, PanelRefusalReason>> DownloadAsync(
        PanelServerConnection server, PanelService service, CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> ReissueAsync(
        CertificateReissueContext context, CancellationToken ct);

    Task<PanelActionResult> CancelAsync(CertificateActionContext context, CancellationToken ct);
}
