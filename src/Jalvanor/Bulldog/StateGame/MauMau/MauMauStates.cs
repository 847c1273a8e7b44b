/*
 * Game states for Mau Mau. Each one lists the actions the current player may take, and PlayerState
 * holds the play rules. The parameterless constructors leave the game null, and FromCobraObject
 * sets it again from the game it is given.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.MauMau
{
    public class ChooseColorState : GameState
    {
        private MauMauGame game;

        public ChooseColorState() { }

        public ChooseColorState(MauMauGame game) {
            this.game = game;
        }

        public override CardGame GameData {
            get {
                return game;
            }
        }

        /// <summary>
        /// The four suits are offered whoever the player is, and in the same fixed order every
        /// time.
        /// </summary>
        public override List<GameAction> GetPossibleActions(GamePlayer p) {
            List<GameAction> actions = new List<GameAction>();
            actions.Add(new ChooseColorAction(SUIT.CLUBS));
            actions.Add(new ChooseColorAction(SUIT.DIAMONDS));
            actions.Add(new ChooseColorAction(SUIT.HEARTS));
            actions.Add(new ChooseColorAction(SUIT.SPADES));
            return actions;
        }

        public override void FromCobraObject(CobraObject data, CardGame game) {
            base.FromCobraObject(data, game);
            this.game = (MauMauGame)game;
        }
    }

    public class MauMauCallState : GameState
    {
        private MauMauGame game;

        public MauMauCallState() { }

        public MauMauCallState(MauMauGame game) {
            this.game = game;
        }

        public override CardGame GameData {
            get {
                return game;
            }
        }

        /// <summary>
        /// Answering a call has only one possible action.
        /// </summary>
        public override List<GameAction> GetPossibleActions(GamePlayer player) {
            List<GameAction> actions = new List<GameAction>();
            actions.Add(new MauMauCallAction());
            return actions;
        }


        public override void FromCobraObject(CobraObject data, CardGame game) {
            base.FromCobraObject(data, game);
            this.game = (MauMauGame)game;
        }
    }

    public class MauMauDealState : DealState
    {
        /// <summary>
        /// The parameterless constructor passes a null game to the base state.
        /// </summary>
        public MauMauDealState() : this(null) { }

        public MauMauDealState(CardGame game) : base(game) { }

        public override List<GameAction> GetPossibleActions(GamePlayer p) {
            List<GameAction> actions = new List<GameAction>();
            actions.Add(new MauMauDealAction());
            return actions;
        }

        public override CobraObject ToCobraObject() {
            return base.ToCobraObject();
        }


        public override void FromCobraObject(CobraObject data, CardGame game) {
            base.FromCobraObject(data, game);
        }
    }

    public class PlayerState : GameState
    {
        private MauMauGame game;

        public PlayerState() { }

        public PlayerState(MauMauGame game) {
            this.game = game;
        }

        public override CardGame GameData {
            get {
                return game;
            }
        }

        // possible actions for the active player
        public override List<GameAction> GetPossibleActions(GamePlayer p) {
            List<GameAction> actions = new List<GameAction>();
            CardRegion hand = game.GetRegion("hand", p);

            // Only the four listed states produce actions. For any other game state value, the
            // list comes back empty.
            switch (game.CurrentState) {
                case MauMauGame.State.NORMAL: {
                        // The top card is only used to match ranks. Suit matching is checked
                        // against game.Color, which a colour change card may have set to a suit
                        // different from the top card's.
                        ClassicCard topCard = (ClassicCard)game.LastPlayedCard.Data;
                        List<GameAction> takeCardActions = new List<GameAction>();
                        List<GameAction> colorCardActions = new List<GameAction>();
                        foreach (Card card in hand.Cards) {
                            MauMauGame.State cardState = game.GetCardType(card);
                            ClassicCard classicCard = (ClassicCard)card.Data;
                            switch (cardState) {

                                // Colour change and take-four cards can be played on anything in
                                // NORMAL state. A separate copy of each action is also kept for
                                // the AI filter below.
                                case MauMauGame.State.COLOR_CHANGE:
                                case MauMauGame.State.TAKE_4_CARDS: {
                                        DiscardCardAction discardAction = new DiscardCardAction(card, game.DiscardPile);
                                        actions.Add(discardAction);
                                        colorCardActions.Add(new DiscardCardAction(card, game.DiscardPile));
                                        break;
                                    }

                                case MauMauGame.State.NORMAL:
                                case MauMauGame.State.DIRECTION_CHANGE:
                                case MauMauGame.State.SKIP_TURN:
                                case MauMauGame.State.TAKE_2_CARDS: {
                                        // Any other card is playable if its suit equals the
                                        // current colour or its rank equals the top card's rank.
                                        // With hearts as the colour and a 9 of spades on top, both
                                        // the 3 of hearts and the 9 of clubs are playable.
                                        if (game.Color == classicCard.Suit || topCard.Rank == classicCard.Rank) {
                                            DiscardCardAction discardAction = new DiscardCardAction(card, game.DiscardPile);
                                            actions.Add(discardAction);
                                            takeCardActions.Add(new DiscardCardAction(card, game.DiscardPile));
                                        }
                                        break;
                                    }
                            }
                        }
                        // The AI plays ordinary matching cards first. If any colour card is in the
                        // list, it falls back to the matching cards only. If there are none of
                        // those either, it uses the colour cards. So a hand holding one colour
                        // card and one matching card offers the AI only the matching card.
                        if (p.IsAI) {
                            if (actions.Count > takeCardActions.Count) {
                                actions = takeCardActions;
                            }
                            if (actions.Count == 0) {
                                actions = colorCardActions;
                            }
                        }
                        // When nothing can be played, the only action is to take the last card of
                        // the stock pile.
                        if (actions.Count == 0) {
                            actions.Add(new TakeCardsAction(game.StockPile.Cards.Last(), hand));
                        }
                        break;

                    }
                case MauMauGame.State.TAKE_2_CARDS:
                case MauMauGame.State.TAKE_4_CARDS: {
                        foreach (Card card in hand.Cards) {
                            MauMauGame.State cardState = game.GetCardType(card);
                            ClassicCard classicCard = (ClassicCard)card.Data;

                            // While a take penalty is pending, the player can pass it on only with
                            // a card of the same type. Taking the penalty is always added as well.
                            if (cardState == game.CurrentState) {
                                actions.Add(new DiscardCardAction(card, game.DiscardPile));
                            }
                        }
                        List<Card> cardList = new List<Card>();
                        int count = game.TakeCardCount;
                        // CheckStock gets the full penalty count before the stock list is read by
                        // index.
                        game.CheckStock(count);
                        IList<Card> cards = game.StockPile.Cards;
                        System.Diagnostics.Debug.WriteLine("COBRA: Take Count: " + count);
                        System.Diagnostics.Debug.WriteLine("COBRA: Cards in stock pile: " + cards.Count);
                        int ind = cards.Count;
                        for (int i = 0; i < count; i++) {
                            // Cards are taken from the end of the stock list. With TakeCardCount 2
                            // and 10 stock cards, indexes 9 and 8 are taken.
                            cardList.Add(cards[ind - (i + 1)]);
                        }
                        actions.Add(new TakeCardsAction(cardList, hand));
                        break;
                    }
                case MauMauGame.State.SKIP_TURN: {
                        foreach (Card card in hand.Cards) {
                            MauMauGame.State cardState = game.GetCardType(card);
                            ClassicCard classicCard = (ClassicCard)card.Data;

                            if (cardState == game.CurrentState) {
                                actions.Add(new DiscardCardAction(card, game.DiscardPile));
                            }
                        }
                        // A pending skip can be passed on with another skip card, or accepted with
                        // SkipAction.
                        actions.Add(new SkipAction());
                        break;
                    }
            }
            return actions;
        }


        public override void FromCobraObject(CobraObject data, CardGame game) {
            base.FromCobraObject(data, game);
            this.game = (MauMauGame)game;
        }
    }
}
