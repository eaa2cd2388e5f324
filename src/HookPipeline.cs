namespace LycansMods.Shared {
	/// <summary>
	/// Réservoir de hooks : chaque mod enregistre ici les étapes qui l'intéressent.
	///
	/// Les tables vivent dans les données de l'AppDomain, partagées par tous les mods.
	/// Les étapes d'un même point d'entrée tournent par priorité croissante ; une étape
	/// en erreur est journalisée sans interrompre les autres.
	/// </summary>
	public static class HookPipeline {
		/// <summary>
		/// Ce qu'un mod peut marquer dans le dictionnaire de données pour couper la suite.
		/// </summary>
		public const string CancelKey = "cancel";

		/// <summary>
		/// Etapes enregistrées : méthode -> liste ordonnée des étapes.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>>> Steps() {
			// Tables live in AppDomain data rather than statics, so every mod that loads this code
			// shares one registry.
			return GetOrCreate<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>>>>(StepsKey);
		}

		static System.Collections.Generic.List<string> Conflicts() {
			return GetOrCreate<System.Collections.Generic.List<string>>(ConflictsKey);
		}

		static System.Collections.Generic.Dictionary<string, System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>[][]> Cache() {
			return GetOrCreate<System.Collections.Generic.Dictionary<string, System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>[][]>>(CacheKey);
		}

		/// <summary>
		/// Not atomic by itself; callers take Lock so two mods cannot each create a separate table.
		/// </summary>
		static T GetOrCreate<T>(string key) where T : class, new() {
			var existing = System.AppDomain.CurrentDomain.GetData(key) as T;
			if (existing != null) {
				return existing;
			}
			var created = new T();
			System.AppDomain.CurrentDomain.SetData(key, created);
			return created;
		}

		const string StepsKey = "lycans.mods.hooks.steps";
		const string ConflictsKey = "lycans.mods.hooks.conflicts";
		const string CacheKey = "lycans.mods.hooks.cache";
		/// <summary>
		/// This lock is per loaded copy of the class, while the tables it guards are shared through
		/// the AppDomain.
		/// </summary>
		static readonly object Lock = new object();

		/// <summary>
		/// Inscrit une étape. Deux étapes sur la même méthode à la même priorité
		/// sont désactivées toutes les deux, et un message d'erreur les nomme.
		/// </summary>
		public static void Register(
			string method,
			int priority,
			string owner,
			HookPhase phase,
			System.Action<System.Collections.Generic.IDictionary<string, object>> step
		) {
			lock (Lock) {
				var steps = Steps();
				if (!steps.TryGetValue(method, out var list)) {
					list = new System.Collections.Generic.List<System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>>();
					steps[method] = list;
				}

				// Idempotent si la méthode est appelée deux fois.
				list.RemoveAll(s => s.Item1 == priority && s.Item2 == owner);

				// Runs after removing this owner's own entry, so only another owner at the same
				// priority counts as a clash.
				var taken = list.Find(s => s.Item1 == priority);
				if (taken != null) {
					var msg = method
						+ " : priorité " + priority + " demandée par « " + owner
						+ " » mais déjà prise par « " + taken.Item2
						+ " ». Les deux étapes sont désactivées — change la priorité de l'un des deux mods.";
					Conflicts().Add(msg);
					Log.Error("[HookPipeline] " + msg);
				}

				// The clashing step is still added; IsDuplicate then excludes every step at that
				// priority, whatever its phase.
				list.Add(System.Tuple.Create(priority, owner, (int) phase, step));
				// Sort keeps ascending priority, which is the order Active returns and the run
				// order.
				list.Sort((a, b) => a.Item1.CompareTo(b.Item1));
				// Any registration invalidates every cached phase array, not just this method's.
				Cache().Clear();
			}
		}

		/// <summary>
		/// Fait tourner les étapes Before. Renvoie true dès qu'une étape met CancelKey
		/// à true : la suite de la chaîne est coupée.
		/// </summary>
		public static bool RunBefore(string method, System.Collections.Generic.IDictionary<string, object> data) {
			// Active returns a snapshot array, so a step that registers during the run does not
			// change this loop.
			foreach (var step in Active(method, HookPhase.Before)) {
				try {
					step.Item4(data);
				}
				catch (System.Exception e) {
					Log.Error("[HookPipeline] " + method + " / « " + step.Item2 + " » (priorité " + step.Item1 + ") en erreur : " + e);
				}
				// Checked even after an exception, so a step that set cancel before throwing still
				// stops the chain.
				if (IsCancelled(data)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fait tourner toutes les étapes After, sans coupure.
		/// </summary>
		public static void RunAfter(string method, System.Collections.Generic.IDictionary<string, object> data) {
			foreach (var step in Active(method, HookPhase.After)) {
				try {
					step.Item4(data);
				}
				catch (System.Exception e) {
					Log.Error("[HookPipeline] " + method + " / « " + step.Item2 + " » (priorité " + step.Item1 + ") en erreur : " + e);
				}
			}
		}

		public static bool IsCancelled(System.Collections.Generic.IDictionary<string, object> data) {
			// Only a boxed bool true counts; a missing key, null or another type means not
			// cancelled.
			return data.TryGetValue(CancelKey, out var value) && value is bool flag && flag;
		}

		public static readonly object True = true;
		public static readonly object False = false;

		/// <summary>Renvoie la boîte partagée True ou False.</summary>
		public static object Box(bool value) {
			return value ? True : False;
		}

		/// <summary>Messages de conflit accumulés depuis le chargement.</summary>
		public static System.Collections.Generic.IReadOnlyList<string> ConflictMessages {
			get {
				lock (Lock) {
					return Conflicts().ToArray();
				}
			}
		}

		/// <summary>
		/// Pour un affichage de débogage : « priorité · mod · phase », plus le marqueur
		/// des priorités partagées qui ont désactivé leurs étapes.
		/// </summary>
		public static System.Collections.Generic.IReadOnlyList<string> Describe(string method) {
			lock (Lock) {
				var result = new System.Collections.Generic.List<string>();
				if (Steps().TryGetValue(method, out var list)) {
					foreach (var s in list) {
						// A priority shared by two steps is flagged on both lines, since both are
						// disabled.
						result.Add(s.Item1 + " · " + s.Item2 + " · " + (HookPhase) s.Item3 + (IsDuplicate(list, s.Item1) ? " · CONFLIT (désactivée)" : ""));
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Étapes actives d'une méthode pour une phase, mises en cache. Une priorité
		/// déclarée par plus d'une étape n'en garde aucune.
		/// </summary>
		static System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>[] Active(string method, HookPhase phase) {
			lock (Lock) {
				var cache = Cache();
				if (!cache.TryGetValue(method, out var byPhase)) {
					// Two slots, indexed by the HookPhase value (Before 0, After 1).
					byPhase = new System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>[2][];
					cache[method] = byPhase;
				}
				if (byPhase[(int) phase] != null) {
					return byPhase[(int) phase];
				}
				var result = new System.Collections.Generic.List<System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>>();
				if (Steps().TryGetValue(method, out var list)) {
					foreach (var s in list) {
						// Duplicates are counted across both phases: a Before at 10 and an After
						// at 10 cancel each other out.
						if (s.Item3 == ((int) phase) && !IsDuplicate(list, s.Item1)) {
							result.Add(s);
						}
					}
				}
				byPhase[(int) phase] = result.ToArray();
				return byPhase[(int) phase];
			}
		}

		static bool IsDuplicate(System.Collections.Generic.List<System.Tuple<int, string, int, System.Action<System.Collections.Generic.IDictionary<string, object>>>> list, int priority) {
			return list.FindAll(s => s.Item1 == priority).Count > 1;
		}
	}
}
