/*
 * Base contract for taking few tricks. It decides which cards may follow the led suit, how a
 * simple bot picks a card, who wins the trick and leads next, and it scores by whole tricks in the
 * discard pile. Subclasses override GetValidCards, GetBestMove and GetPoints, and reuse
 * GetWinningCard, which compares InternalValue within the led suit. The player count and turn
 * order are read from GameManager.Singleton.CurrentRoom.Players on each call.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.KingenGame.Contracts
{
  public class LowTrickCountContract : IContract
  {
    protected ClassicCardGameManager _ccgManager;
    protected int _pointMultiplier;

    public LowTrickCountContract(ClassicCardGameManager ccgManager, int pointMultiplier = 1)
    {
      _ccgManager = ccgManager;
      _pointMultiplier = pointMultiplier;
    }

    /// <summary>
    /// Suit must be followed when possible: with cards on the table, only cards of the first table
    /// card's suit are allowed. A hand void in that suit may play anything, and so may the leader.
    /// </summary>
    public virtual List<IRegionObject> GetValidCards(List<IRegionObject> cards, List<IRegionObject> tableCards)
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
      if (cardsOfFirstSuit.Count == 0)
      {
        return cards;
      }

      return cardsOfFirstSuit;
    }

    /// <summary>
    /// The winning card is always of the led suit, so validCards[0] matches its suit exactly when
    /// the hand can follow. In that case it plays the highest card not above the winner, inclusive;
    /// when void, it sheds its highest card.
    /// </summary>
    public virtual IRegionObject GetBestMove(List<IRegionObject> cards, List<IRegionObject> tableCards)
    {
      List<IRegionObject> validCards = GetValidCards(cards, tableCards);
      List<IRegionObject> highestCards = new List<IRegionObject>();
      if (tableCards.Count > 0)
      {
        SUIT firstCardSuit = ((ClassicCard)validCards[0].GetData()).Suit;

        ClassicCard highestCardOnTableByNow = (ClassicCard)GetWinningCard(tableCards).GetData();
        if (firstCardSuit == highestCardOnTableByNow.Suit)
        {
          Debug.Log("Find lower card.");
          highestCards = ContractUtil.GetHighestValueCards(validCards, highestCardOnTableByNow.InternalValue);
        }
        else
        {
          Debug.Log("Find highest card.");
          highestCards = ContractUtil.GetHighestValueCards(validCards);
        }
      }

      // Reached when leading or when every legal card beats the winner. The last player to act
      // plays its highest card, since it takes the trick anyway; the others, including the leader,
      // play their lowest.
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

      int randomIndex = Random.Range(0, highestCards.Count);
      return highestCards[randomIndex];
    }

    public virtual bool IsRoundFinished(List<IRegionObject> tableCards)
    {
      return tableCards.Count == GameManager.Singleton.CurrentRoom.Players.Count;
    }

    public virtual CobraPlayer GetWinningPlayer(List<IRegionObject> tableCards)
    {
      return GetWinningCard(tableCards).GetOwner();
    }

    /// <summary>
    /// The first card leads. A later card takes over only if it has the same suit and a strictly
    /// higher InternalValue, so ties keep the earlier card and off-suit cards never win. An empty
    /// table yields null, which GetWinningPlayer would then dereference.
    /// </summary>
    public virtual IRegionObject GetWinningCard(List<IRegionObject> tableCards)
    {
      if (tableCards.Count == 0)
      {
        return null;
      }

      ClassicCard highestCard = null;
      IRegionObject result = null;
      foreach (IRegionObject card in tableCards)
      {
        ClassicCard classicCard = (ClassicCard)card.GetData();
        if (result == null)
        {
          highestCard = classicCard;
          result = card;
        }
        else if (highestCard.Suit == classicCard.Suit && highestCard.InternalValue < classicCard.InternalValue)
        {
          highestCard = classicCard;
          result = card;
        }
      }
      return result;
    }

    public virtual CobraPlayer GetNextPlayer(List<IRegionObject> tableCards)
    {
      if (tableCards.Count == 0)
      {
        Debug.Log("No table cards");
        return null;
      }

      // The turn passes to the player after the owner of the last played card, wrapping around;
      // with 4 players, index 3 becomes index 0.
      CobraPlayer lastPlayer = tableCards[tableCards.Count - 1].GetOwner();
      int lastPlayerIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(lastPlayer);
      lastPlayerIndex = (lastPlayerIndex + 1) % GameManager.Singleton.CurrentRoom.Players.Count;
      return GameManager.Singleton.CurrentRoom.Players[lastPlayerIndex];
    }

    /// <summary>
    /// Returns null to signal that play is over once Me's hand region is empty; otherwise the trick
    /// winner leads.
    /// </summary>
    public virtual CobraPlayer GetStartingPlayerForNextRound(List<IRegionObject> tableCards)
    {
      // No more cards!
      if (_ccgManager.GetRegion(_ccgManager.Me, "hand").GetRegionObjectList().Count == 0)
      {
        Debug.Log("No more cards!");
        return null;
      }
      return GetWinningPlayer(tableCards);
    }

    public virtual int GetPoints(CobraPlayer player)
    {
      int count = _ccgManager.GetRegion(player, "discard-pile").GetRegionObjectList().Count;

      if (count == 0)
      {
        return 0;
      }
      // Integer division counts complete groups of player-count cards. With 4 players and 14
      // discarded cards, this gives -3 times the multiplier.
      return -(count / GameManager.Singleton.CurrentRoom.Players.Count) * _pointMultiplier;
    }

    public virtual void UpdatePlayedCards(List<IRegionObject> tableCards)
    { }
  }
}
