/*
 * Holds the Mau Mau rules state on top of BaseGame: the State triggered by the last special card,
 * the play direction, the chosen suit Color, and fields for the player who called Mau Mau, a flag
 * to block that player, and a pending draw count. Cards are read as ClassicCard data. GetCardType
 * maps a card's rank to the State its play triggers. The copy constructor carries all of this
 * state over, so Copy returns a MauMauGame with the same rules state. CheckStock refills the stock
 * from the discard pile before drawing, and ActivateNextPlayer moves the turn in the current
 * direction.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.MauMau {
    public class MauMauGame : BaseGame {

        /// <summary>
        /// GetCardType produces each value except NORMAL for exactly one rank; NORMAL covers every
        /// other rank.
        /// </summary>
        public enum State {
            NORMAL,
            COLOR_CHANGE,
            TAKE_2_CARDS,
            TAKE_4_CARDS,
            DIRECTION_CHANGE,
            SKIP_TURN
        }

        /// <summary>
        /// Raised by SetColor with the new suit, but only when the caller asks for dispatch and a
        /// handler is attached.
        /// </summary>
        public event Action<SUIT> OnColorChanged;

        /// <summary>
        /// A new game starts in NORMAL state, runs clockwise, and has no suit chosen (SUIT.NONE).
        /// </summary>
        public MauMauGame() {
            CurrentState = State.NORMAL;
            ClockWise = true;

            Color = SUIT.NONE;
        }

        /// <summary>
        /// Copies the rules state after the base copy. MauMauPlayer is assigned as the same player
        /// reference rather than duplicated.
        /// </summary>
        public MauMauGame(MauMauGame game): base(game) {
            CurrentState = game.CurrentState;
            ClockWise = game.ClockWise;

            Color = game.Color;
            MauMauPlayer = game.MauMauPlayer;
            PreventMauMauPlayer = game.PreventMauMauPlayer;
            TakeCardCount = game.TakeCardCount;
        }

        public override Type CardDataType {
            get {
                return typeof(ClassicCard);
            }
        }

        /// <summary>
        /// Maps rank to effect: 10 draws two, 11 changes direction, 12 skips a turn, 13 chooses a
        /// color and 14 draws four. For example, a rank 7 card gives NORMAL. The cast throws if the
        /// card data is not a ClassicCard.
        /// </summary>
        public State GetCardType(Card c) {
            ClassicCard card = (ClassicCard) c.Data;
            if (card.Rank == 10) return State.TAKE_2_CARDS;
            else if (card.Rank == 11) return State.DIRECTION_CHANGE;
            else if (card.Rank == 12) return State.SKIP_TURN;
            else if (card.Rank == 13) return State.COLOR_CHANGE;
            else if (card.Rank == 14) return State.TAKE_4_CARDS;
            else return State.NORMAL;
        }

        public SUIT GetCardColor(Card c) {
            return ((ClassicCard) c.Data).Suit;
        }

        /// <summary>
        /// Returns the base regions unchanged.
        /// </summary>
        protected override List<CardRegion> GetRandomizeRegions(GamePlayer player) {
            List<CardRegion> regions = base.GetRandomizeRegions(player);

            return regions;
        }

        /// <summary>
        /// Scores +1 for a player whose hand is empty and -1 otherwise.
        /// </summary>
        public override int CurrentReward(GamePlayer p) {
            if (GetRegion("hand", p).Cards.Count == 0) {
                return 1;
            } else {
                return -1;
            }
        }

        public override CardGame Copy() {
            return new MauMauGame(this);
        }

        /// <summary>
        /// The suit chosen through a color change; outside construction, only SetColor writes it.
        /// </summary>
        public SUIT Color { get; private set; }

        /// <summary>
        /// Sets the color to the selected suit, this suit is used in the next card played.
        /// </summary>
        /// <param name="color">The color to apply to the next played card.</param>
        /// <param name="dispatchEvent">specifies whether or not the event related to the change should be dispatched.</param>
        public void SetColor(SUIT color, bool dispatchEvent) {
            Color = color;
            if (dispatchEvent && OnColorChanged != null) {
                OnColorChanged (color);
            }
        }

        public State CurrentState { get; set; }

        public bool ClockWise { get; set; }

        /// <summary>
        /// Both piles are looked up by region name on every access.
        /// </summary>
        public CardRegion DiscardPile {
            get {
                return GetRegion("discard-pile");
            }
        }

        public CardRegion StockPile {
            get {
                return GetRegion("stock-pile");
            }
        }

        /// <summary>
        /// The newest card is the last element of the discard pile's list; Linq Last throws if the
        /// pile is empty.
        /// </summary>
        public Card LastPlayedCard {
            get {
                return this.GetRegion("discard-pile").Cards.Last();
            }
        }

        /// <summary>
        /// Maps suits to the color names used in icon keys: CLUBS is blue, DIAMONDS green, SPADES
        /// yellow, and HEARTS, NONE or any other value red.
        /// </summary>
        public string GetCardColorName(SUIT color) {
            if (color == SUIT.CLUBS) return "blue";
            else if (color == SUIT.DIAMONDS) return "green";
            else if (color == SUIT.SPADES) return "yellow";
            else return "red";
        }

        /// <summary>
        /// This class never reads or writes these fields except in the copy constructor.
        /// </summary>
        public GamePlayer MauMauPlayer;
        public bool PreventMauMauPlayer;
        public int TakeCardCount;

        /// <summary>
        /// When the stock holds no more than cardsNeeded cards, every discard except the newest is
        /// moved into the stock, oldest first, each at index 0; the stock is then sorted. For
        /// example, with stock 2, needed 2 and discard 6, five cards move and LastPlayedCard still
        /// has its card. The loop relies on a region change taking the card out of the discard
        /// pile.
        /// </summary>
        public void CheckStock(int cardsNeeded) {
            if (StockPile.CardCount <= cardsNeeded) {
                while (DiscardPile.CardCount > 1) {
                    Card card = DiscardPile.Cards.First();
                    card.Region = StockPile;
                    StockPile.ChangeCardIndex(card, 0, false);
                }
                StockPile.DoSort();
            }
        }

        /// <summary>
        /// The direction is read from ClockWise at call time, so it must be updated before this
        /// call.
        /// </summary>
        public void ActivateNextPlayer() {
            GamePlayer nextPlayer = null;
            if (ClockWise) nextPlayer = GetNextPlayer();
            else nextPlayer = GetNextPlayerCCW();

            ActivatePlayer(nextPlayer, true);
        }
    }
}
