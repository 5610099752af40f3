/*
 * Turns the GoGetSSL client's answers into the panel's result types. Product listing passes an
 * accepted list through as Done and maps any refusal to a panel reason. The connection probe
 * catches the client's exception and folds it, and every refusal, into a Failed outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Application;

internal static class GoGetSslCatalogOperations
{
    public static async Task<ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>> ListProductsAsync(
        IGoGetSslApi api,
        CancellationToken ct)
    {
        var listed = await api.ListProductsAsync(ct);

        // IsAccepted is also false when no failure is set but the value is null; Refusal then
        // falls back to Other before it is mapped.
        return listed.IsAccepted(out var products)
            ? ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>.Done(products)
            : ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>.Refused(
                GoGetSslRefusals.ToReason(listed.Refusal));
    }

    /// <summary>The refusal-as-value contract: a failed probe is <c>Failed</c>, never an exception.</summary>
    public static async Task<PanelConnectionTestResult> TestAsync(IGoGetSslApi api, CancellationToken ct)
    {
        GoGetSslFailure? refusal;

        try
        {
            // A null return means the probe was accepted; a non-null value is the refusal.
            refusal = await api.TestAsync(ct);
        }
        catch (GoGetSslApiException)
        {
            // A broken line or an unreadable answer counts as Unreachable, not as bad credentials.
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unreachable);
        }

        // Only authentication and inactive-account refusals read as AuthenticationFailed; any
        // other refusal reports Unreachable.
        return refusal switch
        {
            GoGetSslFailure.AuthenticationFailed or GoGetSslFailure.AccountInactive
                => PanelConnectionTestResult.Failed(PanelConnectionOutcome.AuthenticationFailed),

            null => PanelConnectionTestResult.Connected(),

            _ => PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unreachable),
        };
    }
}
