namespace LycansMods.Shared {
	/// <summary>
	/// Panneau de config côté jeu.
	///
	/// Au premier GameManager.Spawned, crée un carrier persistant (DontDestroyOnLoad)
	/// portant le composant ModConfigPanelBehaviour.
	/// </summary>
	public static class ModConfigPanel {
		const string HookInstalledKey = "lycans.mods.config.panelhookinstalled";
		const string ReplacedKey = "lycans.mods.config.panelreplaced";

		static readonly object Lock = new object();
		static UnityEngine.GameObject _carrier;

		public static bool Replaced {
			get {
				object val = System.AppDomain.CurrentDomain.GetData(ReplacedKey);
				return val is bool && (bool) val;
			}
			// Stored in AppDomain data so every mod reads and writes the same flag.
			set { System.AppDomain.CurrentDomain.SetData(ReplacedKey, value); }
		}

		/// <summary>
		/// Installe le hook sur GameManager.Spawned, une seule fois par AppDomain (idempotent).
		/// </summary>
		public static void EnsureInstalled() {
			// Lock is per copy of the class; the AppDomain flag is what stops a second copy from
			// installing the hook again.
			lock (Lock) {
				object val = System.AppDomain.CurrentDomain.GetData(HookInstalledKey);
				if (val is bool && (bool) val) {
					return;
				}
				System.AppDomain.CurrentDomain.SetData(HookInstalledKey, true);
				On.GameManager.Spawned += (orig, self) => {
					// Calls the game method first, so the carrier is only created once the game
					// manager has spawned.
					orig(self);
					CreateCarrierIfNeeded();
				};
				Log.Info("[ModConfigPanel] Hook GameManager.Spawned installé, carrier créé au premier démarrage de partie.");
			}
		}

		static void CreateCarrierIfNeeded() {
			// _carrier is static per copy of the class, but only one copy installs the hook, so
			// one carrier exists.
			if (_carrier != null) {
				return;
			}
			_carrier = new UnityEngine.GameObject("LycansModConfigPanel");
			// DontDestroyOnLoad keeps the panel across scene loads; without it a scene change
			// would destroy it.
			UnityEngine.Object.DontDestroyOnLoad(_carrier);
			_carrier.AddComponent<ModConfigPanelBehaviour>();
			Log.Info("[ModConfigPanel] Carrier créé (" + _carrier.name + ").");
		}
	}
}
