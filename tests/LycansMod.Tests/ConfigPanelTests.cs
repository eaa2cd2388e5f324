/*
 * Drives the mod configuration panel through the plug-in's start and the frame loop. A test starts
 * the world and presses F11, then clicks or sets controls by their rendered labels and reads the
 * GUI text each frame returns. The tests cover direct host edits, the sorting and searching of the
 * mod list, when the panel closes and gives the cursor back, and how a non-host player's edits
 * become proposals handled in the council tab. Mods, hooks and proposal implementations are
 * static, so the constructor resets hooks and the example settings before every test.
 */
using System.Collections.Generic;
using LycansMods.Shared;
using UnityEngine;
using Xunit;

namespace LycansMod.Tests
{
    /// <summary>The F11 config panel, through the plug-in's start and the frame loop.</summary>
    public class ConfigPanelTests : InWorld
    {
        /// <summary>
        /// The example mod's tab label, quoted as the GUI renders it.
        /// </summary>
        private const string ExampleTab = "\"Lycans Example\"";

        public ConfigPanelTests()
        {
            Helpers.ClearHooks();
            // Clears these keys so no values left by an earlier test carry over.
            Helpers.Clear("lycans.mods.cursor.count", "lycans.mods.cursor.previous");
            (Host.World.ExampleEnabled, Host.World.ExampleFlag, Host.World.ExampleCount, Host.World.ExampleSpeed, Host.World.ExampleMode) = (true, true, 3, 1.5f, 0);
            // The cursor starts hidden and locked, so the tests can see the panel release it and
            // lock it again.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        [Fact]
        public void TheHostOpensThePanelInTheLobbyAndEditsEachKindOfSettingDirectly()
        {
            Start(devMode: false);
            string gui = Press(KeyCode.F11);
            Assert.StartsWith("=== Configuration des mods · hôte (F11 pour fermer) ===", gui);
            // Opening the panel frees and shows the cursor.
            Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));

            Click(ExampleTab);
            // Index 1 picks the second empty-labelled toggle, the example's flag. The first such
            // toggle is the mod's enable switch, used further down.
            EngineLoop.Click(Control("toggle on \"\"", 1));
            // Setting the 0..10 count slider to 7.8 stores 7.
            EngineLoop.Set(Control("slider 3 (0..10)"), "7.8");
            EngineLoop.Set(Control("slider 1.5 (0..5)"), "2.5");
            // The choice is drawn as a button. Clicking Calm moves mode from 0 to 1, and the
            // button then reads Wild.
            EngineLoop.Click(Control("button \"Calm\""));
            Frame();
            Assert.Equal((false, 7, 2.5f, 1), (Host.World.ExampleFlag, Host.World.ExampleCount, Host.World.ExampleSpeed, Host.World.ExampleMode));
            Assert.Contains("button \"Wild\"", Frame());

            // The first empty toggle turns the whole mod off, and the tab then says so.
            Click("toggle on \"\"");
            Assert.False(Host.World.ExampleEnabled);
            Assert.Contains("Mod désactivé.", Frame());
        }

        [Fact]
        public void ModsAreSortedFilteredBySearchWithTheCouncilAlwaysThereAndConflictsShown()
        {
            // B is registered before A, to show that the list is sorted by name.
            ModConfigRegistry.RegisterMod("Lycans Panel B", () => true, v => { });
            ModConfigRegistry.RegisterMod("Lycans Panel A", () => true, v => { });
            // Two steps claim one method at the same priority, and the panel reports the second
            // claimant as an error.
            HookPipeline.Register("Test.Panel", 1, "first", HookPhase.Before, d => { });
            HookPipeline.Register("Test.Panel", 1, "second", HookPhase.Before, d => { });
            Start(devMode: false);

            string gui = Press(KeyCode.F11);
            Assert.Contains("ERREUR — Test.Panel : priorité 1 demandée par « second »", gui);
            Assert.True(gui.IndexOf("Lycans Panel A") < gui.IndexOf("Lycans Panel B"));

            // The search ignores surrounding spaces and case, so this matches only Panel B, while
            // the Conseil tab stays listed whatever is searched.
            EngineLoop.Set(Control("text \"\""), "  PANEL b ");
            gui = Frame();
            Assert.Contains("\"Lycans Panel B\"", gui);
            Assert.DoesNotContain("Lycans Panel A", gui);
            Assert.DoesNotContain(ExampleTab, gui);
            Assert.Contains("\"Conseil\"", gui);

            Click("\"Lycans Panel B\"");
            Assert.Contains("<b>Lycans Panel B</b>", Frame());
            // Clicking the open tab again deselects it and brings back the prompt to pick a mod.
            Click("\"Lycans Panel B\"");
            Assert.Contains("Choisis un mod à gauche", Frame());
        }

