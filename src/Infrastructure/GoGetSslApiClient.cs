/*
 * Wraps a certificate reseller's HTTP API as typed results for the plugin: product listing,
 * placing and renewing orders, reading order status, listing recent orders, reissues, cancel
 * requests and a connectivity test. Each public method builds a GoGetSslCall from a session key
 * and hands it to SendAsync, which takes the key from the shared session cache, logs in when none
 * is cached, and retries once after an authentication failure. Each answer is a GoGetSslResult:
 * IsAccepted yields the wire DTO, which GoGetSslWireMapper turns into domain values, or its
 * Refusal is passed back to the caller. Order and reissue bodies are assembled by OrderFields,
 * AddValidation and AddContact, and any order id is checked before a call is sent.
 */
using System.Globalization;
using System.Net.Http;
using Hostpanel.Sdk.Plugins.Certificates;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;

internal sealed class GoGetSslApiClient : IGoGetSslApi
{
    /// <summary>
    /// Recent orders are read from offset zero only, so ListRecentOrdersAsync always returns the
    /// first page.
    /// </summary>
    private const string FirstPage = "0";
    private readonly GoGetSslSender _sender;
    private readonly GoGetSslEndpoint _endpoint;
    /// <summary>
    /// Session keys are stored per credential id of the endpoint; SendAsync forgets a rejected key
    /// and LoginAsync stores each new one.
    /// </summary>
    private readonly GoGetSslSessionCache _sessions;
    private readonly GoGetSslLimits _limits;

    public GoGetSslApiClient(
        HttpClient http,
        GoGetSslEndpoint endpoint,
        GoGetSslSessionCache sessions,
        TimeProvider time,
        ILogger logger,
        GoGetSslLimits limits)
    {
        _sender = new GoGetSslSender(http, endpoint, logger, limits, time);
        _endpoint = endpoint;
        _sessions = sessions;
        _limits = limits;
    }

    public async Task<GoGetSslResult<IReadOnlyList<CertificateProduct>>> ListProductsAsync(
        CancellationToken ct)
    {
        // The account balance tells the currency in which the products are priced.
        var account = await SendAsync<GoGetSslBalanceWire>(
            key => Get(GoGetSslOperations.ReadBalance, GoGetSslPaths.Balance, key), ct);
        // A failed balance read stops the method before products are requested, because the
        // products cannot be priced without a currency.
        if (!account.IsAccepted(out var balance))
        {
            return GoGetSslResult<IReadOnlyList<CertificateProduct>>.Fail(account.Refusal);
        }

        var list = await SendAsync<GoGetSslProductsWire>(
            key => Get(GoGetSslOperations.ListProducts, GoGetSslPaths.SslProducts, key), ct);
        return list.IsAccepted(out var products)
            ? GoGetSslResult<IReadOnlyList<CertificateProduct>>.Accept(
                GoGetSslWireMapper.ToProducts(products, GoGetSslWireMapper.ToCurrency(balance)))
            : GoGetSslResult<IReadOnlyList<CertificateProduct>>.Fail(list.Refusal);
    }

    public async Task<GoGetSslResult<string>> PlaceOrderAsync(
        GoGetSslOrderForm form, bool renewal, CancellationToken ct)
    {
        // Renewal switches the operation name and the path together, so logs and errors name the
        // same call that was sent.
        var operation = renewal ? GoGetSslOperations.AddRenewOrder : GoGetSslOperations.AddOrder;
        var path = renewal ? GoGetSslPaths.AddRenewOrder : GoGetSslPaths.AddOrder;
        // Fields are built once outside the lambda, so a retry after re-login resends the same
        // body with only the key changed.
        var fields = OrderFields(form);

        var result = await SendAsync<GoGetSslOrderPlacedWire>(
            key => Post(operation, path, key, fields), ct);
        return result.IsAccepted(out var placed)
            ? GoGetSslResult<string>.Accept(GoGetSslWireMapper.ToOrderId(placed, operation))
            : GoGetSslResult<string>.Fail(result.Refusal);
    }

