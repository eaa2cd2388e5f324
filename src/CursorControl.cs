/*
 * Counts open panels in AppDomain data so every mod shares one cursor state. The first Request
 * saves visibility and lock state and frees the cursor. Each Release lowers the count, and the
 * Release that brings it to zero restores the saved state, so Request and Release calls have to
 * pair up.
 */
using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Curseur partage entre mods : les mods qui ouvrent un panneau reclament
    /// le curseur a l'ouverture et le relachent a la fermeture. Le premier
    /// panneau ouvert libere le curseur, le dernier ferme restaure son etat
    /// precedent.
    /// </summary>
    public static class CursorControl
    {
        private const string CountKey = "lycans.mods.cursor.count";
        private const string PreviousKey = "lycans.mods.cursor.previous";
        private static readonly object Lock = new object();

        public static void Request()
        {
            lock (Lock)
            {
                int count = Count;
                if (count == 0)
                {
                    // Saved as {visible, locked}; only Locked is recorded, so on restore any other
                    // lock mode comes back as None.
                    AppDomain.CurrentDomain.SetData(PreviousKey,
                        new bool[] { Cursor.visible, Cursor.lockState == CursorLockMode.Locked });
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                    Log.Info("[CursorControl] Curseur libéré (premier panneau ouvert).");
                }
                AppDomain.CurrentDomain.SetData(CountKey, count + 1);
            }
        }

        public static void Release()
        {
            lock (Lock)
            {
                // The count never drops below zero, but a Release at zero still reaches the
                // restore step and applies the saved state again.
                int count = Math.Max(0, Count - 1);
                AppDomain.CurrentDomain.SetData(CountKey, count);
                if (count == 0)
                {
                    bool[] previous = AppDomain.CurrentDomain.GetData(PreviousKey) as bool[];
                    if (previous != null && previous.Length == 2)
                    {
                        Cursor.visible = previous[0];
                        Cursor.lockState = previous[1] ? CursorLockMode.Locked : CursorLockMode.None;
                    }
                    Log.Info("[CursorControl] Curseur restauré (dernier panneau fermé).");
                }
            }
        }

        private static int Count
        {
            get
            {
                object value = AppDomain.CurrentDomain.GetData(CountKey);
                // A missing or non-int slot counts as zero open panels.
                return value is int ? (int)value : 0;
            }
        }
    }
}
