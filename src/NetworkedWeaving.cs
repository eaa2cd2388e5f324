/*
 * Reads and writes networked state stored as consecutive 32-bit words behind a raw pointer, using
 * one word per bool, int or float.
 */
using System;

namespace LycansMods.Shared
{
    public static unsafe class NetworkedWeaving
    {
        public static bool GetBool(int* ptr, int word) => *Ptr(ptr, word) != 0;
        public static void SetBool(int* ptr, int word, bool value) => *Ptr(ptr, word) = value ? 1 : 0;

        public static int GetInt(int* ptr, int word) => *Ptr(ptr, word);
        public static void SetInt(int* ptr, int word, int value) => *Ptr(ptr, word) = value;

        /// <summary>
        /// The float is the word's bits reinterpreted, not converted.
        /// </summary>
        public static float GetFloat(int* ptr, int word) => *((float*)Ptr(ptr, word));
        public static void SetFloat(int* ptr, int word, float value) => *((float*)Ptr(ptr, word)) = value;

        private static int* Ptr(int* ptr, int word)
        {
            if ((IntPtr)ptr == IntPtr.Zero)
            {
                throw new InvalidOperationException(
                    "Champ réseau lu avant Spawned() : les propriétés [Networked] ne sont valides qu'une fois l'objet spawn.");
            }
            // Pointer arithmetic counts in ints, so word 3 lies 12 bytes past ptr.
            return ptr + word;
        }
    }
}
