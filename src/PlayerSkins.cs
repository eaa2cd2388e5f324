using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Correspond à PlayerSkinRegistry de Lycans_Mods : skins/animateurs
    /// enregistrés par d'autres mods sous une clé commune.
    /// </summary>
    public static class PlayerSkins
    {
        private const string DefinitionsKey = "lycans.mods.skins.definitions";
        private const string CalibrationKey = "lycans.mods.skins.calibration";

        public static void Register(
            string key,
            string label,
            bool werewolf,
            Action<int, bool> select,
            Action<int, bool> setVisible,
            Action<int, int> setColor,
            Func<int, Animator> animator)
        {
            // Registering a key again replaces the earlier definition. The tuple order must match
            // what readers expect.
            Definitions()[key] = new object[] { label, werewolf, select, setVisible, setColor, animator };

            // Enregistré aussi comme animateur supplémentaire sous la clé "skin." + key.
            CustomAnimations.RegisterExtraAnimator("skin." + key, player => player != null ? animator(player.Index) : null);
        }

        /// <summary>
        /// Calibration manuelle d'un skin enregistré via Register, par joueur (indexé par
        /// le même int que l'argument animator de Register). setCalibrationMode est optionnel.
        /// </summary>
        public static void RegisterCalibration(
            string key,
            Func<int, Vector3> getScale,
            Action<int, Vector3> setScale,
            Func<int, Vector3> getPosition,
            Action<int, Vector3> setPosition,
            Func<int, Vector3> getCamera,
            Action<int, Vector3> setCamera,
            Action<int> toggleOriginal,
            Action<bool> setCalibrationMode = null)
        {
            // setCalibrationMode is stored even when null, so readers must check slot 7 for null.
            Calibrations()[key] = new object[] { getScale, setScale, getPosition, setPosition, getCamera, setCamera, toggleOriginal, setCalibrationMode };
        }

        /// <summary>
        /// Calibrations enregistrées, triées par clé (ordinal).
        /// </summary>
        public static SortedDictionary<string, object[]> Calibrations()
        {
            if (AppDomain.CurrentDomain.GetData(CalibrationKey) is SortedDictionary<string, object[]> existing)
            {
                return existing;
            }
            // Ordinal comparison keeps the order the same across cultures.
            var created = new SortedDictionary<string, object[]>(StringComparer.Ordinal);
            AppDomain.CurrentDomain.SetData(CalibrationKey, created);
            return created;
        }

        /// <summary>
        /// Skins enregistrés, triés par clé (ordinal).
        /// </summary>
        public static SortedDictionary<string, object[]> Definitions()
        {
            if (AppDomain.CurrentDomain.GetData(DefinitionsKey) is SortedDictionary<string, object[]> existing)
            {
                return existing;
            }
            var created = new SortedDictionary<string, object[]>(StringComparer.Ordinal);
            AppDomain.CurrentDomain.SetData(DefinitionsKey, created);
            return created;
        }
    }
}
