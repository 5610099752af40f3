// Stands in for the hosting panel's plug-in SDK: the marks the panel's diagnostics read.
namespace Hostpanel.Sdk.Plugins.Diagnostics;

/// <summary>Marks a member whose value the panel never writes to a log or a report.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SecretMemberAttribute : Attribute
{
}
