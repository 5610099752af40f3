/*
 * Runs each panel job of GoGetSslPlugin once: connection test, product listing, order, renewal,
 * find, status, download, reissue and cancel. All run against one fake API and one in-memory store
 * that the constructor hands to a single plugin. Each test scripts answers by path. It checks the
 * result and, where it matters, the form body that was sent or what ended up in the store. Find
 * relies on Order running first in the same test, because the placement record that Order writes
 * is what Find reads.
 */
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Storage;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Tests;

/// <summary>Each job once, through the class the panel loads.</summary>
public sealed class PluginJobTests
{
    private readonly FakeGoGetSsl _api = new();
    private readonly MemoryStore _store = new();
    private readonly GoGetSslPlugin _plugin;

    public PluginJobTests() => _plugin = Given.Plugin(_api, _store);

    [Fact]
    public async Task TestConnection_LogsInAndReadsTheBalance()
    {
        var result = await _plugin.TestConnectionAsync(Given.Server, default);

        Assert.True(result.IsConnected);
        // Login comes before the balance read. The first call's form carries the credentials from
        // Given.Server.
        Assert.Equal(["auth", "account/balance"], _api.Calls.Select(call => call.Path));
        Assert.Contains("user=reseller&pass=s3cret", _api.Calls[0].Form);
    }

    [Fact]
    public async Task ListProducts_PricesTheShortestTermInTheAccountsCurrency()
    {
        // The prices are keyed by term in months and listed out of order, with 24 before 12. The
        // test expects cost 25.00, the 12-month price. It expects terms sorted ascending as [12,
        // 24]. The string values "1" and "10" should read as SAN coverage and a limit of 10. EUR
        // comes from outside this product JSON, which carries no currency.
        _api.Answers["products/ssl"] = """
            {"products":[{"id":72,"product":"Multi","product_type":"domain_validation","san_enabled":"1",
              "wildcard_enabled":0,"san_max":"10","prices":{"24":"40.00","12":"25.00"}}]}
            """;

        var result = await _plugin.ListProductsAsync(Given.Server, default);

        var product = Assert.Single(result.Value!);
        Assert.Equal(("72", CertificateCoverage.San, 10, 25.00m, "EUR"),
            (product.Id, product.Coverage, product.MaxSans, product.Cost!.Value, product.Currency));
        Assert.Equal([12, 24], product.TermsMonths);
    }

    [Fact]
    public async Task Order_PlacesTheOrderAndKeepsItsPlacement()
    {
        _api.Answers["orders/add_ssl_order"] = """{"order_id":501}""";
        _api.Answers["orders/status/501"] = Given.OrderJson(501, "pending");

        var result = await _plugin.OrderAsync(Given.Order(), default);

        Assert.Equal(PanelResultKind.Done, result.Kind);
        Assert.Equal(("501", CertificateStatus.Pending), (result.Value!.OrderId, result.Value.Status));
        var step = result.Value.ValidationSteps[0];
        // The CNAME host and target come from the default order JSON in Given.OrderJson.
        Assert.Equal(("_a.shop.example.com.", "b.dcv.example."), (step.CnameHost, step.CnameTarget));
        var form = _api.Calls.Single(call => call.Path == "orders/add_ssl_order").Form;
        Assert.Contains("product_id=72&period=12", form);
        Assert.Contains("dcv_method=dns&dns_names=www.shop.example.com&admin_firstname=Ada", form);
        // The store holds exactly one record, and it reads Placed once the order has been sent.
        Assert.Contains("\"Placed\"", Assert.Single(_store.Values).Value);
    }

    [Fact]
    public async Task Renew_GoesToTheRenewalPath()
    {
        _api.Answers["orders/add_ssl_renew_order"] = """{"order_id":502}""";
        _api.Answers["orders/status/502"] = Given.OrderJson(502, "pending");

        // A renewal of 400 under svc-2 goes only to add_ssl_renew_order; add_ssl_order is never
        // called.
        var result = await _plugin.OrderAsync(Given.Order("svc-2", renews: "400"), default);

        Assert.Equal("502", result.Value!.OrderId);
        Assert.Equal(0, _api.CountOf("orders/add_ssl_order"));
    }

