/*
 * Before (0) and After (1) also index HookPipeline's two-slot per-method cache.
 */
namespace LycansMods.Shared {
	public enum HookPhase {
		Before,
		After,
	}
}
