/*
 * Exposes the round's item distribution as a HookPipeline channel. NewData builds one dictionary
 * per call. Before registers steps that edit that dictionary through ItemSpawnContext, which is
 * only a view over it. Later, higher-priority steps therefore see the edits of earlier ones.
 */
namespace LycansMods.Shared {
	/// <summary>
	/// Distribution des objets du round (GameManager.SpawnRandomItems).
	/// </summary>
	public sealed class ItemSpawnContext {
		readonly System.Collections.Generic.IDictionary<string, object> _data;

		internal ItemSpawnContext(System.Collections.Generic.IDictionary<string, object> data) {
			_data = data;
		}

		public GameManager Game { get { return (GameManager) _data["game"]; } }

		/// <summary>Copie éditable des prefabs distribuables : ajouter, retirer ou vider la liste.</summary>
		public System.Collections.Generic.List<Item> Prefabs {
			get { return (System.Collections.Generic.List<Item>) _data["prefabs"]; }
		}

		/// <summary>Objets supplémentaires par clé, avec leur action de création (position, rotation).</summary>
		public System.Collections.Generic.Dictionary<string, System.Action<UnityEngine.Vector3, UnityEngine.Quaternion>> CustomItems {
			get { return (System.Collections.Generic.Dictionary<string, System.Action<UnityEngine.Vector3, UnityEngine.Quaternion>>) _data["custom"]; }
		}

		/// <summary>Autorise les balles (true par défaut).</summary>
		public bool BulletsAllowed {
			get { return (bool) _data["bullets"]; }
			set { _data["bullets"] = HookPipeline.Box(value); }
		}
	}

	public static class ItemSpawnRules {
		public const string Method = "GameManager.SpawnRandomItems";

		public static void Before(
			int priority,
			string owner,
			System.Action<ItemSpawnContext> step
		) {
			// Each call wraps the shared dictionary in a fresh context. Registering again with the
			// same owner and priority replaces the earlier step. Another owner at the same
			// priority disables both steps.
			HookPipeline.Register(Method, priority, owner, HookPhase.Before, data => step(new ItemSpawnContext(data)));
		}

		/// <summary>
		/// The prefab list is a new List filled from game.spawnableItemPrefabs, so steps can add or
		/// remove entries without changing the game's own field. Bullets starts true and cancel
		/// false, using HookPipeline's shared boxes.
		/// </summary>
		public static System.Collections.Generic.IDictionary<string, object> NewData(GameManager game) {
			return new System.Collections.Generic.Dictionary<string, object> {
				["game"] = game,
				["prefabs"] = new System.Collections.Generic.List<Item>(game.spawnableItemPrefabs),
				["custom"] = new System.Collections.Generic.Dictionary<string, System.Action<UnityEngine.Vector3, UnityEngine.Quaternion>>(),
				["bullets"] = HookPipeline.True,
				["cancel"] = HookPipeline.False,
			};
		}
	}
}
