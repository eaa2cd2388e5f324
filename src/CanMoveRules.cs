using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>Ce qu'une regle de <see cref="CanMoveRules"/> peut decider.</summary>
    public enum CanMoveDecision
    {
        /// <summary>Rien de decide : la regle du dessous, ou le code original, s'applique.</summary>
        ClientDecides,
        /// <summary>Le joueur ne peut pas bouger.</summary>
        ForceFalse,
        /// <summary>Le joueur peut bouger.</summary>
        ForceTrue,
    }

    /// <summary>
    /// Regles de PlayerController.IsCanMove : tout mod passe par ce registre,
    /// qui se replie sur le code original quand aucune regle ne decide.
    /// </summary>
    public static class CanMoveRules
    {
        public const string Method = "PlayerController.IsCanMove";
        private const string DecisionKey = "decision";

        /// <summary>Standardized mod code for this rule.</summary>
        public static void Decide(int priority, string owner, Func<PlayerController, CanMoveDecision> step)
        {
            // Each rule is one Before step of the shared pipeline under this method name.
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, delegate(IDictionary<string, object> data)
            {
                CanMoveDecision decision = step((PlayerController)data["player"]);
                // Returning ClientDecides writes nothing and leaves the lower steps running.
                if (decision == CanMoveDecision.ClientDecides) return;
                data[DecisionKey] = Boxed[(int)decision];
                // ClientDecides rend la main a l'etape du dessous; les autres
                // decisions arretent le calcul.
                data["cancel"] = HookPipeline.True;
            });
        }

        // Le resultat d'une attribution dans un dictionnaire est une boite :
        // on les a uniques, on ne recompose pas a chaque joueur.
        private static readonly object[] Boxed =
        {
            CanMoveDecision.ClientDecides, CanMoveDecision.ForceFalse, CanMoveDecision.ForceTrue
        };

        public static IDictionary<string, object> NewData()
        {
            return new Dictionary<string, object>();
        }

        public static int Run(IDictionary<string, object> data, PlayerController player)
        {
            data["player"] = player;
            // Starts each run from ClientDecides with cancel off, so a reused data dictionary
            // carries nothing over from the previous player.
            data[DecisionKey] = Boxed[0];
            data["cancel"] = HookPipeline.False;
            HookPipeline.RunBefore(Method, data);
            // Returns the enum as an int, in the same order as Boxed: 0 ClientDecides, 1
            // ForceFalse, 2 ForceTrue.
            return (int)data[DecisionKey];
        }
    }
}
