/*
 * Places certificate orders with the reseller so that a retried request under the same server and
 * service reference does not send a second order. OrderAsync checks the request and then looks in
 * the placement store. A settled placement is only read back. An unsettled one is first searched
 * for in the order listing by RecoverAsync. Only a fresh reservation, or a stale one taken over,
 * reaches PlaceAsync, which records the returned id or drops the reservation on refusal. FindAsync
 * uses the same store and recovery to locate an order without placing one.
 */
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Application;

internal sealed class GoGetSslOrderOperations
{
    private readonly ILogger _logger;
    private readonly IGoGetSslPlacements _placements;
    private readonly TimeProvider _time;
    /// <summary>
    /// Minimum age a reservation must reach before a retry may take it over; a younger reservation
    /// is treated as possibly still sending.
    /// </summary>
    private readonly TimeSpan _sending;

    /// <param name="sending">The longest an attempt can still be sending its order after it reserved.</param>
    public GoGetSslOrderOperations(ILogger logger, IGoGetSslPlacements placements, TimeProvider time, TimeSpan sending)
    {
        _logger = logger;
        _placements = placements;
        _time = time;
        _sending = sending;
    }

    /// <summary>
    /// Returns Refused for bad input, AlreadyDone when an earlier attempt's order is found, and
    /// Done after a new order is placed. It throws an Unsettled GoGetSslApiException when it cannot
    /// tell whether an order was already sent.
    /// </summary>
    public async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> OrderAsync(
        IGoGetSslApi api,
        CertificateOrderContext order,
        GoGetSslContact? contact,
        string? renewedOrderId,
        CancellationToken ct)
    {
        // The DCV check runs only when the product check passes, because ?? stops at the first
        // non-null reason.
        var refused = GoGetSslOrderRules.CheckProduct(order.ProductId, order.TermMonths)
                      ?? GoGetSslOrderRules.CheckValidation(order.CommonName, order.Sans, order.Dcv);
        if (refused is not null) return Refused(refused.Value);

        if (contact is null)
        {
            _logger.LogWarning("GoGetSSL order refused before sending: the contact settings are missing or not valid.");
            return Refused(PanelRefusalReason.BadCredentials);
        }

        // A null fingerprint is refused as InvalidCsr; otherwise it is stored with the placement
        // and compared on every retry.
        var fingerprint = GoGetSslCsr.Fingerprint(order.CsrPem);
        if (fingerprint is null) return Refused(PanelRefusalReason.InvalidCsr);
        var server = order.Server.ServerId;

        // Placements are keyed by server id and service reference.
        var existing = await _placements.FindAsync(server, order.ServiceReference, ct).ConfigureAwait(false);
        // The CSR comparison comes before the Placed check, so even a settled placement is not
        // answered for a request carrying another CSR.
        if (existing is not null && !string.Equals(existing.CsrFingerprint, fingerprint, StringComparison.Ordinal))
        {
            _logger.LogWarning("GoGetSSL order refused: a retry under the same service reference carries a different CSR.");
            return Refused(PanelRefusalReason.InvalidCsr);
        }

        // A settled placement is only read back, so repeating a successful call places nothing
        // new.
        if (existing is { State: GoGetSslPlacementState.Placed, OrderId: { } settled })
            return await AnswerAsync(api, settled, alreadyApplied: true, ct).ConfigureAwait(false);

        GoGetSslPlacement placement;
        if (existing is not null)
        {
            // An earlier attempt was reserved but never completed, so it may have reached the
            // reseller. The listing is searched first, and a new order is sent only when recovery
            // returns null, the attempt can no longer be sending, and this retry took it over.
            var recovered = await RecoverAsync(api, existing, ct).ConfigureAwait(false);
            if (recovered is not null)
            {
                await _placements.SaveAsync(server, order.ServiceReference, existing.Complete(recovered), ct).ConfigureAwait(false);
                _logger.LogInformation("GoGetSSL order {OrderId} recovered after a lost answer.", recovered);
                return await AnswerAsync(api, recovered, alreadyApplied: true, ct).ConfigureAwait(false);
            }

            // Only ReservedAt changes; the fingerprint, names and newest listed id of the first
            // attempt are kept. With a two-minute sending window, a retry 90 seconds after the
            // reservation throws, while one at three minutes goes on to TakeOverAsync, and a false
            // result from it throws as well.
            placement = existing with { ReservedAt = _time.GetUtcNow() };
            if (placement.ReservedAt - existing.ReservedAt < _sending
                || !await _placements.TakeOverAsync(server, order.ServiceReference, existing, placement, ct).ConfigureAwait(false))
                throw new GoGetSslApiException(GoGetSslApiFailureKind.Unsettled, "another attempt to place this order is running");
        }
        else
        {
            // The newest id listed before sending is passed to Reserve; a refused listing refuses
            // the order, since nothing has been sent yet.
            var listed = await api.ListRecentOrdersAsync(ct).ConfigureAwait(false);
            if (!listed.IsAccepted(out var page))
                return Refused(GoGetSslRefusals.ToReason(listed.Refusal));

            placement = GoGetSslPlacement.Reserve(fingerprint, order.CommonName, renewedOrderId, NewestId(page), _time.GetUtcNow());
            // A false result from ReserveAsync throws Unsettled without sending anything.
            if (!await _placements.ReserveAsync(server, order.ServiceReference, placement, ct).ConfigureAwait(false))
                throw new GoGetSslApiException(GoGetSslApiFailureKind.Unsettled, "another attempt to place this order is running");
        }

        // A non-null renewedOrderId marks the order as a renewal.
        return await PlaceAsync(api, order, contact, placement, renewedOrderId is not null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Never places an order. A missing placement, or an unsettled one that recovery cannot match,
    /// is answered NotFound, and a recovered id is saved as settled before it is read.
    /// </summary>
    public async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> FindAsync(
        IGoGetSslApi api,
        CertificateFindContext context,
        CancellationToken ct)
    {
        var existing = await _placements.FindAsync(context.Server.ServerId, context.ServiceReference, ct)
                                       .ConfigureAwait(false);
        if (existing is null) return ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound();

        var orderId = existing.OrderId;
        if (existing.State != GoGetSslPlacementState.Placed || orderId is null)
        {
            orderId = await RecoverAsync(api, existing, ct).ConfigureAwait(false);
            if (orderId is null) return ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound();
            await _placements.SaveAsync(context.Server.ServerId, context.ServiceReference,
                                       existing.Complete(orderId), ct).ConfigureAwait(false);
        }

        // Unlike AnswerAsync, a reseller NotFound here becomes a plain NotFound result instead of
        // an exception.
        var read = await api.GetOrderAsync(orderId, ct).ConfigureAwait(false);
        if (!read.IsAccepted(out var order))
            return read.Refusal == GoGetSslFailure.NotFound
                ? ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound()
                : Refused(GoGetSslRefusals.ToReason(read.Refusal));

        return ValueResult<CertificateOrderState, PanelRefusalReason>.Done(GoGetSslOrderStates.ToState(order));
    }

    private static ValueResult<CertificateOrderState, PanelRefusalReason> Refused(PanelRefusalReason reason)
        => ValueResult<CertificateOrderState, PanelRefusalReason>.Refused(reason);

    /// <summary>
    /// Keeps the newest valid id by GoGetSslOrderIds.IsNewer and skips invalid ids; returns null
    /// for a page with no valid id.
    /// </summary>
    private static string? NewestId(GoGetSslOrderPage page)
    {
        string? newest = null;
        foreach (var summary in page.Orders)
        {
            if (!GoGetSslOrderIds.IsValid(summary.OrderId)) continue;
            if (newest is null || GoGetSslOrderIds.IsNewer(summary.OrderId, newest)) newest = summary.OrderId;
        }

        return newest;
    }

    /// <summary>
    /// True when the page holds every order. It is also true when the page's valid ids run strictly
    /// newest first and include at least one id that placement.MayHaveSent rejects. An empty or
    /// out-of-order page gives false.
    /// </summary>
    private static bool CoversPlacement(GoGetSslOrderPage page, GoGetSslPlacement placement)
    {
        if (page.HoldsEveryOrder) return true;

        var ids = page.Orders.Select(summary => summary.OrderId).Where(GoGetSslOrderIds.IsValid).ToList();
        // Each id must be newer than the one after it; a single pair out of order makes the page
        // unusable as proof.
        for (var index = 1; index < ids.Count; index++)
            if (!GoGetSslOrderIds.IsNewer(ids[index - 1], ids[index])) return false;

        return ids.Any(id => !placement.MayHaveSent(id));
    }

    /// <summary>
    /// Returns the id of a listed order that placement.Matches. It returns null only when
    /// CoversPlacement accepts the page. Every other doubt throws Unsettled, so the caller never
    /// sends a second order on a guess.
    /// </summary>
    private async Task<string?> RecoverAsync(IGoGetSslApi api, GoGetSslPlacement placement, CancellationToken ct)
    {
        var listed = await api.ListRecentOrdersAsync(ct).ConfigureAwait(false);
        if (!listed.IsAccepted(out var page))
            throw new GoGetSslApiException(GoGetSslApiFailureKind.Unsettled,
                "the order listing was refused, so an earlier attempt cannot be settled");

        foreach (var summary in page.Orders)
        {
            // Ids the placement could not have sent are skipped without being read.
            if (!GoGetSslOrderIds.IsValid(summary.OrderId) || !placement.MayHaveSent(summary.OrderId)) continue;

            var read = await api.GetOrderAsync(summary.OrderId, ct).ConfigureAwait(false);
            if (read.IsAccepted(out var order))
            {
                // The id returned is the one read from the order, not the listing's summary.
                if (placement.Matches(order)) return order.OrderId;
                continue;
            }

            // A NotFound read is passed over, but any other refusal leaves that order unknown and
            // throws.
            if (read.Refusal != GoGetSslFailure.NotFound)
                throw new GoGetSslApiException(GoGetSslApiFailureKind.Unsettled,
                    "an order of the listing could not be read, so an earlier attempt cannot be settled");
        }

        if (CoversPlacement(page, placement)) return null;

        _logger.LogError("GoGetSSL order placement cannot be settled: an earlier attempt may have placed an order that is not in the listing. An operator must check the reseller account.");
        throw new GoGetSslApiException(GoGetSslApiFailureKind.Unsettled,
            "an earlier attempt may have placed an order, and the listing cannot prove it did not");
    }

    private async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> PlaceAsync(
        IGoGetSslApi api,
        CertificateOrderContext order,
        GoGetSslContact contact,
        GoGetSslPlacement placement,
        bool renewal,
        CancellationToken ct)
    {
        // Approver emails are filled only for email validation; AdditionalApprovers returns them
        // in the same order as Sans.
        var form = new GoGetSslOrderForm(
            ProductId: order.ProductId,
            PeriodMonths: order.TermMonths,
            CsrPem: order.CsrPem,
            DcvMethod: GoGetSslDcvMethods.ToWire(order.Dcv.Method),
            ApproverEmail: GoGetSslOrderRules.PrimaryApprover(order.CommonName, order.Dcv),
            AdditionalNames: order.Sans,
            AdditionalApproverEmails: GoGetSslOrderRules.AdditionalApprovers(order.Sans, order.Dcv),
            Contact: contact,
            Organization: order.Organization);

        var placed = await api.PlaceOrderAsync(form, renewal, ct).ConfigureAwait(false);
        if (!placed.IsAccepted(out var orderId))
        {
            // Removing the reservation on refusal lets the next call reserve afresh instead of
            // recovering an order the reseller refused.
            await _placements.RemoveAsync(order.Server.ServerId, order.ServiceReference, ct).ConfigureAwait(false);
            _logger.LogWarning("GoGetSSL refused an order: {Failure}.", placed.Refusal);
            return Refused(GoGetSslRefusals.ToReason(placed.Refusal));
        }

        // The id is saved before it is read back, so a failed read still leaves a settled
        // placement for the next call to answer.
        await _placements.SaveAsync(order.Server.ServerId, order.ServiceReference, placement.Complete(orderId), ct)
                        .ConfigureAwait(false);
        _logger.LogInformation("GoGetSSL order {OrderId} placed.", orderId);
        return await AnswerAsync(api, orderId, alreadyApplied: false, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// alreadyApplied chooses AlreadyDone for an order from an earlier attempt and Done for one
    /// placed in this call.
    /// </summary>
    private static async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> AnswerAsync(
        IGoGetSslApi api,
        string orderId,
        bool alreadyApplied,
        CancellationToken ct)
    {
        var read = await api.GetOrderAsync(orderId, ct).ConfigureAwait(false);
        if (!read.IsAccepted(out var order))
        {
            // The id was just placed or recovered, so NotFound here is unexpected and throws
            // instead of becoming a refusal.
            if (read.Refusal == GoGetSslFailure.NotFound)
                throw new GoGetSslApiException(GoGetSslApiFailureKind.Unexpected,
                    "get order status", "the order the plugin placed is not found");

            return Refused(GoGetSslRefusals.ToReason(read.Refusal));
        }

        var state = GoGetSslOrderStates.ToState(order);
        return alreadyApplied
            ? ValueResult<CertificateOrderState, PanelRefusalReason>.AlreadyDone(state)
            : ValueResult<CertificateOrderState, PanelRefusalReason>.Done(state);
    }
}
