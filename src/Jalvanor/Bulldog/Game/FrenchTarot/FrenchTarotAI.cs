/*
 * Computer player logic for French tarot: it tracks which cards each player is known to hold or
 * not hold, scores a hand to choose a bid, chooses the cards to discard into the chien, and
 * chooses a card to play to the table. Throw and discard notifications add cards to playedCards,
 * and GetUnplayedCards subtracts them from the copy of the room deck given to SetDeck, so SetDeck
 * must run before the inference and play methods give meaningful results. Per-player knowledge
 * lives in PlayerAIData entries that GetFrenchTarotCobraPlayerByID creates on first lookup.
 * CardThrownByPlayer narrows those entries, and ProcessUnplayedCards spreads certainties once
 * every room player has an entry. The chien choice runs on a background thread started by
 * PrepareChienCardToDiscard, and its result is collected by polling GetChienCardToDiscardIfEnded.
 */
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using System.Linq;
using System;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Threading;

namespace JalvaNor.Bulldog.Game.FrenchTarot
{
    /// <summary>
    /// One instance holds the knowledge about every player in the room at once, not one seat's
    /// view, and GetCardToPlay reasons from that shared view for whichever player p it is asked
    /// about.
    /// </summary>
    public class FrenchTarotAI : IAIBehaviour
    {
        /// <summary>
        /// Reference to the FrenchTarotGame
        /// </summary>
        private BaseGame game;

        /// <summary>
        /// List of AIPlayerData containing the informations relative a player
        /// It is used when the game is Normal, not Bez
        /// </summary>
        private List<PlayerAIData> players = new List<PlayerAIData>();

        /// <summary>
        /// List of the deck of the room game. It contains all the possible classic playable cards
        /// </summary>
        protected List<IRegionObject> deck = new List<IRegionObject>();

        /// <summary>
        /// List of all the cards played during the game.
        /// </summary>
        private List<IRegionObject> playedCards = new List<IRegionObject>();

        /// <summary>
        /// Suit that the inference and play logic treat as trumps; it is passed to
        /// FrenchTarotUtil.CalculateWinningCard and IsCardHigher, while the bid scoring code picks
        /// out trumps by SUIT.NONE directly.
        /// </summary>
        private SUIT trumpSuit;

        /// <summary>
        /// Result of the chien calculation, filled by the background thread
        /// </summary>
        private List<IRegionObject> ChienCardsToDiscard;

        /// <summary>
        /// Thread calculating the chien cards to discard
        /// </summary>
        private Thread chienThread;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">Reference of the game</param>
        public FrenchTarotAI(BaseGame game)
        {
            // The game supplies CGManager, through which the AI reads hand regions, team
            // membership and opponents, and GetPossibleCardsToPlay for legal moves.
            this.game = game;
        }


        /// <summary>
        /// This function will clear all the lists and reset the AI.
        /// This function is called at the beginning of the game
        /// </summary>
        public void ResetAI()
        {
            // Only the three knowledge lists are emptied; trumpSuit, ChienCardsToDiscard and
            // chienThread keep their values.
            players.Clear();
            deck.Clear();
            playedCards.Clear();
        }

        /// <summary>
        /// Called to initialize the Deck.
        /// It will use the Deck of the room, containing all the cards in the game
        /// </summary>
        /// <param name="d">The room Deck</param>
        public void SetDeck(List<IRegionObject> d)
        {
            // A fresh list is built so later changes to the room's list do not alter deck; the
            // card objects themselves are shared, and GetUnplayedCards matches played cards
            // against these entries.
            deck = new List<IRegionObject>();

            foreach (IRegionObject c in d)
                deck.Add(c);
        }

        /// <summary>
        /// Called when a card have been thrown by a player
        /// In french tarot I need this to learn all the possibilities of what a player has in hand
        /// </summary>
        /// <param name="card">The card that have been thrown</param>
        /// <param name="p">The player throwing the card</param>
        /// <param name="region">The region where the card is thrown</param>
        public void CardThrownByPlayer(IRegionObject card, JalvaNor.Cobra.Core.Model.CobraPlayer p, IRegion region)
        {
            // Cards moved to any region other than the table are ignored; only table plays feed
            // the inference.
            if (region.GetData().Id != "table")
                return;
            List<IRegionObject> cards = region.GetRegionObjectList();
            // Recording the card before GetUnplayedCards is called keeps the thrown card itself
            // out of the sets marked as not held below.
            if (!playedCards.Contains(card))
            {
                playedCards.Add(card);
            }

            ClassicCard playedCard = (ClassicCard)card.GetData();
            // The lead is normally the first card on the table. When that card has rank 22 and
            // another card follows, the second card sets the suit to follow instead, so a rank 22
            // lead does not fix the suit.
            IRegionObject lowerCardLead = cards[0];
            ClassicCard leadingCard = (ClassicCard)lowerCardLead.GetData();

            if (leadingCard.Rank == 22  && cards.Count > 1)
            {
                lowerCardLead = cards[1];
                leadingCard = (ClassicCard)lowerCardLead.GetData();
            }
            
            // The trick winner is computed with the thrown card already on the table, so
            // winningCard may be the played card itself; it stays null if the helper finds no
            // winner.
            IRegionObject winningRegionObject = FrenchTarotUtil.CalculateWinningCard(cards, trumpSuit, false);

            ClassicCard winningCard = null;
            if (winningRegionObject != null)
            {
                winningCard = (ClassicCard)winningRegionObject.GetData();
            }
            PlayerAIData player = GetFrenchTarotCobraPlayerByID(p.Id());
            // With a single card on the table the thrower is leading and reveals nothing about
            // missing suits, so only the cleanup in the else branch runs.
            if (cards.Count > 1)
            {
                // Following suit with a different card: when the lead is a trump (SUIT.NONE) and
                // this card does not beat the current winner, the player is taken to hold no
                // unplayed card of the winning suit with a higher InternalValue. Example: a
                // winning trump 15 and a thrown trump 9 put every unplayed trump above 15 into
                // this player's CertainNotCards.
                if (playedCard.Suit == leadingCard.Suit && playedCard.Rank != leadingCard.Rank && playedCard.Rank != 22)
                {
                    if (!FrenchTarotUtil.IsCardHigher(playedCard, winningCard, trumpSuit)) //de gespeelde kaart is niet hoger dan de winnende kaart
                    {
                         if (leadingCard.Suit == SUIT.NONE)  //de eerste kaart is een troef er is al geen troef meer die hoger is dan de winnende kaart
                             GetUnplayedCards().FindAll(value =>((ClassicCard)(value.GetData())).Suit == winningCard.Suit &&
                             ((ClassicCard)(value.GetData())).InternalValue > winningCard.InternalValue).ForEach(value =>
                        {
                            // List.Remove drops only one occurrence, so the Contains check keeps a
                            // single entry per card and the cleanup after the card is played
                            // removes it fully.
                            if (!player.CertainNotCards.Contains(value.GetData()))
                                player.CertainNotCards.Add(value.GetData());
                        });
                    }
                }
                else if (playedCard.Suit == trumpSuit && playedCard.Rank != 22)
                {
                    //Troef gespeelt
                    GetUnplayedCards().FindAll((value) => ((ClassicCard)(value.GetData())).Suit == leadingCard.Suit).ForEach(value =>
                    {
                        // Throwing a trump other than rank 22 onto the trick is read as being out
                        // of the lead suit, so every unplayed card of that suit is marked not held
                        // by this player.
                        if (!player.CertainNotCards.Contains(value.GetData()))
                            player.CertainNotCards.Add(value.GetData());
                    });
                }
                else
                {
                    // Remaining case: a card of another suit or a rank 22 card. Only when it does
                    // not beat the current winner is anything inferred.
                    if (!FrenchTarotUtil.IsCardHigher(playedCard, winningCard, trumpSuit))
                    {
                        if (playedCard.Suit != trumpSuit && playedCard.Rank != 22)
                        {
                            // Discarding a plain card of another suit marks every unplayed card of
                            // the lead suit as not held by this player.
                            GetUnplayedCards().FindAll((value) => ((ClassicCard)(value.GetData())).Suit == leadingCard.Suit).ForEach(value =>
                            {
                                if (!player.CertainNotCards.Contains(value.GetData()))
                                    player.CertainNotCards.Add(value.GetData());
                            });
                        }
                        else if (playedCard.Suit == trumpSuit && playedCard.Rank != 22)
                        {
                            if (cards.Any(m => ((ClassicCard)m.GetData()).Suit == trumpSuit))
                            {
                                GetUnplayedCards().FindAll((value) => ((ClassicCard)(value.GetData())).Suit == leadingCard.Suit).ForEach(value =>
                                {
                                    if (!player.CertainNotCards.Contains(value.GetData()))
                                        player.CertainNotCards.Add(value.GetData());
                                });
                            }
                        }
                    }
                }

                // A card on the table is no longer in anyone's hand, so it leaves every player's
                // CertainCards and CertainNotCards; Remove does nothing where the card is absent.
                foreach (PlayerAIData P in players)
                {
                    P.CertainCards.Remove(card.GetData());
                    P.CertainNotCards.Remove(card.GetData());
                }
                // Inference runs again after each follow so that new not-held facts can turn into
                // certain holdings for another player.
                ProcessUnplayedCards();
            }
            else
            {
                // A lead card is still removed from everyone's knowledge lists, but no propagation
                // runs for it.
                foreach (PlayerAIData P in players)
                {
                    P.CertainCards.Remove(card.GetData());
                    P.CertainNotCards.Remove(card.GetData());
                }
            }
        }

