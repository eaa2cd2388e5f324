/*
 * Tests run inside the InWorld harness and check that a NetworkBehaviour registered with
 * ModNetworkHub travels on the carrier object the host spawns. They also check that a client
 * holding no cached reference finds the scene replica again through a throttled scan, and that
 * only a server with an open session spawns a carrier. The second test drives GamePhases through
 * nightfall, dawn and the end of the vote against the lighting manager and vote timer. Each test
 * flips World.Runner and game-state flags in sequence, so every assertion sees the combined effect
 * of the steps before it.
 */
using System.Linq;
using Fusion;
using LycansMods.Shared;
using UnityEngine;
using Xunit;

namespace LycansMod.Tests
{
    /// <summary>The network carrier of mod behaviours, and the phases forced by the server.</summary>
    public class NetworkTests : InWorld
    {
        /// <summary>
        /// Counts Spawned calls so the test can prove the carrier spawned it exactly once, on the
        /// world's runner.
        /// </summary>
        private sealed class VoteCounter : NetworkBehaviour
        {
            public int SpawnedCalls;

            public override void Spawned() => SpawnedCalls++;
        }

        /// <summary>
        /// Matches the instantiated "(Clone)" name, so the prefab itself never counts as a replica.
        /// </summary>
        private static NetworkObject[] Clones => Object.FindObjectsOfType<NetworkObject>().Where(o => o.name == "LycansModNetworkCarrier(Clone)").ToArray();

        [Fact]
        public void ARegisteredBehaviourRidesTheCarrierThatTheHostSpawnsAndClientsFindIt()
        {
            // Registered before Start, so the carrier spawned during start already has this
            // behaviour attached.
            ModNetworkHub.Register<VoteCounter>();
            Start(devMode: false);

            NetworkObject carrier = ModNetworkHub.Carrier;
            VoteCounter counter = carrier.GetComponent<VoteCounter>();
            Assert.Equal("LycansModNetworkCarrier(Clone)", carrier.name);
            Assert.True(carrier.IsValid);
            Assert.Equal((1, World.Runner), (counter.SpawnedCalls, counter.Runner));
            Assert.Contains(typeof(VoteCounter).FullName, ModNetworkHub.RegisteredTypeNames);

            // A client holds no reference: it finds the valid replica in the scene, not the prefab,
            // and scans at most every half second.
            Helpers.Clear("lycans.mods.network.carrier");
            // One second is past the half-second scan interval, so the hub rescans and still
            // returns the same carrier.
            Frame(1f);
            Assert.Same(carrier, ModNetworkHub.Carrier);
            Object.Destroy(carrier.gameObject);
            Assert.Null(ModNetworkHub.Carrier);
            // Spawned creates a new carrier, but after the cache is cleared the hub reports null
            // until 0.6 s passes the half-second interval; only then does it find the single
            // clone.
            World.Game.Spawned();
            Helpers.Clear("lycans.mods.network.carrier");
            Assert.Null(ModNetworkHub.Carrier);
            Frame(0.6f);
            Assert.Same(Clones.Single(), ModNetworkHub.Carrier);

            // Only the host spawns, and only in an open session.
            World.Runner.IsServer = false;
            World.Game.Spawned();
            World.Runner.IsServer = true;
            World.Runner.SessionInfo.IsOpen = false;
            World.Game.Spawned();
            Assert.Single(Clones);
        }

        [Fact]
        public void NightDawnAndTheEndOfTheVoteAreForcedOnTheServerOnly()
        {
            Start(devMode: false);
            LightingManager lighting = GameManager.LightingManager;
            GameManager.State.Current = GameState.EGameState.Playing;

            // On the server, StartNight starts a lighting transition and logs it, and while that
            // transition runs neither phase can start again.
            Assert.False(GamePhases.CanStartDawn);
            string log = Helpers.Logged(GamePhases.StartNight);
            Assert.True(lighting.IsTransition);
            Assert.Contains("Transition forcée (tombée de la nuit).", log);
            Assert.False(GamePhases.CanStartNight);

            // Once it is already night with no transition running, StartNight does nothing and
            // dawn becomes possible.
            lighting.IsTransition = false;
            lighting.IsNight = true;
            GamePhases.StartNight();
            Assert.False(lighting.IsTransition);
            Assert.True(GamePhases.CanStartDawn);
            GamePhases.Transition();
            Assert.True(lighting.IsTransition);

            // Outside the VoteEnd state the timer stays idle; in VoteEnd it is set to 0.1 s
            // remaining, compared to three decimals.
            GamePhases.EndVote();
            Assert.False(World.Game.VoteTimer.IsRunning);
            GameManager.State.Current = GameState.EGameState.VoteEnd;
            GamePhases.EndVote();
            Assert.Equal(0.1f, World.Game.VoteTimer.RemainingTime(World.Runner).Value, 3);

            // With the timer and transition reset and IsServer false, both EndVote and Transition
            // leave everything untouched.
            World.Game.VoteTimer = default(TickTimer);
            lighting.IsTransition = false;
            World.Runner.IsServer = false;
            GamePhases.EndVote();
            GameManager.State.Current = GameState.EGameState.Playing;
            GamePhases.Transition();
            Assert.False(World.Game.VoteTimer.IsRunning);
            Assert.False(lighting.IsTransition);

            World.Runner.IsServer = true;
            // A finished game blocks dawn even on the server.
            World.Game.IsFinished = true;
            Assert.False(GamePhases.CanStartDawn);
        }
    }
}
