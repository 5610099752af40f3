using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;

/// <summary>
/// One exchange with GoGetSSL: sends the call, keeps an answer only from the API's address
/// and without a redirect, reads it within the limits and classifies a refusal.
/// </summary>
internal sealed class GoGetSslSender
{
    private const string JsonMediaType = "application/json";
    private readonly HttpClient _client;
    private readonly PluginHttp _http;
    private readonly GoGetSslEndpoint _endpoint;
    private readonly ILogger _logger;
    private readonly GoGetSslLimits _limits;

    public GoGetSslSender(
        HttpClient client,
        GoGetSslEndpoint endpoint,
        ILogger logger,
        GoGetSslLimits limits,
        TimeProvider time)
    {
        _client = client;
        _http = new PluginHttp(time);
        _endpoint = endpoint;
        _logger = logger;
        _limits = limits;
    }

    /// <summary>Sends the operation and reads the answer; a business refusal comes back as the failure code.</summary>
    public async Task<GoGetSslResult<TWire>> SendAsync<TWire>(GoGetSslCall call, CancellationToken ct)
        where TWire : class
    {
        // A refusal comes back as a result, while transport, rate-limit, server and shape failures
        // are thrown as GoGetSslApiException.
        var sent = await ExchangeAsync(call, ct);

        if (!sent.IsAccepted(out var reply))
        {
            return GoGetSslResult<TWire>.Fail(sent.Refusal);
        }

        return GoGetSslResult<TWire>.Accept(Read<TWire>(call, reply));
    }

