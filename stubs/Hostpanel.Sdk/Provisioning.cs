// Stands in for the hosting panel's plug-in SDK: the server connection and the service the panel hands a plug-in.
namespace Hostpanel.Sdk.Plugins.Provisioning;

/// <summary>A server the operator set up in the panel, with the credentials to reach it.</summary>
public sealed record PanelServerConnection(
    int ServerId,
    string? Hostname,
    int? Port,
    bool UseSsl,
    string Username,
    string Password);

/// <summary>A customer's service, by what the plug-in named it (the order id).</summary>
public sealed record PanelService(string? ProvisioningRef);
