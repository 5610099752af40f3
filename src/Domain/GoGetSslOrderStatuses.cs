using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// GoGetSSL's status words, and the mapping onto the certificate lifecycle.
/// </summary>
public static class GoGetSslOrderStatuses
{
    /// <summary>
    /// Issued.
    /// </summary>
    public const string Active = "active";

    /// <summary>
    /// Issued and being rekeyed; read as reissuing.
    /// </summary>
    public const string Processing = "processing";

    /// <summary>
    /// A reissue is under way; the old certificate is still the live one
    /// until the new one lands.
    /// </summary>
    public const string Reissue = "reissue";

    /// <summary>
    /// Submitted and awaiting issue; read as
    /// <see cref="CertificateStatus.Pending"/>.
    /// </summary>
    public const string Pending = "pending";
    /// <summary>
    /// Read as Pending. Words are matched exactly and case-sensitively, so any other spelling or
    /// casing throws rather than mapping.
    /// </summary>
    public const string NewOrder = "new_order";
    /// <summary>
    /// Read as Pending, like new_order. IsClosed is false for it.
    /// </summary>
    public const string Unpaid = "unpaid";
    /// <summary>
    /// Read as Pending. need_action joins these rather than Rejected, so such an order stays open.
    /// </summary>
    public const string Incomplete = "incomplete";

    /// <summary>
    /// The submitted data cannot be certified as it stands.
    /// </summary>
    public const string NeedAction = "need_action";
    /// <summary>
    /// These four each map to the lifecycle status of the same name. They are the only words
    /// IsClosed reports as closed, so adding a terminal word means updating both.
    /// </summary>
    public const string Rejected = "rejected";
    public const string Cancelled = "cancelled";
    public const string Expired = "expired";
    public const string Revoked = "revoked";

    /// <summary>
    /// Maps GoGetSSL's status onto the lifecycle. Unknown words are not
    /// coerced: they raise an unexpected API failure.
    /// </summary>
    /// <param name="word">GoGetSSL's word.</param>
    /// <param name="hasCertificate">
    /// Whether GoGetSSL holds the files. <c>active</c> without them is
    /// awaiting issuance.
    /// </param>
    /// <returns>
    /// The status.
    /// </returns>
    public static CertificateStatus ToStatus(string word, bool hasCertificate) => word switch
    {
        // active without the files is awaiting issuance, which is the only
        // way the two read as different.
        Active => hasCertificate ? CertificateStatus.Issued : CertificateStatus.Pending,
        Processing or Reissue => CertificateStatus.Reissuing,
        Unpaid or Incomplete or Pending or NewOrder or NeedAction => CertificateStatus.Pending,
        Rejected => CertificateStatus.Rejected,
        Cancelled => CertificateStatus.Cancelled,
        Expired => CertificateStatus.Expired,
        Revoked => CertificateStatus.Revoked,
        _ => throw new GoGetSslApiException(
            GoGetSslApiFailureKind.Unexpected,
            "the order has a status the plugin does not know"),
    };

    /// <summary>
    /// Withdrawn, refused or dead: there is no certificate to fetch.
    /// </summary>
    public static bool IsClosed(string word) =>
        word is Rejected or Cancelled or Expired or Revoked;
}
