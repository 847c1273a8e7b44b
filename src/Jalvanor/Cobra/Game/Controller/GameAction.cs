/*
 * Base for a move in the game. A subclass applies itself to a GameState in Execute and reports the
 * resulting state through ReturnState, which raises OnExecuteComplete for GameController. Actions
 * compare equal by runtime type alone unless a subclass overrides Equals, and
 * GameState.IsPossibleAction relies on this through List.Contains. For storage an action writes
 * its full type name under "type", and CreateFromCobraObject reverses that by creating the named
 * type and letting it read back its own fields.
 */
using System;
using System.Runtime.Remoting;
using System.Text;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Core.Model;
using UnityEngine;

namespace JalvaNor.Cobra.Game.Controller {
    public abstract class GameAction : IEquatable<GameAction> {

        public event Action<GameAction, GameState> OnExecuteComplete;

        /// <summary>
        /// When true, GameController executes this action ahead of any others and drops the rest of
        /// that round's queued actions.
        /// </summary>
        public virtual bool Single { get { return false; } }

        protected GameAction() : base() { }

        public abstract void Execute(GameState currentState, GamePlayer player, bool sim);

        protected virtual void ReturnState(GameState state) {
            if(OnExecuteComplete != null) {
                OnExecuteComplete(this, state);
            }
        }

        public virtual bool Equals(GameAction other) {
            if(other == null) {
                return false;
            }
            return this.GetType() == other.GetType();
        }

        public override bool Equals(object obj) {
            return Equals(obj as GameAction);
        }

        public override int GetHashCode() {
            return this.GetType().GetHashCode();
        }

        public virtual CobraObject ToCobraObject() {
            CobraObject data = new CobraObject();
            data.Put("type", this.GetType().FullName);
            return data;
        }

        public virtual void FromCobraObject(CobraObject data, CardGame game) { }

        public virtual JSONObject ToJSONObject(CardGame game) {
            return new JSONObject();
        }

        public static GameAction CreateFromCobraObject(CobraObject data, CardGame game) {
            string type = data.GetString("type");
            // A null assembly name makes Activator search the executing assembly, so the named
            // type must live there and have a parameterless constructor.
            ObjectHandle h = Activator.CreateInstance(null, type);
            GameAction action = h.Unwrap() as GameAction;
            action.FromCobraObject(data, game);
            return action;
        }

    }
}
