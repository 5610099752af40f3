using Microsoft.Extensions.Logging;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Application;

/// <summary>
/// Runs the certificate operations against GoGetSSL, translating every answer into what the
/// panel is told.
/// </summary>
internal sealed class GoGetSslCertificateOperations
{
    private readonly ILogger _logger;

    private readonly IGoGetSslPlacements _placements;

    /// <summary>
    /// Creates the operations over the given placements, logging into the given logger.
    /// </summary>
    public GoGetSslCertificateOperations(ILogger logger, IGoGetSslPlacements placements)
    {
        _logger = logger;
        _placements = placements;
    }

    /// <summary>
    /// Reads where an ordered certificate has got to.
    /// </summary>
    /// <returns>
    /// The state when GoGetSSL has taken the order on, not found when there is no order to
    /// read or GoGetSSL has no such order, and a refusal for whatever else GoGetSSL answered.
    /// </returns>
    public async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> StatusAsync(
        IGoGetSslApi api, PanelService service, CancellationToken ct)
    {
        if (!GoGetSslOrderIds.IsValid(service.ProvisioningRef))
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound();
        }

        var outcome = await api.GetOrderAsync(service.ProvisioningRef!, ct);

        return !outcome.IsAccepted(out var order)
            ? NotFoundOrRefused<CertificateOrderState>(outcome.Refusal)
            : ValueResult<CertificateOrderState, PanelRefusalReason>.Done(GoGetSslOrderStates.ToState(order));
    }

    /// <summary>
    /// Reads the certificate that was issued against an order.
    /// </summary>
    /// <returns>
    /// The certificate when the order is issued and GoGetSSL sent one, and a refusal otherwise.
    /// </returns>
    public async Task<ValueResult<IssuedCertificate, PanelRefusalReason>> DownloadAsync(
        IGoGetSslApi api, PanelService service, CancellationToken ct)
    {
        if (!GoGetSslOrderIds.IsValid(service.ProvisioningRef))
        {
            return ValueResult<IssuedCertificate, PanelRefusalReason>.NotFound();
        }

        var outcome = await api.GetOrderAsync(service.ProvisioningRef!, ct);

        if (!outcome.IsAccepted(out var order))
        {
            return NotFoundOrRefused<IssuedCertificate>(outcome.Refusal);
        }

        var status = GoGetSslOrderStatuses.ToStatus(order.StatusWord, order.HasCertificate);

        // Only an issued order hands over its certificate, and only when GoGetSSL sent one.
        if (status is CertificateStatus.Issued
            && order.CertificatePem is { } certificate)
        {
            return ValueResult<IssuedCertificate, PanelRefusalReason>.Done(
                GoGetSslCertificates.Read(certificate, order.ChainPem));
        }

        // Only a reissuing order holds a certificate already issued; every other status has none to
        // deliver and is answered as not issued.
        var pending = status is not CertificateStatus.Reissuing;

        return ValueResult<IssuedCertificate, PanelRefusalReason>.Refused(
            pending ? PanelRefusalReason.CertificateNotIssued : PanelRefusalReason.CertificateAlreadyIssued);
    }

    /// <summary>
    /// Asks GoGetSSL to reissue an issued certificate under a new key, a new name list, or both.
    /// </summary>
    /// <remarks>
    /// What was asked is held against GoGetSSL's own rules, the same ones it refuses by, and
    /// turned around when it is not met.
    /// </remarks>
    public async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> ReissueAsync(
        IGoGetSslApi api, CertificateReissueContext context, CancellationToken ct)
    {
        if (!GoGetSslOrderIds.IsValid(context.Service.ProvisioningRef))
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound();
        }

        // The request is checked before any call to GoGetSSL, so a form it would refuse is never
        // sent.
        var rejected = GoGetSslOrderRules.CheckValidation(context.CommonName, context.Sans, context.Dcv);

        if (rejected is not null)
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.Refused(rejected.Value);
        }

        // A CSR with no fingerprint cannot be read, so it is turned away here rather than sent on.
        if (GoGetSslCsr.Fingerprint(context.CsrPem) is null)
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.Refused(
                PanelRefusalReason.CertificateDataInvalid);
        }

        // The null-forgiving operator relies on IsValid having turned away a missing reference.
        var orderId = context.Service.ProvisioningRef!;
        var read = await api.GetOrderAsync(orderId, ct);

        if (!read.IsAccepted(out var order))
        {
            return NotFoundOrRefused<CertificateOrderState>(read.Refusal);
        }

        // Only an issued certificate can be reissued.
        if (GoGetSslOrderStatuses.ToStatus(order.StatusWord, order.HasCertificate)
            != CertificateStatus.Issued)
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.Refused(
                PanelRefusalReason.CertificateNotIssued);
        }

        var form = new GoGetSslReissueForm(
            orderId,
            context.CsrPem,
            GoGetSslDcvMethods.ToWire(context.Dcv.Method),
            GoGetSslOrderRules.PrimaryApprover(context.CommonName, context.Dcv),
            context.Sans,
            GoGetSslOrderRules.AdditionalApprovers(context.Sans, context.Dcv));

        var outcome = await api.ReissueAsync(form, ct);

        if (!outcome.IsAccepted(out var reissuedOrderId))
        {
            // The refusal goes in the log and is passed on to the panel.
            _logger.LogWarning(
                "GoGetSSL refused to reissue order {OrderId}: {Failure}.", orderId, outcome.Refusal);
            return NotFoundOrRefused<CertificateOrderState>(outcome.Refusal);
        }

        _logger.LogInformation("GoGetSSL order {OrderId} reissue started.", reissuedOrderId);

        return ValueResult<CertificateOrderState, PanelRefusalReason>.Done(
            await ReadAfterReissueAsync(api, reissuedOrderId, ct));
    }

    /// <summary>
    /// Reads what the reissued order is made of, falling back to an in-progress state when the
    /// read is not available to take.
    /// </summary>
    /// <remarks>
    /// The reissue has been taken by then and will run either way, so a failure of this read is
    /// not a failure of the operation: the panel asks again once the order has moved on.
    /// </remarks>
    private async Task<CertificateOrderState> ReadAfterReissueAsync(
        IGoGetSslApi api, string orderId, CancellationToken ct)
    {
        try
        {
            // This reads the id GoGetSSL returned for the reissue, which need not equal the id the
            // request was made for.
            var outcome = await api.GetOrderAsync(orderId, ct);

            if (outcome.IsAccepted(out var order))
            {
                return GoGetSslOrderStates.ToState(order);
            }
        }
        catch (GoGetSslApiException exception)
        {
            _logger.LogWarning(
                "GoGetSSL order {OrderId} was reissued but could not be read afterwards: {Kind}.",
                orderId, exception.Kind);
        }

        // The fallback carries the id GoGetSSL returned for the reissue and an empty list, since
        // nothing could be read about it.
        return new CertificateOrderState(orderId, CertificateStatus.InProgress, []);
    }

    /// <summary>
    /// Asks GoGetSSL to withdraw the order behind the certificate.
    /// </summary>
    /// <remarks>
    /// Withdrawing is not instant: GoGetSSL takes it on and carries it out afterwards, and the
    /// panel is answered while the withdrawal is still running. For as long as that is so, the
    /// order reads the same, so the request is remembered and only sent once.
    /// </remarks>
    public async Task<PanelActionResult> CancelAsync(
        IGoGetSslApi api, CertificateActionContext context, CancellationToken ct)
    {
        if (!GoGetSslOrderIds.IsValid(context.Service.ProvisioningRef))
        {
            return PanelActionResult.NotFound();
        }

        var orderId = context.Service.ProvisioningRef!;

        var read = await api.GetOrderAsync(orderId, ct);

        if (!read.IsAccepted(out var order))
        {
            // This keeps the same rule as NotFoundOrRefused, but answers with a panel action
            // result.
            return read.Refusal == GoGetSslFailure.NotFound
                ? PanelActionResult.NotFound()
                : PanelActionResult.Refused(GoGetSslRefusals.ToReason(read.Refusal));
        }

        switch (GoGetSslOrderStatuses.ToStatus(order.StatusWord, order.HasCertificate))
        {
            // An order that is already cancelled or rejected answers as done, so asking to cancel
            // it again is harmless.
            case CertificateStatus.Cancelled or CertificateStatus.Rejected:
                return PanelActionResult.AlreadyDone();

            case CertificateStatus.Issued or CertificateStatus.Reissuing or CertificateStatus.Expired:
                // A certificate that has been issued is not withdrawn here.
                return PanelActionResult.Refused(PanelRefusalReason.CertificateAlreadyIssued);

            case CertificateStatus.Pending:
                var serverId = context.Server.ServerId;
                // The placement is keyed by server and order, so the same order id under another
                // server is tracked apart. While the mark stands, every further call answers
                // pending without contacting GoGetSSL.
                if (await _placements.IsCancelRequestedAsync(serverId, orderId, ct))
                {
                    // The withdrawal is in hand already, so it is not asked for again.
                    return PanelActionResult.Pending();
                }

                var failure = await api.RequestCancelAsync(orderId, context.Reason, ct);

                if (failure is not null)
                {
                    _logger.LogWarning(
                        "GoGetSSL refused to cancel order {OrderId}: {Failure}.", orderId, failure);

                    return failure == GoGetSslFailure.NotFound
                        ? PanelActionResult.NotFound()
                        : PanelActionResult.Refused(GoGetSslRefusals.ToReason(failure.Value));
                }

                // The mark is written only after GoGetSSL has accepted the request, so a refused
                // request is not remembered and a later call sends it again. If this write fails
                // after the request went out, nothing is remembered and a later call sends it a
                // second time.
                await _placements.MarkCancelRequestedAsync(serverId, orderId, ct);

                _logger.LogInformation("GoGetSSL cancel of order {OrderId} requested.", orderId);

                return PanelActionResult.Pending();

            default:
                // An unknown status stops the call with an exception rather than guessing an
                // answer for the panel.
                throw new GoGetSslApiException(
                    GoGetSslApiFailureKind.Unexpected,
                    "the order has a status the plugin does not know");
        }
    }

    /// <summary>
    /// Turns a refusal that says an order is not there into not found; whatever else went wrong
    /// is not that, so it is a refusal for the panel.
    /// </summary>
    private static ValueResult<T, PanelRefusalReason> NotFoundOrRefused<T>(GoGetSslFailure failure)
        where T : class =>
        failure == GoGetSslFailure.NotFound
            ? ValueResult<T, PanelRefusalReason>.NotFound()
            : ValueResult<T, PanelRefusalReason>.Refused(GoGetSslRefusals.ToReason(failure));
}