        /// <summary>
        /// Turns elimination into certainty: an unplayed card that every other player lists in
        /// CertainNotCards, and none lists in CertainCards, is added to the remaining player's
        /// CertainCards. Example with players A to D: if B, C and D all list a given heart as not
        /// held, A gets that heart in CertainCards.
        /// </summary>
        private void ProcessUnplayedCards()
        {
            // Until each room player has a PlayerAIData entry, an unregistered player could hold
            // any card, so no deduction is attempted; entries are created lazily by
            // GetFrenchTarotCobraPlayerByID.
            if (players.Count != GameManager.Singleton.CurrentRoom.Players.Count)
                return;

            foreach (PlayerAIData player in players)
            {
                foreach (IRegionObject card in GetUnplayedCards())
                {
                    // Starts true and is cleared by any other player who might hold the card,
                    // either because it is missing from that player's CertainNotCards or present
                    // in its CertainCards.
                    bool isGuaranteed = true;
                    foreach (PlayerAIData p in players)
                    {
                        if (player.ID == p.ID)
                            continue;
                        if (!p.CertainNotCards.Contains(card.GetData()) ||
                            p.CertainCards.Contains(card.GetData()))
                        {
                            isGuaranteed = false;
                        }
                    }
                    if (isGuaranteed)
                    {
                        if (!player.CertainCards.Contains(card.GetData()))
                            player.CertainCards.Add(card.GetData());
                    }
                }
            }
            // Afterwards each card in any CertainCards list is removed from every CertainNotCards
            // list, the holder's included, so after this pass no such card remains in any not-held
            // list.
            foreach (PlayerAIData p in players) 
            {
                foreach (ClassicCard card in p.CertainCards)
                {
                    foreach (PlayerAIData P in players)
                    {
                        P.CertainNotCards.Remove(card);
                    }
                }
            }
        }

        /// <summary>
        /// Unplayed means in the deck copy but not in playedCards, so the result includes the AI
        /// player's own hand as well as every opponent's cards. Remove drops one matching entry per
        /// played card. The list is rebuilt on each call, and several helpers call it more than
        /// once per decision.
        /// </summary>
        private List<IRegionObject> GetUnplayedCards()
        {
            List<IRegionObject> UnplayedCards = new List<IRegionObject>(deck);
            foreach (IRegionObject c in playedCards)
            {
                UnplayedCards.Remove(c);
            }
            return UnplayedCards;
        }

        /// <summary>
        /// Called when the chien card are showed to every one
        /// </summary>
        /// <param name="card">The chien card that is shown</param>
        /// <param name="highestbidPlayer">The player with the highest bid</param>
        /// <param name="players">All the players of the game</param>
        public void ChienCardShowedToEveryOne(IRegionObject card, JalvaNor.Cobra.Core.Model.CobraPlayer highestbidPlayer, List<JalvaNor.Cobra.Core.Model.CobraPlayer> players)
        {
            // Every player other than the taker is marked as not holding the shown chien card.
            // The taker learns nothing from it here.
            foreach (JalvaNor.Cobra.Core.Model.CobraPlayer p in players)
            {
                if (!p.Equals(highestbidPlayer))
                {
                    // Looking a player up creates its PlayerAIData entry if it has none yet, which
                    // also counts toward the full-room check in ProcessUnplayedCards.
                    PlayerAIData P = GetFrenchTarotCobraPlayerByID(p.Id());
                    P.CertainNotCards.Add(card.GetData());
                }
            }
        }

        /// <summary>
        /// Called when a player discard a card. If the discarded card is a chien card, AND that this card is shown to every one, then canEvryOneKnowIt is true
        /// In Bez, if a player discard a card which is not a chien card, then all the other players don't know which card it is. (canEvryoneKnowIt is at False)
        /// In normal, the first player to put a card in the chien can see what he have put
        /// </summary>
        /// <param name="card">The card discarded</param>
        /// <param name="p">The player who discard the card</param>
        /// <param name="canEvryOneKnowIt">Can every one knows which card has been discarded.</param>
        public void ChienCardDiscard(IRegionObject card, JalvaNor.Cobra.Core.Model.CobraPlayer p, bool canEvryOneKnowIt)
        {
            //Can Every one know
            if (canEvryOneKnowIt)
            {
                // Publicly shown discards count as played and drop out of GetUnplayedCards for
                // every later decision. A hidden discard counts as played only if p matches the
                // first entry in players, the earliest registered PlayerAIData; players.First()
                // throws InvalidOperationException if no entry exists yet.
                if (!playedCards.Contains(card))
                    playedCards.Add(card);
            }

            else if (players.First().ID == p.Id() && !playedCards.Contains(card))
                playedCards.Add(card);
        }

