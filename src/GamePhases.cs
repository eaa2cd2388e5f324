/*
 * Lets the server force the day/night transition or cut the vote short. InPlay gathers the checks:
 * a server runner, the Playing state, a lighting manager that is not already transitioning and a
 * game that is not finished. Transition sends the RPC and marks the transition as started, while
 * EndVote sets the vote timer to run out almost at once.
 */
using Fusion;

namespace LycansMods.Shared
{
    /// <summary>
    /// Forcer les phases depuis le serveur : transition jour/nuit et fin du vote.
    /// </summary>
    public static class GamePhases
    {
        private static NetworkRunner Runner
        {
            get { return GameManager.Instance == null ? null : GameManager.Instance.Runner; }
        }

        private static bool InPlay
        {
            get
            {
                return Runner != null && Runner.IsServer && GameManager.State != null
                    && GameManager.State.Current == GameState.EGameState.Playing
                    && GameManager.LightingManager != null
                    && !GameManager.LightingManager.IsTransition
                    && !GameManager.Instance.IsFinished;
            }
        }

        public static bool CanStartNight { get { return InPlay && !GameManager.LightingManager.IsNight; } }
        public static bool CanStartDawn { get { return InPlay && GameManager.LightingManager.IsNight; } }
        public static bool CanEndVote { get { return Runner != null && Runner.IsServer && GameManager.State != null && GameManager.State.Current == GameState.EGameState.VoteEnd; } }

        /// <summary>Declenche la transition en cours (aube si nuit, tombee sinon).</summary>
        public static void Transition()
        {
            if (!InPlay) return;
            GameManager.Rpc_Transition(Runner);
            // Set right away so that a second call before the lighting manager updates is refused
            // by InPlay.
            GameManager.LightingManager.IsTransition = true;
            // IsNight is still the phase being left, so night logs dawn and day logs nightfall.
            Log.Info("[GamePhases] Transition forcée (" + (GameManager.LightingManager.IsNight ? "aube" : "tombée de la nuit") + ").");
        }

        /// <summary>Transition directe si le jour est en cours.</summary>
        public static void StartNight()
        {
            if (CanStartNight) Transition();
        }

        /// <summary>Coupe le vote en cours.</summary>
        public static void EndVote()
        {
            if (!CanEndVote) return;
            // Rather than ending the vote directly, a 0.1 s timer lets the game's own expiry of
            // the timer end it.
            GameManager.Instance.VoteTimer = TickTimer.CreateFromSeconds(Runner, 0.1f);
            Log.Info("[GamePhases] Fin du vote forcée.");
        }
    }
}