    [Fact]
    public async Task Find_ReadsTheOrderItsPlacementNames()
    {
        _api.Answers["orders/add_ssl_order"] = """{"order_id":501}""";
        _api.Answers["orders/status/501"] = Given.OrderJson(501, "pending");
        await _plugin.OrderAsync(Given.Order(), default);

        // Find resolves svc-1 through the placement stored by the order above. svc-9 has no
        // placement and answers NotFound.
        var result = await _plugin.FindAsync(new CertificateFindContext(Given.Server, "svc-1"), default);

        Assert.Equal(("501", PanelResultKind.Done), (result.Value!.OrderId, result.Kind));
        Assert.Equal(PanelResultKind.NotFound,
            (await _plugin.FindAsync(new CertificateFindContext(Given.Server, "svc-9"), default)).Kind);
    }

    [Fact]
    public async Task Status_ReadsTheIssuedOrderWithItsExpiry()
    {
        _api.Answers["orders/status/501"] = Given.OrderJson(501, "active", Given.Certificate());

        // An active order with a certificate maps to Issued. NotAfter is read from that
        // certificate, and the validation step reads Completed.
        var result = await _plugin.StatusAsync(Given.Server, Given.Service("501"), default);

        Assert.Equal(CertificateStatus.Issued, result.Value!.Status);
        Assert.NotNull(result.Value.NotAfter);
        Assert.Equal(CertificateValidationStepStatus.Completed, result.Value.ValidationSteps[0].Status);
    }

    [Fact]
    public async Task Download_HandsOverAnIssuedCertificate_AndRefusesAPendingOne()
    {
        var certificate = Given.Certificate();
        _api.Answers["orders/status/501"] = Given.OrderJson(501, "active", certificate);
        _api.Answers["orders/status/502"] = Given.OrderJson(502, "pending");

        var issued = await _plugin.DownloadAsync(Given.Server, Given.Service("501"), default);
        var pending = await _plugin.DownloadAsync(Given.Server, Given.Service("502"), default);

        // The PEM handed over equals the certificate with surrounding whitespace trimmed. A
        // pending order is refused with CertificateNotIssued.
        Assert.Equal(certificate.Trim(), issued.Value!.CertificatePem);
        Assert.Equal(PanelRefusalReason.CertificateNotIssued, pending.Reason);
    }

    [Fact]
    public async Task Reissue_SendsTheNewRequestForAnIssuedOrder()
    {
        _api.Answers["orders/status/501"] = Given.OrderJson(501, "active", Given.Certificate());
        _api.Answers["orders/ssl/reissue/501"] = """{"order_id":501}""";
        var context = new CertificateReissueContext(Given.Server, Given.Service("501"), "shop.example.com", [],
            Given.Csr, new CertificateDcvChoice(CertificateDcvMethod.Http));

        var result = await _plugin.ReissueAsync(context, default);

        Assert.Equal(PanelResultKind.Done, result.Kind);
        // The order id goes in the reissue path. The chosen HTTP validation goes in the form as
        // dcv_method=http.
        Assert.Contains("dcv_method=http", _api.Calls.Single(call => call.Path == "orders/ssl/reissue/501").Form);
    }

    [Fact]
    public async Task Cancel_SendsOnce_ThenAnswersPendingFromItsMark()
    {
        _api.Answers["orders/status/501"] = Given.OrderJson(501, "pending");
        _api.Answers["orders/cancel_ssl_order/"] = """{"success":true}""";
        var context = new CertificateActionContext(Given.Server, Given.Service("501"), "not needed");

        var first = await _plugin.CancelAsync(context, default);
        var second = await _plugin.CancelAsync(context, default);

        // Both calls answer Pending, yet the cancel path is called only once. The second call
        // answers from the cancel mark stored under CancelKey(7, "501").
        Assert.Equal((PanelResultKind.Pending, PanelResultKind.Pending), (first.Kind, second.Kind));
        Assert.Equal(1, _api.CountOf("orders/cancel_ssl_order/"));
        Assert.Contains(GoGetSslPlacementStore.CancelKey(7, "501"), _store.Values.Keys);
    }
}
