// Stands in for the hosting panel: creates the plug-in as a panel would, runs one job a run on a request
// file of the SDK's records, and prints the plug-in's answer.
// Usage: Hostpanel.Panel <test|products|order|find|status|download|reissue|cancel> <request.json>
// GOGETSSL_API_ADDRESS=<ip>:<port> sends the API host's connections to the API stand-in on this machine.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.GoGetSsl;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;

var json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
{
    WriteIndented = true,
    Converters = { new JsonStringEnumConverter() },
};

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: Hostpanel.Panel <test|products|order|find|status|download|reissue|cancel> <request.json>");
    return 2;
}

var handler = new SocketsHttpHandler();
if (Environment.GetEnvironmentVariable("GOGETSSL_API_ADDRESS") is { Length: > 0 } standIn)
{
    var target = IPEndPoint.Parse(standIn);
    handler.ConnectCallback = async (context, ct) =>
    {
        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        try
        {
            await socket.ConnectAsync(
                context.DnsEndPoint.Host == "my.gogetssl.com" ? target : context.DnsEndPoint, ct);
            return new NetworkStream(socket, ownsSocket: true);
        }
        catch
        {
            socket.Dispose();
            throw;
        }
    };
    // The stand-in signs its own certificate.
    handler.SslOptions.RemoteCertificateValidationCallback = (_, _, _, _) => true;
}

using var http = new HttpClient(handler);
using var logging = LoggerFactory.Create(builder => builder.AddConsole(
    console => console.LogToStandardErrorThreshold = LogLevel.Trace));
ICertificatePlugin plugin = new GoGetSslPlugin(
    http, new FileStore("panel-store.json"), TimeProvider.System, logging.CreateLogger("GoGetSsl"));

var request = File.ReadAllText(args[1]);
T Read<T>() => JsonSerializer.Deserialize<T>(request, json) ?? throw new JsonException("The request is empty.");
var ct = CancellationToken.None;
var service = args[0] is "status" or "download" ? Read<ServiceRequest>() : null;

try
{
    object answer = args[0] switch
    {
        "test" => await plugin.TestConnectionAsync(Read<PanelServerConnection>(), ct),
        "products" => await plugin.ListProductsAsync(Read<PanelServerConnection>(), ct),
        "order" => await plugin.OrderAsync(Read<CertificateOrderContext>(), ct),
        "find" => await plugin.FindAsync(Read<CertificateFindContext>(), ct),
        "status" => await plugin.StatusAsync(service!.Server, service.Service, ct),
        "download" => await plugin.DownloadAsync(service!.Server, service.Service, ct),
        "reissue" => await plugin.ReissueAsync(Read<CertificateReissueContext>(), ct),
        "cancel" => await plugin.CancelAsync(Read<CertificateActionContext>(), ct),
        _ => throw new ArgumentException($"Unknown job '{args[0]}'."),
    };
    Console.WriteLine(JsonSerializer.Serialize(answer, answer.GetType(), json));
    return 0;
}
catch (GoGetSslApiException exception)
{
    // The panel reports this as the endpoint being unreachable.
    Console.WriteLine($"Unreachable ({exception.Kind}): {exception.Message}");
    return 1;
}

/// <summary>The server and the service a status or download request names.</summary>
internal sealed record ServiceRequest(PanelServerConnection Server, PanelService Service);

/// <summary>The panel's persistent plug-in store, kept as a JSON file.</summary>
internal sealed class FileStore(string path) : IPluginStore
{
    private readonly Dictionary<string, string> _values = File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? []
        : [];

    public Task<string?> GetAsync(string key, CancellationToken ct) =>
        Task.FromResult(_values.GetValueOrDefault(key));

    public Task SetAsync(string key, string value, CancellationToken ct)
    {
        _values[key] = value;
        return File.WriteAllTextAsync(path, JsonSerializer.Serialize(_values), ct);
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        _values.Remove(key);
        return File.WriteAllTextAsync(path, JsonSerializer.Serialize(_values), ct);
    }
}
