/*
 * Lets mods choose the object a player targets: Offer steps go into the shared hook pipeline, and
 * each one gets a typed view over a per-call dictionary that Reset refills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Règles de ciblage d'objet (PlayerController.UpdateRayCast). Mêmes conventions que
    /// PlayerTargetRules.
    /// </summary>
    public sealed class ObjectTargetContext
    {
        private readonly IDictionary<string, object> _data;

        internal ObjectTargetContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        public PlayerController Player => (PlayerController)_data["player"];

        public GameObject Target
        {
            get { return (GameObject)_data["target"]; }
            set { _data["target"] = value; }
        }

        public float Distance => (float)_data["distance"];

        public bool Offered => (bool)_data["offered"];
    }

    public static class ObjectTargetRules
    {
        public const string Method = "PlayerController.UpdateRayCast";

        public static void Offer(int priority, string owner, Func<ObjectTargetContext, bool> offer)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, data =>
            {
                // First offer wins: once an earlier step has offered, this step does nothing.
                if ((bool)data["offered"])
                {
                    return;
                }
                // Only a true return sets offered, so a step can change Target and still return
                // false.
                if (offer(new ObjectTargetContext(data)))
                {
                    data["offered"] = HookPipeline.True;
                }
            });
        }

        public static IDictionary<string, object> NewData()
        {
            return new Dictionary<string, object>();
        }

        public static void Reset(IDictionary<string, object> data, PlayerController player, GameObject target, float distance)
        {
            data["player"] = player;
            data["target"] = target;
            // Reset must run before any context property is read, because NewData starts empty and
            // every property looks up a key; the distance is boxed again on each call.
            data["distance"] = distance;
            data["offered"] = HookPipeline.False;
            data["cancel"] = HookPipeline.False;
        }
    }
}
