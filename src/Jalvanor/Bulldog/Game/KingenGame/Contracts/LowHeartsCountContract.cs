/*
 * Scores a contract by hearts taken: each hearts card in a player's discard pile costs one point
 * times the multiplier. GetValidCards keeps the leader off hearts while other suits remain, and
 * makes a hand that is void in the led suit discard a hearts card. GetBestMove starts from those
 * legal cards and reuses the base logic for ducking under the winner only when hearts are already
 * on the table.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Core.Model;

using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.KingenGame.Contracts
{
  public class LowHeartsCountContract : LowTrickCountContract
  {
    public LowHeartsCountContract(ClassicCardGameManager ccgManager, int pointMultiplier = 1)
      : base(ccgManager, pointMultiplier)
    { }

    public override List<IRegionObject> GetValidCards(List<IRegionObject> cards, List<IRegionObject> tableCards)
    {
      // When leading, hearts are excluded unless the hand holds nothing else, in which case the
      // full hand is returned.
      if (tableCards.Count == 0)
      {
        List<IRegionObject> exceptHeartsCards = new List<IRegionObject>();
        foreach (IRegionObject card in cards)
        {
          if (((ClassicCard)(card.GetData())).Suit != SUIT.HEARTS)
          {
            exceptHeartsCards.Add(card);
          }
        }
        
        if (exceptHeartsCards.Count == 0)
        {
          return cards;
        }
        return exceptHeartsCards;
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
      // Void in the led suit: a hearts card must be discarded if one is held; with no hearts, any
      // card is allowed.
      if (cardsOfFirstSuit.Count == 0)
      {
        List<IRegionObject> heartsCards = new List<IRegionObject>();
        foreach (IRegionObject card in cards)
        {
          if (((ClassicCard)(card.GetData())).Suit == SUIT.HEARTS)
          {
            heartsCards.Add(card);
          }
        }

        if (heartsCards.Count == 0)
        {
          return cards;
        }

        ClassicCard lowestHeartsCard = null;
        IRegionObject regionObject = null;
        // Keeps the hearts card with the greatest InternalValue, taking the first one seen among
        // ties; for values 2, 9, 5 it returns the 9. The result is a single-card list, so
        // GetBestMove plays it without further choice.
        foreach (IRegionObject card in heartsCards)
        {
          ClassicCard tempCard = (ClassicCard)card.GetData();
          if (regionObject == null)
          {
            lowestHeartsCard = tempCard;
            regionObject = card;
          }
          else
          {
            if (lowestHeartsCard.InternalValue < tempCard.InternalValue)
            {
              lowestHeartsCard = tempCard;
              regionObject = card;
            }
          }
        }
        List<IRegionObject> lowestHearts = new List<IRegionObject>();
        lowestHearts.Add(regionObject);
        return lowestHearts;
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

      bool isHeartsPlayed = false;
      foreach (IRegionObject card in tableCards)
      {
        ClassicCard classicCard = (ClassicCard)card.GetData();
        if (classicCard.Suit == SUIT.HEARTS)
        {
          isHeartsPlayed = true;
          break;
        }
      }

      List<IRegionObject> highestCards = new List<IRegionObject>();
      // With hearts on the table, validCards[0] shares the winner's suit only when the hand can
      // follow the led suit. In that case it plays the highest card not above the winner. If every
      // legal card is higher, the last player plays its highest card, since it takes the trick
      // anyway, and the others play their lowest.
      if (isHeartsPlayed == true)
      {
        SUIT nextCardSuit = ((ClassicCard)validCards[0].GetData()).Suit;
        ClassicCard highestCardOnTableByNow = (ClassicCard)GetWinningCard(tableCards).GetData();
        
        if (nextCardSuit == highestCardOnTableByNow.Suit)
        {
          Debug.Log("Find lower card.");
          highestCards = ContractUtil.GetHighestValueCards(validCards, highestCardOnTableByNow.InternalValue);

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
      // With no hearts at stake, when off-suit, or when leading with an empty table, the highest
      // legal card is played.
      if (highestCards.Count == 0)
      {
        Debug.Log("Find highest card.");
        highestCards = ContractUtil.GetHighestValueCards(validCards);
      }

      // Unity's integer Random.Range excludes the upper bound, so this picks uniformly among the
      // tied candidates.
      int randomIndex = Random.Range(0, highestCards.Count);

      return highestCards[randomIndex];
    }

    public override int GetPoints(CobraPlayer player)
    {
      List<IRegionObject> discardedCards = _ccgManager.GetRegion(player, "discard-pile").GetRegionObjectList();

      int points = 0;
      foreach (IRegionObject card in discardedCards)
      {
        if (((ClassicCard)(card.GetData())).Suit == SUIT.HEARTS)
        {
          --points;
        }
      }

      // Example: five hearts in the pile with a multiplier of 2 gives -10, and a pile with no
      // hearts gives 0.
      return points * _pointMultiplier;
    }
  }
}
