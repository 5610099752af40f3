using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure;

/// <summary>
/// Session keys kept per credential.
/// </summary>
internal sealed class GoGetSslSessionCache
{
    /// <summary>
    /// Ordinal: credential ids differing only in case keep separate keys.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _keys = new(StringComparer.Ordinal);

    /// <summary>The key kept for the credential, or null when none is kept.</summary>
    public string? Find(string credentialId)
    {
        return _keys.TryGetValue(credentialId, out var stored) ? stored : null;
    }

    /// <summary>Keeps the key for the credential.</summary>
    public void Keep(string credentialId, string key)
    {
        // Replaces any key already kept for the credential.
        _keys[credentialId] = key;
    }

    /// <summary>Forgets the key, but only while it is still the one kept for the credential.</summary>
    public void Forget(string credentialId, string key)
    {
        // Removes only when both id and key match, so a newer key kept in the meantime is not
        // dropped for a stale one.
        _keys.TryRemove(new KeyValuePair<string, string>(credentialId, key));
    }
}
