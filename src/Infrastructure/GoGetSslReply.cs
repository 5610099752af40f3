using System.Net;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;

/// <summary>One answer that was read.</summary>
/// <param name="Status">The status on the line.</param>
/// <param name="Text">What the API said.</param>
internal sealed record GoGetSslReply(HttpStatusCode Status, string Text)
{
    /// <summary>Names only the status, so the answer's text never shows up in text.</summary>
    public override string ToString()
    {
        // Text is left out; the cast prints the status as its number even when undefined.
        return $"GoGetSslReply {{ Status = {(int)Status} }}";
    }
}
