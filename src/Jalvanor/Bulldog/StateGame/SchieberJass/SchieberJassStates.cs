/*
 * Defines the Schieber Jass game phases as GameState subclasses: bidding, choosing the first
 * player, playing, choosing whose weis scores, and a full table. Each keeps the SchieberJassGame
 * it reads. That game is set by the game constructor or, after a parameterless construction, by
 * FromCobraObject, and it must be set before GameData or GetPossibleActions is used.
 * GetPossibleActions builds a new list of the actions open in that phase from the game's trump,
 * weis and hand data. The player argument matters only in PlayState and
 * SelectedScoreWeisPlayerState.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core;
using JalvaNor.Bulldog.StateGame.SchieberJass;
using JalvaNor.Bulldog.Game.Jass.Model;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
    using ClassicSuit = JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT;

    /// <summary>
    /// Bidding offers the four suit trumps and the two no-trump modes to every player, whatever the
    /// player argument is, and the shove to the partner while the trump is still open.
    /// </summary>
    public class BiddingState : GameState
    {
        /// <summary>
        /// Null until the game constructor or FromCobraObject sets it; GetPossibleActions
        /// dereferences it.
        /// </summary>
        private SchieberJassGame game;
        public BiddingState()
        {
        }

        public BiddingState(SchieberJassGame game)
        {
            this.game = game;
        }

        public override CardGame GameData
        {
            get { return game; }
        }

        public override List<GameAction> GetPossibleActions(GamePlayer player)
        {
            List<GameAction> retValue = new List<GameAction>();
            retValue.Add(new TrumpAction(ClassicSuit.CLUBS));
            retValue.Add(new TrumpAction(ClassicSuit.DIAMONDS));
            retValue.Add(new TrumpAction(ClassicSuit.HEARTS));
            retValue.Add(new TrumpAction(ClassicSuit.SPADES));
            retValue.Add(new ObenabeAction());
            retValue.Add(new UndenufeAction());

            // The shove, a trump action with no suit, appears only while both the trump mode and
            // the trump are still unset.
            if (game.TrumpMode == TRUMPMODE.NONE && game.Trump == ClassicSuit.NONE)
            {
                retValue.Add(new TrumpAction(ClassicSuit.NONE));
            }

            return retValue;
        }


        /// <summary>
        /// The base restore runs first, then the game is kept; the cast throws InvalidCastException
        /// for any other CardGame.
        /// </summary>
        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            this.game = (SchieberJassGame)game;
        }

    }

    /// <summary>
    /// The first-player phase always offers exactly one action, FirstPlayerAction, to any player.
    /// </summary>
    public class FirstPlayerState : GameState
    {
        private SchieberJassGame game;
        public FirstPlayerState()
        {
        }

        public FirstPlayerState(SchieberJassGame game)
        {
            this.game = game;
        }

        public override CardGame GameData
        {
            get { return game; }
        }

        public override List<GameAction> GetPossibleActions(GamePlayer player)
        {
            List<GameAction> retValue = new List<GameAction>();
            retValue.Add(new FirstPlayerAction());
            return retValue;
        }


        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            this.game = (SchieberJassGame)game;
        }

    }



    public class PlayState : GameState
    {
        private SchieberJassGame game;
        public PlayState()
        {
        }

        public PlayState(SchieberJassGame game)
        {
            this.game = game;
        }

        public override CardGame GameData
        {
            get { return game; }
        }

        public override List<GameAction> GetPossibleActions(GamePlayer player)
        {
            List<GameAction> retValue = new List<GameAction>();

            // The weise are fetched on every call, even when the hand check below rules announcing
            // out.
            List<SchieberJassWeis> weise = game.GetWeis(player);
            bool foundWeis = false;

            // A weis can be announced only with a full hand of nine cards, only while
            // HasAnnouncedWeis is false for the player, and only if the player holds at least one.
            if (game.GetRegion("hand", player).CardCount == 9 && !game.HasAnnouncedWeis(player) && weise.Count > 0)
            {
                foreach (SchieberJassWeis w in weise)
                {
                    // With no winning weis yet, every weis is offered; otherwise any weis ranked
                    // below it is dropped, so a player whose weise all rank lower gets no weis
                    // actions and falls through to the card plays.
                    if (game.WinningWeis == null || w.Weis >= game.WinningWeis.Weis)
                    {
                        retValue.Add(new AnnounceWeisAction(w));
                        foundWeis = true;
                    }
                }
                if (foundWeis)
                {
                    // Declining the announcement is a null AnnounceWeisAction, added only when at
                    // least one weis was offered.
                    retValue.Add(new AnnounceWeisAction(null));
                }
            }

            // Weis actions and card plays never come together: while any weis is offered, this
            // call lists no card plays.
            if (!foundWeis)
            {
                IList<Card> cards = game.GetValidCards(player);
                foreach (Card c in cards)
                {
                    // Each valid card becomes a play onto the game's table region.
                    retValue.Add(new PlayCardAction(c, game.Table));
                }
            }

            return retValue;
        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            this.game = (SchieberJassGame)game;
        }
    }

    public class SelectedScoreWeisPlayerState : GameState
    {
        private SchieberJassGame game;

        public SelectedScoreWeisPlayerState()
        {
        }

        public SelectedScoreWeisPlayerState(SchieberJassGame game)
        {
            this.game = game;
        }

        public override CardGame GameData
        {
            get { return game; }
        }

        public override List<GameAction> GetPossibleActions(GamePlayer player)
        {
            List<GameAction> retVal = new List<GameAction>();

            // A set winning weis is the only choice, whoever asks.
            if (game.WinningWeis != null)
            {
                retVal.Add(new ScoreWeisAction(game.WinningWeis));
            }
            else
            {
                // Otherwise the player may pick any of their own scorable weise, matched by Equals
                // on the weis's player, or the empty ScoreWeisAction below.
                foreach (SchieberJassWeis w in game.CanScoreWeis.FindAll(value => value.Player.Equals(player)))
                {
                    retVal.Add(new ScoreWeisAction(w));
                }
                retVal.Add(new ScoreWeisAction());
            }

            return retVal;
        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            this.game = (SchieberJassGame)game;
        }

    }

    public class TableFullState : GameState
    {
        private SchieberJassGame game;

        public TableFullState()
        {
        }


        public TableFullState(SchieberJassGame game)
        {
            this.game = game;
        }

        public override CardGame GameData
        {
            get { return game; }
        }

        public override List<GameAction> GetPossibleActions(GamePlayer player)
        {
            // A pending scorable weis is handled before the trick's cards are discarded;
            // DiscardAction appears only once CanScoreWeis is empty.
            if (game.CanScoreWeis.Count > 0)
            {
                return new List<GameAction> { new SelectScoreWeisPlayerAction()};

            }
            else
            {
                return new List<GameAction> { new DiscardAction() };
            }
        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            this.game = (SchieberJassGame)game;
        }

    }



}
