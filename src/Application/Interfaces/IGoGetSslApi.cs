/*
 * Declares the GoGetSSL calls the operations make, each cancellable. The value-returning calls
 * wrap their answer in a result, while cancel and test return only a failure, which is null when
 * none occurred.
 */
using Hostpanel.Sdk.Plugins.Certificates;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Application.Interfaces;

/// <summary>The GoGetSSL reseller API as the operations call it.</summary>
internal interface IGoGetSslApi
{
    Task<GoGetSslResult<IReadOnlyList<CertificateProduct>>> ListProductsAsync(CancellationToken ct);

    /// <summary>
    /// One call places both a new order and a renewal of the same form, and the flag tells them
    /// apart.
    /// </summary>
    Task<GoGetSslResult<string>> PlaceOrderAsync(GoGetSslOrderForm form, bool renewal, CancellationToken ct);

    Task<GoGetSslResult<GoGetSslOrder>> GetOrderAsync(string orderId, CancellationToken ct);

    Task<GoGetSslResult<GoGetSslOrderPage>> ListRecentOrdersAsync(CancellationToken ct);

    Task<GoGetSslResult<string>> ReissueAsync(GoGetSslReissueForm form, CancellationToken ct);

    Task<GoGetSslFailure?> RequestCancelAsync(string orderId, string reason, CancellationToken ct);

    Task<GoGetSslFailure?> TestAsync(CancellationToken ct);
}
