using System;
using System.Collections.Generic;
using System.Linq;

namespace LycansMods.Shared
{
    /// <summary>
    /// Point d'entrée unique des APIs inter-mods. L'état est conservé dans les données
    /// de l'AppDomain, donc partagé par toutes les copies de cette classe embarquées
    /// par les différents mods.
    ///
    /// Les dépendances entre mods passent par des noms (string/Type), jamais par une
    /// référence au fichier d'un autre mod, pour que l'absence d'un mod soit détectée
    /// à l'exécution au lieu de casser la compilation ou le chargement.
    /// </summary>
    public static class ModRegistry
    {
        private const string CapabilitiesKey = "lycans.mods.capabilities";
        private const string SubscribersKey = "lycans.mods.subscribers";

        private static readonly object Lock = new object();

        private static T GetOrCreate<T>(string key)
            where T : class, new()
        {
            if (AppDomain.CurrentDomain.GetData(key) is T existing)
            {
                return existing;
            }

            var created = new T();
            AppDomain.CurrentDomain.SetData(key, created);
            return created;
        }

        /// <summary>
        /// Déclare ce que le mod appelant sait faire, sous des noms arbitraires et versionnés.
        /// </summary>
        public static void Register(string modGuid, params string[] capabilities)
        {
            lock (Lock)
            {
                var set = GetOrCreate<HashSet<string>>(CapabilitiesKey);
                foreach (var capability in capabilities)
                {
                    set.Add(capability);
                }
            }
        }

        /// <summary>
        /// Vrai si un mod chargé dans la session a déclaré cette capacité.
        /// </summary>
        public static bool Has(string capability)
        {
            lock (Lock)
            {
                return GetOrCreate<HashSet<string>>(CapabilitiesKey).Contains(capability);
            }
        }

        /// <summary>
        /// Toutes les capacités de la session ; permet de diagnostiquer ce qui est disponible.
        /// </summary>
        public static IReadOnlyCollection<string> AllCapabilities()
        {
            lock (Lock)
            {
                // Returns a copy, so callers can iterate it outside the lock.
                return GetOrCreate<HashSet<string>>(CapabilitiesKey).ToArray();
            }
        }

        /// <summary>
        /// S'abonne à un message ; le typage statique protège l'émetteur d'un abonné incompatible.
        /// </summary>
        public static void Subscribe<T>(Action<T> handler)
        {
            lock (Lock)
            {
                var subscribers = GetOrCreate<Dictionary<Type, List<Delegate>>>(SubscribersKey);
                // The same handler may be added twice and is then called twice per publish.
                subscribers.GetOrAdd(typeof(T)).Add(handler);
            }
        }

        public static void Unsubscribe<T>(Action<T> handler)
        {
            lock (Lock)
            {
                var subscribers = GetOrCreate<Dictionary<Type, List<Delegate>>>(SubscribersKey);
                if (subscribers.TryGetValue(typeof(T), out var list))
                {
                    // Remove drops one occurrence only; the list stays in the dictionary even when
                    // empty.
                    list.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Notifie tous les abonnés. Un abonné en exception ne perturbe ni les autres abonnés
        /// ni l'appelant.
        /// </summary>
        public static void Publish<T>(T payload)
        {
            Delegate[] snapshot;
            lock (Lock)
            {
                var subscribers = GetOrCreate<Dictionary<Type, List<Delegate>>>(SubscribersKey);
                if (!subscribers.TryGetValue(typeof(T), out var list))
                {
                    return;
                }
                // Copie prise sous lock, appels hors lock : un abonné peut s'abonner ou se désabonner sans interblocage.
                snapshot = list.ToArray();
            }

            foreach (var handler in snapshot)
            {
                try
                {
                    ((Action<T>)handler)(payload);
                }
                catch (Exception ex)
                {
                    Log.Error("[ModRegistry] Abonné en erreur pour " + typeof(T).Name + " : " + ex);
                }
            }
        }

        /// <summary>
        /// Extension method on the private dictionary; it inserts an empty list for a new type.
        /// </summary>
        private static List<Delegate> GetOrAdd(this Dictionary<Type, List<Delegate>> dict, Type key)
        {
            if (!dict.TryGetValue(key, out var list))
            {
                list = new List<Delegate>();
                dict[key] = list;
            }
            return list;
        }
    }
}
