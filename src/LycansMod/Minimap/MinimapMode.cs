namespace LycansMod.Minimap
{
    /// <summary>
    /// Dev shows coordinates and takes pan, height, angle and zoom input; Player shows the zone
    /// name only, top-down over the player.
    /// </summary>
    internal enum MinimapMode
    {
        Dev,
        Player
    }
}
