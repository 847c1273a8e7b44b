using UnityEngine;
using System;
using System.Collections.Generic;

using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Cobra.Game.Manager.Classic
{
    /// <summary>
    /// Card game manager for a classic deck, with sort orders for suits and ranks passed on through
    /// SetSortIndex.
    /// </summary>
    public class ClassicCardGameManager : CardGameManager
    {
        #region Attributes

        /// <summary>
        /// Allows you to define the sort order of the suits
        /// </summary>
        private List<SUIT> suitSortIndex = new List<SUIT>() { SUIT.SPADES, SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS };

        /// <summary>
        /// Allows you to define the sort order of the ranks
        /// </summary>
        private List<int> rankSortIndex = new List<int>() { 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };

        #endregion

        #region Constructor

        /// <summary>
        /// The deck and the game must both use ClassicCard so their cards are built with the same
        /// type.
        /// </summary>
        public ClassicCardGameManager()
        {
            // Define Card, Deck and Game type
            Type cardType = typeof(ClassicCard);

            deck = new DeckBase();
            deck.CardType = cardType;

            game = new CardGameBase();
            game.CardType = cardType;

            // Set the default values for the sort indizes
            SuitSortIndex = suitSortIndex;
            // The fields are assigned through the properties so the default orders also reach
            // SetSortIndex as strings.
            RankSortIndex = rankSortIndex;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Factory method to initialize a new ClassicCardGameManager
        /// </summary>
        /// <returns></returns>
        public static ClassicCardGameManager Init()
        {
            // The object survives scene loads, so the manager and its UID stay the same between
            // scenes.
            GameObject go = new GameObject("ClassicCardGameManager");
            DontDestroyOnLoad(go);

            ClassicCardGameManager manager = go.AddComponent<ClassicCardGameManager>();
            // Each manager gets a fresh GUID string, so no two instances share a UID.
            manager.UID = Guid.NewGuid().ToString();

            return manager;
        }

        #endregion

        #region Public Accessors

        /// <summary>
        /// Gets or sets a list that holds the sort index for the suits
        /// </summary>
        public List<SUIT> SuitSortIndex
        {
            get
            {
                return suitSortIndex;
            }

            set
            {
                suitSortIndex = value;
                // Suits are sent by name; the order of the list is the sort order, first entry
                // first.
                List<String> list = suitSortIndex.ConvertAll<String>(SuitHelper.NameFromSuit);
                SetSortIndex("suit", list);
            }
        }

        /// <summary>
        /// Gets or sets an int list that holds the sort index for the ranks
        /// </summary>
        public List<int> RankSortIndex
        {
            get
            {
                return rankSortIndex;
            }

            set
            {
                rankSortIndex = value;
                // Ranks are sent as numbers in text, so the default list becomes "13" down to "1",
                // highest rank first.
                List<string> list = rankSortIndex.ConvertAll<string>(i => i.ToString());
                SetSortIndex("rank", list);
            }
        }

        #endregion
    }
}
