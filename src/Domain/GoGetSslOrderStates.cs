using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// Builds the shared state read off a GoGetSSL order. The one place that
/// joins status, validation steps and expiry.
/// </summary>
public static class GoGetSslOrderStates
{
    /// <summary>
    /// The order as the shared operations read it.
    /// </summary>
    /// <param name="order">
    /// The order.
    /// </param>
    /// <returns>
    /// The state.
    /// </returns>
    public static CertificateOrderState ToState(GoGetSslOrder order)
    {
        ArgumentNullException.ThrowIfNull(order);

        // HasCertificate is passed so that an active order without files reads as Pending.
        var status = GoGetSslOrderStatuses.ToStatus(order.StatusWord, order.HasCertificate);

        // Expiry is read only when the order is Issued. Any other status, reissuing included,
        // leaves NotAfter null even when a PEM is present.
        return new CertificateOrderState(order.OrderId, status, order.ValidationSteps)
        {
            NotAfter = status == CertificateStatus.Issued
                && order.CertificatePem is { } pem
                    ? GoGetSslCertificates.TryReadNotAfter(pem)
                    : null,
        };
    }
}
