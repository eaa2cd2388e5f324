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
            orig_Awake chain = original;
            if (Awake != null)
            {
                foreach (hook_Awake hook in Awake.GetInvocationList())
                {
                    orig_Awake inner = chain;
                    chain = s => hook(inner, s);
                }
            }
            chain(self);
        }

        internal static void RunSpawned(global::GameManager self, orig_Spawned original)
        {
            orig_Spawned chain = original;
            if (Spawned != null)
            {
                foreach (hook_Spawned hook in Spawned.GetInvocationList())
                {
                    orig_Spawned inner = chain;
                    chain = s => hook(inner, s);
                }
            }
            chain(self);
        }
    }
}
