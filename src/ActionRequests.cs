/*
 * Carries gameplay actions between mods through AppDomain data slots. A mod registers a handler
 * under the hash of an action name. Request or Broadcast then hand that hash, the actor's index,
 * an int and a position to a send delegate that another mod publishes with PublishSender. On the
 * receiving side, Dispatch looks the hash up, turns the actor index back into a PlayerController
 * and runs the handler. The handler table and the sender live in the AppDomain rather than in
 * static fields, so copies of this class in different assemblies share them.
 */
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Actions de gameplay partagees entre mods, negociees via AppDomain.
    /// </summary>
    public static class ActionRequests
    {
        private const string HandlersKey = "lycans.mods.actions.handlers";
        private const string SendKey = "lycans.mods.actions.send";

        public static void Register(string action, Action<PlayerController, int, Vector3> handler)
        {
            // Only the hash is kept, since that is what Dispatch receives; registering the same
            // action name again replaces the earlier handler.
            Handlers()[ModProposals.Hash(action)] = handler;
        }

        public static bool Request(string action, PlayerController actor, int value, Vector3 position = default(Vector3))
        {
            return Send(false, action, actor, value, position);
        }

        public static bool Broadcast(string action, PlayerController actor, int value, Vector3 position = default(Vector3))
        {
            return Send(true, action, actor, value, position);
        }

        /// <summary>Le seul client qui peut emmetre un RPC de gameplay.</summary>
        public static bool ShouldSendFrom(PlayerController actor)
        {
            // Sending is limited to the client with input authority over the actor, and only on
            // forward ticks, so Fusion resimulation does not send the action a second time.
            return actor != null && actor.HasInputAuthority && actor.Runner != null && actor.Runner.IsForward;
        }

        public static void PublishSender(Action<bool, int, int, int, Vector3> send)
        {
            // The delegate takes the broadcast flag, action hash, actor index (-1 for no actor),
            // value and position, in the order Send passes them; a later call replaces the earlier
            // sender.
            AppDomain.CurrentDomain.SetData(SendKey, send);
        }

        public static void Dispatch(int hash, int actorIndex, int value, Vector3 position)
        {
            Action<PlayerController, int, Vector3> handler;
            // An unknown hash only logs a warning and runs nothing.
            if (!Handlers().TryGetValue(hash, out handler))
            {
                Log.Warning("[ActionRequests] Action inconnue (" + hash + ") : mod absent chez ce joueur ?");
                return;
            }
            PlayerController actor = null;
            // Keeps the first player yielded by ForEach whose Index matches; if none matches, the
            // handler still runs with a null actor.
            PlayerRegistry.ForEach(delegate(PlayerController p)
            {
                if (actor == null && p != null && p.Index == actorIndex) actor = p;
            });
            // A handler's exception is logged and not rethrown, so it does not escape Dispatch.
            try { handler(actor, value, position); }
            catch (Exception ex) { Log.Error("[ActionRequests] Action en erreur : " + ex); }
        }

        private static bool Send(bool broadcast, string action, PlayerController actor, int value, Vector3 position)
        {
            Action<bool, int, int, int, Vector3> send =
                AppDomain.CurrentDomain.GetData(SendKey) as Action<bool, int, int, int, Vector3>;
            // With no published sender, nothing is sent and the caller gets false.
            if (send == null)
            {
                Log.Warning("[ActionRequests] « " + action + " » ignorée : mod_core absent.");
                return false;
            }
            // A null actor travels as index -1, which Dispatch then resolves to no player.
            send(broadcast, ModProposals.Hash(action), actor != null ? actor.Index : -1, value, position);
            return true;
        }

        private static Dictionary<int, Action<PlayerController, int, Vector3>> Handlers()
        {
            Dictionary<int, Action<PlayerController, int, Vector3>> list =
                AppDomain.CurrentDomain.GetData(HandlersKey) as Dictionary<int, Action<PlayerController, int, Vector3>>;
            // The table is created on first use and stored back, so later lookups from any
            // assembly get this same instance.
            if (list == null)
            {
                list = new Dictionary<int, Action<PlayerController, int, Vector3>>();
                AppDomain.CurrentDomain.SetData(HandlersKey, list);
            }
            return list;
        }
    }
}
