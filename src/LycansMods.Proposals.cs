/*
 * Lets client mods reach a proposal-and-vote service that another mod implements, using AppDomain
 * data as the meeting point. The implementing mod calls PublishImplementation once, which stores
 * one delegate per operation under fixed keys. Every other copy of this class finds those
 * delegates by key and calls them, and does nothing when a key is absent. Mod and field names
 * cross over as FNV-1a hashes, and proposal rows cross as arrays of boxed primitives that List
 * rebuilds into this assembly's own ProposalSlot.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// État d'une proposition ; passe d'un mod à l'autre en int.
    /// </summary>
    public enum ProposalStatus
    {
        /// <summary>
        /// Statuses travel as their int value, so declaration order fixes the numbers: PendingHost
        /// 0, Voting 1, Accepted 2, Rejected 3. Reordering the members changes how published values
        /// are read.
        /// </summary>
        PendingHost,
        Voting,
        Accepted,
        Rejected,
    }

    /// <summary>
    /// Soumissions RPC d'un mod client vers le conseil (mod_council implémente ces
    /// accès côté hôte). Les champs sont identifiés par un discriminant entier
    /// stable.
    /// </summary>
    public readonly struct ProposalSlot
    {
        /// <summary>
        /// List reads the fields back by position, so adding or reordering a field means updating
        /// both the projection in PublishImplementation and the casts in List.
        /// </summary>
        public readonly int Index;
        public readonly ProposalStatus Status;
        public readonly string ModName;
        public readonly string FieldLabel;
        public readonly float OldValueRaw;
        public readonly float NewValueRaw;
        public readonly int AuthorPlayerId;
        public readonly int VotesFor;
        public readonly int VotesAgainst;

        public ProposalSlot(int index, ProposalStatus status, string modName,
            string fieldLabel, float oldValueRaw, float newValueRaw, int authorPlayerId,
            int votesFor, int votesAgainst)
        {
            Index = index;
            Status = status;
            ModName = modName;
            FieldLabel = fieldLabel;
            OldValueRaw = oldValueRaw;
            NewValueRaw = newValueRaw;
            AuthorPlayerId = authorPlayerId;
            VotesFor = votesFor;
            VotesAgainst = votesAgainst;
        }
    }

    public static class ModProposals
    {
        /// <summary>Discriminant stable du champ implicite "Activé" (mod upgradable).</summary>
        public const string EnabledField = "Activé";

        // Implémentés et publiés par mod_council dans son Awake.
        private const string SubmitKey = "lycans.mods.proposals.submit";
        private const string VoteKey = "lycans.mods.proposals.vote";
        private const string DecideKey = "lycans.mods.proposals.decide";
        private const string CloseKey = "lycans.mods.proposals.close";
        private const string ListKey = "lycans.mods.proposals.list";

        /// <summary>Appelé par mod_council dans son Awake pour publier ses accès.</summary>
        public static void PublishImplementation(
            Action<int, int, float, float> submit,
            Action<int, bool> vote,
            Action<int, bool> hostDecide,
            Action<int> hostCloseVote,
            Func<IReadOnlyList<ProposalSlot>> list)
        {
            // SetData replaces any earlier value under the same key, so the last mod to publish
            // wins for each operation.
            AppDomain.CurrentDomain.SetData(SubmitKey, submit);
            AppDomain.CurrentDomain.SetData(VoteKey, vote);
            AppDomain.CurrentDomain.SetData(DecideKey, hostDecide);
            AppDomain.CurrentDomain.SetData(CloseKey, hostCloseVote);
            AppDomain.CurrentDomain.SetData(ListKey, (Func<object[][]>)(() =>
            {
                // Projection en primitifs : le ProposalSlot déclaré côté mod_council
                // est un type différent (même forme) que celui de cet assembly, donc
                // impossible de le caster directement.
                var slots = list();
                var rows = new object[slots.Count][];
                for (int i = 0; i < slots.Count; i++)
                {
                    var s = slots[i];
                    // The element order here is the contract with List: index 1 holds the status
                    // as an int, indices 4 and 5 hold boxed floats, and the rest hold ints or
                    // strings.
                    rows[i] = new object[]
                    {
                        s.Index, (int)s.Status, s.ModName, s.FieldLabel,
                        s.OldValueRaw, s.NewValueRaw, s.AuthorPlayerId,
                        s.VotesFor, s.VotesAgainst
                    };
                }
                return rows;
            }));
        }

        /// <summary>
        /// Only the list delegate is checked; each other operation looks up its own delegate again
        /// on every call.
        /// </summary>
        public static bool IsAvailable => AppDomain.CurrentDomain.GetData(ListKey) != null;

        /// <summary>
        /// Soumet une proposition au conseil. No-op silencieux si mod_council
        /// n'est pas chargé.
        /// </summary>
        public static void Submit(string modName, string fieldLabel, float oldValueRaw, float newValueRaw)
        {
            // The pattern fails both when nothing is published and when the stored delegate has
            // another signature, and in either case the submission is dropped after logging.
            if (AppDomain.CurrentDomain.GetData(SubmitKey) is Action<int, int, float, float> submit)
            {
                // The implementation receives hashes, not names, so it can only compare them
                // against hashes computed the same way.
                submit(Hash(modName), Hash(fieldLabel), oldValueRaw, newValueRaw);
            }
            else
            {
                Log.Info("[ModProposals] Submit ignoré : mod_council non chargé.");
            }
        }

        /// <summary>
        /// Unlike Submit, this method and the two host operations below skip silently, without
        /// logging, when no implementation is published.
        /// </summary>
        public static void Vote(int slotIndex, bool voteFor)
        {
            if (AppDomain.CurrentDomain.GetData(VoteKey) is Action<int, bool> vote)
            {
                vote(slotIndex, voteFor);
            }
        }

        public static void HostDecide(int slotIndex, bool approve)
        {
            if (AppDomain.CurrentDomain.GetData(DecideKey) is Action<int, bool> decide)
            {
                decide(slotIndex, approve);
            }
        }

        public static void HostCloseVote(int slotIndex)
        {
            if (AppDomain.CurrentDomain.GetData(CloseKey) is Action<int> close)
            {
                close(slotIndex);
            }
        }

        public static IReadOnlyList<ProposalSlot> List()
        {
            if (AppDomain.CurrentDomain.GetData(ListKey) is Func<object[][]> list)
            {
                var rows = list();
                var slots = new ProposalSlot[rows.Length];
                for (int i = 0; i < rows.Length; i++)
                {
                    var r = rows[i];
                    // Each unboxing cast must match the exact boxed type, so the status is unboxed
                    // to int first and then converted to the enum.
                    slots[i] = new ProposalSlot(
                        (int)r[0], (ProposalStatus)(int)r[1], (string)r[2], (string)r[3],
                        (float)r[4], (float)r[5], (int)r[6], (int)r[7], (int)r[8]);
                }
                return slots;
            }
            // Without an implementation the caller gets an empty list rather than null.
            return Array.Empty<ProposalSlot>();
        }

        /// <summary>FNV-1a 32 bits.</summary>
        public static int Hash(string value)
        {
            uint hash = 2166136261;
            foreach (char c in value)
            {
                // Each UTF-16 char is XORed in and then multiplied; the uint arithmetic wraps
                // modulo 2^32 instead of overflowing.
                hash ^= c;
                hash *= 16777619;
            }
            // The cast reinterprets the bits, so a hash with the top bit set comes out negative.
            return (int)hash;
        }
    }
}
