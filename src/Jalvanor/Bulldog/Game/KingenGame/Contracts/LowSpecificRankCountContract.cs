/*
 * Penalises taking cards whose Rank is in a configured list: each such card in a player's discard
 * pile costs one point times the multiplier. Legality and bot play follow the hearts contract's
 * pattern, with membership in the rank list taking the place of the hearts suit. The one
 * difference is that the leader may play any card.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Core.Model;

using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.KingenGame.Contracts
{
  public class LowSpecificRankCountContract : LowTrickCountContract
  {
    /// <summary>
    /// Stored exactly as passed in, so the contract shares the caller's list instance. All three
    /// overrides test Rank membership against this list.
    /// </summary>
    protected List<int> _specificRanks;

    public LowSpecificRankCountContract(ClassicCardGameManager ccgManager, List<int> specificRanks, int pointMultiplier = 1)
      : base(ccgManager, pointMultiplier)
    {
      _specificRanks = specificRanks;
    }

    public override List<IRegionObject> GetValidCards(List<IRegionObject> cards, List<IRegionObject> tableCards)
    {
      if (tableCards.Count == 0)
      {
        return cards;
      }
      
      ClassicCard firstCard = (ClassicCard)tableCards[0].GetData();

      List<IRegionObject> cardsOfFirstSuit = new List<IRegionObject>();
      foreach (IRegionObject card in cards)
      {
        if (((ClassicCard)(card.GetData())).Suit == firstCard.Suit)
        {
          cardsOfFirstSuit.Add(card);
        }
      }
      
      // Void in the led suit: cards of a listed rank must be discarded if any are held, otherwise
      // the whole hand is legal. Every matching card remains a possible choice, rather than a
      // single forced card.
      if (cardsOfFirstSuit.Count == 0)
      {
        List<IRegionObject> specificRankCards = new List<IRegionObject>();
        foreach (IRegionObject card in cards)
        {
          ClassicCard classicCard = (ClassicCard)card.GetData();
          if (_specificRanks.Contains(classicCard.Rank) == true)
          {
            specificRankCards.Add(card);
          }
        }
        if (specificRankCards.Count == 0)
        {
          return cards;
        }

        return specificRankCards;
      }

      return cardsOfFirstSuit;
    }

    public override IRegionObject GetBestMove(List<IRegionObject> cards, List<IRegionObject> tableCards)
    {
      List<IRegionObject> validCards = GetValidCards(cards, tableCards);
      if (validCards.Count == 1)
      {
        return validCards[0];
      }

      // The play that ducks under the winner is tried only once some listed-rank card is on the
      // table; otherwise the highest legal card is played.
      bool isSpecificRankPlayed = false;
      foreach (IRegionObject card in tableCards)
      {
        ClassicCard classicCard = (ClassicCard)card.GetData();
        if (_specificRanks.Contains(classicCard.Rank) == true)
        {
          isSpecificRankPlayed = true;
          break;
        }
      }

      List<IRegionObject> highestCards = new List<IRegionObject>();
      if (isSpecificRankPlayed == true)
      {
        SUIT nextCardSuit = ((ClassicCard)validCards[0].GetData()).Suit;
        ClassicCard highestCardOnTableByNow = (ClassicCard)GetWinningCard(tableCards).GetData();

        if (nextCardSuit == highestCardOnTableByNow.Suit)
        {
          Debug.Log("Find lower card.");
          highestCards = ContractUtil.GetHighestValueCards(validCards, highestCardOnTableByNow.InternalValue);

          // Every legal card beats the winner here. The last player plays its highest card because
          // it takes the trick regardless, and the others play their lowest.
          if (highestCards.Count == 0)
          {
            if (tableCards.Count == (GameManager.Singleton.CurrentRoom.Players.Count - 1))
            {
              Debug.Log("Find highest card.");
              highestCards = ContractUtil.GetHighestValueCards(validCards);
            }
            else
            {
              Debug.Log("Find lowest card.");
              highestCards = ContractUtil.GetLowestValueCards(validCards);
            }
          }
        }
      }
      if (highestCards.Count == 0)
      {
        Debug.Log("Find highest card.");
        highestCards = ContractUtil.GetHighestValueCards(validCards);
      }

      int randomIndex = Random.Range(0, highestCards.Count);

      return highestCards[randomIndex];
    }

    public override int GetPoints(CobraPlayer player)
    {
      List<IRegionObject> discardedCards = _ccgManager.GetRegion(player, "discard-pile").GetRegionObjectList();

      int points = 0;
      foreach (IRegionObject card in discardedCards)
      {
        ClassicCard classicCard = (ClassicCard)card.GetData();
        // Contains is a yes/no test, so duplicate entries in the rank list never count a card
        // twice. Three matching cards in the pile with a multiplier of 1 give -3.
        if (_specificRanks.Contains(classicCard.Rank) == true)
        {
          --points;
        }
      }

      return points * _pointMultiplier;
    }
  }
}
