/*
 * Forwards disease calls to four delegates that another mod publishes in AppDomain data. Each call
 * looks its delegate up at the time it runs. When a delegate is missing, IsEnabled returns false,
 * Stage returns 0, and Infect and Cure do nothing.
 */
using System;

namespace LycansMods.Shared
{
    /// <summary>
    /// Maladie : passerelle vers le mod qui publie son implementation via AppDomain.
    /// </summary>
    public static class Disease
    {
        private const string EnabledKey = "lycans.mods.disease.enabled";
        private const string InfectKey = "lycans.mods.disease.infect";
        private const string CureKey = "lycans.mods.disease.cure";
        private const string StageKey = "lycans.mods.disease.stage";

        /// <summary>
        /// Every call overwrites all four slots; passing null for one of them turns that call back
        /// into its default behaviour.
        /// </summary>
        public static void PublishImplementation(Func<bool> enabled, Action<PlayerController> infect,
            Action<PlayerController> cure, Func<PlayerController, int> stage)
        {
            AppDomain.CurrentDomain.SetData(EnabledKey, enabled);
            AppDomain.CurrentDomain.SetData(InfectKey, infect);
            AppDomain.CurrentDomain.SetData(CureKey, cure);
            AppDomain.CurrentDomain.SetData(StageKey, stage);
        }

        public static bool IsEnabled
        {
            get
            {
                Func<bool> enabled = AppDomain.CurrentDomain.GetData(EnabledKey) as Func<bool>;
                // The published function is evaluated on every read, so the answer follows the
                // publishing mod's current setting.
                return enabled != null && enabled();
            }
        }

        public static void Infect(PlayerController player)
        {
            Action<PlayerController> infect = AppDomain.CurrentDomain.GetData(InfectKey) as Action<PlayerController>;
            if (infect != null) infect(player);
        }

        public static void Cure(PlayerController player)
        {
            Action<PlayerController> cure = AppDomain.CurrentDomain.GetData(CureKey) as Action<PlayerController>;
            if (cure != null) cure(player);
        }

        public static int Stage(PlayerController player)
        {
            Func<PlayerController, int> stage = AppDomain.CurrentDomain.GetData(StageKey) as Func<PlayerController, int>;
            // Zero is returned when no implementation is published; a published stage function is
            // given the player as-is, even when it is null.
            return stage == null ? 0 : stage(player);
        }
    }

}
