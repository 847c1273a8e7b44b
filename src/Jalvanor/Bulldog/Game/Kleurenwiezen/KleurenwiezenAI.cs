/*
 * Keeps one player's view of a Kleurenwiezen game: the cards played, which aces are still out,
 * trump, bid choices and honour counts. It hands card play to a strategy object that is picked
 * from the winning bid type. Bids come from a new KleurenwiezenBiddingAI on each call. ResetAI
 * runs in the constructor and seeds the per-suit tables. The winning bid must be settled before
 * CheckOwnHands, CardThrownByPlayer or GetCardToPlay, because each of them reads it.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.AI;

using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;
using JalvaNor.Bulldog.Game.Kleurenwiezen.AI;
using JalvaNor.Bulldog.Game.AI;

#endregion // Using Directives

namespace JalvaNor.Bulldog.Game.Kleurenwiezen {
    public class KleurenwiezenAI : IAIBehaviour {
        
        /// <summary>
        /// Source of the bids and card regions that every decision reads.
        /// </summary>
        protected KleurenwiezenGame game;
        
        // == AI data 
        private List<PlayerAIData> players = new List<PlayerAIData>();
        /// <summary>
        /// A private copy made by SetDeck; ResetAI empties it.
        /// </summary>
        private List<IRegionObject> deck = new List<IRegionObject>();
        /// <summary>
        /// Each card seen through CardThrownByPlayer is appended here, so NumPlayedCards counts
        /// every card played since the last ResetAI.
        /// </summary>
        private List<IRegionObject> playedCards = new List<IRegionObject>();

        private int _pNumRoundsPlayedTrump = 0;

        public int pNumTrumpsInPlay = 13; // default is 13, since there are 13 trump suit cards in play. when starting a new game this should be reset to 13! 
        
        public int NumPlayedCards { 
            get {
                return playedCards.Count;
            }
        }

        /// <summary>
        /// Every assignment, including the one in ResetAI, is written to the Unity log.
        /// </summary>
        public int pNumRoundsPlayedTrump { 
            get { 
                return this._pNumRoundsPlayedTrump; 
            }
            set{
                Debug.Log("setting pNumRoundsPlayedTrump to: " + value);
                this._pNumRoundsPlayedTrump = value;
            }
        }

        /// <summary>
        /// Stays NONE until the first GetCardToPlay copies the winning bid's suit.
        /// </summary>
        public SUIT pTroef = SUIT.NONE;

        /// <summary>
        /// ResetAI seeds each of the four suits with 1.
        /// </summary>
        public Dictionary<SUIT, int> pHigh = new Dictionary<SUIT, int>();
        /// <summary>
        /// Keyed by player id. Suits are appended in the order AddBidChoice receives them, and
        /// duplicates are kept.
        /// </summary>
        public Dictionary<int, List<SUIT>> pChoices = new Dictionary<int, List<SUIT>>();

        public SUIT pToPlay = SUIT.NONE;
        public SUIT pNotPlay = SUIT.NONE;

        // potentieel slag: denk aan 2e kaart als de 1e al vrij was in kleur
        public Dictionary<SUIT, int> pPotentieelSlag = new Dictionary<SUIT, int>();
        /// <summary>
        /// CheckOwnHands appends to this list and never recreates it, so only ResetAI empties it;
        /// calling CheckOwnHands twice lists the same cards twice.
        /// </summary>
        public List<IRegionObject> pPotentieelSlagCards = new List<IRegionObject>();
        /// <summary>
        /// True means the ace of that suit has not yet been seen played; CardThrownByPlayer sets it
        /// to false.
        /// </summary>
        public Dictionary<SUIT, bool> pAce = new Dictionary<SUIT, bool>();
        public List<int> pVolgerPlayers = new List<int>();
        public int pContract = 0;
        public int pNumTricks = 0;
        public int pVolgers = 3;
        public Dictionary<int, List<SUIT>> pNotSuit = new Dictionary<int, List<SUIT>>();

        public KleurenwiezenAI(KleurenwiezenGame game, global::JalvaNor.Cobra.Core.Model.CobraPlayer player) {
            this.game = game;
            this.player = player;
            this.ResetAI();
        }
        
        /// <summary>
        /// The tables are replaced rather than cleared. Setting _aiBase to null makes the next
        /// AIBase access choose a strategy again from the winning bid as it stands then.
        /// </summary>
        public void ResetAI() {
            Debug.Log("RESETTING AI");

            this.players.Clear();
            this.deck.Clear();
            this.playedCards.Clear();
            this.pNumRoundsPlayedTrump = 0;
            this.pNumTrumpsInPlay = 13;
            
            this.pTroef = SUIT.NONE;
            this.pToPlay = SUIT.NONE;
            this.pNotPlay = SUIT.NONE;
            this.pHigh = new Dictionary<SUIT,int>();
            this.pChoices = new Dictionary<int, List<SUIT>>();
            this.pPotentieelSlag = new Dictionary<SUIT, int>();
            this.pPotentieelSlagCards = new List<IRegionObject>();
            this.pAce = new Dictionary<SUIT, bool>();
            this.pVolgerPlayers = new List<int>();
            this.pVolgers = 3;
            this.pNumTricks = 0;
            this.pNotSuit = new Dictionary<int, List<SUIT>>();
            this._aiBase = null;

            // The indexers in CardThrownByPlayer and GetAceSuits need a key for each suit, or they
            // throw KeyNotFoundException.
            this.pHigh.Add(SUIT.DIAMONDS, 1);
            this.pHigh.Add(SUIT.SPADES, 1);
            this.pHigh.Add(SUIT.HEARTS, 1);
            this.pHigh.Add(SUIT.CLUBS, 1);
            this.pAce.Add(SUIT.DIAMONDS, true);
            this.pAce.Add(SUIT.SPADES, true);
            this.pAce.Add(SUIT.HEARTS, true);
            this.pAce.Add(SUIT.CLUBS, true);
        }

        public void AddBidChoice(CobraPlayer player, SUIT suit) {
            if (this.pChoices.ContainsKey(player.Id())) {
                this.pChoices[player.Id()].Add(suit);
            } else {
                List<SUIT> list = new List<SUIT>();
                list.Add(suit);
                this.pChoices.Add(player.Id(), list);
            }
        }

        /// <summary>
        /// The list is copied, so later changes to the caller's list do not reach this one.
        /// </summary>
        public void SetDeck(List<IRegionObject> d) {
            this.deck = new List<IRegionObject>(d);
        }

        /// <summary>
        /// Records the contracted tricks for every bid type, but counts honours only for Solo,
        /// Abondance, SmallSlam and GrandSlam. The cards of each suit are sorted with the ace last.
        /// The ace, the king and the queen are each checked at a fixed position from the end.
        /// Example: 7,Q,K,A gives 3; J,Q,A gives 1 (the Q is not second-last as 13); J,Q,K gives 0.
        /// </summary>
        public void CheckOwnHands(CobraPlayer p) {
            this.pContract = game.Bids.WinningBid.tricks;

            if (game.Bids.WinningBid.type == Bid.Type.Solo || game.Bids.WinningBid.type == Bid.Type.Abondance || game.Bids.WinningBid.type == Bid.Type.SmallSlam || game.Bids.WinningBid.type == Bid.Type.GrandSlam) {
                List<IRegionObject> cards = game.CGManager.GetRegion(p, "hand").GetRegionObjectList(); // ownercards
                List<SUIT> suits = Utils.GetAllSuits();
                // Rebuilt on each call, so that the Add calls below never meet a key that already
                // exists.
                pPotentieelSlag = new Dictionary<SUIT, int>();

                foreach (SUIT suit in suits) {
                    int value = 0;

                    List<IRegionObject> cardsOfSuit = Utils.GetAndSortCardsOfSuit(cards, suit);

                    int cardsOfSuitCount = cardsOfSuit.Count;
                    if (cardsOfSuitCount > 0) {
                        if (Utils.GetRank(cardsOfSuit[cardsOfSuit.Count - 1]) == 1) { // ace is the last card...
                            value++; // one slag potential...
                            pPotentieelSlagCards.Add(cardsOfSuit[cardsOfSuit.Count - 1]); // add ace card...
                        }

                        if (cardsOfSuitCount > 1) {
                            if (Utils.GetRank(cardsOfSuit[cardsOfSuit.Count - 2]) == 13) {
                                value++;
                                pPotentieelSlagCards.Add(cardsOfSuit[cardsOfSuit.Count - 2]);
                            }

                            if (cardsOfSuitCount > 2) {
                                if (Utils.GetRank(cardsOfSuit[cardsOfSuit.Count - 3]) == 12) {
                                    value++;
                                    pPotentieelSlagCards.Add(cardsOfSuit[cardsOfSuit.Count - 3]);
                                }
                            }
                        }
                    }

                    // Logs under this AI's own player name, not p's name.
                    Log("pPotentieelSlag " + player.Name() + ": suit: " + suit + ", aantal potentieel slagen: " + value);

                    pPotentieelSlag.Add(suit, value);
                }
            }
        }

        /// <summary>
        /// Reading AIBase here can create the strategy object. The strategy is given the region's
        /// current contents.
        /// </summary>
        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region) {
            this.playedCards.Add(card);

            // Assumes that the card's data is a ClassicCard; any other type throws
            // InvalidCastException.
            ClassicCard clCard = (ClassicCard)card.GetData();

            if (clCard.Rank == 1) {
                pAce[clCard.Suit] = false;
            }

            if (AIBase != null) {
                AIBase.CardThrownByPlayer(card, player, region.GetRegionObjectList());
            }
        }

        /// <summary>
        /// Returns the suits found in playerCards (with or without the trump suit) whose pAce flag
        /// equals pAceStatus; passing true gives the suits whose ace is still out.
        /// </summary>
        public List<SUIT> GetAceSuits(List<IRegionObject> playerCards, bool pAceStatus, bool includeTrumpSuit) {
            List<SUIT> acesFound = new List<SUIT>();

            List<SUIT> suitsInHand = Utils.GetSuitsInCards(playerCards, this, includeTrumpSuit);

            foreach (SUIT suit in suitsInHand) {
                if (pAce[suit] == pAceStatus) {
                    acesFound.Add(suit);
                }
            }

            return acesFound;
        }

        /// <summary>
        /// If the suggested bid is not allowed for p, Pass is returned instead.
        /// </summary>
        public Bid GetBidForPlayer(CobraPlayer p) {
            KleurenwiezenBiddingAI ai = new KleurenwiezenBiddingAI(this.game.Bids, this.game.CGManager);
            Bid bidToMake = ai.GetBidForPlayer(p);

            if (!this.game.Bids.IsBidPossible(p, bidToMake)) {
                bidToMake = new Bid(Bid.Type.Pass);
            }

            return bidToMake;
        }

        /// <summary>
        /// Only a strategy that casts to MiserieKleurenwiezenAI can choose the card. Any other
        /// strategy makes the cast throw, which is caught and logged. A missing strategy or a null
        /// result also ends in a random card from p's hand; Random.Range with ints excludes the
        /// maximum, so the index lies within 0..Count-1.
        /// </summary>
        public IRegionObject GetCardToDiscardForPlayer(CobraPlayer p) {
            if (AIBase != null) {
                try {
                    IRegionObject cardToDiscard = ((MiserieKleurenwiezenAI)AIBase).GetCardToDiscardForPlayer(p);

                    if (cardToDiscard != null) {
                        return cardToDiscard;
                    } else {
                        Debug.LogError("AI CHOSE A CARD TO DISCARD, BUT IT WAS NULL? SO REVERTING TO A RANDOM CARD...");
                    }
                } catch (Exception e) {
                    Debug.LogError("AI FAILED TO CHOOSE A CARD TO DISCARD... see exception below to see why. REVERTING TO A RANDOM CARD...");
                    Debug.LogException(e);
                }
            }

            // revert to a random card that is available in the hand of this player...
            List<IRegionObject> cards = this.game.CGManager.GetRegion(p, "hand").GetRegionObjectList();
            return cards[UnityEngine.Random.Range(0, cards.Count)];
        }

        /// <summary>
        /// Returns null when the winning bid type maps to no strategy.
        /// </summary>
        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region) {
            if (pTroef == SUIT.NONE) {
                pTroef = game.Bids.WinningBid.suit;
            }
            
            IRegionObject chosenCard = null;
            
            if (AIBase != null) {
                chosenCard = AIBase.GetCardToPlayForPlayer(player, region.GetRegionObjectList());
            }

            return chosenCard;
        }

        /// <summary>
        /// Assumes the strategy casts to MiserieKleurenwiezenAI.
        /// </summary>
        public void DetermineMiseriePlayer() {
            if (AIBase != null) {
                ((MiserieKleurenwiezenAI)AIBase).DetermineMiserePlayer();
            }
        }

        // == HELPER FUNCTIONS

        protected KleurenwiezenAIBase _aiBase;

        /// <summary>
        /// Created lazily on first use, so the winning bid must be settled before any card is asked
        /// for. After that the choice is fixed until ResetAI clears it.
        /// </summary>
        private KleurenwiezenAIBase AIBase {
            // AskAccept, Troel, the solo group, the closed misère group and OpenMisere each map to
            // one strategy. Any other type leaves _aiBase null, so every later access checks the
            // bid again.
            get {
                if (this._aiBase == null) {

                    // == IF NECESSARY CREATE THE AIBASE
                    if (game.Bids.WinningBid.type == Bid.Type.AskAccept) {
                        this._aiBase = new TogetherKleurenwiezenAI(this, this.game.Bids, this.game.CCGManager);
                    } else if (game.Bids.WinningBid.type == Bid.Type.Troel) {
                        this._aiBase = new TroelKleurenwiezenAI(this, this.game.Bids, this.game.CCGManager);
                    } else if (game.Bids.WinningBid.type == Bid.Type.Solo || 
                        game.Bids.WinningBid.type == Bid.Type.Abondance || 
                        game.Bids.WinningBid.type == Bid.Type.GrandSlam || game.Bids.WinningBid.type == Bid.Type.SmallSlam) {
                        this._aiBase = new SoloKleurenwiezenAI(this, this.game.Bids, this.game.CCGManager);
                    } else if (game.Bids.WinningBid.type == Bid.Type.SmallMisere || game.Bids.WinningBid.type == Bid.Type.GrandMisere || game.Bids.WinningBid.type == Bid.Type.Piccolo) {
                        // create miserie AI
                        this._aiBase = new MiserieKleurenwiezenAI(this, this.game.Bids, this.game.CCGManager);
                    } else if (game.Bids.WinningBid.type == Bid.Type.OpenMisere) {
                        // create open miserie AI
                        this._aiBase = new OpenMiserieKleurenwiezenAI(this, this.game.Bids, this.game.CCGManager);
                    }
                }

                return this._aiBase;
            }
        }

        /// <summary>
        /// The player this AI acts for; Log prints its name.
        /// </summary>
        protected CobraPlayer player = null;

        public CobraPlayer Player {
            get {
                return player;
            }
        }

        /// <summary>
        /// The prefix marks AI lines in the debug console.
        /// </summary>
        private void Log(string message) {
            DebugConsole.Log(" === AI: " + message);
        }
    }
}
