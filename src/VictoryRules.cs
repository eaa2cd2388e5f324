using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>Ce qu'une étape de <see cref="VictoryRules"/> peut décider.</summary>
    public enum VictoryDecision
    {
        /// <summary>Rien de décidé : l'étape suivante s'applique.</summary>
        None,
        /// <summary>La victoire est aux loups.</summary>
        WolvesWin,
        /// <summary>La victoire est aux Innocents.</summary>
        InnocentsWin,
        /// <summary>Pas de vainqueur.</summary>
        NoOneWins,
    }

    /// <summary>
    /// Ce que voit une étape de <see cref="VictoryRules"/>.
    /// </summary>
    public sealed class VictoryContext
    {
        private readonly IDictionary<string, object> _data;

        /// <summary>
        /// The data is shared with the pipeline, so the getters below always read current values.
        /// Each getter throws if its key is absent.
        /// </summary>
        internal VictoryContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        /// <summary>Vrai si c'est le score qui appelle, faux si c'est le comptage des rôles.</summary>
        public bool FromScore { get { return (bool)_data["fromScore"]; } }

        /// <summary>Nombre de loups vivants.</summary>
        public int WolvesAlive { get { return (int)_data["wolves"]; } }

        /// <summary>Nombre des autres joueurs vivants.</summary>
        public int OthersAlive { get { return (int)_data["others"]; } }

        /// <summary>Vrai pendant une réunion (<c>GameState.Meeting</c>).</summary>
        public bool IsMeeting
        {
            // Gives false when no game state exists yet, instead of throwing.
            get { return GameManager.State != null && GameManager.State.Current == GameState.EGameState.Meeting; }
        }

        /// <summary>Score courant.</summary>
        public int Score { get { return GameManager.Instance.Score; } }

        /// <summary>Score maximal.</summary>
        public int MaxScore { get { return GameManager.Instance.MaxScore; } }
    }

    /// <summary>
    /// Qui décide de la fin de partie, sur <c>GameManager.CheckForEndGame</c>.
    ///
    /// À la première décision, les étapes suivantes ne sont plus jouées.
    /// </summary>
    public static class VictoryRules
    {
        /// <summary>La méthode d'origine que ce point d'appui remplace.</summary>
        public const string Method = "GameManager.CheckForEndGame";

        /// <summary>
        /// Run reads this slot back as an int, so it must only ever hold one of the boxes from
        /// Boxed.
        /// </summary>
        private const string DecisionKey = "decision";

        /// <summary>
        /// Ajoute une étape. Toute décision autre que <see cref="VictoryDecision.None"/>
        /// est retenue et arrête les étapes suivantes.
        /// </summary>
        /// <param name="priority">Plus bas, plus tôt ; l'ordre d'enregistrement départage.</param>
        public static void Decide(int priority, string owner, Func<VictoryContext, VictoryDecision> step)
        {
            // Steps run in the Before phase only. The pipeline orders them by priority, then by
            // registration order.
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, delegate (IDictionary<string, object> data)
            {
                VictoryDecision decision = step(new VictoryContext(data));
                if (decision == VictoryDecision.None) return;
                // The box index is the enum value, so WolvesWin stores 1, InnocentsWin 2 and
                // NoOneWins 3.
                data[DecisionKey] = Boxed[(int)decision];
                // Setting cancel is what keeps later steps from overriding a decision that has
                // already been taken.
                data["cancel"] = HookPipeline.True;
            });
        }

        /// <summary>Joue les étapes et rend la décision, 0 si aucune.</summary>
        public static int Run(bool fromScore, int wolvesAlive, int othersAlive)
        {
            // These keys are the ones VictoryContext reads. A step would throw on a key missing
            // here.
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "fromScore", fromScore },
                { "wolves", wolvesAlive },
                { "others", othersAlive },
                { DecisionKey, Boxed[0] },
                { "cancel", HookPipeline.False }
            };
            HookPipeline.RunBefore(Method, data);
            // The result is 0 when no step decided, and otherwise the decision's enum value.
            return (int)data[DecisionKey];
        }

        // One box per decision, for the life of the mod; the Unbox in Run then
        // only reads it.
        private static readonly object[] Boxed = { 0, 1, 2, 3 };
    }
}
