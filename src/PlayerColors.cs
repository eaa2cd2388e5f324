/*
 * Routes reads and writes of player colours, keyed by player Index, through delegates that another
 * mod publishes in AppDomain data.
 */
using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Correspond à PlayerColorService de Lycans_Mods : couleur de joueur partagée.
    /// </summary>
    public static class PlayerColors
    {
        private const string GetKey = "lycans.mods.colors.get";
        private const string SetKey = "lycans.mods.colors.set";
        private const string CountKey = "lycans.mods.colors.count";

        /// <summary>Appelé par les mods exposant cette API dans leur Awake.</summary>
        public static void PublishImplementation(
            Func<int, int> get,
            Action<int, int> set,
            Func<int> count)
        {
            AppDomain.CurrentDomain.SetData(GetKey, get);
            AppDomain.CurrentDomain.SetData(SetKey, set);
            AppDomain.CurrentDomain.SetData(CountKey, count);
        }

        public static bool IsAvailable => AppDomain.CurrentDomain.GetData(GetKey) != null;

        public static int Get(PlayerController player)
        {
            // A null player gives colour 0 without consulting any implementation.
            if (player == null)
            {
                return 0;
            }
            if (AppDomain.CurrentDomain.GetData(GetKey) is Func<int, int> get)
            {
                return get(player.Index);
            }
            // With no implementation published, the player's Index doubles as the colour; for
            // example, Index 4 gives colour 4.
            return player.Index;
        }

        public static void Set(PlayerController player, int color)
        {
            // Does nothing for a null player or when no set delegate is published.
            if (player != null && AppDomain.CurrentDomain.GetData(SetKey) is Action<int, int> set)
            {
                set(player.Index, color);
            }
        }

        /// <summary>
        /// Count is 0 when nothing is published, while IsAvailable tests only the get delegate.
        /// </summary>
        public static int Count => AppDomain.CurrentDomain.GetData(CountKey) is Func<int> count ? count() : 0;
    }
}
