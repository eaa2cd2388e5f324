using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Enregistre des règles qui participent au calcul du mouvement à chaque frame,
    /// au sein de CharacterMovementHandler.FixedUpdateNetwork :
    ///
    ///   Before (tôt)  : avant le calcul du mouvement par le jeu.
    ///   After  (tard) : après ProcessMovement.
    /// </summary>
    public static class MovementRules
    {
        public const string Method = "CharacterMovementHandler.FixedUpdateNetwork";

        /// <summary>
        /// Avant GetSpeed : x/y/speed sont encore l'entrée brute du joueur.
        /// </summary>
        public static void Before(int priority, string owner, Action<MovementContext> step)
        {
            // The context wraps the shared dictionary, so each step sees values written by earlier
            // steps.
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, data => step(new MovementContext(data)));
        }

        /// <summary>
        /// Apres ProcessMovement : transform.localScale est deja appliquee.
        /// </summary>
        public static void After(int priority, string owner, Action<MovementContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.After, data => step(new MovementContext(data)));
        }

        /// <summary>
        /// Donnees du dispatcher : entree/sortie scalaires mutees in place et drapeau d'annulation.
        /// A allouer une fois par instance, pas par frame.
        /// </summary>
        public static IDictionary<string, object> NewData()
        {
            // One float[3] holds x, y and speed so they can be updated without boxing on every
            // frame.
            return new Dictionary<string, object> { ["values"] = new float[3] };
        }

        public static void Reset(IDictionary<string, object> data, CharacterMovementHandler handler, PlayerController player,
            float x, float y, float speed, bool teleported)
        {
            data["handler"] = handler;
            data["player"] = player;
            // HookPipeline.Box/False are used here instead of boxing a new bool each frame.
            data["teleported"] = HookPipeline.Box(teleported);
            data["cancel"] = HookPipeline.False;
            // Requires a dictionary made by NewData; otherwise the "values" lookup throws.
            float[] v = (float[])data["values"];
            v[0] = x;
            v[1] = y;
            v[2] = speed;
        }
    }

    /// <summary>
    /// Vue typée sur le dispatcher partagé MovementRules.Method.
    /// X/Y/Speed sont des entrées/sorties de l'étape courante.
    /// </summary>
    public sealed class MovementContext
    {
        private readonly IDictionary<string, object> _data;

        internal MovementContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        private float[] Values => (float[])_data["values"];

        public PlayerController Player => (PlayerController)_data["player"];

        public CharacterMovementHandler Handler => (CharacterMovementHandler)_data["handler"];

        public float X
        {
            get { return Values[0]; }
            set { Values[0] = value; }
        }

        public float Y
        {
            get { return Values[1]; }
            set { Values[1] = value; }
        }

        public float Speed
        {
            get { return Values[2]; }
            set { Values[2] = value; }
        }

        /// <summary>
        /// Read-only: the hook caller sets it, rules cannot change it.
        /// </summary>
        public bool Teleported => (bool)_data["teleported"];

        public bool Cancel
        {
            get { return HookPipeline.IsCancelled(_data); }
            set { _data["cancel"] = HookPipeline.Box(value); }
        }
    }
}
