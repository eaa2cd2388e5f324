using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Enregistre une règle qui modifie l'échelle finale d'un joueur.
    /// Les règles s'exécutent dans l'ordre de priorité croissant.
    /// </summary>
    public static class PlayerScaleRules
    {
        public const string Method = "PlayerController.Scale";

        /// <summary>
        /// Applique un facteur multiplicatif. instantShrink mappe sur le 3e paramètre natif:
        /// l'échelle est appliquée immédiatement au lieu de la lerp frame par frame.
        /// </summary>
        public static void Factor(int priority, string owner, Func<PlayerController, float> factor, bool instantShrink = false)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, data =>
            {
                float[] values = (float[])data["values"];
                float multiplier = factor((PlayerController)data["player"]);
                // Factors multiply together, e.g. 0.5 then 1.2 gives 0.6.
                values[0] *= multiplier;
                // A factor of exactly 1 never forces instant scaling.
                if (instantShrink && !Mathf.Approximately(multiplier, 1f))
                {
                    // 1 marks instant; Run turns it back into a bool by testing > 0.5.
                    values[1] = 1f;
                }
            });
        }

        /// <summary>
        /// Données du dispatcher : entrée/sortie scalaires mutées in place et drapeau d'annulation.
        /// A allouer une fois par instance, pas par frame.
        /// </summary>
        public static IDictionary<string, object> NewData()
        {
            return new Dictionary<string, object> { ["values"] = new float[2] };
        }

        public static float Run(IDictionary<string, object> data, PlayerController player, out bool instant)
        {
            data["player"] = player;
            data["cancel"] = HookPipeline.False;
            float[] values = (float[])data["values"];
            // The scale starts at 1 and instant starts off, so with no rules the result is 1,
            // applied gradually.
            values[0] = 1f;
            values[1] = 0f;
            HookPipeline.RunBefore(Method, data);
            instant = values[1] > 0.5f;
            return values[0];
        }
    }
}
