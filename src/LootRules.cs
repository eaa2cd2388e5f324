/*
 * Turns a loot pickup into a HookPipeline channel with Before and After phases. NewData builds the
 * dictionary, and LootCollectContext is a view over it. Before steps run by increasing priority
 * and may change Score and Hunger or set Cancel. RunBefore stops the Before chain once cancel is
 * true.
 */
namespace LycansMods.Shared {
	/// <summary>
	/// Ramassage d'un loot (Loot.Rpc_Collect) sous forme de canal HookPipeline.
	/// </summary>
	public sealed class LootCollectContext {
		readonly System.Collections.Generic.IDictionary<string, object> _data;

		internal LootCollectContext(System.Collections.Generic.IDictionary<string, object> data) {
			_data = data;
		}

		public PlayerController Player { get { return (PlayerController) _data["player"]; } }
		public Loot Loot { get { return (Loot) _data["loot"]; } }
		/// <summary>
		/// Score and Hunger start as the loot's ScoreValue and HungerValue. Writes stay in the
		/// shared dictionary, so a step at priority 20 sees what the step at 10 set.
		/// </summary>
		public int Score { get { return (int) _data["score"]; } set { _data["score"] = value; } }
		public int Hunger { get { return (int) _data["hunger"]; } set { _data["hunger"] = value; } }

		public bool Cancel {
			get { return HookPipeline.IsCancelled(_data); }
			// Setting this true makes RunBefore return true right after the current step, skipping
			// every higher-priority Before step.
			set { _data["cancel"] = HookPipeline.Box(value); }
		}
	}

	public static class LootRules {
		public const string Method = "Loot.Rpc_Collect";

		/// <summary>Avant l'original : une étape peut couper (Cancel) ou modifier les valeurs.</summary>
		public static void Before(
			int priority,
			string owner,
			System.Action<LootCollectContext> step
		) {
			HookPipeline.Register(Method, priority, owner, HookPhase.Before, data => step(new LootCollectContext(data)));
		}

		/// <summary>Après l'original.</summary>
		public static void After(
			int priority,
			string owner,
			System.Action<LootCollectContext> step
		) {
			HookPipeline.Register(Method, priority, owner, HookPhase.After, data => step(new LootCollectContext(data)));
		}

		public static System.Collections.Generic.IDictionary<string, object> NewData(
			PlayerController player,
			Loot loot
		) {
			return new System.Collections.Generic.Dictionary<string, object> {
				["player"] = player,
				["loot"] = loot,
				["score"] = loot.ScoreValue,
				["hunger"] = loot.HungerValue,
				["cancel"] = HookPipeline.False,
			};
		}
	}
}