        /// <summary>
        /// Checks to see if players have any of the cards in their hand
        /// </summary>
        public void CheckOwnHands(JalvaNor.Cobra.Core.Model.CobraPlayer p)
        {
            // This loop only creates a PlayerAIData entry for every room player, which lets
            // ProcessUnplayedCards pass its player-count check.
            foreach (JalvaNor.Cobra.Core.Model.CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                PlayerAIData c = GetFrenchTarotCobraPlayerByID(player.Id());
            }
            // Hand cards go into CertainCards first. The order matters because the deck pass below
            // marks every card not already in either list as not held.
            foreach (IRegionObject c in game.CGManager.GetRegion(p, "hand").GetRegionObjectList())
            {
                PlayerAIData cp = GetFrenchTarotCobraPlayerByID(p.Id());

                // A hand card that is already in CertainNotCards stays there and is not added to
                // CertainCards.
                if (!cp.CertainCards.Contains((ClassicCard)c.GetData()) && !cp.CertainNotCards.Contains((ClassicCard)c.GetData()))
                    cp.CertainCards.Add((ClassicCard)c.GetData());
            }
            // Every other deck card, including ones already played, becomes a certain not-held
            // card for p; repeated calls add nothing new because both lists are checked first.
            foreach (IRegionObject c in deck)
            {
                PlayerAIData cp = GetFrenchTarotCobraPlayerByID(p.Id());

                if (!cp.CertainNotCards.Contains((ClassicCard)c.GetData()) && !cp.CertainCards.Contains((ClassicCard)c.GetData()))
                    cp.CertainNotCards.Add((ClassicCard)c.GetData());
            }
        }

        /// <summary>
        /// Find and Return the binder corresponding to the ID
        /// </summary>
        /// <param name="id">The ID of the player you want to have his data</param>
        protected PlayerAIData GetFrenchTarotCobraPlayerByID(int id)
        {
            // Lookup by player ID. A missing entry is created and appended, so the call returns
            // non-null and the players list grows as new IDs appear; the order of appending
            // decides which entry ChienCardDiscard treats as first.
            PlayerAIData data = players.Find((value) => { return value.ID == id; });
            if (data == null)
            {
                data = new PlayerAIData(id);

                players.Add(data);
            }
            return data;
        }
        /// <summary>
        /// Choose what to bid for the player
        /// </summary>
        public FrenchTarotGame.BID ChooseBid(List<IRegionObject> pCards, FrenchTarotGame.BID highestBidUntilNow)
        {
            
            // Unwraps the region objects to ClassicCard; the cast throws InvalidCastException if
            // an object's data is another type.
            List<ClassicCard> Cards = new List<ClassicCard>();
            foreach (var card in pCards)
            {
                Cards.Add((ClassicCard)card.GetData());
            }


            // Score bands map to bids: 40 to 55 PETIT, 56 to 70 GARDE, 71 to 80 GARDESANSCHIEN,
            // above 80 GARDECONTRECHIEN. In the first three bands the bid is returned only if
            // highestBidUntilNow is lower by the enum's underlying values, otherwise NONE.
            // Example: a score of 60 with GARDE already bid returns NONE, while 85 returns
            // GARDECONTRECHIEN whatever was bid before. Scores below 40 give NONE.
            int score = calculateHandScore(Cards);
            if (score >= 40 && score <= 55)
            {
                if (highestBidUntilNow < FrenchTarotGame.BID.PETIT)
                {
                    return FrenchTarotGame.BID.PETIT;
                }
            }
            else if (score >= 56 && score <= 70)
            {
                if (highestBidUntilNow < FrenchTarotGame.BID.GARDE)
                {
                    return FrenchTarotGame.BID.GARDE;
                }
            }
            else if (score >= 71 && score <= 80)
            {
                if (highestBidUntilNow < FrenchTarotGame.BID.GARDESANSCHIEN)
                {
                    return FrenchTarotGame.BID.GARDESANSCHIEN;
                }

            }
            else if(score > 80)
            {
                return FrenchTarotGame.BID.GARDECONTRECHIEN;
            }
            return FrenchTarotGame.BID.NONE;
        }

        /// <summary>
        /// calculate the Score of the hand to decide bids
        /// </summary>
        public int calculateHandScore(List<ClassicCard> pCards)
        {

            // The score is the sum of evaluatingScorePerSuit over the trump list and the four
            // plain suits; a card with any other suit value falls to the default case and adds
            // nothing.
            var totalScore = 0;
            List<ClassicCard> atouts = new List<ClassicCard>();
            List<ClassicCard> heartCards = new List<ClassicCard>();
            List<ClassicCard> diamondCards = new List<ClassicCard>();
            List<ClassicCard> clubCards = new List<ClassicCard>();
            List<ClassicCard> spadeCards = new List<ClassicCard>();
            
            // Each list holds every card of that suit. Trumps are SUIT.NONE.
            foreach (var card in pCards)
            {
                switch (card.Suit)
                {
                    case SUIT.NONE:
                        atouts.Add(card);
                        break;
                    case SUIT.HEARTS:
                        heartCards.Add(card);
                        break;
                    case SUIT.DIAMONDS:
                        diamondCards.Add(card);
                        break;
                    case SUIT.CLUBS:
                        clubCards.Add(card);
                        break;
                    case SUIT.SPADES:
                        spadeCards.Add(card);
                        break;
                    default:
                        break;
                }
            }

            // Each plain suit is scored even when empty, so a void plain suit contributes 6
            // points, while a hand without trumps gets 0 for the trump list.
            totalScore += evaluatingScorePerSuit(atouts, true);
            totalScore += evaluatingScorePerSuit(heartCards, false);
            totalScore += evaluatingScorePerSuit(diamondCards, false);
            totalScore += evaluatingScorePerSuit(clubCards, false);
            totalScore += evaluatingScorePerSuit(spadeCards, false);

            return totalScore;
        }

