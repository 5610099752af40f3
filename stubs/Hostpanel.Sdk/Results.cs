// Stands in for the hosting panel's plug-in SDK: the answers a plug-in gives the panel.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Results;

/// <summary>A value, or the reason there is none.</summary>
public sealed record ValueResult<T, TReason>(PanelResultKind Kind, T? Value, TReason? Reason)
    where T : class
    where TReason : struct
{
    public static ValueResult<T, TReason> Done(T value) => new(PanelResultKind.Done, value, null);

    public static ValueResult<T, TReason> AlreadyDone(T value) => new(PanelResultKind.AlreadyDone, value, null);

    public static ValueResult<T, TReason> NotFound() => new(PanelResultKind.NotFound, null, null);

    public static ValueResult<T, TReason> Refused(TReason reason) => new(PanelResultKind.Refused, null, reason);
}

/// <summary>The answer to an action that hands nothing back.</summary>
public sealed record PanelActionResult(PanelResultKind Kind, PanelRefusalReason? Reason)
{
    public static PanelActionResult AlreadyDone() => new(PanelResultKind.AlreadyDone, null);

    public static PanelActionResult Pending() => new(PanelResultKind.Pending, null);

    public static PanelActionResult NotFound() => new(PanelResultKind.NotFound, null);

    public static PanelActionResult Refused(PanelRefusalReason reason) => new(PanelResultKind.Refused, reason);
}

/// <summary>The answer to a connection test.</summary>
public sealed record PanelConnectionTestResult(bool IsConnected, PanelConnectionOutcome? Outcome)
{
    public static PanelConnectionTestResult Connected() => new(true, null);

    public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) => new(false, outcome);
}
