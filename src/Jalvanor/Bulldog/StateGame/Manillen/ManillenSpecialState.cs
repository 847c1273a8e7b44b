/*
 * Defines the two game-specific states that list the moves a player may take. DecideTrumpState
 * offers no trump or any of four suits. RaiseState offers declining and, once a trump suit is set,
 * raising. Each state gets its game reference either from its constructor or, when built through
 * the parameterless constructor from a CobraObject, from FromCobraObject.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Manillen
{
    public class DecideTrumpState : GameState
    {
        private CardGame game;

        public DecideTrumpState() {}
        public DecideTrumpState(CardGame game)
        {
            this.game = game;
        }
        public override CardGame GameData
        {
            get
            {
                return game;
            }
        }

        public override List<GameAction> GetPossibleActions(GamePlayer p)
        {
            // The same five choices are returned whichever player p is passed.
            List<GameAction> actions = new List<GameAction>();

            actions.Add(new DecideTrumpAction(SUIT.NONE));
            actions.Add(new DecideTrumpAction(SUIT.HEARTS));
            actions.Add(new DecideTrumpAction(SUIT.DIAMONDS));
            actions.Add(new DecideTrumpAction(SUIT.CLUBS));
            actions.Add(new DecideTrumpAction(SUIT.SPADES));

            return actions;

        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            this.game = game;
        }
    }
    public class RaiseState : GameState
    {
        private ManillenGame game;

        public RaiseState() {}
        public RaiseState(ManillenGame game)
        {
            this.game = game;
        }
        public override CardGame GameData
        {
            get
            {
                return game;
            }
        }
        public override List<GameAction> GetPossibleActions(GamePlayer p)
        {
            List<GameAction> actions = new List<GameAction>();

            actions.Add(new NoRaiseAction());
            // While trump is NONE, only NoRaiseAction is offered.
            if(game.Trump != SUIT.NONE)
            {
                actions.Add(new RaiseAction());
            }
            
            return actions;

        }
        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            // The cast throws if the game passed in is not a ManillenGame.
            this.game = (ManillenGame) game;
        }
    }
}
