// Stand-in for the MonoMod HookGen events on the game's GameManager (MMHOOK's On.GameManager):
// each hook gets the method it wraps; a hook added later wraps the earlier ones.
namespace On
{
    public static class GameManager
    {
        public delegate void orig_Awake(global::GameManager self);
        public delegate void hook_Awake(orig_Awake orig, global::GameManager self);
        public delegate void orig_Spawned(global::GameManager self);
        public delegate void hook_Spawned(orig_Spawned orig, global::GameManager self);

        public static event hook_Awake Awake;
        public static event hook_Spawned Spawned;

        internal static void RunAwake(global::GameManager self, orig_Awake original)
        {
            Chain(Awake, original, (hook, inner) => s => ((hook_Awake)hook)(inner, s))(self);
        }

        internal static void RunSpawned(global::GameManager self, orig_Spawned original)
        {
            Chain(Spawned, original, (hook, inner) => s => ((hook_Spawned)hook)(inner, s))(self);
        }

        /// <summary>Each hook, in the order added, wraps the chain built so far.</summary>
        private static T Chain<T>(System.Delegate hooks, T original, System.Func<System.Delegate, T, T> wrap)
        {
            T chain = original;
            if (hooks != null)
            {
                foreach (System.Delegate hook in hooks.GetInvocationList())
                {
                    chain = wrap(hook, chain);
                }
            }
            return chain;
        }
    }
}