        [Fact]
        public void ThePanelClosesOutsideTheLobbyAndWhileReplacedAndGivesTheCursorBack()
        {
            Start(devMode: false);
            Press(KeyCode.F11);
            // Leaving the lobby closes the panel on the next frame and hides and relocks the
            // cursor; F11 then does nothing.
            GameManager.State.Current = GameState.EGameState.Playing;
            Assert.Equal("", Frame());
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
            Assert.Equal("", Press(KeyCode.F11));

            // Pregame counts as lobby, so F11 opens the panel again.
            GameManager.State.Current = GameState.EGameState.Pregame;
            Assert.NotEqual("", Press(KeyCode.F11));
            // While Replaced is set, the panel draws nothing and ignores F11. The finally block
            // resets the static flag so later tests are unaffected.
            ModConfigPanel.Replaced = true;
            try
            {
                Assert.Equal("", Frame());
                Assert.Equal("", Press(KeyCode.F11));
                Assert.False(Cursor.visible);
            }
            finally
            {
                ModConfigPanel.Replaced = false;
            }
            // Once Replaced is cleared, F11 opens the panel and then shuts it, and shutting hides
            // the cursor.
            Assert.NotEqual("", Press(KeyCode.F11));
            Assert.Equal("", Press(KeyCode.F11));
            Assert.False(Cursor.visible);
        }

        [Fact]
        public void APlayersEditBecomesAProposalAndTheCouncilTabReachesVoteDecideAndClose()
        {
            var calls = new List<string>();
            // The recorder maps the mod and field hashes back to names, so each call reads as a
            // mod match, then the field, old value and new value. The slot list covers every
            // proposal status.
            ModProposals.PublishImplementation(
                (mod, field, oldValue, newValue) => calls.Add("submit " + (mod == ModProposals.Hash("Lycans Example")) + " " + (field == ModProposals.Hash("Flag") ? "Flag" : field == ModProposals.Hash("Count") ? "Count" : field == ModProposals.Hash(ModProposals.EnabledField) ? "Activé" : "?") + " " + oldValue + " " + newValue),
                (slot, yes) => calls.Add("vote " + slot + " " + yes),
                (slot, yes) => calls.Add("decide " + slot + " " + yes),
                slot => calls.Add("close " + slot),
                () => new[]
                {
                    new ProposalSlot(1, ProposalStatus.PendingHost, "Lycans Example", "Count", 3f, 5f, 2, 0, 0),
                    new ProposalSlot(2, ProposalStatus.Voting, "Lycans Example", "Speed", 1.5f, 2.25f, 2, 4, 1),
                    new ProposalSlot(3, ProposalStatus.Accepted, "Lycans Example", "Mode", 0f, 1f, 2, 5, 0),
                    new ProposalSlot(4, ProposalStatus.Rejected, "Lycans Example", "Flag", 1f, 0f, 2, 0, 5),
                });
            Start(devMode: false);
            // This client is not the server, so the panel opens in player mode.
            World.Runner.IsServer = false;

            Assert.StartsWith("=== Configuration des mods · joueur — tes changements deviennent des propositions", Press(KeyCode.F11));
            Assert.Contains("Tu n'es pas l'hôte", Click(ExampleTab));
            // As a player, these toggles submit proposals and leave the settings themselves
            // untouched.
            EngineLoop.Click(Control("toggle on \"\"", 1));
            Frame();
            Assert.True(Host.World.ExampleFlag);
            Click("toggle on \"\"");
            Assert.True(Host.World.ExampleEnabled);
            Assert.DoesNotContain("Mod désactivé.", Frame());
            // Dragging through 4, 5 and 6 over several frames yields a single Count proposal, from
            // 3 to 6.
            foreach (string dragged in new[] { "4", "5", "6" })
            {
                EngineLoop.Set(Control("(0..10)"), dragged);
                Frame();
            }
            Frame();
            Assert.Equal(3, Host.World.ExampleCount);

            Click("\"Conseil\"");
            string gui = Frame();
            Assert.Contains("<b>Lycans Example / Count</b>  —  en attente de l'hôte", gui);
            Assert.Contains("En attente de l'hôte.", gui);
            Assert.Contains("Proposé par le joueur #2 : 1.5 → 2.25", gui);
            Assert.Contains("Votes : 4 pour / 1 contre", gui);
            Assert.Contains("Acceptée — en cours d'application.", gui);
            Assert.Contains("Rejetée.", gui);
            // Only the host gets the button that closes a vote.
            Assert.DoesNotContain("Clôturer le vote", gui);
            // Slot 2 is the one being voted on, so this records vote 2 False.
            Click("\"Voter contre\"");

            // Becoming the server gives the host buttons on the next frame: opening and rejecting
            // act on pending slot 1, and closing acts on voting slot 2.
            World.Runner.IsServer = true;
            Frame();
            Click("\"Ouvrir le vote\"");
            Click("\"Rejeter\"");
            Click("\"Clôturer le vote\"");
            Assert.Equal(new[] { "submit True Flag 1 0", "submit True Activé 1 0", "submit True Count 3 6", "vote 2 False", "decide 1 True", "decide 1 False", "close 2" }, calls);
        }

        [Fact]
        public void TheCouncilTabSaysWhenTheCouncilIsMissingOrHasNothing()
        {
            // With this key cleared there is no council implementation, so the tab reports the
            // council mod as not loaded.
            Helpers.Clear("lycans.mods.proposals.list");
            Start(devMode: false);
            Press(KeyCode.F11);
            Click("\"Conseil\"");
            Assert.Contains("Indisponible : le mod « Lycans Council » n'est pas chargé.", Frame());

            // Publishing an empty implementation takes effect on the next frame, which then
            // reports that there are no proposals.
            ModProposals.PublishImplementation((a, b, c, d) => { }, (a, b) => { }, (a, b) => { }, a => { }, () => new ProposalSlot[0]);
            Assert.Contains("Aucune proposition en cours.", Frame());
        }
    }
}
