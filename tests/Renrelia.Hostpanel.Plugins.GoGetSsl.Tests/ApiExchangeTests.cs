using System.Net;
using Hostpanel.Sdk.Plugins.Provisioning;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Tests;

/// <summary>The login, the sender and the endpoint that every job's exchange rests on.</summary>
public sealed class ApiExchangeTests
{
    private readonly FakeGoGetSsl _api = new();

    private GoGetSslApiClient Client(GoGetSslSessionCache? sessions = null) =>
        new(new HttpClient(_api), GoGetSslEndpoint.TryCreate(Given.Server)!, sessions ?? new GoGetSslSessionCache(),
            TimeProvider.System, NullLogger.Instance, GoGetSslLimits.Default);

    [Fact]
    public async Task AnExpiredKey_EarnsOneFreshLoginAndOneRetry()
    {
        var plugin = Given.Plugin(_api);
        await plugin.TestConnectionAsync(Given.Server, default);
        (_api.ValidKey, _api.Answers["auth"]) = ("k2", """{"key":"k2"}""");

        var result = await plugin.TestConnectionAsync(Given.Server, default);

        Assert.True(result.IsConnected);
        Assert.Equal(2, _api.CountOf("auth"));
        Assert.Equal(3, _api.CountOf("account/balance"));
    }

    [Fact]
    public async Task AKeyRefusedAgainAfterTheRetry_IsReturnedWithoutAThirdLogin()
    {
        _api.ValidKey = "never";

        var refusal = await Client().TestAsync(default);

        Assert.Equal(GoGetSslFailure.AuthenticationRequired, refusal);
        Assert.Equal((2, 2), (_api.CountOf("auth"), _api.CountOf("account/balance")));
    }

    [Fact]
    public async Task ARefusedLogin_IsAuthenticationFailed()
    {
        _api.Answers["auth"] = """{"error":true,"message":"Wrong username/password"}""";

        Assert.Equal(GoGetSslFailure.AuthenticationFailed, await Client().TestAsync(default));
        Assert.Equal(0, _api.CountOf("account/balance"));
    }

    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, "{}", false, GoGetSslApiFailureKind.RateLimited)]
    [InlineData(HttpStatusCode.BadGateway, """{"error":true,"message":"x"}""", false, GoGetSslApiFailureKind.ServerError)]
    [InlineData(HttpStatusCode.Found, "{}", false, GoGetSslApiFailureKind.Unexpected)]
    [InlineData(HttpStatusCode.OK, """{"currency":"EUR"}""", true, GoGetSslApiFailureKind.Unexpected)]
    [InlineData(HttpStatusCode.OK, "<html>", false, GoGetSslApiFailureKind.Unexpected)]
    [InlineData(HttpStatusCode.NotFound, """{"error":"true"}""", false, GoGetSslApiFailureKind.Unexpected)]
    public async Task TheSender_ThrowsForAnAnswerItCannotTake(
        HttpStatusCode status, string body, bool foreignHost, GoGetSslApiFailureKind kind)
    {
        _api.Reply = request => new HttpResponseMessage(status)
        {
            Content = new StringContent(body),
            RequestMessage = foreignHost ? new HttpRequestMessage(HttpMethod.Get, "https://my.gogetssl.com:8443/api/") : request,
        };

        var exception = await Assert.ThrowsAsync<GoGetSslApiException>(() => Client().TestAsync(default));

        Assert.Equal(kind, exception.Kind);
    }

    [Fact]
    public async Task AnErrorTrueAnswer_IsARefusalEvenUnder4xx()
    {
        _api.Reply = request => new HttpResponseMessage(HttpStatusCode.BadRequest)
        {
            Content = new StringContent("""{"error":true,"message":"CSR is invalid"}"""), RequestMessage = request,
        };

        Assert.Equal(GoGetSslFailure.CsrInvalid, await Client().TestAsync(default));
    }

    [Fact]
    public async Task AnUnreachableHost_IsUnreachable()
    {
        var client = new GoGetSslApiClient(
            new HttpClient(new SocketsHttpHandler { ConnectCallback = (_, _) => throw new HttpRequestException("refused") }),
            GoGetSslEndpoint.TryCreate(Given.Server)!, new GoGetSslSessionCache(), TimeProvider.System,
            NullLogger.Instance, GoGetSslLimits.Default);

        var exception = await Assert.ThrowsAsync<GoGetSslApiException>(() => client.TestAsync(default));

        Assert.Equal(GoGetSslApiFailureKind.Unreachable, exception.Kind);
    }

    [Theory]
    [InlineData("Auth key required for this method", GoGetSslFailure.AuthenticationRequired)]
    [InlineData("Wrong username/password", GoGetSslFailure.AuthenticationFailed)]
    [InlineData("Order not found.", GoGetSslFailure.NotFound)]
    [InlineData("120", GoGetSslFailure.NotFound)]
    [InlineData("106", GoGetSslFailure.ProductUnknown)]
    [InlineData("Valid product ID is required", GoGetSslFailure.ProductUnknown)]
    [InlineData("CSR is invalid", GoGetSslFailure.CsrInvalid)]
    [InlineData("122", GoGetSslFailure.NotReissuable)]
    [InlineData("order not found.", GoGetSslFailure.Other)]
    public void ErrorTexts_AreClassifiedExactly(string message, GoGetSslFailure failure) =>
        Assert.Equal(failure, GoGetSslErrors.Classify(message));

    [Theory]
    [InlineData(false, " MY.GoGetSSL.com ", 443, "s3cret", true)]
    [InlineData(false, "my.gogetssl.com", null, "s3cret", true)]
    [InlineData(true, "my.gogetssl.com", null, "s3cret", false)]
    [InlineData(false, "api.example.com", null, "s3cret", false)]
    [InlineData(false, "my.gogetssl.com", 8443, "s3cret", false)]
    [InlineData(false, "my.gogetssl.com", null, "", false)]
    public void TheEndpoint_TakesOnlyTheApisHostOverSslWithAPassword(
        bool plain, string host, int? port, string password, bool accepted)
    {
        var server = new PanelServerConnection(1, host, port, !plain, "reseller", password);

        Assert.Equal(accepted, GoGetSslEndpoint.TryCreate(server) is not null);
    }
}
