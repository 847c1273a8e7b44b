/*
 * Sets up the Belote game manager so that both the deck and the game produce BeloteCard instances,
 * and registers BeloteSort under BELOTESORT. InitBeloteGame adds the manager as a component on a
 * GameObject kept across scene loads, then assigns the non-trump rank order and a new UID.
 * BeloteSort reads the public trump field to choose which rank order applies.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;

using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Bulldog.Game.Belote.Model;
using JalvaNor.Bulldog.Game.Belote.Sort;

namespace JalvaNor.Bulldog.Game.Belote.Manager
{
	public class BeloteGameManager : ClassicCardGameManager
	{
		public static string BELOTESORT = "BELOTE_SORT";

		public SUIT trump;

		/// <summary>
		/// BeloteSort orders trump cards by their position in this list, so the jack (11) sorts
		/// before the nine (9).
		/// </summary>
		private List<int> _trumpRankSortIndex = new List<int>(){11,9,1,10,13,12,8,7};
		

		public BeloteGameManager()
		{
			Type cardType = typeof(BeloteCard);
			
			deck = new DeckBase();
			deck.CardType = cardType;
			
			game = new CardGameBase();
			game.CardType = cardType;

			AddSort(BELOTESORT, typeof(BeloteSort));
		}
		
		public static BeloteGameManager InitBeloteGame()
		{
			GameObject gameManager = new GameObject("BeloteCardGameManager");
			DontDestroyOnLoad(gameManager);

			BeloteGameManager manager = gameManager.AddComponent<BeloteGameManager>();

			// Rank order for non-trump suits: the ace (1) first and the seven last.
			manager.RankSortIndex = new List<int> (
				new int[]{1, 10, 13, 12, 11, 9, 8, 7} 
			);

			manager.UID = System.Guid.NewGuid().ToString();
			
			return manager;
		}

		public List<int> TrumpRankSortIndex
		{
			get{ return _trumpRankSortIndex; }

			set{ _trumpRankSortIndex = value; }
		}
	}
}
