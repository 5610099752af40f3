// Stands in for the hosting panel's plug-in SDK: the HTTP helper that holds a plug-in's exchanges to a
// deadline, a size and the host it called.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

public sealed class PluginHttpException : Exception
{
    public PluginHttpException(PluginHttpFault fault, string message, Exception? inner = null)
        : base(message, inner)
    {
        Fault = fault;
    }

    public PluginHttpFault Fault { get; }
}

/// <summary>Sends and reads within a deadline taken from the given clock.</summary>
public sealed class PluginHttp
{
    private readonly TimeProvider _time;

    public PluginHttp(TimeProvider time)
    {
        _time = time;
    }

    /// <summary>Sends the message and returns once the answer's headers are in.</summary>
    public Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage message, TimeSpan deadline, CancellationToken ct) =>
        WithinAsync(deadline, ct, token => client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token));

    /// <summary>The answer's body, refused when it is larger than <paramref name="maxBytes"/>.</summary>
    public Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan deadline, CancellationToken ct)
    {
        if (response.Content.Headers.ContentLength > maxBytes)
        {
            throw TooLarge();
        }

        return WithinAsync(deadline, ct, async token =>
        {
            await using var body = await response.Content.ReadAsStreamAsync(token);
            using var read = new MemoryStream();
            var buffer = new byte[81920];
            int count;
            while ((count = await body.ReadAsync(buffer, token)) > 0)
            {
                if (read.Length + count > maxBytes)
                {
                    throw TooLarge();
                }

                read.Write(buffer, 0, count);
            }

            return read.ToArray();
        });
    }

    /// <summary>Refuses an answer whose final request went to another scheme, host or port.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri baseAddress)
    {
        var final = response.RequestMessage?.RequestUri;
        if (final is null
            || Uri.Compare(final, baseAddress, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) != 0)
        {
            throw new PluginHttpException(PluginHttpFault.RelayRejected, "The answer came from another host.");
        }
    }

    private async Task<T> WithinAsync<T>(TimeSpan deadline, CancellationToken ct, Func<CancellationToken, Task<T>> work)
    {
        using var timer = new CancellationTokenSource(deadline, _time);
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct, timer.Token);
        try
        {
            return await work(limit.Token);
        }
        catch (OperationCanceledException exception) when (timer.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.TimedOut, "The answer did not come in time.", exception);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.Unreachable, "The host could not be reached.", exception);
        }
    }

    private static PluginHttpException TooLarge() =>
        new(PluginHttpFault.TooLarge, "The answer is larger than allowed.");
}
