// Stands in for the GoGetSSL reseller API: serves, over HTTPS on a loopback address, the calls the plug-in
// makes, keeps the orders in memory and signs certificates with its own stand-in CA.
// Usage: GoGetSsl.Api <loopback address> <port> <user> <password>
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

if (args.Length != 4 || !IPAddress.TryParse(args[0], out var address) || !IPAddress.IsLoopback(address)
    || !int.TryParse(args[1], out var port))
{
    Console.Error.WriteLine("usage: GoGetSsl.Api <loopback address> <port> <user> <password>");
    return 2;
}

var (user, password) = (args[2], args[3]);

// One key serves the API's TLS and signs the issued certificates.
using var caKey = RSA.Create(2048);
var caRequest = new CertificateRequest("CN=GoGetSSL API stand-in CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
var hostNames = new SubjectAlternativeNameBuilder();
hostNames.AddDnsName("my.gogetssl.com");
hostNames.AddIpAddress(address);
caRequest.CertificateExtensions.Add(hostNames.Build());
using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));

var catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")))!;
var balance = catalogue["balance"]!.GetValue<decimal>();
var keys = new HashSet<string>();
var orders = new SortedDictionary<long, Order>();
var nextId = 100000L;
var gate = new object();

var builder = WebApplication.CreateBuilder();
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(address, port, listen => listen.UseHttps(ca)));
var app = builder.Build();

var api = app.MapGroup("/api");
api.MapPost("/auth", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["user"] != user || form["pass"] != password) return Refuse("Wrong username/password");
    var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    lock (gate) keys.Add(key);
    return Results.Json(new { key });
});

var keyed = api.MapGroup("").AddEndpointFilter(async (context, next) =>
{
    bool known;
    lock (gate) known = keys.Contains(context.HttpContext.Request.Query["auth_key"].ToString());
    return known ? await next(context) : Refuse("Auth key required for this method");
});

keyed.MapGet("/account/balance", () =>
{
    lock (gate) return Results.Json(new { balance = balance.ToString("0.00"), currency = catalogue["currency"]!.GetValue<string>() });
});

keyed.MapGet("/products/ssl", () => Results.Json(new { products = catalogue["products"] }));

keyed.MapPost("/orders/add_ssl_order", async (HttpRequest request) => Place(await request.ReadFormAsync()));
keyed.MapPost("/orders/add_ssl_renew_order", async (HttpRequest request) => Place(await request.ReadFormAsync()));

keyed.MapGet("/orders/status/{id}", (string id) =>
{
    lock (gate) return Find(id) is { } order ? Results.Json(Status(order)) : Refuse("Order not found.");
});

keyed.MapGet("/orders/ssl/all", (int? limit, int? offset) =>
{
    lock (gate)
    {
        var page = orders.Values.Reverse().Skip(offset ?? 0).Take(limit ?? 100)
            .Select(order => new { order_id = order.Id, status = order.Status }).ToList();
        return Results.Json(new { orders = page });
    }
});

keyed.MapPost("/orders/ssl/reissue/{id}", async (string id, HttpRequest request) =>
{
    var (error, checkedRequest) = Validation(await request.ReadFormAsync());
    lock (gate)
    {
        if (Find(id) is not { } order) return Refuse("Order not found.");
        if (order.Status != "active") return Refuse("122");
        if (error is not null) return Refuse(error);
        (order.Csr, order.CommonName, order.DcvMethod, order.Names, order.Approvers) = checkedRequest!.Value;
        (order.Status, order.Validated) = ("reissue", false);
        return Results.Json(new { order_id = order.Id, success = true });
    }
});

keyed.MapPost("/orders/cancel_ssl_order", async (HttpRequest request) =>
{
    // Only order_id is read from this form, unlike GoGetSSL, whose cancel request also takes a
    // reason from the reseller.
    var form = await request.ReadFormAsync();
    lock (gate)
    {
        if (Find(form["order_id"].ToString()) is not { } order) return Refuse("Order not found.");
        if (order.Status != "pending") return Refuse("Only an order that is not issued can be cancelled");
        order.Status = "cancelled";
        return Results.Json(new { success = true });
    }
});

