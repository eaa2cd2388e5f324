using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Role etendu d'un joueur. Les roles passent d'un mod a l'autre en int :
    /// le mod de roles definit les suivants, ce code ne nomme que None.
    /// </summary>
    public enum ExtendedRole
    {
        None,
    }

    /// <summary>
    /// Roles etendus : le mod de roles publie son implementation via AppDomain,
    /// les autres mods la lisent ici.
    /// </summary>
    public static class ExtendedRoles
    {
        private const string GetKey = "lycans.mods.roles.get";
        private const string SetKey = "lycans.mods.roles.set";
        private const string SlotCountKey = "lycans.mods.roles.slotcount";
        private const string DisplayKey = "lycans.mods.roles.display";

        /// <summary>Le mod de roles se publie a son Awake via cette passerelle.</summary>
        public static void PublishImplementation(Func<int, ExtendedRole> get, Action<int, ExtendedRole> set, int slotCount)
        {
            // Stored as int delegates, so no mod needs the ExtendedRole type from another copy of
            // this class to call them.
            AppDomain.CurrentDomain.SetData(GetKey, (Func<int, int>)delegate(int index) { return (int)get(index); });
            AppDomain.CurrentDomain.SetData(SetKey, (Action<int, int>)delegate(int index, int role) { set(index, (ExtendedRole)role); });
            AppDomain.CurrentDomain.SetData(SlotCountKey, slotCount);
        }

        /// <summary>
        /// Only the get delegate is checked; SlotCount is 0 until PublishImplementation runs.
        /// </summary>
        public static bool IsAvailable { get { return AppDomain.CurrentDomain.GetData(GetKey) != null; } }

        public static int SlotCount
        {
            get
            {
                object value = AppDomain.CurrentDomain.GetData(SlotCountKey);
                return value is int ? (int)value : 0;
            }
        }

        public static ExtendedRole Get(int playerIndex)
        {
            Func<int, int> get = AppDomain.CurrentDomain.GetData(GetKey) as Func<int, int>;
            return get == null ? ExtendedRole.None : (ExtendedRole)get(playerIndex);
        }

        public static ExtendedRole Get(PlayerController player)
        {
            return player == null ? ExtendedRole.None : Get(player.Index);
        }

        /// <summary>Un mod declare CHAQUE role qu'il ajoute; le noyau s'en sert
        /// pour l'affichage, le compte et l'equipe loup.</summary>
        public static void RegisterDisplay(ExtendedRole role, string translationKey, Color color,
            bool wolfTeam, Func<bool> showMates = null, Func<string> suffix = null)
        {
            // Keyed by role: registering the same role again replaces its entry.
            Displays()[(int)role] = new object[] { translationKey, color, wolfTeam, showMates, suffix };
        }

        public static bool TryGetDisplay(ExtendedRole role, out string translationKey, out Color color,
            out bool wolfTeam, out Func<bool> showMates, out Func<string> suffix)
        {
            object[] entry;
            if (Displays().TryGetValue((int)role, out entry))
            {
                translationKey = (string)entry[0];
                color = (Color)entry[1];
                wolfTeam = (bool)entry[2];
                showMates = (Func<bool>)entry[3];
                suffix = (Func<string>)entry[4];
                return true;
            }
            translationKey = null;
            // On a miss, the out values are null, white and false.
            color = Color.white;
            wolfTeam = false;
            showMates = null;
            suffix = null;
            return false;
        }

        /// <summary>Vrai pour un loup ou pour un role etendu declare dans
        /// l'equipe loup.</summary>
        public static bool IsWolfTeam(PlayerController player)
        {
            if (player == null) return false;
            // The base Wolf role is always in the wolf team. Other roles count only if they were
            // registered with wolfTeam.
            if (player.Role == PlayerController.PlayerRole.Wolf) return true;
            string key;
            Color color;
            bool wolf;
            Func<bool> mates;
            Func<string> suffix;
            return TryGetDisplay(Get(player), out key, out color, out wolf, out mates, out suffix) && wolf;
        }

        private static Dictionary<int, object[]> Displays()
        {
            Dictionary<int, object[]> list = AppDomain.CurrentDomain.GetData(DisplayKey) as Dictionary<int, object[]>;
            if (list == null)
            {
                list = new Dictionary<int, object[]>();
                AppDomain.CurrentDomain.SetData(DisplayKey, list);
            }
            return list;
        }

        public static void Set(int playerIndex, ExtendedRole role)
        {
            Action<int, int> set = AppDomain.CurrentDomain.GetData(SetKey) as Action<int, int>;
            if (set != null) set(playerIndex, (int)role);
            else Log.Warning("[ExtendedRoles] Set ignoré : mod_roles non chargé.");
        }
    }

}
