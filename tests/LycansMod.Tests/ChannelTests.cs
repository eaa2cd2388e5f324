/*
 * Exercises each hook channel the way the mod that patches it drives it. A test registers steps at
 * rising priorities through a rules class and builds or resets the shared data dictionary. It then
 * runs that data through HookPipeline or the channel's own Run and checks what the steps left
 * behind. Together the tests pin down the shared pipeline rules: steps run in priority order, and
 * RunBefore returns true once a step cancels or handles, which skips all later Before steps. After
 * steps still run after a cancel, and decision and offer channels stop at the first step that
 * answers. Steps are static registrations, so every test starts from cleared hooks.
 */
using System.Collections.Generic;
using Fusion;
using LycansMods.Shared;
using UnityEngine;
using Xunit;

namespace LycansMod.Tests
{
    /// <summary>Each channel as the mod that patches its game method runs it.</summary>
    public class ChannelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so clearing here drops steps registered by
        /// earlier tests; otherwise those steps would still run inside this test's pipelines.
        /// </summary>
        public ChannelTests() => Helpers.ClearHooks();

        /// <summary>
        /// Makes a player on its own GameObject whose Ref is its index plus 100, so Player(1)
        /// carries PlayerRef 101 and distinct indices give distinct refs.
        /// </summary>
        internal static PlayerController Player(int index)
        {
            var player = new GameObject("Player" + index).AddComponent<PlayerController>();
            player.Index = index;
            player.Ref = new PlayerRef(index + 100);
            return player;
        }

        [Fact]
        public void CanMoveTakesTheFirstDecisionAndClientDecidesHandsOn()
        {
            PlayerController frozen = Player(1), free = Player(2);
            // For frozen, pass answers ClientDecides and freeze answers ForceFalse, so Run returns
            // ForceFalse without reaching release. For free, both earlier steps answer
            // ClientDecides, so release's ForceTrue is taken.
            CanMoveRules.Decide(10, "pass", p => CanMoveDecision.ClientDecides);
            CanMoveRules.Decide(20, "freeze", p => p == frozen ? CanMoveDecision.ForceFalse : CanMoveDecision.ClientDecides);
            CanMoveRules.Decide(30, "release", p => CanMoveDecision.ForceTrue);
            IDictionary<string, object> data = CanMoveRules.NewData();

            Assert.Equal((int)CanMoveDecision.ForceFalse, CanMoveRules.Run(data, frozen));
            Assert.Equal((int)CanMoveDecision.ForceTrue, CanMoveRules.Run(data, free));
        }

        [Fact]
        public void CanMoveWithoutRulesLeavesItToTheClient()
        {
            // With no steps registered at all, Run falls back to ClientDecides.
            Assert.Equal((int)CanMoveDecision.ClientDecides, CanMoveRules.Run(CanMoveRules.NewData(), Player(1)));
        }

        [Fact]
        public void VictoryStopsAtTheFirstDecisionAndSeesTheCounts()
        {
            // The state is Meeting, so the watch step reads IsMeeting as true.
            GameManager.State = new GameState { Current = GameState.EGameState.Meeting };
            bool? meeting = null;
            // watch returns None, so it only records and passes the decision on to later steps.
            VictoryRules.Decide(10, "watch", ctx => { meeting = ctx.IsMeeting; return VictoryDecision.None; });
            VictoryRules.Decide(20, "wolves", ctx => ctx.WolvesAlive >= ctx.OthersAlive && !ctx.FromScore ? VictoryDecision.WolvesWin : VictoryDecision.None);
            VictoryRules.Decide(30, "nobody", ctx => VictoryDecision.NoOneWins);

            // The first call stops at the wolves step's WolvesWin. The second call differs only in
            // its first argument, which makes the wolves step return None, so the decision falls
            // through to nobody's NoOneWins.
            Assert.Equal((int)VictoryDecision.WolvesWin, VictoryRules.Run(false, 2, 2));
            Assert.Equal((int)VictoryDecision.NoOneWins, VictoryRules.Run(true, 2, 2));
            Assert.True(meeting);
        }

