/*
 * Abstract snapshot of a game at one point: it lists the actions a player may take and says
 * whether play is over. Like GameAction, it stores its type name under "type" and is rebuilt by
 * CreateFromCobraObject. Copy uses that round trip together with a copy of GameData, so the new
 * state points at its own game data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Text;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Cobra.Game.Controller {
    public abstract class GameState  {

        public abstract CardGame GameData { get; }
        public GamePlayer SimPlayer;

        public abstract List<GameAction> GetPossibleActions(GamePlayer player);

        protected GameState() : base() { }

        public virtual bool IsFinal { get { return false; } }

        public virtual bool IsPossibleAction(GamePlayer player, GameAction action) {
            List<GameAction> possibleActions = GetPossibleActions(player);
            // Relies on GameAction.Equals, so by default any action of the same type as a listed
            // one counts as possible.
            return possibleActions.Contains(action);
        }

        public virtual CobraObject ToCobraObject() {
            CobraObject data = new CobraObject();
            data.Put("type", this.GetType().FullName);
            return data;
        }

        public virtual void FromCobraObject(CobraObject data, CardGame game) {
        }

        public static GameState CreateFromCobraObject(CobraObject data, CardGame game) {
            string type = data.GetString("type");
            ObjectHandle h = Activator.CreateInstance(null, type);
            GameState state = h.Unwrap() as GameState;
            state.FromCobraObject(data, game);
            return state;
        }

        public virtual JSONObject ToJSONObject() {
            return new JSONObject();
        }

        public virtual GameState Copy() {
            CardGame gameCopy = GameData.Copy();
            CobraObject gameStateData = ToCobraObject();
            GameState copy = GameState.CreateFromCobraObject(gameStateData, gameCopy);
            // SimPlayer is assigned as it is rather than looked up in the copied game.
            copy.SimPlayer = SimPlayer;
            return copy;
        }
    }
}
