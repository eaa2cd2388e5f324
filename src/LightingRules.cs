/*
 * Wraps lighting events as After-only HookPipeline channels. Reset refills one reusable dictionary
 * with the manager and cleared flags. Steps registered through OnUpdate, OnNightChanged or
 * ForceFlatAmbient then read it through a LightingContext view. FlatAmbient is the only value a
 * step writes back into the dictionary.
 */
namespace LycansMods.Shared {
	public sealed class LightingContext {
		readonly System.Collections.Generic.IDictionary<string, object> _data;

		internal LightingContext(System.Collections.Generic.IDictionary<string, object> data) {
			_data = data;
		}

		public LightingManager Manager { get { return (LightingManager) _data["manager"]; } }

		/// <summary>
		/// Read live from the manager rather than stored in the data, so it reflects the manager's
		/// value when the step asks.
		/// </summary>
		public float TimeOfDay { get { return Manager._localTimeOfDay; } }

		/// <summary>Nuit de 18 h à 6 h.</summary>
		public bool IsNightTime { get { return TimeOfDay >= 18f || TimeOfDay < 6f; } }

		/// <summary>
		/// False when Manager.Runner is null, so a manager without a runner counts as not server.
		/// </summary>
		public bool IsServer { get { return Manager.Runner != null && Manager.Runner.IsServer; } }

		public bool FlatAmbient {
			get { return (bool) _data["flat"]; }
			set { _data["flat"] = HookPipeline.Box(value); }
		}
	}

	/// <summary>
	/// Éclairage et cycle jour/nuit (LightingManager.UpdateLighting,
	/// LightingManager.NightChanged) et ambiance plate. Étapes After seulement.
	/// </summary>
	public static class LightingRules {
		public const string UpdateMethod = "LightingManager.UpdateLighting";
		public const string NightMethod = "LightingManager.NightChanged";
		public const string AmbientMethod = "LightingManager.FlatAmbient";

		public static void OnUpdate(int priority, string owner, System.Action<LightingContext> step) {
			HookPipeline.Register(UpdateMethod, priority, owner, HookPhase.After, data => step(new LightingContext(data)));
		}

		public static void OnNightChanged(int priority, string owner, System.Action<LightingContext> step) {
			HookPipeline.Register(NightMethod, priority, owner, HookPhase.After, data => step(new LightingContext(data)));
		}

		/// <summary>Demande l'ambiance plate. Plusieurs mods : dès qu'un mod pose FlatAmbient,
		/// les suivants ne sont plus consultés.</summary>
		public static void ForceFlatAmbient(
			int priority,
			string owner,
			System.Func<LightingContext, bool> wantsFlat
		) {
			HookPipeline.Register(AmbientMethod, priority, owner, HookPhase.After, data => {
				var context = new LightingContext(data);
				// Once a lower-priority step has set the flag, the check skips wantsFlat entirely.
				// This wrapper never clears the flag, so the first true wins. Example: steps at 10
				// and 20 both want flat, so only the one at 10 calls wantsFlat and sets it.
				if (!context.FlatAmbient && wantsFlat(context)) {
					context.FlatAmbient = true;
				}
			});
		}

		/// <summary>
		/// Empty on purpose: the context getters would throw KeyNotFoundException until Reset fills
		/// "manager" and "flat".
		/// </summary>
		public static System.Collections.Generic.IDictionary<string, object> NewData() {
			return new System.Collections.Generic.Dictionary<string, object>();
		}

		/// <summary>
		/// Overwrites the manager and puts flat and cancel back to false, so a reused dictionary
		/// carries nothing from the previous pass.
		/// </summary>
		public static void Reset(System.Collections.Generic.IDictionary<string, object> data, LightingManager manager) {
			data["manager"] = manager;
			data["flat"] = HookPipeline.False;
			data["cancel"] = HookPipeline.False;
		}
	}
}
