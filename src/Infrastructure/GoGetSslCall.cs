using System.Collections.Generic;
using System.Net.Http;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;

/// <summary>An operation addressed by method, path and fixed data.</summary>
/// <param name="Method">GET or POST.</param>
/// <param name="Operation">A fixed name of the operation, used in failures.</param>
/// <param name="Path">The path below the API's base address.</param>
/// <param name="Query">Query data.</param>
/// <param name="Form">A form body; null when none is sent.</param>
internal sealed record GoGetSslCall(
    HttpMethod Method,
    string Operation,
    string Path,
    IReadOnlyList<KeyValuePair<string, string>> Query,
    IReadOnlyList<KeyValuePair<string, string>>? Form = null)
{
    /// <summary>Names only the operation, so the query data never show up in text.</summary>
    public override string ToString()
    {
        // The record's generated ToString would print Query and Form, key values included; this
        // keeps logs and exception text to the operation name.
        return "GoGetSslCall { Operation = " + Operation + " }";
    }
}