        [Fact]
        public void PlayerScaleFactorsMultiplyAndOnlyARealChangeIsInstant()
        {
            PlayerController player = Player(3);
            PlayerScaleRules.Factor(10, "half", p => 0.5f);
            PlayerScaleRules.Factor(20, "grow", p => 1.2f);
            PlayerScaleRules.Factor(30, "same", p => 1f, instantShrink: true);
            IDictionary<string, object> data = PlayerScaleRules.NewData();

            // Factors multiply: 0.5 × 1.2 × 1 = 0.6. The step at 30 asks for an instant shrink,
            // yet instant stays false because its factor of 1 changes nothing.
            Assert.Equal(0.6f, PlayerScaleRules.Run(data, player, out bool instant), 4);
            Assert.False(instant);

            // Although it is registered after NewData, this step still runs on the next Run with
            // the same data: 0.6 × 0.5 = 0.3. Because this is a real shrink with instantShrink, it
            // sets instant.
            PlayerScaleRules.Factor(40, "shrink", p => 0.5f, instantShrink: true);
            Assert.Equal(0.3f, PlayerScaleRules.Run(data, player, out instant), 4);
            Assert.True(instant);
        }

        [Fact]
        public void VoteWeightsDefaultToOneAndCarryFromBeforeToAfter()
        {
            PlayerController mayor = Player(4), other = Player(5);
            var seen = new List<int>();
            // A weight not yet set reads as 1, so mayor ends at 2 while other stays at 1.
            VoteRules.Before(10, "mayor", ctx => ctx.SetWeight(mayor, ctx.GetWeight(mayor) + 1));
            // Eliminated is other, so this step sets Cancel. RunBefore then returns true and late
            // never runs, which is why -1 never reaches seen.
            VoteRules.Before(20, "veto", ctx => ctx.Cancel = ctx.Eliminated == other);
            VoteRules.Before(30, "late", ctx => seen.Add(-1));
            // After steps still run after a cancel and see the weights the Before steps set.
            VoteRules.After(40, "count", ctx => { seen.Add(ctx.GetWeight(mayor)); seen.Add(ctx.GetWeight(other)); });

            IDictionary<string, object> data = VoteRules.NewData();
            // The eliminated player must be stored under this key before the run, because the veto
            // step reads it.
            data["eliminated"] = other;
            Assert.True(HookPipeline.RunBefore(VoteRules.Method, data));
            HookPipeline.RunAfter(VoteRules.Method, data);

            Assert.Equal(new[] { 2, 1 }, seen);
        }

        [Fact]
        public void LootValuesStartFromTheLootAndACancelStopsLaterSteps()
        {
            var loot = new GameObject("Loot").AddComponent<Loot>();
            loot.ScoreValue = 3;
            loot.HungerValue = 10;
            int hungerSeenAfter = 0;
            // Score and Hunger start from the loot's ScoreValue and HungerValue.
            LootRules.Before(10, "double", ctx => ctx.Score *= 2);
            LootRules.Before(20, "starve", ctx => { ctx.Hunger = 0; ctx.Cancel = ctx.Loot.ScoreValue > 5; });
            LootRules.Before(30, "bonus", ctx => ctx.Score += 1);
            LootRules.After(40, "read", ctx => hungerSeenAfter = ctx.Hunger);

            IDictionary<string, object> data = LootRules.NewData(Player(6), loot);
            // With ScoreValue 3 nothing cancels: double gives 3 × 2 = 6 and bonus adds 1 for 7,
            // and RunBefore returns false.
            Assert.False(HookPipeline.RunBefore(LootRules.Method, data));
            HookPipeline.RunAfter(LootRules.Method, data);
            Assert.Equal(7, data["score"]);
            // The After step sees the Hunger that starve set to 0, not the loot's 10.
            Assert.Equal(0, hungerSeenAfter);

            loot.ScoreValue = 6;
            data = LootRules.NewData(Player(6), loot);
            // With ScoreValue 6, starve cancels after double has made 12, so bonus is skipped and
            // the score stays at 12.
            Assert.True(HookPipeline.RunBefore(LootRules.Method, data));
            Assert.Equal(12, data["score"]);
        }

