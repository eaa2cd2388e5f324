namespace LycansMods.Shared {
	/// <summary>
	/// Le rayon d'interaction du joueur (PlayerInteract.Update).
	/// </summary>
	public sealed class InteractRayContext {
		readonly System.Collections.Generic.IDictionary<string, object> _data;

		internal InteractRayContext(System.Collections.Generic.IDictionary<string, object> data) {
			_data = data;
		}

		/// <summary>
		/// Only valid after Reset has stored a player; NewData alone leaves the key absent.
		/// </summary>
		public PlayerController Player { get { return (PlayerController) _data["player"]; } }

		/// <summary>Portée du rayon d'interaction, modifiable par les étapes Before.</summary>
		public float Distance {
			// Distance lives in a reusable one-element array, so Reset can update it in place
			// without replacing the entry.
			get { return ((float[]) _data["values"])[0]; }
			set { ((float[]) _data["values"])[0] = value; }
		}

		public bool IsMeeting { get { return GameManager.LocalGameState == GameState.EGameState.Meeting; } }
	}

	public static class InteractRayRules {
		public const string Method = "PlayerInteract.Update";

		/// <summary>Avant la mise à jour du rayon : remplacer InteractRayContext.Distance pour
		/// fixer la portée. Les étapes tournent par priorité croissante : la dernière à
		/// écrire fixe la portée effective.</summary>
		public static void AdjustDistance(int priority, string owner, System.Action<InteractRayContext> step) {
			HookPipeline.Register(Method, priority, owner, HookPhase.Before, data => step(new InteractRayContext(data)));
		}

		/// <summary>
		/// Meant to be created once and refilled with Reset on each call, so no dictionary is
		/// allocated per frame.
		/// </summary>
		public static System.Collections.Generic.IDictionary<string, object> NewData() {
			return new System.Collections.Generic.Dictionary<string, object> {
				["values"] = new float[1],
			};
		}

		public static void Reset(System.Collections.Generic.IDictionary<string, object> data, PlayerController player, float distance) {
			data["player"] = player;
			// Cancel is reset too, since a reused dictionary would otherwise keep the last run's
			// flag.
			data["cancel"] = HookPipeline.False;
			((float[]) data["values"])[0] = distance;
		}
	}
}
