using System;
using System.Net;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Exceptions;

/// <summary>The upstream answer did not arrive readable.</summary>
/// <remarks>
/// A refused order or a complaint about the request is a domain fact and travels as a
/// <see cref="GoGetSslFailure"/>. This exception means the line broke or the answer could not be read,
/// which the panel contract reports as the endpoint being unreachable.
/// </remarks>
public sealed class GoGetSslApiException : Exception
{
    public GoGetSslApiException(GoGetSslApiFailureKind kind, string problem)
        : base($"GoGetSSL: {problem}.")
    {
        Kind = kind;
    }

    public GoGetSslApiException(GoGetSslApiFailureKind kind, string operation, string problem)
        : base($"GoGetSSL {operation}: {problem}.")
    {
        Kind = kind;
    }

    /// <summary>
    /// The status goes into the message as its number, so ServiceUnavailable reads "HTTP 503". The
    /// status itself is not kept on the exception.
    /// </summary>
    public GoGetSslApiException(
        GoGetSslApiFailureKind kind,
        string operation,
        HttpStatusCode httpStatus,
        string problem)
        : base($"GoGetSSL {operation} failed with HTTP {(int)httpStatus}: {problem}.")
    {
        Kind = kind;
    }

    /// <summary>
    /// Every constructor sets this. The message is only text, so code that branches on the failure
    /// must read Kind.
    /// </summary>
    public GoGetSslApiFailureKind Kind { get; }
}