        [Fact]
        public void InteractFindsTheTargetedPlayerThroughParentsAndHandledStops()
        {
            PlayerController actor = Player(7), aimed = Player(8);
            var collider = new GameObject("Collider");
            // The collider is only a child of aimed, so TargetPlayer has to walk up the targeted
            // object's parents to find the player.
            collider.transform.SetParent(aimed.transform, false);
            actor._targetObject = collider;
            PlayerController found = null;
            bool later = false;
            InteractRules.Before(10, "find", ctx => { found = ctx.TargetPlayer; ctx.Handled = ctx.IsPrimary; });
            InteractRules.Before(20, "later", ctx => later = true);

            // A primary interaction sets Handled, which ends the run the way a cancel does:
            // RunBefore returns true and later never runs.
            Assert.True(HookPipeline.RunBefore(InteractRules.Method, InteractRules.NewData(actor, true)));
            Assert.Same(aimed, found);
            Assert.False(later);

            actor._targetObject = null;
            // With no targeted object, TargetPlayer is null and Handled stays false, so later
            // runs.
            Assert.False(HookPipeline.RunBefore(InteractRules.Method, InteractRules.NewData(actor, false)));
            Assert.Null(found);
            Assert.True(later);
        }

        [Fact]
        public void GameStateStepsSeeTheEntryAndRoundStartRunsOnlyOnTheServerFromRoleSelection()
        {
            var entered = new List<GameState.EGameState>();
            int rounds = 0;
            // Cancel follows IsPlayer. The data built below makes RunBefore return true, so
            // IsPlayer reads false for it.
            GameStateRules.BeforeEnter(GameState.EGameState.Meeting, 10, "watch", ctx => { entered.Add(ctx.From); ctx.Cancel = !ctx.IsPlayer; });
            GameStateRules.AfterEnter(GameState.EGameState.Meeting, 20, "after", ctx => entered.Add(ctx.Entered));
            GameStateRules.OnRoundStartServer(10, "round", () => rounds++);

            string meeting = GameStateRules.Method(GameState.EGameState.Meeting);
            IDictionary<string, object> data = GameStateRules.NewData(GameState.EGameState.Meeting, GameState.EGameState.Playing, true, false);
            // Each entered state gets its own method name: GameState.Enter followed by the state's
            // name.
            Assert.Equal("GameState.Enter.Meeting", meeting);
            Assert.True(HookPipeline.RunBefore(meeting, data));
            HookPipeline.RunAfter(meeting, data);
            // The Before step sees the state being left (Playing), and the After step sees the
            // state entered (Meeting).
            Assert.Equal(new[] { GameState.EGameState.Playing, GameState.EGameState.Meeting }, entered);

            string round = GameStateRules.Method(GameState.EGameState.PreStartRound);
            // Only the first of these three calls counts a round. The second differs in its third
            // argument, and the third comes from Playing instead of SelectClassAndRole.
            HookPipeline.RunAfter(round, GameStateRules.NewData(GameState.EGameState.PreStartRound, GameState.EGameState.SelectClassAndRole, true, true));
            HookPipeline.RunAfter(round, GameStateRules.NewData(GameState.EGameState.PreStartRound, GameState.EGameState.SelectClassAndRole, false, true));
            HookPipeline.RunAfter(round, GameStateRules.NewData(GameState.EGameState.PreStartRound, GameState.EGameState.Playing, true, true));
            Assert.Equal(1, rounds);
        }

        [Fact]
        public void MovementStepsEditTheInputInPlaceAndResetClearsCancel()
        {
            PlayerController player = Player(9);
            var handler = new GameObject("Move").AddComponent<CharacterMovementHandler>();
            float speedAfter = 0f;
            MovementRules.Before(10, "slow", ctx => { ctx.Speed *= 0.5f; ctx.Cancel = ctx.Teleported; });
            MovementRules.Before(20, "mirror", ctx => ctx.X = -ctx.X);
            MovementRules.After(30, "read", ctx => speedAfter = ctx.Handler == handler ? ctx.Speed : -1f);

            IDictionary<string, object> data = MovementRules.NewData();
            // The last argument reaches Teleported. It is true here, so slow halves 6 to 3 and
            // cancels, and mirror is skipped.
            MovementRules.Reset(data, handler, player, 1f, 0.5f, 6f, true);
            Assert.True(HookPipeline.RunBefore(MovementRules.Method, data));
            // values holds X first and speed third; X stays 1 because mirror never ran.
            Assert.Equal(new[] { 1f, 0.5f, 3f }, (float[])data["values"]);

            // Reset refills the same dictionary and clears the earlier Cancel. This time RunBefore
            // returns false and mirror turns X into -1.
            MovementRules.Reset(data, handler, player, 1f, 0.5f, 6f, false);
            Assert.False(HookPipeline.RunBefore(MovementRules.Method, data));
            HookPipeline.RunAfter(MovementRules.Method, data);
            Assert.Equal(new[] { -1f, 0.5f, 3f }, (float[])data["values"]);
            // The After step sees the handler passed to Reset and the halved speed of 3.
            Assert.Equal(3f, speedAfter);
        }

