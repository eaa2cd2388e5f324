using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Ce que voit une étape de <see cref="VoteRules"/>.
    /// </summary>
    /// <remarks>
    /// Les poids des voix sont rangés par numéro de joueur.
    /// </remarks>
    public sealed class VoteContext
    {
        private readonly IDictionary<string, object> _data;

        internal VoteContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        private Dictionary<int, int> Weights { get { return (Dictionary<int, int>)_data["weights"]; } }

        /// <summary>Combien vaut le vote du joueur. Défaut 1.</summary>
        public int GetWeight(PlayerController voter)
        {
            int weight;
            // Weights are keyed by PlayerId. A player who has not been set yet counts as 1, for
            // example when NewData starts them empty.
            return Weights.TryGetValue(voter.Ref.PlayerId, out weight) ? weight : 1;
        }

        /// <summary>Fixe le poids du vote du joueur.</summary>
        public void SetWeight(PlayerController voter, int weight)
        {
            // The weight is stored as given, with no range check, so 0 or a negative value is
            // kept.
            Weights[voter.Ref.PlayerId] = weight;
        }

        /// <summary>
        /// Le joueur éliminé par le vote, ou null s'il n'est pas renseigné.
        /// </summary>
        public PlayerController Eliminated
        {
            get
            {
                object candidate;
                // The cast throws if the slot holds anything other than a PlayerController.
                return _data.TryGetValue("eliminated", out candidate) ? (PlayerController)candidate : null;
            }
        }

        public bool Cancel
        {
            // The pipeline decides how the stored flag is read, so setting and reading both go
            // through HookPipeline.
            get { return HookPipeline.IsCancelled(_data); }
            set { _data["cancel"] = HookPipeline.Box(value); }
        }
    }

    /// <summary>
    /// L'ordre des corrections sur <c>GameManager.EndVote</c>.
    /// </summary>
    public static class VoteRules
    {
        /// <summary>La méthode d'origine que ce point d'appui remplace.</summary>
        public const string Method = "GameManager.EndVote";

        /// <summary>Étape jouée avant la méthode d'origine.</summary>
        public static void Before(int priority, string owner, Action<VoteContext> step)
        {
            // A fresh context wraps the same dictionary, so weights set by one step are seen by
            // later steps and by the After phase.
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, delegate (IDictionary<string, object> data)
            {
                step(new VoteContext(data));
            });
        }

        /// <summary>Étape jouée après la méthode d'origine.</summary>
        public static void After(int priority, string owner, Action<VoteContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.After, delegate (IDictionary<string, object> data)
            {
                step(new VoteContext(data));
            });
        }

        /// <summary>Données de départ : poids vides, rien d'annulé.</summary>
        public static IDictionary<string, object> NewData()
        {
            // Weights start empty, so every voter weighs 1 until a step sets a value.
            return new Dictionary<string, object>
            {
                { "weights", new Dictionary<int, int>() },
                { "cancel", HookPipeline.False }
            };
        }
    }
}
