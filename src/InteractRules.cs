namespace LycansMods.Shared {
	/// <summary>
	/// Geste d'interaction d'un joueur (PlayerController.Interact).
	///
	/// Handled = true coupe la suite des étapes.
	/// </summary>
	public sealed class InteractContext {
		readonly System.Collections.Generic.IDictionary<string, object> _data;

		internal InteractContext(System.Collections.Generic.IDictionary<string, object> data) {
			_data = data;
		}

		public PlayerController Player { get { return (PlayerController) _data["player"]; } }
		public bool IsPrimary { get { return (bool) _data["primary"]; } }

		/// <summary>Cible visée par le joueur au moment du geste.</summary>
		public UnityEngine.GameObject Target { get { return (UnityEngine.GameObject) _data["target"]; } }

		/// <summary>Joueur visé, null si la cible n'en est pas un.</summary>
		public PlayerController TargetPlayer { get {
			// Searches parents too, so aiming at a child collider of a player still finds that
			// player.
			return Target != null ? Target.GetComponentInParent<PlayerController>() : null;
		} }

		/// <summary>
		/// Same key as cancel: setting Handled true stops later Before steps.
		/// </summary>
		public bool Handled {
			get { return HookPipeline.IsCancelled(_data); }
			set { _data["cancel"] = HookPipeline.Box(value); }
		}
	}

	public static class InteractRules {
		public const string Method = "PlayerController.Interact";

		/// <summary>Avant Interact. Handled = true coupe la suite.</summary>
		public static void Before(int priority, string owner, System.Action<InteractContext> step) {
			HookPipeline.Register(Method, priority, owner, HookPhase.Before, data => step(new InteractContext(data)));
		}

		/// <summary>Après Interact.</summary>
		public static void After(int priority, string owner, System.Action<InteractContext> step) {
			HookPipeline.Register(Method, priority, owner, HookPhase.After, data => step(new InteractContext(data)));
		}

		public static System.Collections.Generic.IDictionary<string, object> NewData(PlayerController player, bool isPrimary) {
			return new System.Collections.Generic.Dictionary<string, object> {
				["player"] = player,
				["primary"] = HookPipeline.Box(isPrimary),
				["target"] = player._targetObject,
				["cancel"] = HookPipeline.False,
			};
		}
	}
}