        /// <summary>
        /// calculate the Score of the player's hands by suits and Rank
        /// </summary>
        public int evaluatingScorePerSuit(List<ClassicCard> suitCards, bool isTrumpList)
        {
            // Length bonus first: an empty plain suit returns 6 at once with no honour check and
            // an empty trump list returns 0; 1 card adds 3, 2 to 4 cards add nothing, 5 adds 5, 6
            // adds 6 and more than 6 adds 7.
            int totalValuePerSuit = 0;
            int cardCount = suitCards.Count;

            //Total count of the cardes in these suits
            switch (cardCount) { 
                case 0:
                    if(isTrumpList)
                        return 0;
                    else
                        return 6;
                case 1:
                    totalValuePerSuit += 3;
                    break;
                case 5:
                    totalValuePerSuit += 5;
                    break;
                case 6:
                    totalValuePerSuit += 6;
                    break;
                default:
                    if (suitCards.Count > 6)
                    {
                        totalValuePerSuit += 7;
                    }
                    break;
            }

            // Ranks 14 and 13 only set flags because their bonus depends on whether both are
            // present; ranks 12 and 11 add 2 and 1 directly. For the trump list the flags stay
            // false and evaluatingScoreTrumpsForBids supplies the rank points.
            bool isKingHere = false;
            bool isQueenHere = false;
            if (!isTrumpList)
            {
                foreach (var card in suitCards)
                {
                    switch (card.Rank)
                    {
                        case 14:
                            isKingHere = true;
                            break;
                        case 13:
                            isQueenHere = true;
                            break;
                        case 12:
                            totalValuePerSuit += 2;
                            break;
                        case 11:
                            totalValuePerSuit += 1;
                            break;
                        default:
                            break;
                    
                    }
                }
            }
            else
            {
                totalValuePerSuit += evaluatingScoreTrumpsForBids(suitCards);
            }
            // Ranks 14 and 13 together give 10, rank 14 alone 6, rank 13 alone 3. Example: five
            // hearts holding 14, 13 and 11 score 5 + 10 + 1 = 16.
            if (isKingHere && isQueenHere)
            {
                totalValuePerSuit += 10;
            }
            else
            {
                if (isKingHere)
                {
                    totalValuePerSuit += 6;
                }

                if (isQueenHere)
                {
                    totalValuePerSuit += 3;
                }
            }
            return totalValuePerSuit;
        }
        /// <summary>
        /// Sum the Scores of the ranks of the trumps
        /// </summary>
        public int evaluatingScoreTrumpsForBids(List<ClassicCard> suitCards)
        {
            // Cards are visited by ascending rank. Each card adds 2 when there are at least four
            // trumps; ranks add 8 for 22, 10 for 21, 2 each for 16 to 20 and 1 for 11, and rank 1
            // adds 9, 7 or 5 with six-plus, five or four trumps. Example: trumps 1, 5, 21 and 22
            // give 4 x 2 + 5 + 10 + 8 = 31.
            suitCards = suitCards.OrderBy(o => o.Rank).ToList();
            int value=0;
            int expectedIteration = 0;
            foreach (var card in suitCards)
            {
                if (suitCards.Count >= 4)
                {
                    value += 2;
                }

                switch (card.Rank) {
                    case 22:
                        value += 8;
                        break;
                    case 21:
                        value += 10;
                        if (expectedIteration == 20) { value += 1; };
                        break;
                    case 20:
                        expectedIteration = 12;
                        value += 2;
                        if (expectedIteration == 19) { value += 1; };
                        break;
                    case 19:
                        expectedIteration = 19;
                        value += 2;
                        if (expectedIteration == 18) { value += 1; };
                        break;
                    case 18:
                        expectedIteration = 18;
                        value += 2;
                        if (expectedIteration == 17) { value += 1; };
                        break;
                    case 17:
                        expectedIteration = 17;
                        value += 2;
                        if (expectedIteration == 16) { value += 1; };
                        break;
                    case 16:
                        expectedIteration = 16;
                        value += 2;
                        break;
                    case 11:
                        value += 1;
                        break;
                    case 1:
                        if (suitCards.Count >= 6)
                        {
                            value += 9;
                        }
                        else if (suitCards.Count == 5)
                        {
                            value += 7;
                        }
                        else if (suitCards.Count == 4)
                        {
                            value += 5;
                        }
                        break;
                    default:
                        break;

                
                }
            }
            return value;
        }

        /// <summary>
        /// minimumPoignee is read at indexes 0 and 2, so it needs at least three entries; a trump
        /// count reaching the value at index 2 returns before
        /// FrenchTarotUtil.CheckIfWeHaveHighTrumps is consulted.
        /// </summary>
        public bool ChoosePoignee(List<IRegionObject> handCardsTrumps, List<int> minimumPoignee, bool HasTeamMate)
        {
            //Check necessary count for poignee
            if (handCardsTrumps.Count >= minimumPoignee[2])
            {
                return true;
            }
            else
            {
                //Check trump Values
                bool hasHighTrumps = FrenchTarotUtil.CheckIfWeHaveHighTrumps(handCardsTrumps);

                if (hasHighTrumps)
                    return true;
                else
                    //If we have a teammate could help to play without it. 
                    if (HasTeamMate)
                    {
                        if (handCardsTrumps.Count > minimumPoignee[0])
                        {
                            return true;
                        }
                    }
            }

            return true;
        }

        /// <summary>
        /// Prepare the Chien to be discarded
        /// </summary>
        /// <param name="p">Cards I received at the start</param>
        /// <param name="size">Size of the chien to be discarded (is always 6)</param>
        public void PrepareChienCardToDiscard(List<IRegionObject> p, int size)
        {
            // The previous result is cleared first so a poll cannot hand back the discard list of
            // an earlier request; a calculation still running is aborted and replaced by a new
            // thread running GetChienCardToDiscard on p.
            ChienCardsToDiscard = null;
            if (chienThread != null)
            {
                chienThread.Abort();
                chienThread = null;
            }
            chienThread = new Thread(() => GetChienCardToDiscard(p, size));
            chienThread.Start();
        }


        /// <summary>
        /// Polling partner of PrepareChienCardToDiscard: returns null while the worker is alive,
        /// otherwise the list it wrote. The thread reference is dropped after completion, and later
        /// calls keep returning the same list until the next Prepare call clears it; before any
        /// Prepare call the result is null.
        /// </summary>
        public List<IRegionObject> GetChienCardToDiscardIfEnded()
        {
            if (chienThread != null && chienThread.IsAlive)
            {
                return null;
            }
            chienThread = null;
            return ChienCardsToDiscard;
        }

