/*
 * Registers Before steps on the GenerateEffects pipeline and builds the data dictionary those
 * steps receive. Each step sees that dictionary through a new PotionPoolContext.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Regles de GameManager.GenerateEffects : chaque etape recoit la liste
    /// des effets natifs avant la generation.
    /// </summary>
    public static class PotionRules
    {
        public const string Method = "GameManager.GenerateEffects";

        public static void Before(int priority, string owner, Action<PotionPoolContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, delegate(IDictionary<string, object> data)
            {
                step(new PotionPoolContext(data));
            });
        }

        public static IDictionary<string, object> NewData(List<Effect> native)
        {
            // native is the caller's own list, so steps edit it in place, and cancel starts false.
            return new Dictionary<string, object>
            {
                { "native", native },
                { "cancel", HookPipeline.False }
            };
        }
    }
}