    public async Task<GoGetSslResult<GoGetSslOrder>> GetOrderAsync(string orderId, CancellationToken ct)
    {
        // Throws before any network call or login if the id is not valid.
        RequireOrderId(orderId);
        var result = await SendAsync<GoGetSslOrderStatusWire>(
            key => Get(GoGetSslOperations.GetOrder, GoGetSslPaths.Status(orderId), key), ct);
        return result.IsAccepted(out var wire)
            ? GoGetSslResult<GoGetSslOrder>.Accept(GoGetSslWireMapper.ToOrder(wire, GoGetSslOperations.GetOrder))
            : GoGetSslResult<GoGetSslOrder>.Fail(result.Refusal);
    }

    public async Task<GoGetSslResult<GoGetSslOrderPage>> ListRecentOrdersAsync(CancellationToken ct)
    {
        // Invariant culture keeps the number as plain digits whatever the host's locale; the same
        // page size goes to the mapper with the answer.
        var size = _limits.OrderPageSize.ToString(CultureInfo.InvariantCulture);
        var result = await SendAsync<GoGetSslOrderListWire>(
            key => new GoGetSslCall(
                HttpMethod.Get,
                GoGetSslOperations.ListOrders,
                GoGetSslPaths.AllOrders,
                [Pair(GoGetSslFields.AuthKey, key), Pair(GoGetSslFields.Limit, size), Pair(GoGetSslFields.Offset, FirstPage)]), ct);
        return result.IsAccepted(out var wire)
            ? GoGetSslResult<GoGetSslOrderPage>.Accept(
                GoGetSslWireMapper.ToOrderPage(wire, _limits.OrderPageSize))
            : GoGetSslResult<GoGetSslOrderPage>.Fail(result.Refusal);
    }

    public async Task<GoGetSslResult<string>> ReissueAsync(
        GoGetSslReissueForm form, CancellationToken ct)
    {
        RequireOrderId(form.OrderId);
        var fields = new List<KeyValuePair<string, string>>
        {
            Pair(GoGetSslFields.Csr, form.CsrPem),
            Pair(GoGetSslFields.DcvMethod, form.DcvMethod),
        };
        // May throw ArgumentException before anything is sent if additional approvers do not match
        // the additional names.
        AddValidation(fields, form.ApproverEmail, form.AdditionalNames, form.AdditionalApproverEmails);

        var result = await SendAsync<GoGetSslOrderPlacedWire>(
            key => Post(GoGetSslOperations.Reissue, GoGetSslPaths.Reissue(form.OrderId), key, fields), ct);
        return result.IsAccepted(out var wire)
            ? GoGetSslResult<string>.Accept(GoGetSslWireMapper.ToOrderId(wire, GoGetSslOperations.Reissue))
            : GoGetSslResult<string>.Fail(result.Refusal);
    }

