using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;

/// <summary>
/// Converts the vendor's answer shapes into the plugin's own values. A product offers
/// one price point per period it is sold for, and each domain of an order carries
/// its own validation step.
/// </summary>
internal static class GoGetSslWireMapper
{
    /// <summary>
    /// Exactly three upper-case ASCII letters, so "usd" or "US" yields no currency.
    /// </summary>
    private static readonly Regex CurrencyPattern = new(
        @"^[A-Z]{3}$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private const string LinkMember = "link";

    private const string ContentMember = "content";

    private const string RecordMember = "record";

    // The validation status number a domain reports once it has passed.
    private const int Validated = 2;

    /// <summary>
    /// Maps the catalogue in the vendor's order. A product id that occurs twice keeps
    /// its first entry, and a product with no price point is left out.
    /// </summary>
    public static IReadOnlyList<CertificateProduct> ToProducts(
        GoGetSslProductsWire wire,
        string? currency)
    {
        var products = new List<CertificateProduct>();
        var taken = new HashSet<string>(StringComparer.Ordinal);

        // A catalogue with no products member maps to an empty list.
        foreach (var product in wire.Products ?? [])
        {
            var mapped = ToProduct(product, currency);
            // The id is claimed only after the entry maps, so a first copy that is dropped does
            // not block a later, valid copy with the same id. Ids are compared case-sensitively.
            if (mapped is not null && taken.Add(mapped.Id))
            {
                products.Add(mapped);
            }
        }

        return products;
    }

    /// <summary>The bill's currency, or null when the wire answer names none.</summary>
    public static string? ToCurrency(GoGetSslBalanceWire wire)
    {
        var currency = wire.Currency;
        return currency is not null && CurrencyPattern.IsMatch(currency)
            ? currency
            : null;
    }

    public static string ToOrderId(GoGetSslOrderPlacedWire wire, string operation)
    {
        var id = GoGetSslWireValues.Text(wire.OrderId);
        if (!GoGetSslOrderIds.IsValid(id) || id is null)
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected,
                operation,
                "the answer holds no order id");
        }

