/*
 * Holds the state and rules of a Manillen trick game: the trump suit, a raise counter, the table,
 * the hands and one discard pile per team. Setting Trump or calling Raise fires OnTrumpChanged or
 * OnRaised for listeners such as the score panel. CurrentReward scores a team by taking its pile
 * total from GetUnRaisedPoints and scaling it by trump and raises. GetValidCards decides which
 * cards may be played. It finds the current table winner with CalculateWinningCard, and every card
 * comparison goes through IsCardHigher under the current Trump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.TrickGame.Model;


namespace JalvaNor.Bulldog.StateGame.Manillen {

    public class ManillenGame : BaseGame, ITrickGame {

        public event Action<SUIT> OnTrumpChanged;
        public event Action<GamePlayer> OnRaised;
        private SUIT trump;

        public ManillenGame () {
            Trump = SUIT.NONE;
            RaiseCount = 0;
        }

        public ManillenGame (ManillenGame game) : base(game) {
            Trump = game.Trump;
            RaiseCount = game.RaiseCount;
        }

        public override Type CardDataType {
            get {
                return typeof (ClassicCard);
            }
        }

        public SUIT Trump {
            get {
                return trump;
            }
            set {
                trump = value;
                if(OnTrumpChanged != null) {
                        OnTrumpChanged (trump);
                }
            }
        }

        public int RaiseCount {
            get;
            set;
        }

        /// <summary>
        /// Only the hand of Players[0] is checked, so the game counts as finished as soon as that
        /// one player has no cards left.
        /// </summary>
        public bool Finished {
            get {
                var hand = GetRegion ("hand", Players[0]);
                return hand.Cards.Count <= 0;
            }
        }

        public CardRegion Table {
            get {
                return GetRegion ("table");
            }
        }

        public override CardGame Copy () {
            return new ManillenGame (this);
        }

        public override int CurrentReward (GamePlayer player) {
            GameTeam team = GetTeam (player);
            return CurrentReward (team);
        }

        /// <summary>
        /// Compares the team's pile points against a fixed 30. Both are doubled when there is no
        /// trump, then both are multiplied by twice the raise count. Example: 40 pile points with
        /// no trump and RaiseCount 1 give 80 and 60, then 160 and 120, so the reward is 40. Fewer
        /// than 30 pile points give a negative result.
        /// </summary>
        public virtual int CurrentReward (GameTeam team) {
            int winPoints = GetUnRaisedPoints (team);
            int losePoints = 30;
            if (trump == SUIT.NONE) {
                winPoints *= 2;
                losePoints *= 2;
            }
            if (RaiseCount > 0) {
                winPoints *= (RaiseCount * 2);
                losePoints *= (RaiseCount * 2);
            }
            return winPoints - losePoints;
        }

        public override int MaxReward (GamePlayer forPlayer) {
            return 120;
        }

        /// <summary>
        /// Sums Data.Value over the team's discard pile, and an empty pile gives 0. Neither the
        /// trump factor nor the raise factor is applied here.
        /// </summary>
        public int GetUnRaisedPoints (GameTeam team) {
            int points = 0;
            var discardPile = GetRegion ("discard-pile", team);
            foreach (var c in discardPile.Cards) {
                points += c.Data.Value;
            }
            return points;
        }

        public void Raise (GamePlayer p) {
            RaiseCount += 1;
            if (OnRaised != null) {
                OnRaised (p);
            }
        }
        //ManilleGameUtils Methods
        public Card CalculateWinningCard (IList<Card> cards) {
            Card winner = cards.FirstOrDefault ();
            foreach (Card c in cards) {
                if (IsCardHigher (c, winner, Trump)) {
                    winner = c;
                }
            }
            return winner;
        }

        public CardRegion GetPlayerDiscardPile (GamePlayer player) {
            GameTeam team = GetTeam (player);
            return GetRegion ("discard-pile", team);
        }

        public IList<Card> GetValidCards (GamePlayer player) {
            var tableCards = GetRegion ("table").Cards;
            var handCards = GetRegion ("hand", player).Cards;
            return GetValidCards (player, tableCards, handCards);
        }

        /// <summary>
        /// Builds the playable list in passes. totalCard starts at the hand size and drops for each
        /// card added, so totalCard == handCards.Count means nothing has been added yet and the
        /// next fallback runs.
        /// </summary>
        private IList<Card> GetValidCards (GamePlayer player, IList<Card> tableCards, IList<Card> handCards) {
            var lijst = new List<Card> ();
            // With an empty table any card may be led, and the hand list itself is returned.
            if (tableCards.Count == 0) {
                return handCards;
            }

            Card highestPlayed = CalculateWinningCard (tableCards);
            var trumpSuit = Trump;
            // The led suit comes from the first table card, while highestPlayed may be of another
            // suit, such as a trump.
            ClassicCard c = tableCards[0].Data as ClassicCard;

            bool haveSameSuit = false, haveSameSuitTrump = false;
            int totalCard = handCards.Count;
            //loop cards in hand
            foreach (Card cs in handCards) {
                ClassicCard cslc = cs.Data as ClassicCard;
                if (cslc.Suit == c.Suit) {
                    haveSameSuit = true;

                }
                if (trumpSuit != SUIT.NONE) {
                    if (trumpSuit == cslc.Suit) {
                        haveSameSuitTrump = true;
                    }
                }

            }
            var winningteam = GetTeam (highestPlayed.Owner);
            var playerteam = GetTeam (player);
            foreach (Card cs in handCards) {
                ClassicCard csc = cs.Data as ClassicCard;
                // A led-suit card is allowed when the player's own team is winning or when the
                // card beats highestPlayed. Once a trump wins a non-trump lead, IsCardHigher is
                // false for every led-suit card, so this branch adds none.
                if (haveSameSuit && csc.Suit == c.Suit && ((winningteam != playerteam && IsCardHigher (cs, highestPlayed, trumpSuit)) || winningteam == playerteam)) {
                    lijst.Add (cs);
                    totalCard--;
                } else if ((!haveSameSuit && trumpSuit == SUIT.NONE) || (!haveSameSuit && trumpSuit != SUIT.NONE && csc.Suit == trumpSuit) && IsCardHigher (cs, highestPlayed, trumpSuit) || (!haveSameSuit && trumpSuit != SUIT.NONE && winningteam == playerteam && csc.Suit != trumpSuit)) {
                    lijst.Add (cs);
                    totalCard--;
                }
            }

            //if have Trump, fallow the rules
            if (haveSameSuit && totalCard == handCards.Count) {
                foreach (var cs in handCards) {
                    ClassicCard csc = cs.Data as ClassicCard;
                    if (csc.Suit == c.Suit) {
                        lijst.Add (cs);
                        totalCard--;
                    }
                }
            }

            //if have trump and total cards are same
            if (trumpSuit != SUIT.NONE && totalCard == handCards.Count) {
                foreach (var cs in handCards) {
                    ClassicCard csc = cs.Data as ClassicCard;
                    if (haveSameSuitTrump && csc.Suit != trumpSuit || !haveSameSuitTrump) {
                        lijst.Add (cs);
                        totalCard--;
                    }
                }
            }
            // if all cards are the same
            if (totalCard == handCards.Count) {
                foreach (var cs in handCards) {
                    lijst.Add (cs);
                    totalCard--;
                }
            }

            return lijst;
        }

        private bool IsCardHigher (Card card1, Card card2, SUIT trumpSuit) {
            // null cards means the table is empty.
            // Therefore, the first player to play dictates the suit to follow
            if (card1 == null) {
                return false;
            } else if (card2 == null) {
                return true;
            }

            ClassicCard c1 = card1.Data as ClassicCard;
            ClassicCard c2 = card2.Data as ClassicCard;

            // When first player does not follow suit he only gets high card on the table with the same suit
            // Trump suit higher on table than any other suit
            if (c1.Suit != c2.Suit)
                return c1.Suit == trumpSuit;

            // When two cards share a suit, a tie in InternalValue keeps card2 as the winner.
            return c1.InternalValue > c2.InternalValue;
        }
    }
}
