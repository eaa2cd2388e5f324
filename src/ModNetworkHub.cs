/*
 * Gives mods one shared networked object that carries their NetworkBehaviour components. Register
 * records component types in an AppDomain list and installs two hooks once per domain. Before
 * GameManager.Awake, the carrier prefab is built from the types registered so far and added to
 * Fusion's prefab table; after GameManager.Spawned, the server spawns it. Clients find the
 * replicated copy through Carrier, which caches it in domain data. Types registered after the
 * prefab is built are never added to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LycansMods.Shared
{
    /// <summary>
    /// Correspond à ModNetworkHub de Lycans_Mods : réseau partagé pour mods
    /// à mécaniques dynamiques (composants réseau attachés à un objet hôte).
    /// </summary>
    public static class ModNetworkHub
    {
        private const string RegisteredTypesKey = "lycans.mods.network.types";
        private const string HookInstalledKey = "lycans.mods.network.hookinstalled";
        private const string CarrierKey = "lycans.mods.network.carrier";
        private const string PrefabIdKey = "lycans.mods.network.prefabid";
        private const string CarrierObjectName = "LycansModNetworkCarrier";

        private static readonly object Lock = new object();
        /// <summary>
        /// Throttle for the Carrier scan; unlike the domain data, it belongs to this copy of the
        /// class only.
        /// </summary>
        private static float _nextLookup;

        /// <summary>
        /// Enregistre un type NetworkBehaviour qui a besoin d'un objet réseau réel.
        /// A appeler avant GameManager.Awake (donc tôt dans Awake du mod).
        /// </summary>
        public static void Register<T>() where T : Fusion.NetworkBehaviour
        {
            lock (Lock)
            {
                var types = GetOrCreate<List<Type>>(RegisteredTypesKey);
                // Registering the same type twice adds it once.
                if (!types.Contains(typeof(T)))
                {
                    types.Add(typeof(T));
                }
                // Runs on every registration, but the domain flag means only the first call in the
                // AppDomain installs the hooks.
                InstallSpawnHookOnce();
            }
        }

        public static IReadOnlyList<string> RegisteredTypeNames
        {
            get
            {
                lock (Lock)
                {
                    return GetOrCreate<List<Type>>(RegisteredTypesKey)
                        .Select(t => t.FullName)
                        .OrderBy(n => n, System.StringComparer.Ordinal)
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// L'objet réseau spawné par l'hôte qui porte les composants enregistrés,
        /// ou null tant qu'il n'est pas encore instancié (en début de partie).
        /// </summary>
        public static Fusion.NetworkObject Carrier
        {
            get
            {
                var cached = AppDomain.CurrentDomain.GetData(CarrierKey) as Fusion.NetworkObject;
                if (cached != null)
                {
                    return cached;
                }

                // Until the carrier is found, the scene scan runs at most once per half second of
                // unscaled time, and calls in between return null.
                if (UnityEngine.Time.unscaledTime < _nextLookup)
                {
                    return null;
                }
                _nextLookup = UnityEngine.Time.unscaledTime + 0.5f;

                foreach (var candidate in UnityEngine.Object.FindObjectsOfType<Fusion.NetworkObject>())
                {
                    // This is a prefix match, so an instance whose name has text appended is still
                    // recognised; the first valid match is cached for all copies.
                    if (candidate != null && candidate.IsValid
                        && candidate.name.StartsWith(CarrierObjectName, StringComparison.Ordinal))
                    {
                        AppDomain.CurrentDomain.SetData(CarrierKey, candidate);
                        return candidate;
                    }
                }
                return null;
            }
        }

        private static void InstallSpawnHookOnce()
        {
            // Reading the flag as bool? yields null when it was never set, which counts as not
            // installed.
            if ((AppDomain.CurrentDomain.GetData(HookInstalledKey) as bool?) == true)
            {
                return;
            }
            AppDomain.CurrentDomain.SetData(HookInstalledKey, true);

            // The prefab is built on every peer before the original Awake runs, so a type must be
            // registered before this point to be included.
            On.GameManager.Awake += (orig, self) =>
            {
                try { EnsureRegisteredInPrefabTable(); }
                catch (Exception ex) { Log.Error("[ModNetworkHub] Échec de l'enregistrement du préfab du carrier : " + ex); }
                orig(self);
            };

            // Runs after the original Spawned; a failure here is logged rather than thrown back
            // into the game.
            On.GameManager.Spawned += (orig, self) =>
            {
                orig(self);
                try { OnGameManagerSpawned(self); }
                catch (Exception ex) { Log.Error("[ModNetworkHub] Échec de la mise en place du carrier réseau : " + ex); }
            };
        }

        private static void OnGameManagerSpawned(GameManager self)
        {
            // Nothing is spawned for a session that is not open.
            if (!self.Runner.SessionInfo.IsOpen)
            {
                return;
            }

            if (self.Runner.IsServer)
            {
                // Calling this again returns at once when the Awake hook already stored a prefab
                // id.
                EnsureRegisteredInPrefabTable();
                var prefabId = (Fusion.NetworkPrefabId)AppDomain.CurrentDomain.GetData(PrefabIdKey);
                var carrier = self.Runner.Spawn(prefabId, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
                AppDomain.CurrentDomain.SetData(CarrierKey, carrier);
                Log.Info("[ModNetworkHub] Carrier réseau spawn côté hôte avec " + GetOrCreate<List<Type>>(RegisteredTypesKey).Count + " composant(s) de mod.");
            }
            // Les clients récupèrent l'objet répliqué via la propriété Carrier.
        }

        private static void EnsureRegisteredInPrefabTable()
        {
            // The stored prefab id marks the build as done, so later registrations never reach the
            // prefab.
            if (AppDomain.CurrentDomain.GetData(PrefabIdKey) != null)
            {
                return;
            }

            var go = new UnityEngine.GameObject(CarrierObjectName);
            go.AddComponent<Fusion.NetworkObject>();
            foreach (var type in GetOrCreate<List<Type>>(RegisteredTypesKey))
            {
                go.AddComponent(type);
            }
            UnityEngine.Object.DontDestroyOnLoad(go);

            var networkObject = go.GetComponent<Fusion.NetworkObject>();
            // Lists every NetworkBehaviour added above, mod components included, on the
            // NetworkObject.
            networkObject.NetworkedBehaviours = go.GetComponents<Fusion.NetworkBehaviour>();
            // The GUID comes from an MD5 of the fixed object name, so every peer derives the same
            // GUID for this prefab entry.
            networkObject.NetworkGuid = new Fusion.NetworkObjectGuid(ToGuid(CarrierObjectName).ToString());

            var source = new Fusion.NetworkPrefabSourceStatic
            {
                PrefabReference = networkObject
            };
            // A failed add throws, which the Awake hook catches and logs, and no prefab id is
            // stored.
            if (!Fusion.NetworkProjectConfig.Global.PrefabTable.TryAdd(networkObject.NetworkGuid, source, out var prefabId))
            {
                throw new InvalidOperationException("[ModNetworkHub] Carrier déjà présent dans la table de préfabs Fusion.");
            }

            AppDomain.CurrentDomain.SetData(PrefabIdKey, prefabId);
        }

        private static Guid ToGuid(string value)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // MD5 yields exactly the 16 bytes the Guid constructor requires.
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value)));
            }
        }

        private static T GetOrCreate<T>(string key) where T : class, new()
        {
            if (AppDomain.CurrentDomain.GetData(key) is T existing)
            {
                return existing;
            }
            var created = new T();
            AppDomain.CurrentDomain.SetData(key, created);
            return created;
        }
    }
}
