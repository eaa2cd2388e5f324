/*
 * Stores gesture definitions and extra animator lookups in shared AppDomain data, and forwards
 * Play, Stop and IsPlaying to delegates that another mod publishes. When no delegate is published,
 * Play and Stop do nothing and IsPlaying returns false. PotionPoolContext wraps a hook data
 * dictionary and exposes its native entry as the list of native effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Gestes personnalises, definis par les mods et joues par l'implementation
    /// que mod_core publie via AppDomain.
    /// </summary>
    public static class CustomAnimations
    {
        private const string DefinitionsKey = "lycans.mods.animations.definitions";
        private const string AnimatorsKey = "lycans.mods.animations.animators";
        private const string PlayKey = "lycans.mods.animations.play";
        private const string StopKey = "lycans.mods.animations.stop";
        private const string PlayingKey = "lycans.mods.animations.playing";

        public static void Define(string id, AnimationClip[] clips, int holdIndex = -1)
        {
            // A definition is rejected if the id is empty, the array is null or empty, or any clip
            // in it is null.
            if (string.IsNullOrEmpty(id) || clips == null || clips.Length == 0 || Array.IndexOf(clips, null) >= 0)
            {
                Log.Warning("[CustomAnimations] « " + id + " » ignorée : clip manquant.");
                return;
            }
            // Stored as {clips, holdIndex}; defining the same id again replaces the entry, and
            // holdIndex is not checked against the clip count here.
            Definitions()[id] = new object[] { clips, holdIndex };
        }

        public static void Play(PlayerController player, string id)
        {
            // A null player returns before the published delegate is looked up.
            if (player == null) return;
            Action<PlayerController, string> play = AppDomain.CurrentDomain.GetData(PlayKey) as Action<PlayerController, string>;
            if (play != null) play(player, id);
        }

        public static void Stop(PlayerController player)
        {
            if (player == null) return;
            Action<PlayerController> stop = AppDomain.CurrentDomain.GetData(StopKey) as Action<PlayerController>;
            if (stop != null) stop(player);
        }

        /// <summary>Geste dynamique encore en cours sur ce joueur.</summary>
        public static bool IsPlaying(PlayerController player)
        {
            if (player != null)
            {
                Func<PlayerController, bool> playing = AppDomain.CurrentDomain.GetData(PlayingKey) as Func<PlayerController, bool>;
                if (playing != null) return playing(player);
            }
            return false;
        }

        public static void RegisterExtraAnimator(string key, Func<PlayerController, Animator> animator)
        {
            Animators()[key] = animator;
        }

        /// <summary>
        /// Ids come out in the sorted dictionary's default string order.
        /// </summary>
        public static IEnumerable<string> Ids { get { return Definitions().Keys; } }

        /// <summary>mod_core republie ses implementations a chaque reload du domaine.</summary>
        public static void PublishImplementation(Action<PlayerController, string> play, Action<PlayerController> stop, Func<PlayerController, bool> playing)
        {
            // Each call overwrites the three delegates, so the last publisher is the one that
            // Play, Stop and IsPlaying use.
            AppDomain.CurrentDomain.SetData(PlayKey, play);
            AppDomain.CurrentDomain.SetData(StopKey, stop);
            AppDomain.CurrentDomain.SetData(PlayingKey, playing);
        }

        public static SortedDictionary<string, object[]> Definitions()
        {
            return GetOrCreate<SortedDictionary<string, object[]>>(DefinitionsKey);
        }

        public static Dictionary<string, Func<PlayerController, Animator>> Animators()
        {
            return GetOrCreate<Dictionary<string, Func<PlayerController, Animator>>>(AnimatorsKey);
        }

        /// <summary>
        /// The class constraint allows the as cast and the new constraint allows creating the
        /// container on first use; the new container is stored back so later calls share it.
        /// </summary>
        private static T GetOrCreate<T>(string key) where T : class, new()
        {
            T value = AppDomain.CurrentDomain.GetData(key) as T;
            if (value != null) return value;
            value = new T();
            AppDomain.CurrentDomain.SetData(key, value);
            return value;
        }
    }

    public sealed class PotionPoolContext
    {
        private readonly IDictionary<string, object> _data;
        /// <summary>
        /// The constructor is internal, so only this assembly builds contexts, as PotionRules does
        /// for each step.
        /// </summary>
        internal PotionPoolContext(IDictionary<string, object> data) { _data = data; }

        /// <summary>
        /// The cast throws KeyNotFoundException when the data has no native entry, so the
        /// dictionary must come from PotionRules.NewData or carry that key.
        /// </summary>
        public List<Effect> NativeEffects { get { return (List<Effect>)_data["native"]; } }
    }

}
