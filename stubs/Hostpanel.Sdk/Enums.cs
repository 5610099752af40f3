// Stands in for the hosting panel's plug-in SDK: the enums a plug-in reads and answers with.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>Where a certificate order stands in its lifecycle.</summary>
public enum CertificateStatus
{
    Pending = 1,
    InProgress = 2,
    Issued = 3,
    Reissuing = 4,
    Rejected = 5,
    Cancelled = 6,
    Expired = 7,
    Revoked = 8,
}

/// <summary>How control of a name is shown.</summary>
public enum CertificateDcvMethod
{
    Email = 1,
    Http = 2,
    Https = 3,
    Dns = 4,
}

public enum CertificateValidationStepStatus
{
    Pending = 1,
    Completed = 2,
}

public enum CertificateValidationLevel
{
    Dv = 1,
    Ov = 2,
    Ev = 3,
}

public enum CertificateCoverage
{
    Single = 1,
    San = 2,
    Wildcard = 3,
}

/// <summary>Why a plug-in refused what the panel asked.</summary>
public enum PanelRefusalReason
{
    BadCredentials = 1,
    UnsupportedCertificateType = 2,
    InvalidCsr = 3,
    InvalidDcvChoice = 4,
    CertificateDataInvalid = 5,
    CertificateNotIssued = 6,
    CertificateAlreadyIssued = 7,

    /// <summary>The provider refused for a reason the panel has no name for.</summary>
    ProviderRefused = 8,
}

/// <summary>Why a connection test failed.</summary>
public enum PanelConnectionOutcome
{
    AuthenticationFailed = 1,
    Unreachable = 2,
}

/// <summary>What answer a plug-in's call came back with.</summary>
public enum PanelResultKind
{
    Done = 1,
    AlreadyDone = 2,
    Pending = 3,
    NotFound = 4,
    Refused = 5,
}

/// <summary>Why a plug-in's HTTP exchange failed.</summary>
public enum PluginHttpFault
{
    Unreachable = 1,
    TimedOut = 2,
    TooLarge = 3,
    RelayRejected = 4,
}
