/*
 * Lets mods adjust the range of a player-targeting check and offer a target, with each step
 * getting a typed view over one dictionary that Reset refills for every check. Distance and Range
 * live in a float array that is changed in place, so a range changed by one step is what later
 * steps see.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Enregistre des règles de ciblage de joueur (PlayerController.CheckPlayerRayCast).
    ///
    ///   AdjustRange : Before — lire ou ajuster la portée effective avant le test.
    ///   Offer       : After  — sélectionner un joueur déjà valide par le jeu.
    ///
    /// Pour Offer, offered=true suffit à court-circuiter les Offer enregistrés plus tard.
    /// </summary>
    public sealed class PlayerTargetContext
    {
        private readonly IDictionary<string, object> _data;

        internal PlayerTargetContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        private float[] Values => (float[])_data["values"];

        public PlayerController Player => (PlayerController)_data["player"];

        public PlayerController Target => (PlayerController)_data["target"];

        public float Distance => Values[0];

        public float Range
        {
            get { return Values[1]; }
            set { Values[1] = value; }
        }

        /// <summary>
        /// The comparison is strict: with the default range of 1.5, a distance of 1.2 is in range
        /// but 1.5 is not.
        /// </summary>
        public bool InRange => Distance < Range;

        public bool Offered
        {
            get { return (bool)_data["offered"]; }
            set { _data["offered"] = HookPipeline.Box(value); }
        }
    }

    public static class PlayerTargetRules
    {
        public const string Method = "PlayerController.CheckPlayerRayCast";

        public static void AdjustRange(int priority, string owner, Action<PlayerTargetContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, data => step(new PlayerTargetContext(data)));
        }

        public static void Offer(int priority, string owner, Func<PlayerTargetContext, bool> offer)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.After, data =>
            {
                var context = new PlayerTargetContext(data);
                // Skipped when an earlier step has already offered; otherwise offered is set only
                // if this step returns true.
                if (context.Offered || !offer(context))
                {
                    return;
                }
                context.Offered = true;
            });
        }

        public static IDictionary<string, object> NewData()
        {
            // Index 0 holds the distance and index 1 the range; the array is allocated once here
            // and reused by every Reset.
            return new Dictionary<string, object> { ["values"] = new float[2] };
        }

        public static void Reset(IDictionary<string, object> data, PlayerController player, PlayerController target, float distance)
        {
            data["player"] = player;
            data["target"] = target;
            data["offered"] = HookPipeline.False;
            data["cancel"] = HookPipeline.False;
            float[] v = (float[])data["values"];
            v[0] = distance;
            // Each check starts from a range of 1.5, which AdjustRange steps may then change.
            v[1] = 1.5f;
        }
    }
}
