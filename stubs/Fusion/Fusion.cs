// Stand-in for Photon Fusion, the game's networking: NetworkBehaviour, NetworkRunner with its
// session state (set by the host), NetworkObject, the prefab table and Spawn, TickTimer, PlayerRef.
// No network is run: Spawn instantiates the registered prefab in this process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fusion
{
    public struct PlayerRef
    {
        public PlayerRef(int playerId) { PlayerId = playerId; }

        public int PlayerId { get; }
    }

    public class SessionInfo
    {
        public bool IsOpen { get; set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkRunner Runner { get; set; }
        public bool HasInputAuthority { get; set; }

        public virtual void Spawned()
        {
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public NetworkObjectGuid NetworkGuid;
        public NetworkBehaviour[] NetworkedBehaviours;

        /// <summary>True once spawned by a runner; a prefab is not valid.</summary>
        public bool IsValid { get; internal set; }
    }

    public struct NetworkObjectGuid
    {
        private readonly Guid _guid;

        public NetworkObjectGuid(string guid) { _guid = Guid.Parse(guid); }

        public override string ToString() => _guid.ToString();
    }

    public struct NetworkPrefabId
    {
        public uint RawValue;
    }

    public interface INetworkPrefabSource
    {
    }

    public class NetworkPrefabSourceStatic : INetworkPrefabSource
    {
        public NetworkObject PrefabReference;
    }

    public class NetworkPrefabTable
    {
        private readonly List<KeyValuePair<NetworkObjectGuid, INetworkPrefabSource>> _prefabs = new List<KeyValuePair<NetworkObjectGuid, INetworkPrefabSource>>();

        /// <summary>False for a GUID already in the table.</summary>
        public bool TryAdd(NetworkObjectGuid guid, INetworkPrefabSource source, out NetworkPrefabId id)
        {
            id = default(NetworkPrefabId);
            if (_prefabs.Exists(p => p.Key.Equals(guid))) return false;
            _prefabs.Add(new KeyValuePair<NetworkObjectGuid, INetworkPrefabSource>(guid, source));
            id.RawValue = (uint)_prefabs.Count;
            return true;
        }

        internal INetworkPrefabSource Get(NetworkPrefabId id) => id.RawValue > 0 && id.RawValue <= _prefabs.Count ? _prefabs[(int)id.RawValue - 1].Value : null;
    }

    public class NetworkProjectConfig
    {
        public static NetworkProjectConfig Global { get; } = new NetworkProjectConfig();

        public NetworkPrefabTable PrefabTable { get; } = new NetworkPrefabTable();
    }

    public class NetworkRunner
    {
        public bool IsServer { get; set; }
        public bool IsRunning { get; set; }
        public bool IsForward { get; set; } = true;
        public SessionInfo SessionInfo { get; } = new SessionInfo();

        /// <summary>
        /// A new GameObject named after the prefab plus "(Clone)", with the prefab's component types;
        /// it is valid, its behaviours get this runner and are Spawned.
        /// </summary>
        public NetworkObject Spawn(NetworkPrefabId typeId, Vector3? position = null, Quaternion? rotation = null)
        {
            var source = NetworkProjectConfig.Global.PrefabTable.Get(typeId) as NetworkPrefabSourceStatic;
            if (source == null || source.PrefabReference == null) throw new ArgumentException("No prefab registered under " + typeId.RawValue);
            GameObject prefab = source.PrefabReference.gameObject;
            var clone = new GameObject(prefab.name + "(Clone)");
            clone.transform.position = position ?? Vector3.zero;
            clone.transform.rotation = rotation ?? Quaternion.identity;
            // Components are added fresh by type, so field values set on the prefab are not
            // copied, whereas a real spawn instantiates a full copy of the prefab and replicates
            // it over the network.
            foreach (Component component in prefab.GetComponents<Component>())
            {
                if (!(component is Transform)) clone.AddComponent(component.GetType());
            }
            NetworkObject networkObject = clone.GetComponent<NetworkObject>();
            networkObject.NetworkGuid = source.PrefabReference.NetworkGuid;
            networkObject.NetworkedBehaviours = clone.GetComponents<NetworkBehaviour>();
            networkObject.IsValid = true;
            foreach (NetworkBehaviour behaviour in networkObject.NetworkedBehaviours)
            {
                behaviour.Runner = this;
                behaviour.Spawned();
            }
            return networkObject;
        }
    }

    public struct TickTimer
    {
        private float _expiresAt;

        public bool IsRunning { get; private set; }

        /// <summary>
        /// The runner is ignored and time is counted in unscaled seconds, whereas real Fusion
        /// timers count the runner's simulation ticks.
        /// </summary>
        public static TickTimer CreateFromSeconds(NetworkRunner runner, float delayInSeconds)
        {
            return new TickTimer { _expiresAt = Time.unscaledTime + delayInSeconds, IsRunning = true };
        }

        public float? RemainingTime(NetworkRunner runner) => IsRunning ? Math.Max(0f, _expiresAt - Time.unscaledTime) : (float?)null;
    }
}
