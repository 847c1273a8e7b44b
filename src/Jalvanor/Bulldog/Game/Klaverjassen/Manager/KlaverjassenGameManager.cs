/*
 * Sets up the Klaverjassen game manager. The constructor gives the deck and the game the card type
 * KlaverjassenCard and registers KlaverjassenSort under KLAVERJASSENSORT. InitKlaverjassenGame
 * builds a Unity object that carries the manager, with its non-trump rank order and a fresh UID.
 * The trump field and both rank orders are later read by KlaverjassenSort and KlaverjassenUtil.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.Klaverjassen.Model;
using JalvaNor.Bulldog.Game.Klaverjassen.Screens;
using JalvaNor.Bulldog.Game.Klaverjassen.Sort;

namespace JalvaNor.Bulldog.Game.Klaverjassen.Manager
{
    public class KlaverjassenGameManager : ClassicCardGameManager
    {
        /** Constant SORT representing a sorting mode. */
        public static string KLAVERJASSENSORT = "KLAVERJASSEN_SORT";

        /// <summary>
        /// Rank order for cards of the trump suit. KlaverjassenSort puts a rank with a lower
        /// position first, so this order differs from the non-trump order set in
        /// InitKlaverjassenGame.
        /// </summary>
        private List<int> _trumpRankSortIndex = new List<int> { 11, 9, 1, 10, 13, 12, 8, 7 };

        public SUIT trump;

        public List<int> TrumpRankSortIndex
        {
            get { return _trumpRankSortIndex; }
            set { _trumpRankSortIndex = value; }
        }

        public KlaverjassenGameManager()
        {
            System.Type CardType = typeof(KlaverjassenCard);

            deck = new DeckBase();
            deck.CardType = CardType;

            game = new CardGameBase();
            game.CardType = CardType;

            AddSort(KLAVERJASSENSORT, typeof(KlaverjassenSort));
        }

        public static KlaverjassenGameManager InitKlaverjassenGame()
        {
            GameObject gameObject = new GameObject("KlaverjassenCardGameManager");
            // Keeps the manager object alive when scenes are loaded.
            GameObject.DontDestroyOnLoad(gameObject);
            KlaverjassenGameManager gameManager = gameObject.AddComponent<KlaverjassenGameManager>();
            gameManager.RankSortIndex = new List<int> { 1, 10, 13, 12, 11, 9, 8, 7 };
            gameManager.UID = Guid.NewGuid().ToString();
            return gameManager;
        }
    }
}
