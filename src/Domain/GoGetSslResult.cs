using System;
using System.Diagnostics.CodeAnalysis;
using Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>The answer to a call that either produced a value or was refused for a named reason.</summary>
public sealed class GoGetSslResult<T>
    where T : class
{
    private GoGetSslResult(T? value, GoGetSslFailure? failure)
    {
        Value = value;
        Failure = failure;
    }

    public T? Value { get; }

    public GoGetSslFailure? Failure { get; }

    /// <summary>The refusal, or <see cref="GoGetSslFailure.Other"/> when the call was accepted.</summary>
    public GoGetSslFailure Refusal => Failure ?? GoGetSslFailure.Other;

    /// <summary>Whether the call was accepted, handing back <paramref name="value"/>.</summary>
    public bool IsAccepted([NotNullWhen(true)] out T? value)
    {
        value = Value;

        // Both conditions are needed for acceptance. Fail always leaves the value null, and Accept
        // never stores null, so in practice the two checks agree.
        return Failure is null && value is not null;
    }

    public static GoGetSslResult<T> Accept(T value)
    {
        // A null value would make an accepted result report as refused through IsAccepted, so it
        // is rejected here.
        ArgumentNullException.ThrowIfNull(value);

        return new GoGetSslResult<T>(value, failure: null);
    }

    public static GoGetSslResult<T> Fail(GoGetSslFailure failure) =>
        new GoGetSslResult<T>(value: null, failure);
}
