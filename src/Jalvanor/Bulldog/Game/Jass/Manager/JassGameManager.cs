/*
 * Creates the Jass card-game manager as a Unity component that survives scene loads, and keeps one
 * rank ordering for each of the trump, obenabe and undenufe modes. The constructor gives both the
 * deck and the game JassCard as their card type, sets a default rank order and registers the Jass
 * sort under a static key. getCardFromDeck then searches that deck.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Jass.Manager
{
	public class JassGameManager : ClassicCardGameManager
	{
		public static string JASSSORT = "JASS_SORT";
		
		public SUIT trump;
		public TRUMPMODE trumpMode;
		
		private List<int> _trumpRankSortIndex;
		private List<int> _obenabeRankSortIndex;
		private List<int> _undenufeRankSortIndex;
		
		/// <summary>
		/// Factory method. The new GameObject is kept across scene loads, and the manager gets a
		/// fresh GUID string as its UID, so each call yields a separate manager.
		/// </summary>
		public static JassGameManager InitJassGame()
		{
			GameObject managerGameObject = new GameObject("JassGameManager");
			GameObject.DontDestroyOnLoad(managerGameObject);
			JassGameManager manager = managerGameObject.AddComponent<JassGameManager>();
			manager.UID = System.Guid.NewGuid().ToString();
			return manager;
		}
		
		public JassGameManager() : base()
		{
			// Initialize the rank sort indices for the different trump modes
			_trumpRankSortIndex = new List<int>() { 11, 9, 1, 13, 12, 10, 8, 7, 6 };
			// The obenabe list is the undenufe list reversed. RankSortIndex below starts with the
			// same values as the obenabe list.
			_obenabeRankSortIndex = new List<int>() { 1, 13, 12, 11, 10, 9, 8, 7, 6 };
			_undenufeRankSortIndex = new List<int>() { 6, 7, 8, 9, 10, 11, 12, 13, 1 };
			
			System.Type cardType = typeof(JassCard);
			
			this.deck = new DeckBase();
			this.deck.CardType = cardType;
			
			this.game = new CardGameBase();
			this.game.CardType = cardType;
			
			this.RankSortIndex = new List<int>{ 1, 13, 12, 11, 10, 9, 8, 7, 6 };
			
			this.AddSort(JassGameManager.JASSSORT, typeof(JalvaNor.Bulldog.Game.Jass.Sort.JassSort));
		}
		
		/// <summary>
		/// Builds a probe card that has only its suit and rank properties set, then asks the deck
		/// for a card equal to it. The result is null when the deck returns nothing, or returns
		/// something that is not a JassCard.
		/// </summary>
		public JassCard getCardFromDeck(SUIT suit, int rank)
		{
			JassCard searchCard = new JassCard();
			searchCard.SetProperty("suit", SuitHelper.NameFromSuit(suit));
			searchCard.SetProperty("rank", rank.ToString());
			return this.deck.GetEqualCard(searchCard) as JassCard;
		}
		
		public List<int> TrumpRankSortIndex {
			get { return _trumpRankSortIndex; }
			set { _trumpRankSortIndex = value; } 
		}
		
		public List<int> ObenabeRankSortIndex {
			get { return _obenabeRankSortIndex; }
			set { _obenabeRankSortIndex = value; } 
		}
		
		public List<int> UndenufeRankSortIndex {
			get { return _undenufeRankSortIndex; }
			set { _undenufeRankSortIndex = value; } 
		}
	}
}