        /// <summary>
        /// Runs on the worker thread and publishes its answer only by assigning ChienCardsToDiscard
        /// at the very end, so the field stays null until the whole search is done.
        /// </summary>
        public void GetChienCardToDiscard(List<IRegionObject> p, int size)
        {
            List<ClassicCard> cards = new List<ClassicCard>();
            foreach (IRegionObject card in p)
            {
                ClassicCard classiccard = (ClassicCard)card.GetData();
                cards.Add(classiccard);
            }
            // Cards are ordered by suit then rank before
            // FrenchTarotUtil.checkCountLowCardForDiscardChien picks the discard candidates; that
            // order also sets the index order the subset search walks through.
            cards = cards.OrderBy(o => o.Suit).ThenBy(x => x.Rank).ToList();
            List<ClassicCard> discardableCards = FrenchTarotUtil.checkCountLowCardForDiscardChien(cards);
            // Three outcomes: more candidates than size runs the exhaustive subset search, fewer
            // is topped up with low trumps from FrenchTarotUtil.searchTheLowestTrumpsNoBouts, and
            // exactly size keeps the candidates as they are.
            if (discardableCards.Count > size)
            {
                // With more than 20 candidates, every card of the most frequent candidate suit is
                // dropped first, which shrinks the search; C(20, 6) is already 38760 hand
                // scorings. On a tie in count the group met first wins because OrderByDescending
                // keeps input order, and with the cards sorted by suit that is the lowest suit
                // value.
                if (discardableCards.Count > 20)
                {
                    var SuitCounts = from x in discardableCards
                                   group x by x.Suit into suitGroup
                                   let count = suitGroup.Count()
                                   orderby count descending
                                   select new { SUIT = suitGroup.Key, Count = count };
                    var suitToTake = SuitCounts.First();
                    discardableCards.RemoveAll(v => v.Suit == suitToTake.SUIT);
                }
                // The candidates are replaced by the best-scoring subset of size cards.
                List<ClassicCard> bestCards = GenerateAllSubsetCombinationsAndCheckTheBestOne(discardableCards, size, cards);
                discardableCards.Clear();
                discardableCards.AddRange(bestCards);
            }
            else if (discardableCards.Count < size)
            {
                // Example: with size 6 and four candidates, two trumps are requested from the
                // helper.
                int missingCards = size - discardableCards.Count;
                discardableCards.AddRange(FrenchTarotUtil.searchTheLowestTrumpsNoBouts(cards, missingCards));
            }
            // The chosen ClassicCards are mapped back to the original region objects in p, in hand
            // order, by matching each object's data against the list.
            List<IRegionObject> cardsLeft = new List<IRegionObject>();
            foreach (IRegionObject p1 in p)
            {   if (discardableCards.Contains((ClassicCard)p1.GetData()))
                    cardsLeft.Add(p1);
            }
            ChienCardsToDiscard = cardsLeft;
        }
        /// <summary>
        /// Scores every subsetSize-card combination of fullSet and returns the one whose removal
        /// from handCards leaves the highest calculateHandScore. Combinations are index arrays
        /// visited in lexicographic order, so C(n, k) scorings run. Ties keep the earliest
        /// combination because only a strictly higher score replaces the best, and since handScore
        /// starts at 0, a search where every remaining hand scores 0 returns an empty list.
        /// </summary>
        public List<ClassicCard> GenerateAllSubsetCombinationsAndCheckTheBestOne(List<ClassicCard> fullSet, int subsetSize, List<ClassicCard> handCards)
        {
            if (fullSet == null)
                throw new ArgumentException("Value cannot be null.", "fullSet");
            if (subsetSize < 1)
                throw new ArgumentException("Subset size must be 1 or greater.", "subsetSize");
            if(fullSet.Count < subsetSize)
                throw new ArgumentException("Subset size cannot be greater than the total number of entries in the full set.", "subsetSize");

            List<ClassicCard> finalDiscardedCards = new List<ClassicCard>();
            int handScore = 0;
            // subset holds strictly increasing indexes into fullSet, starting at 0, 1, ..., k-1.
            int[] subset = new int[subsetSize];
            for (var i = 0; i < subsetSize; ++i)
            {
                subset[i] = i;
            }

            do
            {
                List<ClassicCard> cardsToDiscard = new List<ClassicCard>();
                                    
                var j = 0;
                for (j = 0; j < subsetSize; ++j)
                {
                    cardsToDiscard.Add(fullSet[subset[j]]);
                }
                // Except removes the candidate cards from a copy of the hand by equality; as
                // Except yields distinct elements, duplicate entries in the hand are also
                // collapsed.
                List<ClassicCard>  playerCards = handCards.ToList();
                playerCards = playerCards.Except(cardsToDiscard).ToList();
                var testScore = calculateHandScore(playerCards);
                if (testScore > handScore)
                {
                    handScore = testScore;
                    finalDiscardedCards.Clear();
                    finalDiscardedCards.AddRange(cardsToDiscard);
                }

                // The only combination whose first index is n - k is n-k, ..., n-1, the last in
                // order, so the loop ends right after scoring it. Example with n = 5 and k = 2:
                // [0,1], [0,2], [0,3], [0,4], [1,2], ... ending at [3,4], ten combinations in all.
                if (subset[0] + subsetSize >= fullSet.Count)
                {
                    break;
                }
                else
                {
                    // Advance like an odometer from the rightmost index: position i may rise to at
                    // most n - (k - i), and past that the carry moves one position left. Example
                    // with n = 5 and k = 2 from [0,4]: index 1 becomes 5, above its limit 4, so
                    // index 0 rises to 1 and index 1 is reset to 2, giving [1,2].
                    int i = subset.Length - 1;
                    bool updateAgain;
                    do
                    {
                        updateAgain = false;
                        subset[i]++;
                        if (subset[i] > fullSet.Count - (subsetSize - i))
                        {
                            if (i > 0)
                            {
                                i--;
                                updateAgain = true;
                            }
                        }
                        else
                        {
                            // Every index to the right of the one just raised is reset to
                            // consecutive values so the array stays strictly increasing.
                            for (var j2 = i + 1; j2 < subset.Length; ++j2)
                            {
                                subset[j2] = subset[j2 - 1] + 1;
                            }
                        }
                    } while (updateAgain);
                }
            } while (true);
            return finalDiscardedCards;
        }