        [Fact]
        public void ObjectTargetTakesTheFirstOffer()
        {
            var door = new GameObject("Door");
            var chest = new GameObject("Chest");
            bool askedLater = false;
            ObjectTargetRules.Offer(10, "decline", ctx => false);
            // door always sets Target but accepts only under distance 2.
            ObjectTargetRules.Offer(20, "door", ctx => { ctx.Target = door; return ctx.Distance < 2f; });
            ObjectTargetRules.Offer(30, "chest", ctx => { askedLater = true; ctx.Target = chest; return true; });

            IDictionary<string, object> data = ObjectTargetRules.NewData();
            ObjectTargetRules.Reset(data, Player(10), null, 1f);
            // At distance 1 door accepts, so chest is never asked.
            HookPipeline.RunBefore(ObjectTargetRules.Method, data);
            Assert.Same(door, data["target"]);
            Assert.False(askedLater);

            ObjectTargetRules.Reset(data, Player(10), null, 5f);
            // At distance 5 door declines after setting Target. chest then overwrites Target and
            // accepts.
            HookPipeline.RunBefore(ObjectTargetRules.Method, data);
            Assert.Same(chest, data["target"]);
        }

        [Fact]
        public void PlayerTargetRangeIsAdjustedBeforeOffersAndResetEachRun()
        {
            PlayerController hunter = Player(11), prey = Player(12);
            var offeredTo = new List<string>();
            // Range steps run before any offer; this one raises hunter's range from 2 to 3.
            PlayerTargetRules.AdjustRange(10, "reach", ctx => { if (ctx.Player == hunter) ctx.Range += 1f; });
            PlayerTargetRules.Offer(20, "first", ctx => { offeredTo.Add("first"); return ctx.InRange; });
            PlayerTargetRules.Offer(30, "second", ctx => { offeredTo.Add("second"); return true; });

            IDictionary<string, object> data = PlayerTargetRules.NewData();
            PlayerTargetRules.Reset(data, hunter, prey, 2f);
            // first accepts, because InRange is true for hunter here, so second is not asked.
            HookPipeline.RunBefore(PlayerTargetRules.Method, data);
            HookPipeline.RunAfter(PlayerTargetRules.Method, data);
            Assert.Equal(new[] { "first" }, offeredTo);

            // Reset restores the range from its argument on each run, and prey gets no adjustment,
            // so values[1] stays 1.5. first declines this time, and second accepts and sets
            // offered.
            PlayerTargetRules.Reset(data, prey, hunter, 1.5f);
            HookPipeline.RunBefore(PlayerTargetRules.Method, data);
            HookPipeline.RunAfter(PlayerTargetRules.Method, data);
            Assert.Equal(1.5f, ((float[])data["values"])[1]);
            Assert.Equal(new[] { "first", "first", "second" }, offeredTo);
            Assert.True((bool)data["offered"]);
        }

        [Fact]
        public void InteractRayDistanceIsSetByTheLastStepAndResetByTheCaller()
        {
            GameManager.State = new GameState { Current = GameState.EGameState.Meeting };
            // Each AdjustDistance step rewrites Distance, and the last one to write wins: in a
            // meeting, far's 2 × 3 = 6 is replaced by 1.
            InteractRayRules.AdjustDistance(10, "far", ctx => ctx.Distance = ctx.Distance * 3f);
            InteractRayRules.AdjustDistance(20, "meeting", ctx => { if (ctx.IsMeeting) ctx.Distance = 1f; });

            IDictionary<string, object> data = InteractRayRules.NewData();
            InteractRayRules.Reset(data, Player(13), 2f);
            HookPipeline.RunBefore(InteractRayRules.Method, data);
            Assert.Equal(1f, ((float[])data["values"])[0]);

            // Outside a meeting only far applies: 2 × 3 = 6.
            GameManager.State.Current = GameState.EGameState.Playing;
            InteractRayRules.Reset(data, Player(13), 2f);
            HookPipeline.RunBefore(InteractRayRules.Method, data);
            Assert.Equal(6f, ((float[])data["values"])[0]);
        }

