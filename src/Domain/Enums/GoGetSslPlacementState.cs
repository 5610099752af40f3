namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain.Enums;

/// <summary>
/// Which leg of the place order an unfinished item was last seen in.
/// </summary>
public enum GoGetSslPlacementState
{
    /// <summary>Not yet at the API — the API call is next.</summary>
    Placing = 1,

    /// <summary>The API call returned — an order is known and only the activation step remains.</summary>
    Placed = 2
}
