using System.Collections.Generic;
using LycansMods.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LycansMod.Tests
{
    public class HookPipelineTests
    {
        [Fact]
        public void StepsRunByPriorityAndCancelStopsTheBeforeChain()
        {
            var order = new List<string>();
            HookPipeline.Register("Test.Order", 20, "b", HookPhase.Before, d => order.Add("b"));
            HookPipeline.Register("Test.Order", 10, "a", HookPhase.Before, d => { order.Add("a"); d[HookPipeline.CancelKey] = HookPipeline.True; });
            HookPipeline.Register("Test.Order", 5, "after", HookPhase.After, d => order.Add("after"));
            var data = new Dictionary<string, object>();

            Assert.True(HookPipeline.RunBefore("Test.Order", data));
            HookPipeline.RunAfter("Test.Order", data);

            Assert.Equal(new[] { "a", "after" }, order);
            Assert.Equal(new[] { "5 · after · After", "10 · a · Before", "20 · b · Before" }, HookPipeline.Describe("Test.Order"));
        }
    }
}
