using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Logging.Abstractions;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Tests;

/// <summary>Answers as the GoGetSSL API does, one answer a path, and records every call.</summary>
internal sealed class FakeGoGetSsl : HttpMessageHandler
{
    public string ValidKey { get; set; } = "k1";

    public Dictionary<string, string> Answers { get; } = new()
    {
        ["auth"] = """{"key":"k1"}""",
        ["account/balance"] = """{"balance":"10.00","currency":"EUR"}""",
        ["orders/ssl/all"] = """{"orders":[]}""",
    };

    /// <summary>Replaces the answer for every path, for the transport's own cases.</summary>
    public Func<HttpRequestMessage, HttpResponseMessage>? Reply { get; set; }

    public List<(string Path, string Form)> Calls { get; } = [];

    /// <summary>Runs as each call arrives, before it is answered.</summary>
    public Action<string>? OnCall { get; set; }

    public int CountOf(string path) => Calls.Count(call => call.Path == path);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var path = request.RequestUri!.AbsolutePath["/api/".Length..];
        Calls.Add((path, request.Content is null ? "" : WebUtility.UrlDecode(await request.Content.ReadAsStringAsync(ct))));
        OnCall?.Invoke(path);
        if (Reply is not null && path != "auth") return Reply(request);

        var body = path != "auth" && System.Web.HttpUtility.ParseQueryString(request.RequestUri.Query)["auth_key"] != ValidKey
            ? """{"error":true,"message":"Auth key required for this method"}"""
            : Answers.GetValueOrDefault(path, """{"error":true,"message":"Order not found."}""");
        return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body), RequestMessage = request };
    }
}

/// <summary>The panel's store, in memory.</summary>
internal sealed class MemoryStore : IPluginStore
{
    public Dictionary<string, string> Values { get; } = [];

    public Task<string?> GetAsync(string key, CancellationToken ct) => Task.FromResult(Values.GetValueOrDefault(key));

    public Task SetAsync(string key, string value, CancellationToken ct)
    {
        Values[key] = value;
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        Values.Remove(key);
        return Task.CompletedTask;
    }
}

internal static class Given
{
    public static readonly PanelServerConnection Server = new(7, "my.gogetssl.com", null, true, "reseller", "s3cret");

    public static readonly string Csr = new CertificateRequest(
        "CN=shop.example.com", ECDsa.Create(), HashAlgorithmName.SHA256).CreateSigningRequestPem();

    public static readonly Dictionary<string, string> ContactFields = new()
    {
        ["contactFirstName"] = "Ada", ["contactLastName"] = "Lovelace", ["contactTitle"] = "IT",
        ["contactEmail"] = "ada@example.com", ["contactPhone"] = "+44 20 7946 0000",
        ["contactCity"] = "London", ["contactCountry"] = "GB",
    };

    public static CertificateOrderContext Order(string reference = "svc-1", string? renews = null) =>
        new(Server, reference, "72", 12, "shop.example.com", ["www.shop.example.com"], Csr,
            new CertificateDcvChoice(CertificateDcvMethod.Dns), ContactFields, RenewsProvisioningRef: renews);

    public static PanelService Service(string orderId) => new(orderId);

    /// <summary>An order as the status call answers it.</summary>
    public static string OrderJson(long id, string status, string? crt = null, string csr = "") =>
        System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["order_id"] = id, ["status"] = status, ["domain"] = "shop.example.com",
            ["csr_code"] = csr == "" ? Csr : csr, ["dcv_method"] = "dns", ["dcv_status"] = crt is null ? 1 : 2,
            ["approver_method"] = new { dns = new { record = "_a.shop.example.com. CNAME b.dcv.example." } },
            ["crt_code"] = crt ?? "", ["ca_code"] = crt is null ? "" : Certificate(),
        });

    public static string Certificate() =>
        new CertificateRequest("CN=shop.example.com", ECDsa.Create(), HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1))
            .ExportCertificatePem();

    public static GoGetSslPlugin Plugin(FakeGoGetSsl api, IPluginStore? store = null) =>
        new(new HttpClient(api), store ?? new MemoryStore(), TimeProvider.System, NullLogger.Instance);
}
