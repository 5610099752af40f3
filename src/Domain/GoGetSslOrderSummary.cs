namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// One entry of the reseller's order list.
/// </summary>
/// <param name="OrderId">
/// GoGetSSL's order id, as digit text.
/// </param>
/// <param name="StatusWord">
/// The status in GoGetSSL's own words.
/// </param>
public sealed record GoGetSslOrderSummary(string OrderId, string StatusWord);
