using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Manager;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.AI
{
	/// <summary>
	/// AI for the side that bid solo, abondance or a slam; players in the pass team fall back to
	/// the inherited partnership logic in the base class.
	/// </summary>
	public class SoloKleurenwiezenAI : TogetherKleurenwiezenAI
	{

		public SoloKleurenwiezenAI(KleurenwiezenAI ai, Control.BidWrapper bids, ClassicCardGameManager ccgManager) : base(ai, bids, ccgManager)
		{
			this.Log("solo of abondance of small slam of grand slam (gebaseeerd op samen)");
		}

		public override void CardThrownByPlayer(IRegionObject card, CobraPlayer thrower, List<IRegionObject> tableCards)
		{
			// The base bookkeeping runs first, so the potential-trick counts below are adjusted
			// after the shared state is updated for this card.
			base.CardThrownByPlayer(card, thrower, tableCards);

			// When pPotentieelSlag is null this class keeps no trick estimate, so none of the
			// counters below are touched.
			if(ai.pPotentieelSlag != null)
			{
				// A played card that was counted as a potential trick no longer is, so its suit's
				// estimate drops by one. The card stays in pPotentieelSlagCards, which stops
				// AdjustPotentieelSlag from counting it a second time.
				foreach(IRegionObject tmp in ai.pPotentieelSlagCards)
				{
					ClassicCard tmpCard = (ClassicCard)tmp.GetData();
					if(tmpCard.Id == card.GetData().Id)
					{
						ai.pPotentieelSlag[tmpCard.Suit] -= 1;
					}
				}
				
				// Four table cards means the trick is complete, which is the only point where the
				// highest outstanding rank per suit can have moved and a card in hand may have
				// become the new top.
				if(tableCards.Count == 4)
				{
					List<IRegionObject> playerCards = ccgManager.GetRegion(ai.Player, "hand").GetRegionObjectList();
					List<SUIT> soorten = Utils.GetSuitsInCards(playerCards, ai, false);
					foreach(SUIT s in soorten)
					{
						AdjustPotentieelSlag(s, playerCards);
					}
					// A trump lead has every player either follow or show a void, so each owner in
					// the trick is recorded once. pVolgers only drops the first time a player id
					// is seen, and duplicates across later trump tricks are ignored.
					if(((ClassicCard)tableCards[0].GetData()).Suit == ai.pTroef)
					{
						foreach(IRegionObject card2 in tableCards)
						{
							if(!ai.pVolgerPlayers.Contains(card2.GetOwner().Id()))
							{
								ai.pVolgerPlayers.Add(card2.GetOwner().Id());
								ai.pVolgers--;
							}
						}
						
						this.Log("pVolgers = " + ai.pVolgers);
					}
				}
			}
		}

		/// <summary>
		/// Counts the hand's card of rank pHigh[s] as one more potential trick in suit s. A card is
		/// never counted twice, because membership in pPotentieelSlagCards is checked by card id
		/// before adding.
		/// </summary>
		protected void AdjustPotentieelSlag(SUIT s, List<IRegionObject> playerCards)
		{
			// A null result means the hand does not hold the current top rank of this suit, and
			// nothing is added.
			IRegionObject cardHigh = Utils.GetCardOfSuitAndRank(playerCards, s, ai.pHigh[s]);
			if(cardHigh != null)
			{
				foreach(IRegionObject tmpPotSlag in ai.pPotentieelSlagCards)
				{
					if(tmpPotSlag.GetData().Id == cardHigh.GetData().Id)
					{
						return;
					}
				}
				ai.pPotentieelSlagCards.Add(cardHigh);
				ai.pPotentieelSlag[s] += 1;
				this.Log("+1 als je een pHigh maakt dat nog niet meegeteld werd en niet troef is: card: " + cardHigh.GetData().Id + ", potentieelslagen voor " + s + ": " + ai.pPotentieelSlag[s]);
			}
		}
		
		

		public override IRegionObject GetCardToPlayForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
		{
			this.Log("SOLO OF ABONDANCE");
			// Only the bidding side uses the lead and follow logic below. Pass-team players are
			// handled by the base class.
			if(!bids.InPassTeam(p))
			{
				if(tableCards.Count == 0)
				{
					this.Log("uitkomen");
					return GetComeOutCardForPlayer(p, tableCards);
				}
				this.Log("volgen");

				return GetFollowCardForPlayer(p, tableCards);
			}
			
			return base.GetCardToPlayForPlayer(p, tableCards);
		}

		protected override IRegionObject GetFollowCardForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
		{
			//win de slag als dat kan
            ClassicCard cardColor = (ClassicCard)tableCards[0].GetData();

            List<IRegionObject> playerCards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();

			// The winner is computed with the winning bid's suit as trump, while bBuyedTrump below
			// compares against ai.pTroef. Both are expected to name the same suit.
			IRegionObject winningCard = Utils.GetWinningCard(tableCards, bids.WinningBid.suit);
			ClassicCard higherCard = (ClassicCard)winningCard.GetData();

			bool bPlayerHasColor = Utils.CountCardsOfSuit(playerCards, cardColor.Suit) > 0;// Has player equal color?
			bool bBuyedTrump = higherCard.Suit == ai.pTroef && cardColor.Suit != ai.pTroef;

			//Can player follow the suit of uitkomer?
			this.Log("kan je volgen? " + bPlayerHasColor);
			if(bPlayerHasColor){// Kan de speler kleur volgen?
				ClassicCard hc = (ClassicCard)Utils.GetHighestCardOfSuit(playerCards, cardColor.Suit).GetData();
				// "At least one above" on InternalValue is the same as strictly higher, so an
				// equal card does not count as beating the winner.
				bool bPlayerHasHigher = hc.InternalValue >= higherCard.InternalValue + 1;
				this.Log("Kan je hoger? " + bPlayerHasHigher);
				// If a trump already sits on top, no card of the led suit can win, so the lowest
				// card of that suit is thrown instead.
				if(bPlayerHasHigher && !bBuyedTrump){
					bool bPlayerIsLast = tableCards.Count == 3;
					this.Log("Ben je de laatste speler? " + bPlayerIsLast);
					// As the fourth player nothing can follow, so the cheapest winning card is
					// enough.
					if(bPlayerIsLast){// Player is last, play card just above table card
						this.Log("Speel kaart net boven de gespeelde kaart");
						return Utils.GetCardJustAboveCard(playerCards, higherCard);
					} else {// Player is not last
						this.Log("Heb je pHigh in dat soort?");
						bool playerHPHigh = Utils.HasPHigh(playerCards, cardColor.Suit, ai);
						if(playerHPHigh){// Player has pHigh
							this.Log("Speel pHigh");
							return Utils.GetHighestCardOfSuit(playerCards, cardColor.Suit);
						}

						int pHigh = ai.pHigh[cardColor.Suit];
						// The second pHigh is the rank one below pHigh. Because the ace is rank 1,
						// pHigh 1 pairs with a king (13) rather than with rank 0. For example,
						// pHigh 12 pairs with 11, and pHigh 1 pairs with 13.
						bool playerHasSecondpHigh = (pHigh == (hc.Rank + 1))                                    // 12/13
							                     || ((pHigh == 1) && (hc.Rank == 13)); // 13/1
						this.Log("Heb je 2de pHigh? " + playerHasSecondpHigh);
						if(playerHasSecondpHigh){// Player has second pHigh
							// Picks the rank one below pHigh with the same ace wrap: 1 → 13, 12 →
							// 11.
							int rank = pHigh == 1 ? 13 : pHigh-1;
							IRegionObject pHighPlayer = Utils.GetCardOfSuitAndRank(playerCards, cardColor.Suit, rank);
							
							IRegionObject justBelowFromSecondHigh = null;
							bool canPlayHigher = false;
							if(pHighPlayer != null)
							{
								justBelowFromSecondHigh = Utils.GetCardJustBelowCard(playerCards, pHighPlayer);
								// The card just below the second pHigh is only used when it still
								// ranks above the winning card. Otherwise the second pHigh would be kept while
								// giving up the trick.
								if(justBelowFromSecondHigh != null && ((ClassicCard)justBelowFromSecondHigh.GetData()).InternalValue > higherCard.InternalValue)
								{
									canPlayHigher = true;
								}
							}
							this.Log("Kan je hoger zonder 2de pHigh te gebruiken? " + canPlayHigher);							
							if(canPlayHigher){
								this.Log("Speel 2de hoogste kaart van dat soort");
								return justBelowFromSecondHigh;
							}else{
								this.Log("Speel laagste kaart van dat soort");
								return Utils.GetLowestCardOfSuit(playerCards, cardColor.Suit);
							}
						} else {// Player doesn't have pHigh or second pHigh
							// The previous player is the one seated to the right. If that player's
							// card is not the current winner, an earlier card is leading, and the
							// hand ducks with its lowest card.
							IRegionObject lastCard = tableCards[tableCards.Count - 1];
							bool bSlag = lastCard.GetData().Id == winningCard.GetData().Id;
							this.Log("Is slag voor persoon rechts van jou? " + bSlag);
							if(!bSlag)
							{
								this.Log("Speel laagste kaart van dat soort");
								return Utils.GetLowestCardOfSuit(playerCards, cardColor.Suit);
							} else {
								this.Log("Speel hoogste kaart van dat soort");
								return Utils.GetHighestCardOfSuit(playerCards, cardColor.Suit);
							}
						}
					}
				}else {// Player doesn't have higher card of suit than uitkomer, or troef played
					this.Log("Speel laagste kaart van dat soort");
					return Utils.GetLowestCardOfSuit(playerCards, cardColor.Suit);
				}
			}else{
				//Has someone bought a card (other than trump)
				this.Log("Heeft iemand gekocht? " + bBuyedTrump);
				// When unable to follow and someone has already trumped, overtrumping is only
				// tried if the hand's highest trump beats the trump on the table. If it cannot,
				// the hand discards instead of wasting a lower trump.
				if(bBuyedTrump){
					//Has player higher trump card than buyed trump card
                    IRegionObject cardBought = Utils.GetHighestCardOfSuit(playerCards, ai.pTroef);
					ClassicCard boughtTroef = null;
					if(cardBought != null)
					{
						boughtTroef = (ClassicCard)cardBought.GetData();
					}
                    // A null cardBought means the hand has no trump left, so canBuy is false
                    // without reading boughtTroef.
                    bool canBuy = boughtTroef != null && boughtTroef.InternalValue > higherCard.InternalValue;
					this.Log("Kan je hoger kopen? " + canBuy);
					if(canBuy)
					{
						this.Log("Speel troefkaart net boven gekochte troefkaart");
						// play card just above
						return Utils.GetCardJustAboveCard(playerCards, higherCard);
					}
				}else{
					//Player has to play trump card
					int numTrump = Utils.CountCardsOfSuit(playerCards, ai.pTroef);
					this.Log("Heb je nog troef? " + (numTrump > 0));
					if(numTrump > 0){
						// play lowest trump card
						this.Log("Speel laagste troefkaart");
						return Utils.GetLowestCardOfSuit(playerCards, ai.pTroef);
					}
				}
				
				//Player has no trump or last pass
				int nbNotTrump = Utils.GetNumKindOfSuitsOfNoTrump(playerCards, ai);
				this.Log("Heb je nog maar 1 soort niet gelijk aan troef? " + (nbNotTrump == 1));
				if(nbNotTrump == 1){
					// play lowest not trump card
					this.Log("Speel laagste kaart van de enige soort dat je hebt");
					return Utils.GetLowestCardOfNotTrumpSuits(playerCards, ai);
				}
				
				List<SUIT> suitsInCards = Utils.GetSuitsInCards(playerCards, ai, false);
				// Suits with zero or negative estimated tricks are the cheapest discards, since
				// nothing is lost by shedding them.
				List<SUIT> zeroPotentialsCards = new List<SUIT>();
				foreach (SUIT suit_ in suitsInCards) {
					if(ai.pPotentieelSlag[suit_] <= 0)
					{
						zeroPotentialsCards.Add(suit_);
					}
				}
				
				
				this.Log("Heb je nog een soort zonder potentiële slag (en niet troef)? " + zeroPotentialsCards.Count);
				if(zeroPotentialsCards.Count > 0)
				{
					this.Log("Speel laagste kaart van dat soort");
					// When several suits qualify, one is chosen at random, so play is not
					// deterministic across runs.
					SUIT minusPSlag = zeroPotentialsCards[Random.Range(0, zeroPotentialsCards.Count)];
					return Utils.GetLowestCardOfSuit(playerCards, minusPSlag);
				}

				// Has player singleton of pHigh not in trump
				List<SUIT> singletonPHighSuits = new List<SUIT>();
				List<SUIT> singletonsSuits = new List<SUIT>();
				List<SUIT> multipleSuits = new List<SUIT>();
				List<SUIT> noPHighSuits = new List<SUIT>();

				foreach (SUIT suit_ in suitsInCards) {
					int suitCount = Utils.CountCardsOfSuit(playerCards, suit_);
					int pHigh_ = ai.pHigh[suit_];
					// This compares pHigh against Value here, while other checks use Rank and
					// InternalValue. The three are assumed to share the rank scale that pHigh
					// uses.
					int highestRank = ((ClassicCard)Utils.GetHighestCardOfSuit(playerCards, suit_).GetData()).Value;
					if(suitCount == 1){
						// elke singleton is groter dan 0 (mogelijke slag), dus is dit een singleton zonder pHigh
						if(pHigh_ == highestRank){
							singletonPHighSuits.Add(suit_);
						}
						singletonsSuits.Add(suit_);
					}else if(suitCount > 1) {
						multipleSuits.Add(suit_);
					}
					if(pHigh_ != highestRank)
					{
						noPHighSuits.Add(suit_);
					}
				}
				
				this.Log("Heb je een singleton dat pHigh is en niet troef? " + (singletonPHighSuits.Count > 0));
				// A pHigh singleton is kept while any longer suit exists, because discarding it
				// would give up a sure trick.
				if(singletonPHighSuits.Count > 0 && multipleSuits.Count > 0)// singleton kinda geen zin
				{
					// play lowest card from non pHigh singleton
					this.Log("Speel laagste kaart van soort dat niet singleton is met pHigh");
					SUIT multipleSuit = multipleSuits[Random.Range(0, multipleSuits.Count)];
					return Utils.GetLowestCardOfSuit(playerCards, multipleSuit);
				}
				
				
				this.Log("Heb je één of meer singletons niet in troef? " + (singletonsSuits.Count > 0));
				if(singletonsSuits.Count > 0){
					// play lowest card out of singletons
					this.Log("Speel singleton met laagste kaart");
					SUIT lowestSingleton = SUIT.NONE;
					// The large start value makes sure the first singleton always replaces
					// SUIT.NONE, so lowestSingleton is set whenever the list is non-empty.
					int lowestValue = 1000000;
					foreach (SUIT singletonSuit in singletonsSuits) {
						int internalValue = ((ClassicCard)Utils.GetLowestCardOfSuit(playerCards, singletonSuit).GetData()).InternalValue;
						if(internalValue < lowestValue)
						{
							lowestValue = internalValue;
							lowestSingleton = singletonSuit;
						}
					}
					return Utils.GetLowestCardOfSuit(playerCards, lowestSingleton);
				}
				
				// Has player suit with no pHigh?
				this.Log("Heb je soort zonder pHigh en niet in troef? " + (noPHighSuits.Count > 0));
				if(noPHighSuits.Count > 0)
				{
					this.Log("Speel laagste kaart van dat soort");
					SUIT noPHight = noPHighSuits[Random.Range(0, noPHighSuits.Count)];
					return Utils.GetLowestCardOfSuit(playerCards, noPHight);
				}
				
				
				// play lowest card of suit with most cards
				this.Log("Speel laagste kaart van soort met meeste kaarten");
				// This is the last resort: every suit holds its pHigh and none is a singleton, so
				// the longest suit is shortened.
				return Utils.GetLowestCardOfSuitsMax(playerCards, Utils.GetSuitsInCards(playerCards, ai, false));
			}
		}

		protected override IRegionObject GetComeOutCardForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
		{
            List<IRegionObject> playerCards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();

			int trumpInCards = Utils.CountCardsOfSuit(playerCards, ai.pTroef);
			// pNumTrumpsInPlay counts all trumps not yet played, including those in this hand.
			// Subtracting the hand's trumps leaves what the opponents may still hold.
			bool bTrumpInPlay = ai.pNumTrumpsInPlay - trumpInCards > 0; // Is er nog troef in spel dat niet in jou handen zit.
			this.Log("pNbTrump - troef in handen > 0? pNbTrump: " + ai.pNumTrumpsInPlay + ", troef in handen: " + trumpInCards + ", >0? " + bTrumpInPlay);
			if(bTrumpInPlay){// Zit er nog troef in spel dat niet in jou handen zit.
				Debug.Log(ai.pTroef);
				Debug.Log(ai.pHigh.Count);
				IRegionObject hpCard = Utils.GetCardOfSuitAndRank(playerCards, ai.pTroef, ai.pHigh[ai.pTroef]);
				this.Log("Bezit je pHigh in troef? " + (hpCard != null));
				if(hpCard == null){// Je bezit de troef pHigh niet
					this.Log("pVolgers>1 " + (ai.pVolgers > 1));
					// While more than one opponent can still follow trump, leading the highest
					// trump draws their trumps.
					if(ai.pVolgers > 1)
					{
						this.Log("Speel hoogste troef kaart");
						return Utils.GetHighestCardOfSuit(playerCards, ai.pTroef);
					}else {// Deze pHigh kan dus niet gewonnen worden, dus troef afspelen heeft geen zin.
						// Otherwise trump is only led when the estimated tricks plus tricks
						// already won reach the contract. A second check also counts every trump
						// in hand and needs strictly more than the contract.
						int pSlags = ai.pPotentieelSlag[ai.pTroef] + ai.pNumTricks;
						this.Log("pPotentieelslag + behaalde slagen >= pContract? " + (pSlags >= ai.pContract));
						if(pSlags >= ai.pContract){
							this.Log("Speel hoogste troef kaart");
							return Utils.GetHighestCardOfSuit(playerCards, ai.pTroef);
						}
						
						pSlags = ai.pPotentieelSlag[ai.pTroef] + trumpInCards + ai.pNumTricks;
						this.Log("pPotentieelslag + aantal troeven in handen + behaalde slagen > pContract ? " + (pSlags > ai.pContract));
						if(pSlags > ai.pContract)
						{
							this.Log("Speel hoogste troef kaart");
							return Utils.GetHighestCardOfSuit(playerCards, ai.pTroef);
						}
					}
				} else {
					this.Log("Speel hoogste troef kaart");
					return Utils.GetHighestCardOfSuit(playerCards, ai.pTroef);
				}
			}

			// Bezit je pHigh in kleur dat volgens jou het beste is om te ontpakken.
			this.Log("pToPlay <> null? " + (ai.pToPlay != SUIT.NONE));
			// pToPlay is the suit chosen earlier to establish, and it is set below when a second
			// pHigh gets played. If it is NONE, or the hand is void in it, the general lead logic
			// takes over.
			if(ai.pToPlay != SUIT.NONE){
				// Speel hoge kaart in de pToPlay, mits je kaarten dan niet verspeelt
				int nbSuit = Utils.CountCardsOfSuit(playerCards, ai.pToPlay);
				this.Log("Heb je nog kaarten in dat soort? " + (nbSuit > 0));
				if(nbSuit > 0){// Je hebt deze kleur nog
					bool playerHPHigh = Utils.HasPHigh(playerCards, ai.pToPlay, ai);
					this.Log("Heb je pHigh in dat soort? " + playerHPHigh);
					if(playerHPHigh){// Je bezit de pHigh kaart
						this.Log("Speel pHigh van dat soort");
						return Utils.GetHighestCardOfSuit(playerCards, ai.pToPlay);
					}

					IRegionObject spHighP = Utils.GetSecondPHigh(playerCards, ai.pToPlay, ai);
					bool playerHasSecondpHigh = !(spHighP == null);// Heeft speler tweede pHigh
					bool playerHasThirdpHigh = Utils.HasThirdPHigh(playerCards, ai.pToPlay, ai);// Heeft speler derde pHigh
					
					this.Log("Heb je 2de en 3de pHigh in dat soort? 2de: " + playerHasSecondpHigh + ", 3de: " + playerHasThirdpHigh);
					
					if(playerHasSecondpHigh){// Heeft speler tweede pHigh
						// Holding the second and third pHigh together, the third is led first so
						// the second can still take the trick later.
						if(playerHasThirdpHigh){// Heeft speler derde pHigh
							this.Log("Speel derde pHigh");
							return Utils.GetThirdPHigh(playerCards, ai.pToPlay, ai);
						}
					}
					
					// Play second pHigh
					if(playerHasSecondpHigh)
					{
						this.Log("Heb je meerdere kaarten van dat soort? " + (nbSuit > 1));
						// The card just below the second pHigh is led only when the suit has more
						// cards than that one.
						if(nbSuit > 1)// Bezit speler nog kaarten lager dan tweede pHigh
						{
							this.Log("Speel 2de hoogste kaart van dat soort");
							return Utils.GetCardJustBelowCard(playerCards, spHighP);
						}
					}
					
					// Anders, play hoogste
					this.Log("Speel hoogste kaart van dat soort");
					return Utils.GetHighestCardOfSuit(playerCards, ai.pToPlay);
				}
			}

			// Heeft speler nog pHigh niet in troef. Dus pHigh niet troef. Als de speler eerst tekent, dan is playHighs leeg
			List<IRegionObject> playHighs = Utils.GetpHighListWithoutTrump(playerCards, ai);
			this.Log("Heb je een pHigh niet in troef?" + (playHighs.Count > 0));
			List<SUIT> noTrumpsHP2 = new List<SUIT>();
			List<SUIT> singletonNotTroefs = new List<SUIT>();
			bool bHasTroef = Utils.HasTrumps(playerCards, ai);
			if(playHighs.Count > 0){
				List<SUIT> suits = Utils.GetSuitsInCards(playHighs, ai, false);
				
				// Has 1 or 2 cards in suit, play this one
				List<SUIT> singletons = new List<SUIT>();
				List<SUIT> noTrumpsHP4 = new List<SUIT>();
				
				foreach (SUIT s in suits) {
					// A pHigh is cashed at once when its suit's potential tricks, tricks already
					// won and trumps in hand together exceed the contract.
					int number = ai.pPotentieelSlag[s] + ai.pNumTricks + trumpInCards;
					this.Log("pPotentieelslag + behaalde slagen + aantal troeven in handen > pContract? " + (number > ai.pContract));
					if(number > ai.pContract){// Winst kan op pHigh behaald worden
						this.Log("Speel pHigh");
						return Utils.GetHighestCardOfSuit(playerCards, s);
					}

					int sameSuitCount = Utils.CountCardsOfSuit(playerCards, s);
					// Short suits of one or two cards are cashed early so their pHigh is not
					// stranded later.
					if(sameSuitCount == 1 || sameSuitCount == 2){
						singletons.Add(s);
					}
					bool hasPHigh = Utils.HasPHigh(playerCards, s, ai);
					if(sameSuitCount == 1 && ai.pTroef != s && !hasPHigh){
						singletonNotTroefs.Add(s);
					}
					if(hasPHigh && sameSuitCount >= 4)
					{
						noTrumpsHP4.Add(s);
					}
					if(hasPHigh && Utils.HasSecondPHigh(playerCards, s, ai))
					{
						noTrumpsHP2.Add(s);
					}
				}
				this.Log("pHigh = singleton OF doubleton? " + (singletons.Count > 0));
				if(singletons.Count > 0){
					this.Log("Speel pHigh");
					SUIT randomSuit = singletons[Random.Range(0, singletons.Count)];
					return Utils.GetHighestCardOfSuit(playerCards, randomSuit);
				}
				
				// Has player 2 pHigh in suit
				this.Log("Heb je 2 pHighs in een soort? " + (noTrumpsHP2.Count > 0));
				if(noTrumpsHP2.Count > 0)// Has player 2 pHigh in 1 suit
				{
					this.Log("Speel 2de pHigh van dat soort + pToPlay = gespeelde soort");
					SUIT secondPH = noTrumpsHP2[Random.Range(0, noTrumpsHP2.Count)];
					// Remembering this suit makes later leads continue the same suit through the
					// pToPlay branch.
					ai.pToPlay = secondPH;
					return Utils.GetSecondPHigh(playerCards, secondPH, ai);
				}
				
				// Heeft speler nog minstens een kaart te veel dan pHigh slagen?, spel bijvoorbeeld: sans (2de persoon)
				foreach (SUIT s in suits) {
					int number = ai.pPotentieelSlag[s] + ai.pNumTricks + trumpInCards;
					this.Log("pPotentieelslag + behaalde slagen + aantal troeven in handen = pContract? " + (number == ai.pContract));
					// At exactly the contract, a pHigh is cashed only from a suit of four or more
					// cards with pHigh, playing the longest one.
					if(number == ai.pContract)
					{
						this.Log("Heb je minstens 4 kaarten in een soort met pHigh? " + (noTrumpsHP4.Count > 0));
						if(noTrumpsHP4.Count > 0)
						{
							this.Log("Speel pHigh met soort met de meeste kaarten");
							return Utils.GetHighestCardOfSuitsMax(playerCards, noTrumpsHP4);
						}
					}
				}
				
				// Has player singleton and another not troef
				this.Log("Heb je een singleton in een soort niet gelijk aan troef en waar je geen pHigh hebt? " + (singletonNotTroefs.Count > 0));
				if(singletonNotTroefs.Count > 0){
					this.Log("Heb je nog troef? " + bHasTroef);
					// A void-making singleton only helps when a trump is left to ruff that suit
					// afterwards.
					if(bHasTroef)
					{
						this.Log("Speel singleton");
						SUIT singleton = singletonNotTroefs[Random.Range(0, singletonNotTroefs.Count)];
						return Utils.GetHighestCardOfSuit(playerCards, singleton);
					}
				}
				
				this.Log("Speel pHigh van soort met meeste kaarten");
				return Utils.GetHighestCardOfSuitsMax(playerCards, suits);
			} else {// Prefer not to uitkomen with doubleton or reuptake my pHigh in soort, when someone else plays that suit, overpass it

				List<SUIT> suitsCc = Utils.GetSuitsInCards(playerCards, ai, false);
				List<SUIT> doubletonsF = new List<SUIT>();
				List<SUIT> notPlaySuitsF = new List<SUIT>();
				// These lists are rebuilt, because in this branch they also include suits where
				// the hand does not hold pHigh.
				singletonNotTroefs = new List<SUIT>();
				noTrumpsHP2 = new List<SUIT>();

				foreach (SUIT suit_ in suitsCc) {
					int countInSuit = Utils.CountCardsOfSuit(playerCards, suit_);
					
					if(countInSuit == 1){
						singletonNotTroefs.Add(suit_);
					}else if(countInSuit == 2){
						doubletonsF.Add(suit_);
					}
					// Has player second pHigh in soort
					if(countInSuit > 3 && Utils.HasSecondPHigh(playerCards, suit_, ai))
					{
						noTrumpsHP2.Add(suit_);
					}

					// pNotPlay marks a suit to avoid. When it is NONE this list stays empty, and
					// the fallback below uses any suit.
					if(countInSuit > 0 && ai.pNotPlay != SUIT.NONE && ai.pNotPlay != suit_)
					{
						notPlaySuitsF.Add(suit_);
					}
				}
				
				this.Log("Heb je een singleton niet in troef en bezit je nog troef? #singletons: " + (singletonNotTroefs.Count > 0) + ", has trumps: " + bHasTroef);
				if(singletonNotTroefs.Count > 0 && bHasTroef){
					// Ask for troef, uitkomen met singleton + play highest singleton card,
					// 2do persoon die bijna doubleton uitkomt pakt de slag terug 
					this.Log("Speel singleton");
					SUIT singleton = singletonNotTroefs[Random.Range(0, singletonNotTroefs.Count)];
					return Utils.GetHighestCardOfSuit(playerCards, singleton);
				}

				this.Log("Heb je doubleton niet in troef en bezit je nog troef? #doubletons: " + (doubletonsF.Count > 0) + ", has trumps: " + bHasTroef);
				if(doubletonsF.Count > 0 && bHasTroef){
					// Ask for troef, uitkomen met doubleton + play laagste card
					//  - 2do persoon die bijna bijna doubleton uitkomt pakt de slag terug 
					//  - als je alweer moet uitkomen na klein slam spel zonder troef, dan zit je eigen volgende kaart in de slag (wel nadelen dat je de troef pHigh mist)
					this.Log("Speel laagste kaart van doubleton");
					SUIT doubleton = doubletonsF[Random.Range(0, doubletonsF.Count)];
					return Utils.GetLowestCardOfSuit(playerCards, doubleton);
				}
				
				
				// Has player second pHigh of suit, wait until luckily someone else plays that suit
				this.Log("Heb je een 2de pHigh niet in troef? " + (noTrumpsHP2.Count > 0));
				if(noTrumpsHP2.Count > 0)
				{
					this.Log("Heb je meer dan 3 soorten kaarten in dat soort? true");
					this.Log("Speel 2de hoogste kaart van dat soort");
					SUIT suitHP2 = noTrumpsHP2[Random.Range(0, noTrumpsHP2.Count)];
					IRegionObject pHigh = Utils.GetHighestCardOfSuit(playerCards, suitHP2);
					return Utils.GetCardJustBelowCard(playerCards, pHigh);
				}
				
				this.Log("Heb je nog kaarten in een soort dat niet troef is en niet pNotPlay? " + (notPlaySuitsF.Count > 0));
				if(notPlaySuitsF.Count > 0)
				{
					this.Log("Speel laagste kaart van soort dat niet troef en niet pNotPlay is met de meeste kaarten");
					return Utils.GetLowestCardOfSuitsMax(playerCards, notPlaySuitsF);
				}
				
				// Play highest card of suit
				this.Log("Heb je nog kaarten in soort dat niet troef is? " + (suitsCc.Count > 0));
				if(suitsCc.Count > 0)// Bezit je nog kaarten in soort dat niet troef is
				{
					this.Log("Speel hoogste kaart van dat soort");
					SUIT randomSuit = suitsCc[Random.Range(0, suitsCc.Count)];
					return Utils.GetHighestCardOfSuit(playerCards, randomSuit);
				}

				// Play higest trump
				this.Log("Speel hoogste troefkaart");
				// This is only reached when GetSuitsInCards finds no non-trump suit, so the hand
				// holds trumps alone.
				return Utils.GetHighestCardOfSuit(playerCards, ai.pTroef);
			}
		}
	}
}
