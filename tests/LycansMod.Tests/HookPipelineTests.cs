/*
 * Tests the hook pipeline. Steps register under a hook name with a priority, an owner and a phase;
 * RunBefore runs the Before steps and reports whether one cancelled, and RunAfter runs the After
 * steps. Priorities must be unique per hook across both phases, and a step that throws is logged
 * without stopping the rest. Registrations and gateways are static, which is why the assembly
 * turns off parallel test runs and each test starts from cleared hooks.
 */
using System;
using System.Collections.Generic;
using LycansMods.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LycansMod.Tests
{
    public class HookPipelineTests
    {
        /// <summary>
        /// xUnit builds a fresh instance for every test, so this clears the registrations left by
        /// the previous test.
        /// </summary>
        public HookPipelineTests() => Helpers.ClearHooks();

        [Fact]
        public void StepsRunByPriorityAndCancelStopsTheBeforeChain()
        {
            var order = new List<string>();
            HookPipeline.Register("Test.Order", 20, "b", HookPhase.Before, d => order.Add("b"));
            // Priority 10 runs before 20 whatever the registration order. Setting the cancel entry
            // here keeps "b" from running and makes RunBefore return true.
            HookPipeline.Register("Test.Order", 10, "a", HookPhase.Before, d => { order.Add("a"); d[HookPipeline.CancelKey] = HookPipeline.True; });
            HookPipeline.Register("Test.Order", 5, "after", HookPhase.After, d => order.Add("after"));
            var data = new Dictionary<string, object>();

            Assert.True(HookPipeline.RunBefore("Test.Order", data));
            // RunAfter still runs the After steps after a cancel; whether to call it is left to
            // the caller.
            HookPipeline.RunAfter("Test.Order", data);

            Assert.Equal(new[] { "a", "after" }, order);
            // Describe lists every step of the hook in ascending priority as "priority · owner ·
            // phase", mixing both phases.
            Assert.Equal(new[] { "5 · after · After", "10 · a · Before", "20 · b · Before" }, HookPipeline.Describe("Test.Order"));
        }

        [Fact]
        public void SharedPriorityDisablesBothStepsAcrossPhasesAndIsReported()
        {
            var ran = new List<string>();
            HookPipeline.Register("Test.Clash", 10, "one", HookPhase.Before, d => ran.Add("one"));
            // "one" runs once here, before any clash exists.
            HookPipeline.RunBefore("Test.Clash", new Dictionary<string, object>());
            // A second owner taking priority 10 clashes even though it uses the After phase. Both
            // steps are disabled, and the log names the owner already holding the slot.
            string log = Helpers.Logged(() => HookPipeline.Register("Test.Clash", 10, "two", HookPhase.After, d => ran.Add("two")));
            HookPipeline.Register("Test.Clash", 20, "three", HookPhase.Before, d => ran.Add("three"));

            var data = new Dictionary<string, object>();
            HookPipeline.RunBefore("Test.Clash", data);
            HookPipeline.RunAfter("Test.Clash", data);

            // After the clash only "three" runs, so the "one" entry comes from the earlier run.
            Assert.Equal(new[] { "one", "three" }, ran);
            Assert.Contains("déjà prise par « one »", log);
            Assert.Contains(HookPipeline.ConflictMessages, m => m.Contains("« two »"));
            Assert.Equal("10 · one · Before · CONFLIT (désactivée)", HookPipeline.Describe("Test.Clash")[0]);
        }

        [Fact]
        public void RegisteringAgainUnderTheSameOwnerAndPriorityReplacesTheStep()
        {
            var ran = new List<string>();
            HookPipeline.Register("Test.Again", 10, "mod", HookPhase.Before, d => ran.Add("old"));
            // The same owner at the same priority overwrites its step instead of clashing.
            HookPipeline.Register("Test.Again", 10, "mod", HookPhase.Before, d => ran.Add("new"));

            HookPipeline.RunBefore("Test.Again", new Dictionary<string, object>());

            Assert.Equal(new[] { "new" }, ran);
            Assert.Empty(HookPipeline.ConflictMessages);
        }

        [Fact]
        public void ThrowingStepIsLoggedAndTheOthersRunUnlessItCancelledFirst()
        {
            var ran = new List<string>();
            HookPipeline.Register("Test.Throw", 1, "faulty", HookPhase.Before, d => throw new InvalidOperationException("boom"));
            HookPipeline.Register("Test.Throw", 2, "next", HookPhase.Before, d => ran.Add("next"));
            HookPipeline.Register("Test.Throw", 3, "after", HookPhase.After, d => throw new InvalidOperationException("late"));
            HookPipeline.Register("Test.Throw", 4, "after2", HookPhase.After, d => ran.Add("after2"));
            // This step sets the cancel entry before throwing; the cancel still counts, so "never"
            // is skipped.
            HookPipeline.Register("Test.ThrowCancel", 1, "faulty", HookPhase.Before, d => { d["cancel"] = HookPipeline.True; throw new InvalidOperationException(); });
            HookPipeline.Register("Test.ThrowCancel", 2, "never", HookPhase.Before, d => ran.Add("never"));

            bool cancelled = true;
            string log = Helpers.Logged(() =>
            {
                cancelled = HookPipeline.RunBefore("Test.Throw", new Dictionary<string, object>());
                HookPipeline.RunAfter("Test.Throw", new Dictionary<string, object>());
            });

            // The throwing step at priority 1 did not cancel, so "next" ran and RunBefore reported
            // false.
            Assert.False(cancelled);
            Assert.True(HookPipeline.RunBefore("Test.ThrowCancel", new Dictionary<string, object>()));
            Assert.Equal(new[] { "next", "after2" }, ran);
            Assert.Contains("« faulty » (priorité 1) en erreur", log);
            Assert.Contains("late", log);
        }

        [Fact]
        public void OnlyABoolTrueCancels()
        {
            Assert.False(HookPipeline.IsCancelled(new Dictionary<string, object>()));
            // A string or an int under "cancel" does not cancel; only a bool true does.
            Assert.False(HookPipeline.IsCancelled(new Dictionary<string, object> { ["cancel"] = "true" }));
            Assert.False(HookPipeline.IsCancelled(new Dictionary<string, object> { ["cancel"] = 1 }));
            Assert.True(HookPipeline.IsCancelled(new Dictionary<string, object> { ["cancel"] = true }));
        }
    }
}
