namespace LycansMods.Shared {
	/// <summary>
	/// Canaux HookPipeline pour l'entrée dans un état de jeu.
	/// </summary>
	public static class GameStateRules {
		/// <summary>Méthode du pipeline pour un état donné (ex. "GameState.Enter.Setup").</summary>
		public static string Method(GameState.EGameState state) {
			// The enum name is part of the key, so renaming an enum member changes which
			// registrations match.
			return "GameState.Enter." + state;
		}

		/// <summary>Handler avant l'entrée dans l'état. données : entered (EGameState), from (EGameState), server (bool), player (bool), cancel. Mettre cancel à true coupe la suite de la chaîne.</summary>
		public static void BeforeEnter(
			GameState.EGameState state,
			int priority,
			string owner,
			System.Action<StateEnterContext> step
		) {
			// Each call wraps the dictionary in a fresh context, so steps share state only through
			// the dictionary.
			HookPipeline.Register(Method(state), priority, owner, HookPhase.Before, data => step(new StateEnterContext(data)));
		}

		public static void AfterEnter(
			GameState.EGameState state,
			int priority,
			string owner,
			System.Action<StateEnterContext> step
		) {
			HookPipeline.Register(Method(state), priority, owner, HookPhase.After, data => step(new StateEnterContext(data)));
		}

		/// <summary>Début de round côté serveur : après l'entrée en PreStartRound
		/// depuis SelectClassAndRole.</summary>
		public static void OnRoundStartServer(int priority, string owner, System.Action step) {
			// Runs only on the server and only when PreStartRound is entered from
			// SelectClassAndRole; other transitions into PreStartRound are ignored.
			AfterEnter(GameState.EGameState.PreStartRound, priority, owner, ctx => {
				if (ctx.IsServer && ctx.From == GameState.EGameState.SelectClassAndRole) {
					step();
				}
			});
		}

		/// <summary>Données d'une entrée dans un état, cancel à false.</summary>
		public static System.Collections.Generic.IDictionary<string, object> NewData(
			GameState.EGameState entered, GameState.EGameState from, bool isServer, bool isPlayer
		) {
			// Booleans use the shared boxes so the cancel check and the context casts see plain
			// bool objects.
			return new System.Collections.Generic.Dictionary<string, object> {
				["entered"] = entered,
				["from"] = from,
				["server"] = HookPipeline.Box(isServer),
				["player"] = HookPipeline.Box(isPlayer),
				["cancel"] = HookPipeline.False,
			};
		}
	}
}
