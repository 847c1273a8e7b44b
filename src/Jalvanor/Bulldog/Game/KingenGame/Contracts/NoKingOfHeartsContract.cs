/*
 * Only the hearts card of rank 13 costs points in this contract, and its holder must discard it
 * when void in the led suit. Two instance flags carry state between calls. _isKingOfHeartsPlayed
 * is set by GetBestMove or IsRoundFinished and read by GetStartingPlayerForNextRound, so
 * IsRoundFinished must see the full table first. _shouldGetLowCard switches the bot from shedding
 * high cards to ducking the winner.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Core.Model;

using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

using UnityEngine;

namespace JalvaNor.Bulldog.Game.KingenGame.Contracts
{
	public class NoKingOfHeartsContract : LowTrickCountContract
  {
    protected bool _isKingOfHeartsPlayed;
    /// <summary>
    /// Assigned only while false, so once true it stays true for this instance.
    /// </summary>
    protected bool _shouldGetLowCard;

    public NoKingOfHeartsContract(ClassicCardGameManager ccgManager, int pointMultiplier = 1)
      : base(ccgManager, pointMultiplier)
    { }

    public override List<IRegionObject> GetValidCards(List<IRegionObject> cards, List<IRegionObject> tableCards)
    {
      // When leading, hearts are avoided unless the hand holds only hearts.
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

        // If the rank-13 hearts card is held, the result is that card alone, so GetBestMove plays
        // it at once; otherwise any hearts card is legal.
        IRegionObject exceptKingOfHearts = null;
        foreach (IRegionObject card in heartsCards)
        {
          ClassicCard tempCard = (ClassicCard)card.GetData();
          if (tempCard.Rank == 13)
          {
            exceptKingOfHearts = card;
          }
        }

        if (exceptKingOfHearts == null)
        {
          return heartsCards;
        }

        List<IRegionObject> heartsWithoutKingOfHearts = new List<IRegionObject>();
        heartsWithoutKingOfHearts.Add(exceptKingOfHearts);
        return heartsWithoutKingOfHearts;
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

      foreach (IRegionObject card in tableCards)
      {
        ClassicCard classicCard = (ClassicCard)card.GetData();
        if (classicCard.Suit == SUIT.HEARTS && classicCard.Rank == 13)
        {
          _isKingOfHeartsPlayed = true;
          break;
        }
      }

      if (_shouldGetLowCard == false)
      {
        _shouldGetLowCard = _isKingOfHeartsPlayed;

        if (_shouldGetLowCard == false)
        {
          // Random.Range(0, 10) yields 0 to 9. With 6 cards in hand, 3 - r < 0 holds for r from 4
          // to 9, a 6 in 10 chance per call. With 20 or more cards in hand, it never triggers.
          _shouldGetLowCard = (cards.Count / 2) - Random.Range(0, 10) < 0;
        }
      }

      List<IRegionObject> filterdCards = new List<IRegionObject>();
      // When ducking, validCards[0] shares the winner's suit only if the hand can follow the led
      // suit. It then plays the highest card not above the winner; failing that, it plays its
      // highest card when last to act and its lowest otherwise.
      if (_shouldGetLowCard == true && tableCards.Count > 0)
      {
        SUIT firstCardSuit = ((ClassicCard)validCards[0].GetData()).Suit;
        ClassicCard highestCardOnTableByNow = (ClassicCard)GetWinningCard(tableCards).GetData();

        if (firstCardSuit == highestCardOnTableByNow.Suit)
        {
          Debug.Log("Find lower card.");
          filterdCards = ContractUtil.GetHighestValueCards(validCards, highestCardOnTableByNow.InternalValue);

          if (filterdCards.Count == 0)
          {
            if (tableCards.Count == (GameManager.Singleton.CurrentRoom.Players.Count - 1))
            {
              Debug.Log("Find highest card.");
              filterdCards = ContractUtil.GetHighestValueCards(validCards);
            }
            else
            {
              Debug.Log("Find lowest card.");
              filterdCards = ContractUtil.GetLowestValueCards(validCards);
            }
          }
        }
      }
      // When not ducking, when leading, or when off-suit, the highest legal card is played.
      if (filterdCards.Count == 0)
      {
        Debug.Log("Find highest card.");
        filterdCards = ContractUtil.GetHighestValueCards(validCards);
      }

      int randomIndex = Random.Range(0, filterdCards.Count);
      return filterdCards[randomIndex];
    }

    /// <summary>
    /// Besides reporting a full table, records whether the rank-13 hearts card is in the trick;
    /// GetStartingPlayerForNextRound later reads that flag.
    /// </summary>
    public override bool IsRoundFinished(List<IRegionObject> tableCards)
    {
      if (tableCards.Count == GameManager.Singleton.CurrentRoom.Players.Count)
      {
        foreach (IRegionObject card in tableCards)
        {
          ClassicCard classicCard = (ClassicCard)card.GetData();
          if (classicCard.Suit == SUIT.HEARTS && classicCard.Rank == 13)
          {
            _isKingOfHeartsPlayed = true;
            break;
          }
        }

        return true;
      }
      return false;
    }

    public override CobraPlayer GetStartingPlayerForNextRound(List<IRegionObject> tableCards)
    {
      // A null result stops further tricks. The base check for an empty hand is not applied in
      // this override.
      if (_isKingOfHeartsPlayed == true)
      {
        DebugConsole.Log("King of hearts is played!");
        return null;
      }
      return GetWinningPlayer(tableCards);
    }

    public override int GetPoints(CobraPlayer player)
    {
      List<IRegionObject> discardedCards = _ccgManager.GetRegion(player, "discard-pile").GetRegionObjectList();

      int points = 0;
      foreach (IRegionObject card in discardedCards)
      {
        ClassicCard classicCard = (ClassicCard)card.GetData();
        // The loop stops at the first match, so a player scores either 0 or minus the multiplier.
        if (classicCard.Rank == 13 && classicCard.Suit == SUIT.HEARTS)
        {
          --points;
          break;
        }
      }

      return points * _pointMultiplier;
    }
  }
}
