/*
 * Loads AssetBundles and PNG icons from a mod assembly's embedded resources and caches them in two
 * static dictionaries. Bundle and Icon both go through Read, which copies a manifest resource into
 * a byte array. FirstPrefab and FirstAsset build on Bundle and return the first loaded asset of a
 * type. Both caches are keyed by file name alone, not by assembly.
 */
namespace LycansMods.Shared {
	/// <summary>
	/// Assets embarqués d'un mod : bundles AssetBundle et icônes png, mis en cache.
	///
	/// FirstPrefab : premier prefab du bundle, le cas commun d'un bundle à un seul objet.
	/// </summary>
	public static class ModAssets {
		static readonly System.Collections.Generic.Dictionary<string, UnityEngine.AssetBundle> Bundles = new System.Collections.Generic.Dictionary<string, UnityEngine.AssetBundle>();
		static readonly System.Collections.Generic.Dictionary<string, UnityEngine.Sprite> Icons = new System.Collections.Generic.Dictionary<string, UnityEngine.Sprite>();

		/// <summary>Ressource embarquée "LycansBundle." + fileName.</summary>
		public static UnityEngine.AssetBundle Bundle(System.Reflection.Assembly assembly, string fileName) {
			// A cached entry is reused only when non-null, so a failed load, stored as null below,
			// is retried on the next call.
			if (Bundles.TryGetValue(fileName, out var cached) && cached != null) {
				return cached;
			}

			var bytes = Read(assembly, "LycansBundle." + fileName);
			if (bytes == null) {
				return null;
			}

			var bundle = UnityEngine.AssetBundle.LoadFromMemory(bytes);
			if (bundle == null) {
				// Bundle déjà chargé dans Unity : on le retrouve par son nom.
				foreach (var loaded in UnityEngine.AssetBundle.GetAllLoadedAssetBundles()) {
					// Compares the loaded bundle's name to fileName without its extension,
					// ignoring case, so "Foo.bundle" matches a bundle named "foo". If several
					// match, the last one wins.
					if (loaded != null && string.Equals(loaded.name, System.IO.Path.GetFileNameWithoutExtension(fileName), System.StringComparison.OrdinalIgnoreCase)) {
						bundle = loaded;
					}
				}
			}
			if (bundle == null) {
				Log.Warning("[ModAssets] Bundle illisible : " + fileName);
			}
			Bundles[fileName] = bundle;
			return bundle;
		}

		public static UnityEngine.GameObject FirstPrefab(System.Reflection.Assembly assembly, string fileName) {
			var bundle = Bundle(assembly, fileName);
			var all = bundle != null ? bundle.LoadAllAssets<UnityEngine.GameObject>() : null;
			// Returns null without logging when the bundle is missing or holds no GameObject;
			// FirstAsset logs a warning in that case.
			return all != null && all.Length > 0 ? all[0] : null;
		}

		/// <summary>Premier objet d'un type du bundle (Sprite, RuntimeAnimatorController…) ;
		/// null s'il n'y en a pas.</summary>
		public static T FirstAsset<T>(System.Reflection.Assembly assembly, string fileName) where T : UnityEngine.Object {
			var bundle = Bundle(assembly, fileName);
			var all = bundle != null ? bundle.LoadAllAssets<T>() : null;
			if (all == null || all.Length == 0) {
				Log.Warning("[ModAssets] Aucun " + typeof(T).Name + " dans " + fileName);
				return default(T);
			}
			return all[0];
		}

		/// <summary>Ressource embarquée "LycansIcon." + fileName. Null si illisible.</summary>
		public static UnityEngine.Sprite Icon(System.Reflection.Assembly assembly, string fileName) {
			if (Icons.TryGetValue(fileName, out var cached) && cached != null) {
				return cached;
			}

			var bytes = Read(assembly, "LycansIcon." + fileName);
			if (bytes == null) {
				return null;
			}

			// LoadImage replaces the 2x2 size with the PNG's own dimensions, so the sprite rect
			// below uses the real width and height.
			var texture = new UnityEngine.Texture2D(2, 2, UnityEngine.TextureFormat.RGBA32, false);
			if (!UnityEngine.ImageConversion.LoadImage(texture, bytes)) {
				Log.Warning("[ModAssets] Icône illisible : " + fileName);
				return null;
			}
			// The rect covers the whole texture and the pivot sits at its centre.
			var sprite = UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(0f, 0f, texture.width, texture.height), new UnityEngine.Vector2(0.5f, 0.5f));
			// Only successes are cached; an unreadable icon is read and decoded again on every
			// call.
			Icons[fileName] = sprite;
			return sprite;
		}

		static byte[] Read(System.Reflection.Assembly assembly, string resource) {
			using (var stream = assembly.GetManifestResourceStream(resource)) {
				if (stream == null) {
					Log.Warning("[ModAssets] Ressource absente de la DLL : " + resource);
					return null;
				}
				var buffer = new System.IO.MemoryStream();
				// The whole resource is buffered in memory; ToArray returns an array sized exactly
				// to the copied bytes.
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}
	}
}