        /// <summary>
        /// Chooses the card p plays onto the table from game.GetPossibleCardsToPlay. The first
        /// branch handles leading, including a table whose first card has rank 22; the second
        /// handles following. Team checks use TeamList[1] and TeamList[0] of CGManager, and the
        /// knowledge used comes from the shared PlayerAIData lists and GetUnplayedCards, which
        /// still include p's own hand.
        /// </summary>
        public IRegionObject GetCardToPlay(JalvaNor.Cobra.Core.Model.CobraPlayer p, IRegion region)
        {
            if (region.GetData().Id != "table")
                return null;
            List<IRegionObject> cards = region.GetRegionObjectList();
            List<IRegionObject> possibleCards = game.GetPossibleCardsToPlay(p, region);
            IRegionObject tmpFirstCard = cards.FirstOrDefault();
            // firstCard is null on an empty table; the lead test below checks cards.Count first,
            // so firstCard.Rank is read only when a card exists.
            var firstCard = tmpFirstCard != null ? (ClassicCard)tmpFirstCard.GetData(): null;


                // Computed before any branch, though only the follow branch reads it.
                var winningCard = FrenchTarotUtil.CalculateWinningCard(cards, trumpSuit, false);

                PlayerAIData player = GetFrenchTarotCobraPlayerByID(p.Id());

            //check if there is only one card we can throw
            if (possibleCards.Count == 1)
                return possibleCards[0];

            // Leading: the table is empty, or its first card has rank 22.
            if (cards.Count == 0 || firstCard.Rank == 22)
            {
                // CountSuit counts unplayed trumps anywhere, p's own included, so this holds while
                // any trump is still unplayed.
                if (CountSuit(trumpSuit) > 0)
                {
                    if (game.CGManager.PlayerIsPartOfTeam(p, game.CGManager.TeamList[1]))
                    {

                        // Taken when p's CertainCards contain at least one trump.
                        if (player.CertainCards.Count(x => ((ClassicCard)x).Suit == trumpSuit) > 0)
                        {
                            // If p's known trumps number as many as all unplayed trumps, no one
                            // else can trump, so a plain card that no unplayed card outranks is
                            // led with the trumps-out flag; failing that, the first trump in
                            // possibleCards order is led.
                            if (player.CertainCards.Count(x => ((ClassicCard)x).Suit == trumpSuit) == GetUnplayedCards().Count(value => ((ClassicCard)(value.GetData())).Suit == trumpSuit))
                            {
                                var HighestCardOfWeHaveInNoneTrumps = CanWeWinHandWitoutTrumpUse(possibleCards, false, p, cards);
                                if (HighestCardOfWeHaveInNoneTrumps != null)
                                    return HighestCardOfWeHaveInNoneTrumps;
                                else
                                {
                                    var HighestTrumpToGetRidOf = possibleCards.ToList().Find(value => ((ClassicCard)(value.GetData())).Suit == trumpSuit);
                                    return HighestTrumpToGetRidOf;
                                }
                            }
                            else
                            {
                                // Otherwise, in order: lead p's best trump if no unplayed trump
                                // other than rank 22 outranks it; lead an unbeatable plain card
                                // that an opponent may still follow; lead the highest trump when
                                // more than one opponent is not proven out of trumps; lead the
                                // lowest trump when p holds at least half of the unplayed trumps;
                                // lead the rank 22 card; else the lowest card of p's longest plain
                                // suit.
                                var highestTrumpWeStillHave = weHaveHighestTrumpStillInTheGame(possibleCards);
                                if (highestTrumpWeStillHave != null)
                                    return highestTrumpWeStillHave;


                                var willICladlyWinTheHandWithoutTrumps = CanWeWinHandWitoutTrumpUse(possibleCards, true, p, cards);
                                var orderedPossibleCards = possibleCards.OrderByDescending(value => ((ClassicCard)(value.GetData())).InternalValue).ToList().FindAll(value => ((ClassicCard)(value.GetData())).Suit == trumpSuit);
                                var howManyDefenderStillHaveTrumps = checkHowManyDefendersStillHaveTrump(game.CGManager.GetOpponents(p));

                                if (willICladlyWinTheHandWithoutTrumps != null)
                                    return willICladlyWinTheHandWithoutTrumps;
                                else if (howManyDefenderStillHaveTrumps > 1 && orderedPossibleCards.Any())
                                    return orderedPossibleCards.First();

                                DebugConsole.Log("komen we hier dan nog??");
                                // Half uses integer division. Example: nine unplayed trumps give 9
                                // / 2 = 4, so holding four is enough to lead the lowest of them,
                                // the Last of the descending list.
                                if (orderedPossibleCards.Count >= GetUnplayedCards().FindAll(value => ((ClassicCard)(value.GetData())).Suit == trumpSuit).ToList().Count / 2 && orderedPossibleCards.Any())
                                    return orderedPossibleCards.Last();
                                        
                                var excuseCard = possibleCards.Find((value) => ((ClassicCard)(value.GetData())).Rank == 22);
                                if (excuseCard != null)
                                    return excuseCard;

                                return ThrowLowestSuitNoTrumpMostCardsSuit(possibleCards);
                            }
                        }
                        else
                        {
                            // No trump is known in p's hand: try an unbeatable plain card assuming
                            // trumps remain, then the rank 22 card, then a low card of the longest
                            // plain suit.
                            var CanIWinTheHandWithoutTrumps = CanWeWinHandWitoutTrumpUse(possibleCards, true, p, cards);
                            if (CanIWinTheHandWithoutTrumps != null)
                                return CanIWinTheHandWithoutTrumps;

                            var excuseCard = possibleCards.Find((value) => ((ClassicCard)(value.GetData())).Rank == 22);
                            if (excuseCard != null)
                                return excuseCard;

                            return ThrowLowestSuitNoTrumpMostCardsSuit(possibleCards);
                        }
                    }
                }
                else
                {
                    DebugConsole.Log("is het niets terug krijgen van hier? geen trumps");

                    // No trump is left unplayed, so a TeamList[1] player tries an unbeatable plain
                    // card with the trumps-out flag, then the rank 22 card, then a low card of the
                    // longest suit; other players fall through to the TeamList[0] check.
                    if (game.CGManager.PlayerIsPartOfTeam(p, game.CGManager.TeamList[1]))
                    {
                        var CanIWinTheHandWithoutTrumps = CanWeWinHandWitoutTrumpUse(possibleCards, false, p, cards);
                        if (CanIWinTheHandWithoutTrumps != null)
                            return CanIWinTheHandWithoutTrumps;

                        var excuseCard = possibleCards.Find((value) => ((ClassicCard)(value.GetData())).Rank == 22);
                        if (excuseCard != null)
                            return excuseCard;

                        return ThrowLowestSuitNoTrumpMostCardsSuit(possibleCards);
                    }
                }

                // Reached only by players outside TeamList[1], since every path inside the
                // TeamList[1] checks above returns.
                if (game.CGManager.PlayerIsPartOfTeam(p, game.CGManager.TeamList[0]))
                {
                    bool stillTrumpsLeft = false;
                    if (CountSuit(trumpSuit) > 0)
                        stillTrumpsLeft = true;

                    // stillTrumpsLeft repeats the CountSuit test above; the defender helper
                    // returns an unbeatable plain card or falls back to the longest-suit low card.
                    return CanWeWinHandWitoutTrumpUseForDefender(possibleCards, stillTrumpsLeft, p, cards);
                }
                // Only a player in neither team reaches this log and the null return at the end.
                DebugConsole.Log("We are at the end of throw first to table shouldn't be possible!");
            }
            else
            {
                // Following: a rank 22 card held by a player outside TeamList[1] is played at once
                // when the FrenchTarotUtil checks say the taker has already played and is not
                // winning the trick.
                var playHighestOromKoningIfWeCan = possibleCards.Find((value) => ((ClassicCard)(value.GetData())).Rank == 22);
                if (playHighestOromKoningIfWeCan != null && 
                    !game.CGManager.PlayerIsPartOfTeam(p, game.CGManager.TeamList[1]))
                {
                    var takerHasPlayed = FrenchTarotUtil.checkIfTakerHasPlayed(p, game);
                    if (takerHasPlayed && !FrenchTarotUtil.checkIfTakerIsWinningTheHand(winningCard, game))
                        {
                            return playHighestOromKoningIfWeCan;
                        }
                        
                    }

                // followSuit holds p's legal cards of the lead suit, leaving out the rank 22 card;
                // a single such card is returned directly.
                var followSuit = possibleCards.ToList().FindAll((a) => ((ClassicCard)(a.GetData())).Suit == firstCard.Suit && !(((ClassicCard)(a.GetData())).Rank == 22));
                if (followSuit.Count > 0)
                {
                    if (followSuit.Count == 1)
                        return followSuit[0];

                    //I must win the hand
                    if (game.CGManager.PlayerIsPartOfTeam(p, game.CGManager.TeamList[1]))
                    {
                        // TeamList[1]: play a card of the suit that FrenchTarotUtil finds able to
                        // beat the current winner, else the rank 22 card if held, else the
                        // lowest-ranked card of the suit, which is Last after sorting by rank
                        // descending.
                        var couldIWinTheHand = FrenchTarotUtil.CanWeBeatTheWinningCard(winningCard, followSuit);
                        if (couldIWinTheHand != null)
                            return couldIWinTheHand;
                        else if (playHighestOromKoningIfWeCan != null)
                            return playHighestOromKoningIfWeCan;
                        else
                        {
                            return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).Last();
                        }
                    }
                    else
                    {
                        // Other players: once the taker has played, beat the taker's winning card
                        // if possible or else play the lowest card; when the taker is not winning,
                        // FrenchTarotUtil.CheckForCardWithHighestValue chooses from followSuit.
                        var takerHasAlreadyPlayed = FrenchTarotUtil.checkIfTakerHasPlayed(p, game);
                        if (takerHasAlreadyPlayed)
                        {
                            var takerIsWinningHand = FrenchTarotUtil.checkIfTakerIsWinningTheHand(winningCard, game);
                            if (takerIsWinningHand)
                            {
                                var checkIfIcanBeatTheWinningCard = FrenchTarotUtil.CanWeBeatTheWinningCard(winningCard, followSuit);
                                if (checkIfIcanBeatTheWinningCard != null)
                                    return checkIfIcanBeatTheWinningCard;
                                else
                                {
                                    return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).Last();
                                }
                            }
                            else
                            {
                                return FrenchTarotUtil.CheckForCardWithHighestValue(followSuit);
                            }
                                    
                        }
                        else
                        {
                            // The taker has not played yet. Every path inside the loops below
                            // returns, so the first member of TeamList[1] decides the card, and an
                            // empty MemberList falls through to the null return at the end.
                            if (CountSuit(trumpSuit) == 0)
                            {
                                foreach (TeamMember member in game.CGManager.TeamList[1].MemberList)
                                {
                                    // If that member is proven to hold none of the unplayed
                                    // lead-suit cards, p plays its highest lead-suit card when no
                                    // unplayed card of the suit outranks it or none outranks the
                                    // lead card, else its lowest. If the member may still follow,
                                    // p plays its highest card of the suit.
                                    if (CheckIfListaContainsB(GetFrenchTarotCobraPlayerByID(member.PlayerId).CertainNotCards, GetUnplayedCards().FindAll(a => ((ClassicCard)(a.GetData())).Suit == firstCard.Suit).ToList()))
                                    {
                                        // winningHighCard is p's lead-suit card with the highest
                                        // InternalValue from possibleCards; followSuit is
                                        // non-empty here, so such a card exists.
                                        IRegionObject winningHighCard = possibleCards.OrderByDescending(value => ((ClassicCard)(value.GetData())).InternalValue).ToList().Find((value) => ((ClassicCard)(value.GetData())).Suit == firstCard.Suit);
                                        List<IRegionObject> AllFollowOnTable = GetUnplayedCards().FindAll(a => ((ClassicCard)(a.GetData())).Suit == firstCard.Suit).ToList();
                                        if (!AllFollowOnTable.Exists(value => ((ClassicCard)(value.GetData())).Rank > ((ClassicCard)(winningHighCard.GetData())).Rank) || 
                                            !AllFollowOnTable.Exists(value => ((ClassicCard)(value.GetData())).Rank > firstCard.Rank))
                                        {
                                            return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).First();
                                        }
                                        return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).Last();
                                    }
                                    return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).First();
                                }
                            }
                            else
                            {
                                // With trumps still unplayed the test is reversed: a member who
                                // may still follow gets the same highest-or-lowest test, while a
                                // member proven out of the suit makes p play its highest card when
                                // that member may still hold unplayed SUIT.NONE cards and its
                                // lowest card otherwise.
                                foreach (TeamMember member in game.CGManager.TeamList[1].MemberList)
                                {
                                    if (!CheckIfListaContainsB(GetFrenchTarotCobraPlayerByID(member.PlayerId).CertainNotCards, GetUnplayedCards().FindAll(a => ((ClassicCard)(a.GetData())).Suit == firstCard.Suit).ToList()))
                                    {
                                        IRegionObject winningHighCard = possibleCards.OrderByDescending(value => ((ClassicCard)(value.GetData())).InternalValue).ToList().Find((value) => ((ClassicCard)(value.GetData())).Suit == firstCard.Suit);
                                        List<IRegionObject> AllFollowOnTable = GetUnplayedCards().FindAll(a => ((ClassicCard)(a.GetData())).Suit == firstCard.Suit).ToList();
                                        if (!AllFollowOnTable.Exists(value => ((ClassicCard)(value.GetData())).Rank > ((ClassicCard)(winningHighCard.GetData())).Rank) ||
                                            !AllFollowOnTable.Exists(value => ((ClassicCard)(value.GetData())).Rank > firstCard.Rank))
                                        {
                                            return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).First();
                                        }
                                        return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).Last();
                                    }
                                    else
                                    {
                                        if (!CheckIfListaContainsB(GetFrenchTarotCobraPlayerByID(member.PlayerId).CertainNotCards, GetUnplayedCards().FindAll(a => ((ClassicCard)(a.GetData())).Suit == SUIT.NONE).ToList()))
                                        {
                                            return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).First();
                                        }
                                        return followSuit.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).Last();
                                    }
                                }
                            }
                        }
                    }

                }
                else
                {
                    //throw lowest trump
                    var otherTrumps = possibleCards.ToList().FindAll(a => ((ClassicCard)(a.GetData())).Suit == trumpSuit && !(((ClassicCard)(a.GetData())).Rank == 22));

                    // Without the lead suit, p plays a trump other than rank 22 if it has one: the
                    // lowest when no trump is on the table yet, else the lowest trump that
                    // outranks the highest one on the table, else its lowest trump. Example: a 12
                    // on the table and trumps 5, 14 and 18 in hand give the 14.
                    if (otherTrumps.Count > 0)
                    {
                        var highestTrumpOnTable = FrenchTarotUtil.checkIfAndGetHighestPlayedTrump(cards);
                        if (highestTrumpOnTable == null)
                        {
                            return otherTrumps.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).Last();
                        }
                        List<IRegionObject> trumpCardsThatCanWin = new List<IRegionObject>();
                        otherTrumps.ForEach(v =>
                        {
                            if (((ClassicCard)highestTrumpOnTable.GetData()).Rank < ((ClassicCard)v.GetData()).Rank)
                            {
                                trumpCardsThatCanWin.Add(v);
                            }
                        });
                        if (trumpCardsThatCanWin.Any())
                            return trumpCardsThatCanWin.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).Last();
                        else
                            return otherTrumps.OrderByDescending(value => ((ClassicCard)(value.GetData())).Rank).Last();
                    }
                    // No trump to play either: discard the lowest card of the longest plain suit.
                    return ThrowLowestSuitNoTrumpMostCardsSuit(possibleCards);
                }
            }

            // Reached only when no branch above returned a card; the caller receives null.
            DebugConsole.Log("We return null for some reason in the AI, not enough path's");
            DebugConsole.Log(possibleCards.Count);
            DebugConsole.Log("We return null for some reason in the AI, not enough path's");
            return null;
        }
        /// <summary>
        /// Counts the given players not proven to hold none of the unplayed trumps. A player with
        /// an empty CertainNotCards list always counts, because CheckIfListaContainsB returns false
        /// for an empty list.
        /// </summary>
        private int checkHowManyDefendersStillHaveTrump(List<CobraPlayer> p)
        {
            List<PlayerAIData> defenders = new List<PlayerAIData>();
            foreach (var player in p)
            {

                defenders.Add(GetFrenchTarotCobraPlayerByID(player.Id()));

            }
            var unplayedTrumps = GetUnplayedCards().FindAll((value) => ((ClassicCard)(value.GetData())).Suit == trumpSuit).ToList();
            int counter = 0;
            foreach (PlayerAIData player in defenders)
            {
                var companyQt = CheckIfListaContainsB(player.CertainNotCards, unplayedTrumps);
                if (!companyQt)
                    counter++;
            }
            return counter;
        }

        /// <summary>
        /// Finds p's longest plain suit among the legal cards, scanning SUIT values other than NONE
        /// in enum order; the strict comparison keeps the earlier suit on a tie. If no plain card
        /// is legal, all legal cards are considered. The card with the lowest InternalValue is
        /// returned, and an empty possibleCards makes Last throw.
        /// </summary>
        private IRegionObject ThrowLowestSuitNoTrumpMostCardsSuit(List<IRegionObject> possibleCards)
        {
            List<IRegionObject> HighestSameSuitCards = new List<IRegionObject>();

            foreach (SUIT name in Enum.GetValues(typeof(SUIT)))
            {
                if (name != SUIT.NONE)
                {
                    var CardsInSameSuit  = possibleCards.FindAll((value) => ((ClassicCard)(value.GetData())).Suit == name);
                    if (CardsInSameSuit.Count > HighestSameSuitCards.Count)
                    {
                        HighestSameSuitCards = CardsInSameSuit;
                    }
                }
            }
            if(HighestSameSuitCards.Count == 0)
                HighestSameSuitCards.AddRange(possibleCards);

            HighestSameSuitCards = HighestSameSuitCards.OrderByDescending(value => ((ClassicCard)(value.GetData())).InternalValue).ToList();
            return HighestSameSuitCards.Last();
        }

        /// <summary>
        /// Returns p's trump with the highest InternalValue when no unplayed trump other than rank
        /// 22 has a higher rank, else null; the result is also null when p holds no trump.
        /// </summary>
        private IRegionObject weHaveHighestTrumpStillInTheGame(List<IRegionObject> possibleCards)
        {
            var HighestTrumpInOurHand = possibleCards.OrderByDescending(value => ((ClassicCard)(value.GetData())).InternalValue).ToList().Find((value) => ((ClassicCard)(value.GetData())).Suit == trumpSuit);
            var AllLeftTrumps = GetUnplayedCards().FindAll((a) => ((ClassicCard)(a.GetData())).Suit == trumpSuit).ToList();
            if (HighestTrumpInOurHand != null && AllLeftTrumps != null)
            {
                if (!AllLeftTrumps.Exists(value => ((ClassicCard)(value.GetData())).Rank != 22 && ((ClassicCard)(value.GetData())).Rank > ((ClassicCard)(HighestTrumpInOurHand.GetData())).Rank))
                {
                    return HighestTrumpInOurHand;
                }
            }
            return null;
        }

        /// <summary>
        /// Same test as weHaveHighestTrumpStillInTheGame for the suit of firstCard: returns p's
        /// highest card of that suit when no unplayed card of the suit outranks it. possibleCards
        /// needs a card of that suit, because its rank is read whenever any unplayed card of the
        /// suit remains.
        /// </summary>
        private IRegionObject weHaveHighestFollowSuitCardInTheGame(List<IRegionObject> possibleCards, ClassicCard firstCard)
        {
            var HighestSameSuitInOurHand = possibleCards.OrderByDescending(value => ((ClassicCard)(value.GetData())).InternalValue).ToList().Find((value) => ((ClassicCard)(value.GetData())).Suit == firstCard.Suit);
            var SameSuitOnTheTable = GetUnplayedCards().FindAll((a) => ((ClassicCard)(a.GetData())).Suit == firstCard.Suit).ToList();
            if (!SameSuitOnTheTable.Exists(value => ((ClassicCard)(value.GetData())).Rank > ((ClassicCard)(HighestSameSuitInOurHand.GetData())).Rank))
            {
                return HighestSameSuitInOurHand;
            }
            return null;
        }

        /// <summary>
        /// Defender wrapper: a card that wins without trumping if one exists, else the lowest card
        /// of the longest plain suit.
        /// </summary>
        private IRegionObject CanWeWinHandWitoutTrumpUseForDefender(List<IRegionObject> possibleCards, bool stillTrumpsInOtherHands, JalvaNor.Cobra.Core.Model.CobraPlayer p, List<IRegionObject> tableCards)
        {
            IRegionObject nonTrumpCard = CanWeWinHandWitoutTrumpUse(possibleCards, stillTrumpsInOtherHands, p, tableCards);
            if (nonTrumpCard != null)
                return nonTrumpCard;
            return ThrowLowestSuitNoTrumpMostCardsSuit(possibleCards);
        }

        /// <summary>
        /// The functions checks with wich of these cards this player can win this hand without using a trump.
        /// This function will go over a list of cards with wich we can throw and send back the first card who can win it
        /// </summary>
        /// <param name="possibleCards">List of IRegionObjects we could throw</param>
        /// <param name="stillTrumpsInOtherHands">Are there any trumps left?</param>
        /// <returns>The first card that can win this hand, or null</returns>
        private IRegionObject CanWeWinHandWitoutTrumpUse(List<IRegionObject> possibleCards, bool stillTrumpsInOtherHands, JalvaNor.Cobra.Core.Model.CobraPlayer p, List<IRegionObject> tableCards)
        {
            // Cards are tried in possibleCards order and the first that qualifies is returned, not
            // the strongest. A plain card qualifies when no unplayed card of its suit has a higher
            // rank, the comparison covering unplayed cards only; while trumps remain it must also
            // pass CanTheOtherTeamPossibleStillFollow.
            foreach (var card in possibleCards)
            {
                if (((ClassicCard)(card.GetData())).Suit != SUIT.NONE)
                {
                    var cardsOfSameSuitLeft = GetUnplayedCards().FindAll((a) => ((ClassicCard)(a.GetData())).Suit == ((ClassicCard)(card.GetData())).Suit).ToList();
                    if (!cardsOfSameSuitLeft.Exists((value) => ((ClassicCard)(value.GetData())).Rank > ((ClassicCard)(card.GetData())).Rank))
                    {
                        if (!stillTrumpsInOtherHands)
                        {
                            return card;
                        }
                        else
                        {
                            if (CanTheOtherTeamPossibleStillFollow(card, p, tableCards))
                            {
                                return card;
                            }
                        }

                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Decides whether opponents of p may still hold the suit of c. Example with four
        /// registered players and an empty table: more than 4 unplayed cards of the suit returns
        /// true at once. Otherwise any opponent proven to hold none of those unplayed cards gives
        /// false, and true is returned when no opponent is proven out.
        /// </summary>
        private bool CanTheOtherTeamPossibleStillFollow(IRegionObject c, JalvaNor.Cobra.Core.Model.CobraPlayer p, List<IRegionObject> tableCards)
        {
            var UnplayedCardsOfSameSuitAsGiven = GetUnplayedCards().FindAll(a => ((ClassicCard)(a.GetData())).Suit ==((ClassicCard)(c.GetData())).Suit).ToList();
            if(UnplayedCardsOfSameSuitAsGiven.Count > (players.Count - tableCards.Count))
            {
                return true;
            }

            List<PlayerAIData> TeamMembersOtherTeam = new List<PlayerAIData>();
            foreach (var player in game.CGManager.GetOpponents(p))
            {
                TeamMembersOtherTeam.Add(GetFrenchTarotCobraPlayerByID(player.Id()));
            }
            foreach (PlayerAIData player in TeamMembersOtherTeam)
            {
                if (CheckIfListaContainsB(player.CertainNotCards, UnplayedCardsOfSameSuitAsGiven))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only when certainNotCards has entries and every card in unplayed has its data in
        /// it. An empty certainNotCards gives false even for an empty unplayed list, while an empty
        /// unplayed list with a non-empty certainNotCards gives true because the count 0 matches.
        /// Matching uses List.Contains, so equality of the data objects decides.
        /// </summary>
        private bool CheckIfListaContainsB(List<RegionObjectBase> certainNotCards, List<IRegionObject> unplayed)
        {
            if (certainNotCards.Count > 0)
            {
                int count = 0;
                foreach (IRegionObject card in unplayed)
                {
                    if (certainNotCards.Contains(card.GetData()))
                    {
                        count++;
                    }
                }
                if (count == unplayed.Count)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Counts unplayed cards of suit s, which include the AI player's own hand, so a non-zero
        /// result does not mean another player holds one.
        /// </summary>
        private int CountSuit(SUIT s)
        {
            return GetUnplayedCards().Count((value) => ((ClassicCard)(value.GetData())).Suit == s);
        }
    }
}
