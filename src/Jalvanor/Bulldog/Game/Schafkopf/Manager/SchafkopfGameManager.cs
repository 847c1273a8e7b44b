/*
 * Sets up a classic card game manager whose deck and game models both use ClassicCard as their
 * card type, and registers SchafkopfSort under the SCHAFKOPF_SORT key. InitSchafkopfGame creates a
 * GameObject that survives scene loads, attaches the manager, and sets the rank order to 1, 10,
 * 13, 12, 11, 9, 8, 7. It also gives the manager a new GUID string as its UID.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Schafkopf.Sort;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Schafkopf.Manager
{
	public class SchafkopfGameManager : ClassicCardGameManager
	{
		public static string SCHAFKOPFSORT = "SCHAFKOPF_SORT";
		public SUIT trump;
		public SCHAFKOPFGAMETYPE gametype;

        public SchafkopfGameManager()
        {
			Type cardtype = typeof(ClassicCard);
			deck = new JalvaNor.Cobra.Game.Model.DeckBase();
			deck.CardType = cardtype;
			game = new JalvaNor.Cobra.Game.Model.CardGameBase();
			game.CardType = cardtype;

			AddSort(SCHAFKOPFSORT,typeof(SchafkopfSort));

        }

        public static SchafkopfGameManager InitSchafkopfGame()
        {
            
			GameObject go = new GameObject("SchafkopfCardGameManager");       
            UnityEngine.Object.DontDestroyOnLoad(go);  
            SchafkopfGameManager cgmanager = go.AddComponent<SchafkopfGameManager>();
			cgmanager.RankSortIndex = new List<int>() { 1, 10, 13, 12, 11, 9, 8, 7 };
			cgmanager.UID = Guid.NewGuid().ToString();
			return cgmanager;
        } 

    }
}
