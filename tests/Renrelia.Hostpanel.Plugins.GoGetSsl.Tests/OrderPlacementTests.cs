/*
 * Tests for GoGetSslPlugin.OrderAsync, the path that sends a new or renewal order, most of them
 * after an earlier attempt whose answer was lost. The helper writes a placement reservation into
 * the in-memory store and then builds the plugin on that same store, so the plugin finds the
 * reservation when it starts. Each test scripts the fake API's answers by path. It then checks the
 * result or exception kind and how often an order was sent. xUnit builds a fresh instance for each
 * test, so _api and _store never carry over between tests.
 */
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Storage;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Tests;

/// <summary>An order is sent once: a lost answer is settled from the listing before anything is sent again.</summary>
public sealed class OrderPlacementTests
{
    private readonly FakeGoGetSsl _api = new();
    private readonly MemoryStore _store = new();

    /// <summary>An earlier attempt that reserved its placement and lost the answer, an hour ago unless told.</summary>
    private async Task<GoGetSslPlugin> AfterALostAnswerAsync(string? watermark, string? renewed = null, DateTimeOffset? reservedAt = null)
    {
        // The reservation takes the test CSR's fingerprint, so a retry with Given.Csr matches it.
        // It is dated an hour back by default; the test that dates it now is refused as possibly
        // still sending.
        var placement = GoGetSslPlacement.Reserve(GoGetSslCsr.Fingerprint(Given.Csr)!, "shop.example.com", renewed, watermark,
            reservedAt ?? DateTimeOffset.UtcNow.AddHours(-1));
        // The same keys, 7 and "svc-1", are used by the Given order the tests place, so the retry
        // finds this reservation.
        await new GoGetSslPlacementStore(_store).ReserveAsync(7, "svc-1", placement, default);
        return Given.Plugin(_api, _store);
    }

    [Fact]
    public async Task ALostAnswer_IsSettledFromTheListing_WithoutASecondOrder()
    {
        var plugin = await AfterALostAnswerAsync(watermark: "500");
        // The listing is newest first. With watermark 500, only 502 and 501 are candidates, and
        // the test asserts that 500's status is never read. 502's CSR differs from the order's
        // only in CRLF line endings and is still taken as the match. 501 carries a different CSR
        // and is passed over.
        _api.Answers["orders/ssl/all"] = """{"orders":[{"order_id":502,"status":"pending"},{"order_id":501,"status":"pending"},{"order_id":500,"status":"active"}]}""";
        _api.Answers["orders/status/502"] = Given.OrderJson(502, "pending", csr: Given.Order().CsrPem.Replace("\n", "\r\n"));
        _api.Answers["orders/status/501"] = Given.OrderJson(501, "pending", csr: "-----BEGIN CERTIFICATE REQUEST-----\nAAAA\n-----END CERTIFICATE REQUEST-----");

        var result = await plugin.OrderAsync(Given.Order(), default);

        Assert.Equal((PanelResultKind.AlreadyDone, "502"), (result.Kind, result.Value!.OrderId));
        Assert.Equal(0, _api.CountOf("orders/add_ssl_order"));
        Assert.Equal(0, _api.CountOf("orders/status/500"));
    }

    [Fact]
    public async Task AListingThatCannotProveNothingWasPlaced_LeavesTheAttemptUnsettled()
    {
        var plugin = await AfterALostAnswerAsync(watermark: "1");
        // One hundred orders, 900 down to 801. None reaches watermark 1, so the listing never
        // comes back to the point the reservation was made and cannot show that nothing was
        // placed.
        var full = Enumerable.Range(0, 100).Select(index => $$"""{"order_id":{{900 - index}},"status":"active"}""");
        _api.Answers["orders/ssl/all"] = "{\"orders\":[" + string.Join(",", full) + "]}";
        _api.Answers["orders/status/900"] = Given.OrderJson(900, "active", csr: "-----BEGIN CERTIFICATE REQUEST-----\nAAAA\n-----END CERTIFICATE REQUEST-----");

        var exception = await Assert.ThrowsAsync<GoGetSslApiException>(() => plugin.OrderAsync(Given.Order(), default));

        Assert.Equal(GoGetSslApiFailureKind.Unsettled, exception.Kind);
        Assert.Equal(0, _api.CountOf("orders/add_ssl_order"));
    }