    /// <summary>Reads the answer the way the platform reads answers; nothing is renamed or dropped.</summary>
    private static TWire Read<TWire>(GoGetSslCall call, GoGetSslReply reply)
        where TWire : class
    {
        try
        {
            var wire = JsonSerializer.Deserialize<TWire>(reply.Text, GoGetSslJson.Options);

            // A body of the JSON literal null deserializes to null, which is treated as an empty
            // answer.
            return wire ?? throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected,
                call.Operation,
                reply.Status,
                "the answer is empty");
        }
        catch (JsonException)
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected,
                call.Operation,
                reply.Status,
                "the answer is not the expected JSON");
        }
    }

    /// <summary>The answer's message, read once it turned out to be a refusal.</summary>
    private static GoGetSslFailure? ReadError(string text)
    {
        // Non-JSON or empty text throws JsonException here, which Classify turns into an
        // Unexpected failure.
        using var document = JsonDocument.Parse(text);
        var root = document.RootElement;

        // An array or bare value is never a refusal; Classify then judges it by status alone.
        if (root.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        var wire = JsonSerializer.Deserialize<GoGetSslErrorWire>(document.RootElement, GoGetSslJson.Options);

        // Only the literal true marks a refusal. A missing field, false, "true" or 1 does not.
        if (wire is null || wire.Error.ValueKind != JsonValueKind.True)
        {
            return null;
        }

        return GoGetSslErrors.Classify(GoGetSslWireValues.Text(wire.Message));
    }

    /// <summary>A failure of the way there, said without the key and without the certificate asked for.</summary>
    private static GoGetSslApiException Translate(
        GoGetSslCall call,
        HttpStatusCode? status,
        PluginHttpException exception)
    {
        // An unlisted fault throws instead of being wrapped, so a new fault kind cannot pass as an
        // API failure.
        return exception.Fault switch
        {
            PluginHttpFault.TooLarge => Unexpected(call, status, "the answer is larger than the plugin reads"),
            PluginHttpFault.RelayRejected => Unexpected(call, status, "the answer did not come from the API's address"),
            PluginHttpFault.TimedOut => new GoGetSslApiException(
                GoGetSslApiFailureKind.TimedOut,
                call.Operation,
                "the API did not answer within the deadline"),
            PluginHttpFault.Unreachable => new GoGetSslApiException(
                GoGetSslApiFailureKind.Unreachable,
                call.Operation,
                "the API could not be reached"),
            _ => throw new InvalidOperationException("Unknown HTTP fault."),
        };
    }

    /// <summary>An answer that does not fit anything the operation lists.</summary>
    private static GoGetSslApiException Unexpected(GoGetSslCall call, HttpStatusCode? status, string problem)
    {
        // Status is null when the failure came before any response existed.
        return status is { } code
            ? new GoGetSslApiException(GoGetSslApiFailureKind.Unexpected, call.Operation, code, problem)
            : new GoGetSslApiException(GoGetSslApiFailureKind.Unexpected, call.Operation, problem);
    }

    /// <summary>Sends the operation and reads the answer — a refusal still comes back to be classified.</summary>
    private async Task<GoGetSslResult<GoGetSslReply>> ExchangeAsync(GoGetSslCall call, CancellationToken ct)
    {
        using var message = BuildMessage(call);
        HttpResponseMessage response;

        try
        {
            response = await _http
                .SendAsync(_client, message, _limits.Deadline, ct);
        }
        catch (PluginHttpException exception)
        {
            // No response exists yet, so the failure carries no status.
            throw Translate(call, null, exception);
        }

        using (response)
        {
            try
            {
                // Checked before the body is read, so a redirected or foreign answer's body is
                // never read.
                RequireApiAnswer(call, response);

                var content = await _http.ReadBoundedAsync(response, _limits.MaxBodyBytes, _limits.Deadline, ct);

                // Invalid UTF-8 bytes become replacement characters rather than failing the read.
                return Classify(call, response.StatusCode, Encoding.UTF8.GetString(content));
            }
            catch (PluginHttpException exception)
            {
                throw Translate(call, response.StatusCode, exception);
            }
        }
    }

    /// <summary>An answer is kept only from the API's address, reached without being redirected.</summary>
    private void RequireApiAnswer(GoGetSslCall call, HttpResponseMessage response)
    {
        // Any 3xx, 300 to 399, is refused here so it is reported as a redirect rather than as a
        // foreign host.
        if (response.StatusCode is >= HttpStatusCode.MultipleChoices and < HttpStatusCode.BadRequest)
        {
            throw Unexpected(call, response.StatusCode, "the API answered with a redirect");
        }

        PluginHttp.EnsureFinalHost(response, _endpoint.BaseAddress);
    }

    /// <summary>Classifies a refusal and reads an answer the way the answer is written.</summary>
    private GoGetSslResult<GoGetSslReply> Classify(GoGetSslCall call, HttpStatusCode status, string text)
    {
        // 429 and 5xx are classified before the body is parsed, so their body is never taken for a
        // refusal.
        if (status == HttpStatusCode.TooManyRequests)
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.RateLimited,
                call.Operation,
                status,
                "rate limited");
        }

        if ((int)status >= 500)
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.ServerError,
                call.Operation,
                status,
                "server error");
        }

        GoGetSslFailure? refused;

        try
        {
            refused = ReadError(text);
        }
        catch (JsonException)
        {
            throw Unexpected(call, status, "the answer is not JSON");
        }

        // The refusal is checked before the 2xx test, so a 4xx or 200 with error true is a
        // business refusal, not Unexpected.
        if (refused is { } failure)
        {
            // Only the classified failure is logged, never the answer text.
            _logger.LogWarning(
                "GoGetSSL {Operation} was refused (HTTP {Status}, {Failure}).",
                call.Operation,
                (int)status,
                failure);

            return GoGetSslResult<GoGetSslReply>.Fail(failure);
        }

        // Any other non-2xx answer, such as 404 without an error body, is Unexpected.
        if ((int)status is < 200 or >= 300)
        {
            throw Unexpected(call, status, "unexpected answer");
        }

        return GoGetSslResult<GoGetSslReply>.Accept(new GoGetSslReply(status, text));
    }

    /// <summary>
    /// Builds the request: the data go into the query, and a form body is added
    /// when the call carries one.
    /// </summary>
    private HttpRequestMessage BuildMessage(GoGetSslCall call)
    {
        var message = new HttpRequestMessage(call.Method, _endpoint.Resolve(call.Path, call.Query));

        message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));

        if (call.Form is { } form)
        {
            // A non-null but empty Form still sends an empty form body.
            message.Content = new FormUrlEncodedContent(form);
        }

        return message;
    }
}
