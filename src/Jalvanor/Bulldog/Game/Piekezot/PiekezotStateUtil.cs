/*
 * Records this game's events as JSON nodes on top of GameStateUtil. Each action builds a node with
 * the inherited CreateNode, attaches player and card data, and passes the finished node to
 * AddNode; cards are always converted through CreateCardNode. Startup events carry the
 * "game-startup" label. Turn events carry the turn number read from
 * GameManager.Singleton.PointManager, so the turn recorded is whichever one is current when the
 * method runs. SetPlayerInfo adds a won or lost entry for each player after the base player
 * record, but only once a Dealer is stored in the game data.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.Game.Piekezot
{
    public class PiekezotStateUtil : GameStateUtil
    {
        #region Construct

        public PiekezotStateUtil()
            : base("zwartepieten", "1.0")
        {
        }

        #endregion Construct

        #region Actions

        public void DiscardFirstCards(CobraPlayer player, List<IRegionObject> cards)
        {
            // A null or empty list writes no node at all, so callers can pass a selection without
            // checking it first.
            if (cards != null && cards.Count > 0)
            {
                JSONObject node = this.CreateNode("game-startup", null, "discard-first-cards", player);

                // The card list is a bare JSONObject filled with Add, one card node per card in
                // list order, and it is attached under "card-list".
                JSONObject cardList = new JSONObject();

                foreach (IRegionObject card in cards)
                {
                    cardList.Add(this.CreateCardNode(card));
                }

                node.AddField("card-list", cardList);

                this.AddNode(node);
            }
        }

        public void DiscardCards(CobraPlayer player, List<IRegionObject> cards)
        {
            if (cards != null && cards.Count > 0)
            {
                // Unlike DiscardFirstCards, this node is tagged "turn" with the current turn
                // number as text.
                JSONObject node = this.CreateNode("turn", GameManager.Singleton.PointManager.CurrentTurn.ToString(), "discard-cards", player);

                JSONObject cardList = new JSONObject();

                foreach (IRegionObject card in cards)
                {
                    cardList.Add(this.CreateCardNode(card));
                }

                node.AddField("card-list", cardList);

                this.AddNode(node);
            }
        }

        public void PickCard(CobraPlayer player, CobraPlayer fromPlayer, IRegionObject card)
        {
            JSONObject node = this.CreateNode("turn", GameManager.Singleton.PointManager.CurrentTurn + string.Empty, "pick-card", player);

            // The source player gets a user key when it has a User and an AI id when IsAI is true;
            // a player that matches both gets both fields.
            if (fromPlayer.User != null)
            {
                node.AddField("from-user-key", fromPlayer.User.Key);
            }

            if (fromPlayer.IsAI())
            {
                node.AddField("from-user-ai", fromPlayer.Id());
            }

            node.AddField("card", this.CreateCardNode(card));

            this.AddNode(node);
        }

        public override void SetPlayerInfo(CardGameManager ccgManager, bool addCardList)
        {
            base.SetPlayerInfo(ccgManager, addCardList);

            // Ranks are written only when a Dealer entry exists. Every room player gets a node
            // with whatever identifiers it has.
            if (GameManager.Singleton.GameData.ContainsKey("Dealer"))
            {
                JSONObject rankNode = this.CreateNode("game-startup", "rank", null, null);

                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    JSONObject node = new JSONObject();

                    if (player.User != null)
                    {
                        node.AddField("user-key", player.User.Key);
                    }

                    if (player.IsAI())
                    {
                        node.AddField("ai", player.Id());
                    }

                    // The player equal to the stored Dealer is marked "lost" and every other
                    // player "won", so exactly one loser is recorded when the dealer is in the
                    // room.
                    if (player != GameManager.Singleton.GameData["Dealer"])
                    {
                        node.AddField("rank", "won");
                    }
                    else
                    {
                        node.AddField("rank", "lost");
                    }

                    rankNode.Add(node);
                }

                this.AddNode(rankNode);
            }
        }

        #endregion Actions

        #region Set data

        public void AddOldMaidCard(IRegionObject card)
        {
            // This is a startup node with no player attached; it holds just the one card.
            JSONObject node = this.CreateNode("game-startup", "old-maid-card", "set-old-maid-card", null);
            node.AddField("card", this.CreateCardNode(card));

            this.AddNode(node);
        }

        #endregion Set data
    }
}
