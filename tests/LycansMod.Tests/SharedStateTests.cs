/*
 * Tests cover the shared cross-mod services without the world harness. An action request goes
 * through a published sender delegate into Dispatch, which finds the handler by the name's hash
 * and resolves the actor index through PlayerRegistry. CursorControl reference-counts panels and
 * restores the cursor state it saved, and AdminCommands exposes entries as object arrays.
 * ModRegistry holds capabilities and delivers typed messages while isolating failing subscribers,
 * and NetworkedWeaving reads and writes fields by word index over an int pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using LycansMods.Shared;
using UnityEngine;
using Xunit;

namespace LycansMod.Tests
{
    /// <summary>Action requests, cursor control, admin commands, mod registry and networked weaving.</summary>
    public class SharedStateTests
    {
        /// <summary>
        /// xUnit constructs the class once per test, so every test starts with a fresh registry
        /// instance.
        /// </summary>
        public SharedStateTests()
        {
            var registry = new GameObject("Registry").AddComponent<PlayerRegistry>();
            PlayerRegistry.Instance = registry;
        }

        [Fact]
        public void ARequestTravelsThroughThePublishedSenderToTheHandlerWithItsActor()
        {
            // The player is added to the registry so the index sent with the request resolves back
            // to it.
            PlayerController actor = ChannelTests.Player(21);
            PlayerRegistry.Instance.Players.Add(actor);
            var sent = new List<bool>();
            // The sender records the broadcast flag and feeds the call straight into Dispatch, so
            // no network is involved.
            ActionRequests.PublishSender((broadcast, hash, actorIndex, value, position) =>
            {
                sent.Add(broadcast);
                ActionRequests.Dispatch(hash, actorIndex, value, position);
            });
            var got = new List<(PlayerController, int, float)>();
            ActionRequests.Register("test.open", (player, value, position) => got.Add((player, value, position.x)));

            Assert.True(ActionRequests.Request("test.open", actor, 4, new Vector3(1f, 0f, 0f)));
            // Broadcast sends with the broadcast flag, a null actor and a default position, so the
            // handler sees an x of 0.
            Assert.True(ActionRequests.Broadcast("test.open", null, 2));

            Assert.Equal(new[] { false, true }, sent);
            Assert.Equal(new[] { (actor, 4, 1f), ((PlayerController)null, 2, 0f) }, got);
        }

        [Fact]
        public void RequestsWithoutSenderUnknownActionsAndFailingHandlersAreLogged()
        {
            // With the sender key cleared there is no sender, so Request returns false and logs
            // that the action was ignored.
            Helpers.Clear("lycans.mods.actions.send");
            ActionRequests.Register("test.fail", (player, value, position) => throw new InvalidOperationException("broken"));
            bool requested = true;

            string log = Helpers.Logged(() =>
            {
                requested = ActionRequests.Request("test.fail", null, 1);
                // An unregistered hash is logged as an unknown action with its hash. A throwing
                // handler has its message logged rather than thrown out of Dispatch.
                ActionRequests.Dispatch(ModProposals.Hash("test.unknown"), -1, 0, Vector3.zero);
                ActionRequests.Dispatch(ModProposals.Hash("test.fail"), -1, 0, Vector3.zero);
            });

            Assert.False(requested);
            Assert.Contains("« test.fail » ignorée", log);
            Assert.Contains("Action inconnue (" + ModProposals.Hash("test.unknown") + ")", log);
            Assert.Contains("broken", log);
        }

        [Fact]
        public void OnlyTheInputAuthorityOnAForwardTickSends()
        {
            PlayerController player = ChannelTests.Player(22);
            // Sending needs a runner, a forward tick and input authority; missing any of them, or
            // passing a null player, gives false.
            player.Runner = new NetworkRunner { IsForward = true };
            player.HasInputAuthority = true;
            Assert.True(ActionRequests.ShouldSendFrom(player));

            player.Runner.IsForward = false;
            Assert.False(ActionRequests.ShouldSendFrom(player));
            player.Runner = null;
            Assert.False(ActionRequests.ShouldSendFrom(player));
            Assert.False(ActionRequests.ShouldSendFrom(null));
        }

        [Fact]
        public void TheFirstPanelFreesTheCursorAndTheLastRestoresIt()
        {
            Helpers.Clear("lycans.mods.cursor.count", "lycans.mods.cursor.previous");
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            // The first request frees the cursor and saves its prior state. Releasing one of two
            // requests keeps it free, and the last release restores the hidden, locked state.
            CursorControl.Request();
            CursorControl.Request();
            Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
            CursorControl.Release();
            Assert.True(Cursor.visible);
            CursorControl.Release();
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));

            // A release at zero does not push the count negative, so the next Request leaves it at
            // exactly 1.
            CursorControl.Release();
            CursorControl.Request();
            Assert.Equal(1, AppDomain.CurrentDomain.GetData("lycans.mods.cursor.count"));
            CursorControl.Release();
        }

        [Fact]
        public void AdminCommandsAreSharedWithTheirRunAndAvailability()
        {
            int runs = 0;
            AdminCommands.Register("Test", "Reset", () => runs++, () => false);

            // Last is used because the command list is shared; index 0 is the category, 1 the
            // name, 2 the run action and 3 the availability check.
            object[] entry = AdminCommands.All().Last();
            ((Action)entry[2])();

            Assert.Equal(new object[] { "Test", "Reset" }, entry.Take(2));
            Assert.False(((Func<bool>)entry[3])());
            Assert.Equal(1, runs);
        }

        [Fact]
        public void CapabilitiesAreSharedAndMessagesReachEverySubscriberDespiteAFailingOne()
        {
            ModRegistry.Register("test.mod", "test.cap/1", "test.cap/2");
            var got = new List<string>();
            Action<string> good = m => got.Add(m);
            // The throwing subscriber comes first, yet "hello" still reaches the good one and the
            // failure is logged. "again" arrives after unsubscribing, and the int 42 matches no
            // string subscriber, so only "hello" is collected.
            ModRegistry.Subscribe<string>(m => throw new InvalidOperationException("bad subscriber"));
            ModRegistry.Subscribe(good);

            string log = Helpers.Logged(() => ModRegistry.Publish("hello"));
            ModRegistry.Unsubscribe(good);
            ModRegistry.Publish("again");
            ModRegistry.Publish(42);

            Assert.True(ModRegistry.Has("test.cap/2"));
            Assert.False(ModRegistry.Has("test.cap/3"));
            Assert.Contains("test.cap/1", ModRegistry.AllCapabilities());
            Assert.Equal(new[] { "hello" }, got);
            Assert.Contains("bad subscriber", log);
        }

        [Fact]
        public unsafe void NetworkedFieldsAreReadAndWrittenByWord()
        {
            int* words = stackalloc int[3];
            NetworkedWeaving.SetBool(words, 0, true);
            NetworkedWeaving.SetInt(words, 1, -7);
            NetworkedWeaving.SetFloat(words, 2, 2.5f);

            Assert.True(NetworkedWeaving.GetBool(words, 0));
            Assert.Equal(-7, NetworkedWeaving.GetInt(words, 1));
            Assert.Equal(2.5f, NetworkedWeaving.GetFloat(words, 2));
            // A true bool occupies the whole word as 1.
            Assert.Equal(1, words[0]);
            // A null pointer throws InvalidOperationException instead of being dereferenced.
            Assert.Throws<InvalidOperationException>(() => NetworkedWeaving.GetInt(null, 0));
        }
    }
}
