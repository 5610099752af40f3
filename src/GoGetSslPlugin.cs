/*
 * Adapts the panel's certificate calls to GoGetSSL. Each call first turns its server connection
 * into an API client through Api; when that gives null, it answers with a bad-credentials refusal,
 * or a failed authentication for a test, and sends nothing. A client is built anew on every call,
 * but all of them share one session cache and the HTTP client, clock and logger passed in.
 * Catalogue calls go to static operations that need only the client. Ordering and finding go to
 * the order operations, and status, download, reissue and cancel go to the certificate operations,
 * both built once over the same placement store.
 */
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Application;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Storage;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl;

/// <summary>
/// The class the panel loads. Each call reads the server connection it was given and runs the
/// operation against GoGetSSL under it; a <see cref="Domain.Exceptions.GoGetSslApiException"/> is
/// left to the panel.
/// </summary>
public sealed class GoGetSslPlugin : ICertificatePlugin
{
    private readonly HttpClient _http;
    private readonly TimeProvider _time;
    private readonly ILogger _logger;
    /// <summary>
    /// One cache lasts for the plug-in's lifetime and is handed to every client Api builds, so what
    /// it holds outlives any single call.
    /// </summary>
    private readonly GoGetSslSessionCache _sessions = new();
    private readonly GoGetSslCertificateOperations _certificates;
    private readonly GoGetSslOrderOperations _orders;

    /// <summary>
    /// The store-backed parts are built once here. The API client is not, because its endpoint
    /// comes from each call's own server connection.
    /// </summary>
    public GoGetSslPlugin(HttpClient http, IPluginStore store, TimeProvider time, ILogger logger)
    {
        _http = http;
        _time = time;
        _logger = logger;
        // Both operation objects get this one instance, so they work over the same placement
        // records and cancel marks.
        var placements = new GoGetSslPlacementStore(store);
        _certificates = new GoGetSslCertificateOperations(logger, placements);
        // An order attempt is a login and the order, each sent again once after a refused key, and
        // each exchange may take a deadline to answer and another to read.
        _orders = new GoGetSslOrderOperations(logger, placements, time, GoGetSslLimits.Default.Deadline * 8);
    }

    /// <summary>
    /// A test result carries no refusal reason, so a connection with no GoGetSSL endpoint is
    /// reported as failed authentication instead.
    /// </summary>
    public Task<PanelConnectionTestResult> TestConnectionAsync(PanelServerConnection server, CancellationToken ct) =>
        Api(server) is { } api
            ? GoGetSslCatalogOperations.TestAsync(api, ct)
            : Task.FromResult(PanelConnectionTestResult.Failed(PanelConnectionOutcome.AuthenticationFailed));

    public Task<ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>> ListProductsAsync(
        PanelServerConnection server, CancellationToken ct) =>
        Api(server) is { } api
            ? GoGetSslCatalogOperations.ListProductsAsync(api, ct)
            : BadCredentials<IReadOnlyList<CertificateProduct>>();

    /// <summary>Orders a certificate, or renews the order the context names.</summary>
    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> OrderAsync(
        CertificateOrderContext context, CancellationToken ct) =>
        Api(context.Server) is { } api
            ? _orders.OrderAsync(
                api,
                context,
                GoGetSslContact.TryCreate(name => context.OrderFields.GetValueOrDefault(name)),
                context.RenewsProvisioningRef,
                ct)
            : BadCredentials<CertificateOrderState>();

    /// <summary>
    /// Finding by service reference goes to the order operations, the same object that places
    /// orders, not to the certificate operations.
    /// </summary>
    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> FindAsync(
        CertificateFindContext context, CancellationToken ct) =>
        Api(context.Server) is { } api ? _orders.FindAsync(api, context, ct) : BadCredentials<CertificateOrderState>();

    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> StatusAsync(
        PanelServerConnection server, PanelService service, CancellationToken ct) =>
        Api(server) is { } api ? _certificates.StatusAsync(api, service, ct) : BadCredentials<CertificateOrderState>();

    public Task<ValueResult<IssuedCertificate, PanelRefusalReason>> DownloadAsync(
        PanelServerConnection server, PanelService service, CancellationToken ct) =>
        Api(server) is { } api ? _certificates.DownloadAsync(api, service, ct) : BadCredentials<IssuedCertificate>();

    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> ReissueAsync(
        CertificateReissueContext context, CancellationToken ct) =>
        Api(context.Server) is { } api
            ? _certificates.ReissueAsync(api, context, ct)
            : BadCredentials<CertificateOrderState>();

    /// <summary>
    /// Cancel answers with an action result rather than a value, so the no-endpoint case is a plain
    /// refusal for bad credentials.
    /// </summary>
    public Task<PanelActionResult> CancelAsync(CertificateActionContext context, CancellationToken ct) =>
        Api(context.Server) is { } api
            ? _certificates.CancelAsync(api, context, ct)
            : Task.FromResult(PanelActionResult.Refused(PanelRefusalReason.BadCredentials));

    /// <summary>The API under the server's credentials, or null when the connection is not GoGetSSL's.</summary>
    private IGoGetSslApi? Api(PanelServerConnection server) =>
        GoGetSslEndpoint.TryCreate(server) is { } endpoint
            ? new GoGetSslApiClient(_http, endpoint, _sessions, _time, _logger, GoGetSslLimits.Default)
            : null;

    /// <summary>
    /// Every value-returning call uses this when Api gives null. It returns an already completed
    /// task, so no request is made.
    /// </summary>
    private static Task<ValueResult<T, PanelRefusalReason>> BadCredentials<T>()
        where T : class =>
        Task.FromResult(ValueResult<T, PanelRefusalReason>.Refused(PanelRefusalReason.BadCredentials));
}
