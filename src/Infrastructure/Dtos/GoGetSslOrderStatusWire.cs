using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

/// <summary>
/// Body of a <c>parse_success</c> response from <c>ORDER STATUS :: GET</c>.
/// </summary>
/// <remarks>
/// <see cref="OrderId"/>, <see cref="DcvStatus"/>, and
/// <see cref="ApproverMethod"/> are captured as <see cref="JsonElement"/>
/// for normalisation in the caller.
/// </remarks>
internal sealed record GoGetSslOrderStatusWire
{
    /// <summary>Provider-assigned order identifier; stringified by the caller.</summary>
    [JsonPropertyName("order_id")]
    public JsonElement OrderId { get; init; }

    /// <summary>Provider-native lifecycle label (e.g. <c>incomplete</c>, <c>active</c>).</summary>
    [JsonPropertyName("status")]
    public string Status { get; init; }

    /// <summary>Primary certificate Common Name (FQDN).</summary>
    [JsonPropertyName("domain")]
    public string? Domain { get; init; }

    /// <summary>Domain-control-validation status value.</summary>
    [JsonPropertyName("dcv_status")]
    public JsonElement DcvStatus { get; init; }

    /// <summary>Active DCV method label, or <c>null</c> when not yet assigned.</summary>
    [JsonPropertyName("dcv_method")]
    public string? DcvMethod { get; init; }

    /// <summary>Approver method data. Inner shape is provider-specific; not parsed here.</summary>
    [JsonPropertyName("approver_method")]
    public JsonElement ApproverMethod { get; init; }

    /// <summary>PEM CSR submitted with the order.</summary>
    [JsonPropertyName("csr_code")]
    public string? CsrCode { get; init; }

    /// <summary>Issued certificate, PEM. Empty until issuance.</summary>
    [JsonPropertyName("crt_code")]
    public string? CrtCode { get; init; }

    /// <summary>Issuing CA bundle, PEM. Empty until issuance.</summary>
    [JsonPropertyName("ca_code")]
    public string? CaCode { get; init; }

    /// <summary>Additional Subject Alternative Names present on the order.</summary>
    [JsonPropertyName("san")]
    public IReadOnlyList<GoGetSslSanWire>? San { get; init; }

    /// <summary>
    /// Prints only the identifying fields; the PEM bodies and the remaining
    /// members are left out.
    /// </summary>
    public override string ToString() =>
        $"GoGetSslOrderStatusWire {{ OrderId = {OrderId}, Status = {Status} }}";
}