    [Fact]
    public async Task AnAttemptThatMayStillBeSending_IsNotSentAgain()
    {
        // No watermark and a reservation made just now. The earlier attempt may still be in
        // flight, so the plugin throws Unsettled rather than sending.
        var plugin = await AfterALostAnswerAsync(watermark: null, reservedAt: DateTimeOffset.UtcNow);

        var exception = await Assert.ThrowsAsync<GoGetSslApiException>(() => plugin.OrderAsync(Given.Order(), default));

        Assert.Equal(GoGetSslApiFailureKind.Unsettled, exception.Kind);
        Assert.Equal(0, _api.CountOf("orders/add_ssl_order"));
    }

    [Fact]
    public async Task TwoRetriesAtOnce_SendOneOrder()
    {
        var plugin = await AfterALostAnswerAsync(watermark: null);
        _api.Answers["orders/add_ssl_order"] = """{"order_id":501}""";
        _api.Answers["orders/status/501"] = Given.OrderJson(501, "pending");
        Task<ValueResult<CertificateOrderState, PanelRefusalReason>>? other = null;
        var listings = 0;
        // The fake calls this hook before answering each path. The Interlocked.Exchange lets only
        // the first listing read start the second retry; the second retry's own listing read sees
        // 1 and returns.
        _api.OnCall = path =>
        {
            // The other retry runs to its end while this one is still reading the listing.
            if (path != "orders/ssl/all" || Interlocked.Exchange(ref listings, 1) == 1) return;
            other = Task.Run(() => plugin.OrderAsync(Given.Order(), default));
            // Blocks inside the first retry's listing read until the second retry has finished.
            // The first then resumes against a reservation that has since been placed, and throws
            // Unsettled; only one add_ssl_order goes out.
            other.Wait();
        };

        var exception = await Assert.ThrowsAsync<GoGetSslApiException>(() => plugin.OrderAsync(Given.Order(), default));

        Assert.Equal((GoGetSslApiFailureKind.Unsettled, PanelResultKind.Done), (exception.Kind, (await other!).Kind));
        Assert.Equal(1, _api.CountOf("orders/add_ssl_order"));
    }

    [Fact]
    public async Task ARenewalsPredecessor_IsNeverTakenForTheRenewal()
    {
        // The reservation renews order 400, and 400 is the only order in the listing. Taking it as
        // the lost placement would return the old certificate, so the plugin must send the renewal
        // and answer Done with 401.
        var plugin = await AfterALostAnswerAsync(watermark: null, renewed: "400");
        _api.Answers["orders/ssl/all"] = """{"orders":[{"order_id":400,"status":"active"}]}""";
        _api.Answers["orders/status/400"] = Given.OrderJson(400, "active", Given.Certificate());
        _api.Answers["orders/add_ssl_renew_order"] = """{"order_id":401}""";
        _api.Answers["orders/status/401"] = Given.OrderJson(401, "pending");

        var result = await plugin.OrderAsync(Given.Order(renews: "400"), default);

        Assert.Equal((PanelResultKind.Done, "401"), (result.Kind, result.Value!.OrderId));
    }

    [Fact]
    public async Task ARetryWithAnotherCsr_IsRefusedBeforeAnythingIsSent()
    {
        var plugin = await AfterALostAnswerAsync(watermark: null);

        // A certificate PEM given as the CSR is refused with InvalidCsr before the fake records
        // any call.
        var result = await plugin.OrderAsync(Given.Order() with { CsrPem = Given.Certificate() }, default);

        Assert.Equal(PanelRefusalReason.InvalidCsr, result.Reason);
        Assert.Empty(_api.Calls);
    }

    [Fact]
    public async Task ARefusedOrder_DropsItsReservation()
    {
        // The fake answers with an error body. The test expects UnsupportedCertificateType and an
        // empty store, so a refused order leaves no reservation behind.
        _api.Answers["orders/add_ssl_order"] = """{"error":true,"message":"106"}""";
        var plugin = Given.Plugin(_api, _store);

        var result = await plugin.OrderAsync(Given.Order(), default);

        Assert.Equal(PanelRefusalReason.UnsupportedCertificateType, result.Reason);
        Assert.Empty(_store.Values);
    }

    [Fact]
    public async Task AnOrderWithoutAValidContact_IsRefusedBeforeAnythingIsSent()
    {
        var plugin = Given.Plugin(_api, _store);

        // Empty OrderFields: the refusal is BadCredentials and no API call is made.
        var result = await plugin.OrderAsync(Given.Order() with { OrderFields = new Dictionary<string, string>() }, default);

        Assert.Equal(PanelRefusalReason.BadCredentials, result.Reason);
        Assert.Empty(_api.Calls);
    }
}
