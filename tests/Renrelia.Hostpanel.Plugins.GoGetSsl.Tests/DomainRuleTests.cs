using System.Text.Json;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Application;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Tests;

/// <summary>The rules the jobs rest on: statuses, the contact, validation, the catalogue, certificates, ids.</summary>
public sealed class DomainRuleTests
{
    [Theory]
    [InlineData("active", true, CertificateStatus.Issued)]
    [InlineData("active", false, CertificateStatus.Pending)]
    [InlineData("processing", true, CertificateStatus.Reissuing)]
    [InlineData("reissue", true, CertificateStatus.Reissuing)]
    [InlineData("new_order", false, CertificateStatus.Pending)]
    [InlineData("need_action", false, CertificateStatus.Pending)]
    [InlineData("rejected", false, CertificateStatus.Rejected)]
    [InlineData("cancelled", false, CertificateStatus.Cancelled)]
    [InlineData("expired", true, CertificateStatus.Expired)]
    [InlineData("revoked", true, CertificateStatus.Revoked)]
    public void StatusWords_MapOntoTheLifecycle(string word, bool hasCertificate, CertificateStatus status) =>
        Assert.Equal(status, GoGetSslOrderStatuses.ToStatus(word, hasCertificate));

    [Fact]
    public void AnUnknownStatusWord_Throws() =>
        Assert.Throws<GoGetSslApiException>(() => GoGetSslOrderStatuses.ToStatus("Active", true));

    [Theory]
    [InlineData(null, null, true)]
    [InlineData("contactCity", " ", false)]
    [InlineData("contactPhone", "1234", false)]
    [InlineData("contactPhone", "+12345", true)]
    [InlineData("contactCountry", "gb", false)]
    [InlineData("contactTitle", "X", false)]
    [InlineData("contactEmail", "ada.example.com", false)]
    public void TheContact_TakesOnlyWellFormedFields(string? field, string? value, bool accepted)
    {
        var fields = new Dictionary<string, string>(Given.ContactFields);
        if (field is not null) fields[field] = value!;

        Assert.Equal(accepted, GoGetSslContact.TryCreate(name => fields.GetValueOrDefault(name)) is not null);
    }

    [Theory]
    [InlineData(CertificateDcvMethod.Email, "shop.example.com", true)]
    [InlineData(CertificateDcvMethod.Email, "other.example.com", false)]
    [InlineData(CertificateDcvMethod.Dns, "shop.example.com", true)]
    [InlineData(CertificateDcvMethod.Dns, "*.shop.example.com", false)]
    [InlineData(CertificateDcvMethod.Http, "*.shop.example.com", true)]
    [InlineData(CertificateDcvMethod.Https, "shop.example.com", false)]
    public void TheValidationChoice_FollowsGoGetSslsRules(CertificateDcvMethod method, string san, bool accepted)
    {
        var approvers = new Dictionary<string, string>
        {
            ["example.com"] = "admin@example.com", ["shop.example.com"] = "admin@example.com",
        };

        var refusal = GoGetSslOrderRules.CheckValidation("example.com", [san], new CertificateDcvChoice(method, approvers));

        Assert.Equal(accepted ? null : PanelRefusalReason.InvalidDcvChoice, refusal);
    }

    [Fact]
    public void TheCatalogue_KeepsTheFirstOfAnId_LeavesOutUnpricedAndUnknownKinds()
    {
        var wire = JsonSerializer.Deserialize<GoGetSslProductsWire>("""
            {"products":[
              {"id":"1","product":"No prices","product_type":"domain_validation","prices":{"0":"5","-12":"5","12":"x"}},
              {"id":"1","product":"First","product_type":"business_validation","wildcard_enabled":true,"san_enabled":1,"prices":{"12":"9.5"}},
              {"id":"1","product":"Second","product_type":"domain_validation","prices":{"12":"1"}},
              {"id":"2","product":"Code signing","product_type":"code_signing","prices":{"12":"1"}}]}
            """)!;

        var product = Assert.Single(GoGetSslWireMapper.ToProducts(wire, currency: null));

        Assert.Equal(("First", CertificateValidationLevel.Ov, CertificateCoverage.Wildcard), (product.Name, product.ValidationLevel, product.Coverage));
        Assert.Equal((null, null), (product.Cost, product.Currency));
        Assert.Null(GoGetSslWireMapper.ToCurrency(new GoGetSslBalanceWire { Currency = "eur" }));
    }

    [Fact]
    public void TheCertificateReader_RefusesAPrivateKeyOrMoreThanOneCertificate()
    {
        var certificate = Given.Certificate();

        Assert.Throws<GoGetSslApiException>(() => GoGetSslCertificates.Read(certificate + certificate, ""));
        Assert.Throws<GoGetSslApiException>(() => GoGetSslCertificates.Read(certificate, "-----BEGIN PRIVATE KEY-----"));
        Assert.Throws<GoGetSslApiException>(() => GoGetSslCertificates.Read("", ""));
    }

    [Fact]
    public void OrderIds_CompareAsNumbers()
    {
        Assert.True(GoGetSslOrderIds.IsNewer("10", "9"));
        Assert.False(GoGetSslOrderIds.IsNewer("9", "10"));
        Assert.Throws<ArgumentException>(() => GoGetSslOrderIds.IsNewer("-1", "9"));
    }
}