    public async Task<GoGetSslFailure?> RequestCancelAsync(
        string orderId, string reason, CancellationToken ct)
    {
        RequireOrderId(orderId);
        // Cancel sends the order id in the form body, not in the path as GetOrderAsync and
        // ReissueAsync do.
        IReadOnlyList<KeyValuePair<string, string>> fields =
        [
            Pair(GoGetSslFields.OrderId, orderId),
            Pair(GoGetSslFields.Reason, reason),
        ];
        var result = await SendAsync<GoGetSslActionWire>(
            key => Post(GoGetSslOperations.Cancel, GoGetSslPaths.Cancel, key, fields), ct);
        if (!result.IsAccepted(out var wire))
        {
            return result.Refusal;
        }

        // An accepted answer is not enough here: without a true success flag the method throws
        // instead of returning a refusal.
        if (!GoGetSslWireValues.Flag(wire.Success))
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected, GoGetSslOperations.Cancel, "the answer does not confirm the request");
        }

        // Null means the cancel request was accepted and confirmed.
        return null;
    }

    public async Task<GoGetSslFailure?> TestAsync(CancellationToken ct)
    {
        // Uses the same balance read as ListProductsAsync, including login and retry, but discards
        // the balance and keeps only the failure.
        var result = await SendAsync<GoGetSslBalanceWire>(
            key => Get(GoGetSslOperations.ReadBalance, GoGetSslPaths.Balance, key), ct);
        return result.Failure;
    }

    private static KeyValuePair<string, string> Pair(string name, string value) => new(name, value);

    /// <summary>
    /// The auth key is the only parameter, placed in the same argument as in Post and kept apart
    /// from any form fields.
    /// </summary>
    private static GoGetSslCall Get(
        string operation, string path, string key)
        => new(HttpMethod.Get, operation, path, [Pair(GoGetSslFields.AuthKey, key)]);

    private static GoGetSslCall Post(
        string operation, string path, string key,
        IReadOnlyList<KeyValuePair<string, string>> fields)
        => new(HttpMethod.Post, operation, path, [Pair(GoGetSslFields.AuthKey, key)], fields);

    private static void RequireOrderId(string orderId)
    {
        if (!GoGetSslOrderIds.IsValid(orderId))
        {
            throw new ArgumentException("The order id is not valid.", nameof(orderId));
        }
    }

    private static List<KeyValuePair<string, string>> OrderFields(GoGetSslOrderForm form)
    {
        // The server count is fixed to one server for every order.
        var fields = new List<KeyValuePair<string, string>>
        {
            Pair(GoGetSslFields.ProductId, form.ProductId),
            Pair(GoGetSslFields.Period, form.PeriodMonths.ToString(CultureInfo.InvariantCulture)),
            Pair(GoGetSslFields.Csr, form.CsrPem),
            Pair(GoGetSslFields.ServerCount, GoGetSslFields.OneServer),
            Pair(GoGetSslFields.DcvMethod, form.DcvMethod),
        };
        AddValidation(fields, form.ApproverEmail, form.AdditionalNames, form.AdditionalApproverEmails);
        // Admin and technical contacts receive identical values and differ only in their field
        // prefix.
        AddContact(fields, GoGetSslFields.AdminPrefix, form.Contact, form.Organization);
        AddContact(fields, GoGetSslFields.TechPrefix, form.Contact, form.Organization);

        // Organization-validated certificates carry the organization on their
        // own fields.
        var organization = form.Organization;
        if (organization is not null)
        {
            fields.Add(Pair(GoGetSslFields.OrgName, organization.OrganizationName));
            fields.Add(Pair(GoGetSslFields.OrgAddressLine, organization.AddressLine));
            fields.Add(Pair(GoGetSslFields.OrgCity, organization.City));
            fields.Add(Pair(GoGetSslFields.OrgCountry, organization.CountryCode));
            fields.Add(Pair(GoGetSslFields.OrgPhone, organization.Phone));
            // Optional organization fields are added only when present; a division is trimmed and
            // omitted when blank.
            if (organization.PostalCode is { } postalCode)
            {
                fields.Add(Pair(GoGetSslFields.OrgPostalCode, postalCode));
            }

            if (!string.IsNullOrWhiteSpace(organization.OrganizationDivision))
            {
                fields.Add(Pair(GoGetSslFields.OrgDivision, organization.OrganizationDivision.Trim()));
            }

            if (organization.Region is { } region)
            {
                fields.Add(Pair(GoGetSslFields.OrgRegion, region));
            }
        }

        return fields;
    }

    /// <summary>
    /// Adds the domain validation fields shared by new orders and reissues.
    /// </summary>
    private static void AddValidation(
        List<KeyValuePair<string, string>> fields,
        string? approverEmail,
        IReadOnlyList<string> additionalNames,
        IReadOnlyList<string> additionalApprovers)
    {
        // Additional approvers, when given, pair one to one with the
        // additional names.
        if (additionalApprovers.Count > 0 && additionalApprovers.Count != additionalNames.Count)
        {
            throw new ArgumentException(
                "The approver addresses must be one per additional name.", nameof(additionalApprovers));
        }

        if (approverEmail is { } approver)
        {
            fields.Add(Pair(GoGetSslFields.ApproverEmail, approver));
        }

        // Names are sent as one joined field; two names give a single value with the separator
        // between them, and an empty list adds nothing.
        if (additionalNames.Count > 0)
        {
            fields.Add(Pair(GoGetSslFields.DnsNames, string.Join(GoGetSslFields.NameSeparator, additionalNames)));
        }

        if (additionalApprovers.Count > 0)
        {
            fields.Add(Pair(GoGetSslFields.ApproverEmails, string.Join(GoGetSslFields.NameSeparator, additionalApprovers)));
        }
    }

    private static void AddContact(
        List<KeyValuePair<string, string>> fields, string prefix,
        GoGetSslContact contact, CertificateOrganizationContact? organization)
    {
        // Names taken from the organization, when it yields them, take
        // precedence over the contact's own.
        var organizationNames = organization is null
            ? null
            : GoGetSslContactNames.TryFrom(organization);

        // Each name falls back to the contact separately, so a null first name from the
        // organization still uses the contact's first name.
        fields.Add(Pair(prefix + GoGetSslFields.FirstName, organizationNames?.FirstName ?? contact.FirstName));
        fields.Add(Pair(prefix + GoGetSslFields.LastName, organizationNames?.LastName ?? contact.LastName));
        fields.Add(Pair(prefix + GoGetSslFields.Phone, contact.Phone));
        fields.Add(Pair(prefix + GoGetSslFields.Title, contact.Title));
        fields.Add(Pair(prefix + GoGetSslFields.Email, contact.Email));
        fields.Add(Pair(prefix + GoGetSslFields.City, contact.City));
        fields.Add(Pair(prefix + GoGetSslFields.Country, contact.CountryCode));
        // Organization name and address line appear on contacts only for organization orders.
        if (organization is not null)
        {
            fields.Add(Pair(prefix + GoGetSslFields.Organization, organization.OrganizationName));
            fields.Add(Pair(prefix + GoGetSslFields.AddressLine, organization.AddressLine));
        }
    }

    /// <summary>
    /// Sends a call under a live key. The service may expire a session long
    /// before it is used again, so an authentication failure earns one
    /// forgetting of the session and a single retry under a fresh one.
    /// </summary>
    private async Task<GoGetSslResult<TWire>> SendAsync<TWire>(
        Func<string, GoGetSslCall> build, CancellationToken ct)
        where TWire : class
    {
        // A cached key is used as is; it is checked only by the service's answer to the real call.
        var key = _sessions.Find(_endpoint.CredentialId);
        if (key is null)
        {
            var login = await LoginAsync(ct);
            if (!login.IsAccepted(out var fresh))
            {
                return GoGetSslResult<TWire>.Fail(login.Refusal);
            }

            key = fresh;
        }

        var first = await _sender.SendAsync<TWire>(build(key), ct);
        // Success and every failure other than AuthenticationRequired are returned unchanged, so
        // only that one case triggers a retry.
        if (first.Failure != GoGetSslFailure.AuthenticationRequired)
        {
            return first;
        }

        // The rejected key is passed along with the credential id when forgetting the session.
        _sessions.Forget(_endpoint.CredentialId, key);
        var again = await LoginAsync(ct);
        // The second answer is returned whatever it is, even another AuthenticationRequired, so a
        // call makes at most two attempts and two logins.
        return again.IsAccepted(out var renewed)
            ? await _sender.SendAsync<TWire>(build(renewed), ct)
            : GoGetSslResult<TWire>.Fail(again.Refusal);
    }

    private async Task<GoGetSslResult<string>> LoginAsync(CancellationToken ct)
    {
        // The login call carries no auth parameter; its credentials come only from the endpoint's
        // login form.
        var call = new GoGetSslCall(
            HttpMethod.Post, GoGetSslOperations.Login, GoGetSslPaths.Auth, Array.Empty<KeyValuePair<string, string>>(),
            _endpoint.LoginForm());
        var result = await _sender.SendAsync<GoGetSslAuthWire>(call, ct);
        if (!result.IsAccepted(out var wire))
        {
            // Any refusal from the login answer becomes AuthenticationFailed, so the sender's own
            // failure kind is not passed on.
            return GoGetSslResult<string>.Fail(GoGetSslFailure.AuthenticationFailed);
        }

        // A blank key or one with control characters throws rather than being cached and reused on
        // later calls.
        if (string.IsNullOrWhiteSpace(wire.Key) || wire.Key.Any(char.IsControl))
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected, GoGetSslOperations.Login, "the answer holds no auth key");
        }

        // The key is cached before it is returned, so later calls on the same credential skip
        // login until the service rejects it.
        _sessions.Keep(_endpoint.CredentialId, wire.Key);
        return GoGetSslResult<string>.Accept(wire.Key);
    }
}
