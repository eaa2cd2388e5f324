namespace LycansMods.Shared {
	/// <summary>
	/// Journal des mods.
	///
	/// Use(source) le branche sur la source BepInEx d'un plugin ; sans source,
	/// les messages partent sur la console.
	/// Throttled : un message par clé au plus une fois par intervalle.
	/// </summary>
	public static class Log {
		static BepInEx.Logging.ManualLogSource _source;
		/// <summary>
		/// Times come from unscaledTime, so pausing or slowing the game does not stretch the
		/// interval.
		/// </summary>
		static readonly System.Collections.Generic.Dictionary<string, float> _lastThrottled = new System.Collections.Generic.Dictionary<string, float>();

		/// <summary>Branche le journal sur la source du plugin qui l'appelle.</summary>
		public static void Use(BepInEx.Logging.ManualLogSource source) {
			// Last caller wins: one static source serves all messages logged through this copy of
			// the class.
			_source = source;
		}

		public static void Info(string message) {
			if (_source != null) {
				_source.LogInfo(message);
			} else {
				System.Console.WriteLine("[Info] " + message);
			}
		}

		public static void Warning(string message) {
			if (_source != null) {
				_source.LogWarning(message);
			} else {
				System.Console.WriteLine("[Warning] " + message);
			}
		}

		public static void Error(string message) {
			if (_source != null) {
				_source.LogError(message);
			} else {
				System.Console.WriteLine("[Error] " + message);
			}
		}

		/// <summary>
		/// A suppressed call does not refresh the timestamp, so with a 5 s interval, calls at 0, 3
		/// and 6 s log at 0 and 6.
		/// </summary>
		public static void Throttled(string key, float intervalSeconds, string message) {
			var now = UnityEngine.Time.unscaledTime;
			if (_lastThrottled.TryGetValue(key, out var last) && now - last < intervalSeconds) {
				return;
			}
			_lastThrottled[key] = now;
			Info(message);
		}
	}
}
