using System;

namespace LycansMods.Shared
{
    public static class PlayerLookup
    {
        public static bool Ready => PlayerRegistry.Instance != null;

        /// <summary>Retrouve un joueur par son Index (même clé que PlayerProfile.Index), null si absent.</summary>
        public static PlayerController ByIndex(int index)
        {
            PlayerController found = null;
            if (!Ready)
            {
                return null;
            }
            // The first match wins; the closure keeps any later player with the same index from
            // replacing it.
            PlayerRegistry.ForEach(p =>
            {
                if (found == null && p != null && p.Index == index)
                {
                    found = p;
                }
            });
            return found;
        }
    }
}