// Whoever runs the stand-in calls this for the approver: every name is validated and the certificate issued.
app.MapPost("/approve/{id}", (string id) =>
{
    lock (gate)
    {
        if (Find(id) is not { } order) return Refuse("Order not found.");
        if (order.Status is not ("pending" or "reissue")) return Refuse("The order is not awaiting validation");
        var request = CertificateRequest.LoadSigningRequestPem(
            order.Csr, HashAlgorithmName.SHA256, CertificateRequestLoadOptions.Default, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        foreach (var name in order.Names.Prepend(order.CommonName)) names.AddDnsName(name);
        request.CertificateExtensions.Add(names.Build());
        var now = DateTimeOffset.UtcNow;
        using var issued = request.Create(ca, now.AddMinutes(-5), now.AddMonths(order.Months), RandomNumberGenerator.GetBytes(16));
        (order.Certificate, order.Validated, order.Status) = (issued.ExportCertificatePem(), true, "active");
        return Results.Json(new { success = true });
    }
});

app.Run();
return 0;

IResult Refuse(string message) => Results.Json(new { error = true, message }, statusCode: StatusCodes.Status400BadRequest);

Order? Find(string id) =>
    long.TryParse(id, out var number) && orders.TryGetValue(number, out var order) ? order : null;

IResult Place(IFormCollection form)
{
    var product = catalogue["products"]!.AsArray()
        .FirstOrDefault(entry => entry!["id"]!.ToString() == form["product_id"].ToString());
    if (product is null) return Refuse("Valid product ID is required");
    if (!int.TryParse(form["period"], out var months) || product["prices"]?[months.ToString()] is not { } price)
        return Refuse("106");
    var (error, checkedRequest) = Validation(form);
    if (error is not null) return Refuse(error);
    var (csr, commonName, method, names, approvers) = checkedRequest!.Value;
    lock (gate)
    {
        balance -= decimal.Parse(price.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        var order = new Order(++nextId, months, csr, commonName, method, names, approvers);
        orders[order.Id] = order;
        return Results.Json(new { order_id = order.Id, success = true });
    }
}

// Reads the CSR, the validation method, the extra names and their approvers shared by an order and a reissue.
(string? Error, (string Csr, string CommonName, string Method, List<string> Names, Dictionary<string, string> Approvers)? Request)
    Validation(IFormCollection form)
{
    var csr = form["csr"].ToString();
    string? commonName;
    try
    {
        commonName = CertificateRequest.LoadSigningRequestPem(
                csr, HashAlgorithmName.SHA256, CertificateRequestLoadOptions.Default, RSASignaturePadding.Pkcs1)
            .SubjectName.EnumerateRelativeDistinguishedNames()
            .FirstOrDefault(part => part.GetSingleElementType().Value == "2.5.4.3")?.GetSingleElementValue();
    }
    catch (CryptographicException)
    {
        commonName = null;
    }

    if (string.IsNullOrEmpty(commonName)) return ("CSR is invalid", null);
    var method = form["dcv_method"].ToString();
    if (method is not ("email" or "http" or "https" or "dns")) return ("Invalid DCV method", null);
    var names = form["dns_names"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    var approvers = new Dictionary<string, string>();
    if (method == "email")
    {
        var extra = form["approver_emails"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (string.IsNullOrEmpty(form["approver_email"]) || extra.Length != names.Count)
            return ("An approver email is required for every name", null);
        approvers[commonName] = form["approver_email"].ToString();
        foreach (var (name, approver) in names.Zip(extra)) approvers[name] = approver;
    }

    return (null, (csr, commonName, method, names, approvers));
}

// The order as the status call answers it, each name with the instructions for its method.
object Status(Order order)
{
    var dcvStatus = order.Validated ? 2 : 1;
    return new
    {
        order_id = order.Id,
        status = order.Status,
        domain = order.CommonName,
        csr_code = order.Csr,
        dcv_method = order.DcvMethod,
        dcv_status = dcvStatus,
        approver_method = Instructions(order, order.CommonName),
        san = order.Names.Select(name => new
        {
            san_name = name,
            validation_method = order.DcvMethod,
            status = dcvStatus,
            validation = Instructions(order, name),
        }),
        crt_code = order.Certificate ?? "",
        ca_code = order.Certificate is null ? "" : ca.ExportCertificatePem(),
    };
}

Dictionary<string, object> Instructions(Order order, string name)
{
    var token = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(order.Csr + "\n" + name)));
    var host = name.TrimStart('*', '.');
    object answer = order.DcvMethod switch
    {
        "email" => order.Approvers.GetValueOrDefault(name, ""),
        "dns" => new { record = $"_{token[..32].ToLowerInvariant()}.{host}. CNAME {token[32..].ToLowerInvariant()}.dcv.stand-in.invalid." },
        _ => new
        {
            link = $"{order.DcvMethod}://{host}/.well-known/pki-validation/{token[..32]}.txt",
            content = token[32..] + "\nstand-in.invalid",
        },
    };
    return new Dictionary<string, object> { [order.DcvMethod] = answer };
}

/// <summary>One order as the stand-in keeps it.</summary>
sealed class Order(long id, int months, string csr, string commonName, string dcvMethod,
    List<string> names, Dictionary<string, string> approvers)
{
    public long Id { get; } = id;
    public int Months { get; } = months;
    public string Csr { get; set; } = csr;
    public string CommonName { get; set; } = commonName;
    public string DcvMethod { get; set; } = dcvMethod;
    public List<string> Names { get; set; } = names;
    public Dictionary<string, string> Approvers { get; set; } = approvers;
    public string Status { get; set; } = "pending";
    public bool Validated { get; set; }
    public string? Certificate { get; set; }
}
