namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

/// <summary>
/// Why an API error came about. The operator needs to know which one they hit, and they do not need to
/// know the HTTP codes.
/// </summary>
public enum GoGetSslApiFailureKind
{
    /// <summary>The reseller account stopped the call.</summary>
    RateLimited = 1,

    /// <summary>The API host broke while serving the call.</summary>
    ServerError = 2,

    /// <summary>The call never reached the API host.</summary>
    Unreachable = 3,

    /// <summary>The call did not finish in time.</summary>
    TimedOut = 4,

    /// <summary>The API answered with a status the module does not know.</summary>
    Unexpected = 5,

    /// <summary>The call may have reached the API host but its answer was lost — wait, do not retry.</summary>
    Unsettled = 6
}