        return id;
    }

    public static GoGetSslOrder ToOrder(GoGetSslOrderStatusWire wire, string operation)
    {
        var id = GoGetSslWireValues.Text(wire.OrderId);
        if (!GoGetSslOrderIds.IsValid(id) || id is null)
        {
            throw new GoGetSslApiException(
                GoGetSslApiFailureKind.Unexpected,
                operation,
                "the answer holds no order id");
        }

        // A blank domain gives null and no step of its own. A named one is trimmed and
        // lower-cased, so " Example.COM " becomes "example.com".
        var domain = string.IsNullOrWhiteSpace(wire.Domain) ? null : wire.Domain.Trim().ToLowerInvariant();

        // The main domain's step comes first, then the SAN steps in the order the answer lists
        // them.
        var steps = new List<CertificateValidationStep>();
        if (domain is not null)
        {
            steps.Add(Step(
                domain,
                wire.DcvMethod,
                GoGetSslWireValues.Count(wire.DcvStatus) == Validated,
                wire.ApproverMethod));
        }

        foreach (var san in wire.San ?? [])
        {
            if (!string.IsNullOrWhiteSpace(san.SanName))
            {
                steps.Add(Step(
                    san.SanName.Trim().ToLowerInvariant(),
                    san.ValidationMethod,
                    GoGetSslWireValues.Count(san.Status) == Validated,
                    san.Validation));
            }
        }

        return new GoGetSslOrder(
            id,
            wire.Status,
            domain,
            GoGetSslCsr.Fingerprint(wire.CsrCode),
            string.IsNullOrWhiteSpace(wire.CrtCode) ? null : wire.CrtCode,
            string.IsNullOrWhiteSpace(wire.CaCode) ? null : wire.CaCode,
            steps);
    }

    // A page holding fewer rows than the size asked for is the last one.
    public static GoGetSslOrderPage ToOrderPage(GoGetSslOrderListWire wire, int pageSize)
    {
        // An entry with no readable id still keeps its row, with an empty id.
        var orders = (wire.Orders ?? []).Select(item => new GoGetSslOrderSummary(
            GoGetSslWireValues.Text(item.OrderId) ?? string.Empty,
            item.Status)).ToList();

        // Paging stops on a short page. With a size of 50, 49 rows end it, but exactly 50 rows ask
        // for one more page, which may come back empty.
        return new GoGetSslOrderPage(orders, orders.Count < pageSize);
    }

    // An entry with no id, no name, no resolvable validation level or no price stays out of the list.
    private static CertificateProduct? ToProduct(GoGetSslProductWire wire, string? currency)
    {
        var id = GoGetSslWireValues.Text(wire.Id);
        var level = GoGetSslValidationLevels.FromWire(wire.ProductType);
        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(wire.Product) || level is null)
        {
            return null;
        }

        var prices = Prices(wire.Prices);
        if (prices.Count == 0)
        {
            return null;
        }

        var san = GoGetSslWireValues.Flag(wire.SanEnabled);
        // Wildcard wins when both flags are set.
        var coverage = GoGetSslWireValues.Flag(wire.WildcardEnabled)
            ? CertificateCoverage.Wildcard
            : san ? CertificateCoverage.San : CertificateCoverage.Single;
        // With SAN off, or no readable maximum, the maximum is 0.
        var sanMaximum = san ? int.Max(GoGetSslWireValues.Count(wire.SanMax) ?? 0, 0) : 0;

        // Periods are sorted ascending, and the cost is the shortest period's price. For {"24":
        // 40, "12": 25} the periods are [12, 24] and the cost is 25.
        var periods = prices.Keys.Order().ToList();
        // With no known currency the product carries neither cost nor currency, never one without
        // the other.
        var cost = currency is null ? (decimal?)null : prices[periods[0]];

        return new CertificateProduct(
            id,
            wire.Product.Trim(),
            level.Value,
            coverage,
            sanMaximum,
            periods)
        {
            Cost = cost,
            Currency = cost is null ? null : currency,
        };
    }

    // Every option the product is sold with, keyed by its period. A malformed amount
    // leaves that period out rather than choking on the rest of the catalogue.
    private static Dictionary<int, decimal> Prices(JsonElement prices)
    {
        var mapped = new Dictionary<int, decimal>();
        if (prices.ValueKind != JsonValueKind.Object)
        {
            return mapped;
        }

        foreach (var option in prices.EnumerateObject())
        {
            // Only plain positive digits count as a period: "-12", " 12" and "0" are dropped. When
            // two names read as the same period, such as "12" and "012", the later one wins.
            if (int.TryParse(option.Name, NumberStyles.None, CultureInfo.InvariantCulture, out var period)
                && period > 0
                && GoGetSslWireValues.Money(option.Value) is { } amount)
            {
                mapped[period] = amount;
            }
        }

        return mapped;
    }

    // A step carries what its method's answer holds; with no readable answer it stays bare.
    private static CertificateValidationStep Step(
        string name,
        string? methodWord,
        bool passed,
        JsonElement instructions)
    {
        var method = GoGetSslDcvMethods.FromWire(methodWord);
        var step = new CertificateValidationStep(
            name,
            method,
            passed
                ? CertificateValidationStepStatus.Completed
                : CertificateValidationStepStatus.Pending);
        // The instructions are looked up under the method word exactly as sent, letter case
        // included.
        if (methodWord is null || instructions.ValueKind != JsonValueKind.Object
            || !instructions.TryGetProperty(methodWord, out var answer))
        {
            return step;
        }

        // CNAME details fill in only when the record parses, and the email only when the answer is
        // a string. Otherwise the step stays bare.
        return method switch
        {
            CertificateDcvMethod.Http =>
                step with { HttpUrl = Member(answer, LinkMember), HttpContent = Member(answer, ContentMember) },
            CertificateDcvMethod.Dns when GoGetSslCnameRecord.TryParse(Member(answer, RecordMember)) is { } record =>
                step with { CnameHost = record.Host, CnameTarget = record.Target },
            CertificateDcvMethod.Email when answer.ValueKind == JsonValueKind.String =>
                step with { ApproverEmail = answer.GetString() },
            _ => step,
        };
    }

    private static string? Member(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
            && element.TryGetProperty(name, out var member)
            && member.ValueKind == JsonValueKind.String
                ? member.GetString()
                : null;
}
