/*
 * Exercises the static gateways through which one mod reaches features another mod provides. Each
 * test publishes plain delegates that record their calls, drives the gateway's public methods,
 * then checks what reached the delegates and what came back. Where nothing is published, the
 * gateways must return neutral defaults rather than fail. Published delegates live in shared
 * static state, so a publication stays in place for later tests unless it is cleared by key, as
 * the default-values test does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LycansMods.Shared;
using UnityEngine;
using Xunit;

namespace LycansMod.Tests
{
    /// <summary>Gateways that another mod fills by publishing delegates, and what they give without it.</summary>
    public class GatewayTests
    {
        /// <summary>
        /// Empty Item subclass, so item definitions have a concrete type and the spawn delegate can
        /// return a real component.
        /// </summary>
        private sealed class Torch : Item
        {
        }

        /// <summary>
        /// Empty marker type given as the effect type; nothing in it is used.
        /// </summary>
        private sealed class Speed
        {
        }

        [Fact]
        public void CustomAnimationsPlayThroughThePublishedImplementation()
        {
            // ChannelTests.Player(n) gives a player whose Index is n, as the "33" recorded in the
            // effect test shows.
            PlayerController player = ChannelTests.Player(31);
            var calls = new List<string>();
            // IsPlaying is answered by calls.Count == 1, so it reads true only between the single
            // Play and the Stop.
            CustomAnimations.PublishImplementation((p, id) => calls.Add("play " + id), p => calls.Add("stop"), p => calls.Count == 1);
            CustomAnimations.Define("test.wave", new[] { new AnimationClip() });
            // A clip array holding only null is refused, and the assertions below show this id
            // never joins Ids.
            CustomAnimations.Define("test.broken", new AnimationClip[] { null });

            CustomAnimations.Play(player, "test.wave");
            bool playing = CustomAnimations.IsPlaying(player);
            CustomAnimations.Stop(player);
            // A null player never reaches the play delegate, which is why calls ends with only two
            // entries.
            CustomAnimations.Play(null, "test.wave");

            Assert.Equal(new[] { "play test.wave", "stop" }, calls);
            Assert.True(playing);
            Assert.Contains("test.wave", CustomAnimations.Ids);
            Assert.DoesNotContain("test.broken", CustomAnimations.Ids);
        }

        [Fact]
        public void GatewaysWithoutAnImplementationDoNothingAndGiveDefaults()
        {
            // Clears what earlier tests published under each of these gateway keys, so every call
            // below meets an empty gateway.
            Helpers.Clear("lycans.mods.animations.play", "lycans.mods.animations.playing", "lycans.mods.effects.apply",
                "lycans.mods.items.spawn", "lycans.mods.disease.enabled", "lycans.mods.disease.infect", "lycans.mods.disease.stage",
                "lycans.mods.roles.get", "lycans.mods.roles.set", "lycans.mods.roles.slotcount", "lycans.mods.proposals.list",
                "lycans.mods.proposals.submit", "lycans.mods.colors.get", "lycans.mods.colors.set", "lycans.mods.colors.count", "lycans.mods.replay.record");
            PlayerController player = ChannelTests.Player(32);

            // The no-op calls all run inside the log capture, but only Set and Submit are checked
            // for a message naming the missing mod.
            string log = Helpers.Logged(() =>
            {
                CustomAnimations.Play(player, "any");
                CustomEffects.Apply("any", player, 1f);
                Disease.Infect(player);
                ExtendedRoles.Set(32, ExtendedRole.None);
                ModProposals.Submit("mod", "field", 0f, 1f);
                PlayerColors.Set(player, 3);
                Replay.Record("any");
            });

            Assert.False(CustomAnimations.IsPlaying(player));
            Assert.Null(CustomItems.Spawn("any", Vector3.zero, Quaternion.identity));
            Assert.Equal((false, 0), (Disease.IsEnabled, Disease.Stage(player)));
            Assert.Equal((false, 0, ExtendedRole.None), (ExtendedRoles.IsAvailable, ExtendedRoles.SlotCount, ExtendedRoles.Get(player)));
            Assert.Equal((false, 0), (ModProposals.IsAvailable, ModProposals.List().Count));
            // PlayerColors.Get falls back to the player's own index, 32 here, and to 0 for a null
            // player.
            Assert.Equal((false, 32, 0, 0), (PlayerColors.IsAvailable, PlayerColors.Get(player), PlayerColors.Get(null), PlayerColors.Count));
            Assert.Contains("Set ignoré : mod_roles non chargé", log);
            Assert.Contains("Submit ignoré : mod_council non chargé", log);
        }

        [Fact]
        public void CustomEffectsAreSortedOrdinalAndAppliedThroughTheMod()
        {
            CustomEffects.Define("test.b", typeof(Speed), () => true, () => 5f);
            // Keys that differ only by case make two distinct definitions.
            CustomEffects.Define("test.B", typeof(Speed), () => true, () => 5f);
            var applied = new List<string>();
            CustomEffects.PublishApply((key, target, duration) => applied.Add(key + " " + target.Index + " " + duration));

            CustomEffects.Apply("test.b", ChannelTests.Player(33), 2f);
            // A null target is dropped before the delegate, so only one application is recorded.
            CustomEffects.Apply("test.b", null, 2f);

            var keys = CustomEffects.Definitions().Keys.Where(k => k.StartsWith("test.")).ToArray();
            // Ordinal order puts uppercase first, so "test.B" (B is 0x42) comes before "test.b" (b
            // is 0x62).
            Assert.Equal(new[] { "test.B", "test.b" }, keys);
            // The duration 2f appears as "2" once concatenated into the string.
            Assert.Equal(new[] { "test.b 33 2" }, applied);
        }

        [Fact]
        public void CustomItemsSpawnThroughTheModAndKnowTheKeyOfAnInstance()
        {
            CustomItems.Define("test.torch.b", typeof(Torch), () => null, 1f, () => true);
            CustomItems.Define("test.torch.a", typeof(Torch), () => null, 1f, () => true);
            var torch = new GameObject("Torch").AddComponent<Torch>();
            // The delegate returns the torch only for key a. KeyOf must then map this instance
            // back to that key, even though both keys share the Torch type.
            CustomItems.PublishSpawn((key, position, rotation) => key == "test.torch.a" ? torch : null);

            Assert.Same(torch, CustomItems.Spawn("test.torch.a", Vector3.zero, Quaternion.identity));
            Assert.Equal("test.torch.a", CustomItems.KeyOf(torch));
            // An Item that Spawn never returned has no key.
            Assert.Null(CustomItems.KeyOf(new GameObject("Plain").AddComponent<Item>()));
            Assert.Null(CustomItems.KeyOf(null));
        }

        [Fact]
        public void DiseaseCallsThePublishedMod()
        {
            var infected = new HashSet<int>();
            // Stage answers 2 while the index is in the set, and 0 after Cure removes it.
            Disease.PublishImplementation(() => true, p => infected.Add(p.Index), p => infected.Remove(p.Index), p => infected.Contains(p.Index) ? 2 : 0);
            PlayerController player = ChannelTests.Player(34);

            Disease.Infect(player);
            int stage = Disease.Stage(player);
            Disease.Cure(player);

            Assert.True(Disease.IsEnabled);
            Assert.Equal(2, stage);
            Assert.Equal(0, Disease.Stage(player));
        }

        [Fact]
        public void ExtendedRolesCrossAsIntsAndDeclaredWolfRolesJoinTheWolfTeam()
        {
            var roles = new Dictionary<int, int>();
            // Roles are stored in the dictionary as ints and cast back on Get, with 0 for an index
            // never set. The final 12 is what SlotCount reports.
            ExtendedRoles.PublishImplementation(i => (ExtendedRole)(roles.TryGetValue(i, out int r) ? r : 0), (i, r) => roles[i] = (int)r, 12);
            // A role given only by its numeric value, showing that any int crosses the gateway.
            var alpha = (ExtendedRole)7;
            // The true argument marks the role as wolf team, and IsWolfTeam honours it for a
            // player whose game role is not Wolf.
            ExtendedRoles.RegisterDisplay(alpha, "role.alpha", Color.white, true, suffix: () => "*");
            PlayerController player = ChannelTests.Player(35), wolf = ChannelTests.Player(36);
            wolf.Role = PlayerController.PlayerRole.Wolf;

            // This is checked before Set: index 35 is absent, so its role reads as 0 and the
            // player is not on the wolf team.
            Assert.False(ExtendedRoles.IsWolfTeam(player));
            ExtendedRoles.Set(35, alpha);

            Assert.Equal(alpha, ExtendedRoles.Get(player));
            Assert.Equal(12, ExtendedRoles.SlotCount);
            Assert.True(ExtendedRoles.IsWolfTeam(player));
            Assert.True(ExtendedRoles.IsWolfTeam(wolf));
            Assert.False(ExtendedRoles.IsWolfTeam(null));
            Assert.True(ExtendedRoles.TryGetDisplay(alpha, out string key, out _, out _, out _, out Func<string> suffix));
            Assert.Equal(("role.alpha", "*"), (key, suffix()));
            // An unregistered role yields false, with a null key and wolfTeam false.
            Assert.False(ExtendedRoles.TryGetDisplay((ExtendedRole)99, out key, out _, out bool wolfTeam, out _, out _));
            Assert.Equal((null, false), (key, wolfTeam));
        }

        [Fact]
        public void ProposalsTravelAsHashesAndComeBackAsSlots()
        {
            var submitted = new List<string>();
            var calls = new List<string>();
            // Five delegates are published, in this order: submit, vote, host decide, host close
            // and the slot list.
            ModProposals.PublishImplementation(
                (mod, field, oldValue, newValue) => submitted.Add(mod + " " + field + " " + oldValue + " " + newValue),
                (slot, yes) => calls.Add("vote " + slot + " " + yes),
                (slot, yes) => calls.Add("decide " + slot + " " + yes),
                slot => calls.Add("close " + slot),
                () => new[] { new ProposalSlot(3, ProposalStatus.Voting, "Mod", "Field", 1f, 2f, 7, 4, 1) });

            ModProposals.Submit("Mod", "Field", 1f, 2f);
            ModProposals.Vote(3, true);
            ModProposals.HostDecide(3, false);
            ModProposals.HostCloseVote(3);
            ProposalSlot slot = ModProposals.List().Single();

            // Submit forwards the int hashes of the mod and field names, not the strings
            // themselves.
            Assert.Equal(new[] { ModProposals.Hash("Mod") + " " + ModProposals.Hash("Field") + " 1 2" }, submitted);
            Assert.Equal(new[] { "vote 3 True", "decide 3 False", "close 3" }, calls);
            Assert.Equal((3, ProposalStatus.Voting, "Mod", "Field", 1f, 2f, 7, 4, 1),
                (slot.Index, slot.Status, slot.ModName, slot.FieldLabel, slot.OldValueRaw, slot.NewValueRaw, slot.AuthorPlayerId, slot.VotesFor, slot.VotesAgainst));
        }

        [Fact]
        public void HashIsFnv1a32OverUtf16Chars()
        {
            // An empty string folds in no characters, so FNV-1a returns its offset basis. The
            // casts are unchecked because each expected unsigned value exceeds int.MaxValue.
            Assert.Equal(unchecked((int)2166136261u), ModProposals.Hash(""));
            Assert.Equal(unchecked((int)0xe40c292cu), ModProposals.Hash("a"));
            Assert.Equal(unchecked((int)0xbf9cf968u), ModProposals.Hash("foobar"));
        }

        [Fact]
        public void PlayerColorsSkinsLookupAndReplayReachTheirMods()
        {
            var colors = new Dictionary<int, int>();
            // Get uses -1 for an unknown index, but the player is set before being read, so 5
            // comes back; the last delegate makes Count 8.
            PlayerColors.PublishImplementation(i => colors.TryGetValue(i, out int c) ? c : -1, (i, c) => colors[i] = c, () => 8);
            var animator = new GameObject("Skin").AddComponent<Animator>();
            // Registering a skin also adds an animator lookup under "skin." plus the skin id. Its
            // delegate resolves by player index, 37 here, and gives null for any other.
            PlayerSkins.Register("test.fox", "Fox", false, (i, on) => { }, (i, on) => { }, (i, c) => { }, i => i == 37 ? animator : null);
            var registry = new GameObject("Registry").AddComponent<PlayerRegistry>();
            // PlayerLookup.ByIndex searches this registry's Players list, so the instance and the
            // added player must both be in place before the lookup.
            PlayerRegistry.Instance = registry;
            PlayerController player = ChannelTests.Player(37);
            registry.Players.Add(player);
            var recorded = new List<string>();
            // The one-argument Record passes a null payload, which this delegate records as the
            // bare action name, "dawn".
            Replay.PublishImplementation((action, payload) => recorded.Add(action + (payload == null ? "" : " " + payload["x"])));

            PlayerColors.Set(player, 5);
            Replay.Record("kill", new Dictionary<string, object> { ["x"] = 1 });
            Replay.Record("dawn");

            Assert.Equal((true, 5, 8), (PlayerColors.IsAvailable, PlayerColors.Get(player), PlayerColors.Count));
            Assert.Equal("Fox", PlayerSkins.Definitions()["test.fox"][0]);
            Assert.Same(animator, CustomAnimations.Animators()["skin.test.fox"](player));
            Assert.Null(CustomAnimations.Animators()["skin.test.fox"](null));
            Assert.Same(player, PlayerLookup.ByIndex(37));
            Assert.Null(PlayerLookup.ByIndex(38));
            Assert.Equal(new[] { "kill 1", "dawn" }, recorded);
        }
    }
}
