/*
 * Typed read view over the dictionary built by GameStateRules.NewData. Only Cancel writes back,
 * through a shared box, so HookPipeline.IsCancelled sees it and stops later Before steps.
 */
namespace LycansMods.Shared {
	public sealed class StateEnterContext {
		readonly System.Collections.Generic.IDictionary<string, object> _data;

		internal StateEnterContext(System.Collections.Generic.IDictionary<string, object> data) {
			_data = data;
		}

		public GameState.EGameState Entered { get { return (GameState.EGameState) _data["entered"]; } }
		public GameState.EGameState From    { get { return (GameState.EGameState) _data["from"]; } }
		public bool IsServer { get { return (bool) _data["server"]; } }
		public bool IsPlayer { get { return (bool) _data["player"]; } }

		public bool Cancel {
			get { return HookPipeline.IsCancelled(_data); }
			set { _data["cancel"] = HookPipeline.Box(value); }
		}
	}
}