        [Fact]
        public void ItemSpawnEditsACopyOfThePrefabs()
        {
            var game = new GameObject("Game").AddComponent<GameManager>();
            var lantern = new GameObject("Lantern").AddComponent<Item>();
            game.spawnableItemPrefabs.Add(lantern);
            int spawned = 0;
            ItemSpawnRules.Before(10, "mod", ctx =>
            {
                // Prefabs is a copy of the game's list, so clearing it leaves spawnableItemPrefabs
                // still holding the lantern.
                ctx.Prefabs.Clear();
                ctx.CustomItems["torch"] = (position, rotation) => spawned++;
                // Game is the manager passed to NewData, so this sets BulletsAllowed to false.
                ctx.BulletsAllowed = ctx.Game != game;
            });

            IDictionary<string, object> data = ItemSpawnRules.NewData(game);
            HookPipeline.RunBefore(ItemSpawnRules.Method, data);
            ((Dictionary<string, System.Action<Vector3, Quaternion>>)data["custom"])["torch"](Vector3.zero, Quaternion.identity);

            Assert.Empty((List<Item>)data["prefabs"]);
            Assert.Single(game.spawnableItemPrefabs);
            Assert.False((bool)data["bullets"]);
            // Calling the stored torch spawner ran the step's delegate exactly once.
            Assert.Equal(1, spawned);
        }

        [Fact]
        public void PotionStepsShareTheNativeEffectList()
        {
            var native = new List<Effect> { new Effect(), new Effect() };
            int seen = 0;
            // NativeEffects is the caller's own list, so removing here shrinks native and the next
            // step counts 1.
            PotionRules.Before(10, "drop", ctx => ctx.NativeEffects.RemoveAt(0));
            PotionRules.Before(20, "count", ctx => seen = ctx.NativeEffects.Count);

            HookPipeline.RunBefore(PotionRules.Method, PotionRules.NewData(native));

            Assert.Equal(1, seen);
            Assert.Single(native);
        }

        [Fact]
        public void LightingStepsReadTheManagerAndTheFirstFlatRequestWins()
        {
            var manager = new GameObject("Lighting").AddComponent<LightingManager>();
            // The IsServer value seen by the steps follows this manager's Runner.
            manager.Runner = new NetworkRunner { IsServer = true };
            // A time of 19 makes IsNightTime true, as the update entry shows.
            manager._localTimeOfDay = 19f;
            var seen = new List<string>();
            LightingRules.OnUpdate(10, "update", ctx => seen.Add("update " + ctx.IsNightTime + " " + ctx.IsServer));
            LightingRules.OnNightChanged(10, "night", ctx => seen.Add("night " + ctx.TimeOfDay));
            // first returns IsNightTime, which is true at 19, so flat is set and second is not
            // asked.
            LightingRules.ForceFlatAmbient(10, "first", ctx => ctx.IsNightTime);
            LightingRules.ForceFlatAmbient(20, "second", ctx => { seen.Add("asked"); return true; });

            IDictionary<string, object> data = LightingRules.NewData();
            // Reset loads the manager's current values into the data, and the After runs read them
            // from there.
            LightingRules.Reset(data, manager);
            HookPipeline.RunAfter(LightingRules.UpdateMethod, data);
            HookPipeline.RunAfter(LightingRules.NightMethod, data);
            HookPipeline.RunAfter(LightingRules.AmbientMethod, data);
            Assert.True((bool)data["flat"]);
            Assert.Equal(new[] { "update True True", "night 19" }, seen);

            manager._localTimeOfDay = 12f;
            // Reset again so the data reflects time 12. first now declines and second is asked.
            LightingRules.Reset(data, manager);
            HookPipeline.RunAfter(LightingRules.AmbientMethod, data);
            Assert.Contains("asked", seen);
        }
    }
}
