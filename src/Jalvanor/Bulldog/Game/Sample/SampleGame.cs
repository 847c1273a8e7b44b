/*
 * Runs a sample trick game on the classic card engine. Awake sets resource paths and the
 * game-state recorder, ApplyPreLayout fixes the suit and rank sort orders, and the deal moves
 * cards from the start region to every player's hand. After the deal, the master client activates
 * the next player to throw a card; a move request is accepted only from the active player onto the
 * table region. Each card entering the table is recorded as a throw-card node and adds its value
 * to its owner's points. On the master it also triggers HandleCardEnterTable, which after four
 * cards discards them and then either passes the turn or ends the round once every hand is empty.
 * AI and quick-play turns are played by a delayed coroutine that asks the AI container for a card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Sample
{
    public class SampleGame : ClassicGame
    {
        /// <summary>
        /// Created in Awake; the GameStateUtil property returns null if it is read before Awake has
        /// run.
        /// </summary>
        protected GameStateUtil gameStateUtil;
        /// <summary>
        /// Also created in Awake and used by AutoThrowCard to pick the card for an automatic throw.
        /// </summary>
        protected SampleAIContainer aiContainer;

        public SampleGame()
        {
        }

        public override GameStateUtil GameStateUtil
        {
            get { return gameStateUtil; }
        }

        public override IAIContainer AIContainer
        {
            get { return aiContainer; }
        }

        public override BaseGame.IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            // Builds a new generator on every read instead of caching one.
            get { return new BaseGame.ScoreScreenInfoGeneraterSortedNoTeams(true); }
        }

        /// <summary>
        /// Calls base.Awake first and then sets the paths, so they are assigned after whatever the
        /// base class does on wake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            gameDataPath = "GameConfig/Layout/sample";
            deckDataPath = "GameConfig/DeckData/sample_data";
            regionPrefabLocation = "CardGameEngine/Prefabs/Region";
            cardPrefabLocation = "CardGameEngine/Prefabs/ClassicCard";

            gameStateUtil = new GameStateUtil("sample", "1.0");
            // Records the first player in the current room as the one the game started with, so
            // the room must already hold at least one player.
            this.GameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

            aiContainer = new SampleAIContainer(this);
        }

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();

            // Sets the suit order used for sorting: hearts, clubs, diamonds, spades.
            CCGManager.SuitSortIndex = new List<SUIT>
            {
                SUIT.HEARTS,
                SUIT.CLUBS,
                SUIT.DIAMONDS,
                SUIT.SPADES
            };
            // Sets the rank order for sorting: 10, 1, 13, 12, 11, 9, 8, 7. Only these eight ranks
            // are listed.
            CCGManager.RankSortIndex = new List<int>()
            {
                10,
                1,
                13,
                12,
                11,
                9,
                8,
                7
            };
        }

        protected override void AssignPlayersToRegions()
        {
            // Rotates seats so the local player always gets layout slot 0. With 4 players and
            // myIndex 2, player i=2 gives (2+4-2)%4 = 0, i=3 gives 1, i=0 gives 2 and i=1 gives 3.
            // Adding Count before subtracting keeps the sum non-negative.
            int myIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);

            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int playerId = (i + GameManager.Singleton.CurrentRoom.Players.Count - myIndex) % GameManager.Singleton.CurrentRoom.Players.Count;

                // A layout slot can own several regions, and each of them is given the same room
                // player.
                foreach (IRegion region in cgManager.GetRegionsByPlayerId(playerId))
                {
                    region.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        protected override void AssignPlayersToAvatars()
        {
            int myIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);

            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                // Uses the same rotation as AssignPlayersToRegions, so each avatar slot matches
                // that player's regions.
                int playerId = (i + GameManager.Singleton.CurrentRoom.Players.Count - myIndex) % GameManager.Singleton.CurrentRoom.Players.Count;

                // Players whose rotated slot has no avatar are skipped.
                if (avatars.ContainsKey(playerId))
                {
                    avatars[playerId].SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        protected override void StartGame()
        {
            // Only shuffles the start region in full; the cards are dealt out in
            // StartDealingCards.
            cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        private List<IRegion> GetDealRegions()
        {
            List<IRegion> regions = new List<IRegion>();

            // Returns one hand region per room player, in the room's player order, and the deals
            // below use that order.
            foreach (CobraPlayer player in CGManager.Room.Players)
            {
                regions.Add(cgManager.GetRegion(player, REGION_NAME_HAND));
            }

            return regions;
        }

        protected override void StartDealingCards()
        {
            DebugConsole.Log("Start dealing cards");
            IRegion fromRegion = CGManager.GetRegion(startRegion);
            List<IRegion> toRegions = GetDealRegions();
            // Passes the same 2 and { 3, 1 } arguments as the instant deal in
            // CompleteDealIfNeeded.
            cgManager.Deal(fromRegion, 2, new int[] { 3, 1 }, toRegions.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        protected override void CompleteDealIfNeeded()
        {
            // Cards are returned to the deck before the instant deal so the start region holds
            // them again before it is dealt from.
            if (!dealIsFinished)
            {
                ReturnAllCardsToDeck();
                
                IRegion fromRegion = CGManager.GetRegion(startRegion);
                List<IRegion> toRegions = GetDealRegions();
                cgManager.InstantDeal(fromRegion, 2, new int[] { 3, 1 }, toRegions.ToArray());

                // Calls the deal-finished handler directly, so the follow-up steps in
                // HandleOnDealFinished run here as well.
                HandleOnDealFinished(fromRegion);
            }
        }

        /// <summary>
        /// After the base handling, stores player info in the game state. Only the master then
        /// activates the first thrower, so the turn is started once.
        /// </summary>
        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            base.HandleOnDealFinished(fromRegion);

            gameStateUtil.SetPlayerInfo(CGManager, true);

            if (cgManager.IsMaster)
            {
                CobraPlayer nextPlayer = CGManager.GetNextPlayer();
                cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, false);
            }
        }

        protected override void DetermineAIHandling()
        {
            // Only logs; no other step runs here.
            DebugConsole.Log("SampleGame::ActivateAIHandling()\nI'm master, taking over AI control!");
        }

        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            // Only the master drives AI turns, so the other clients return at once.
            if (!cgManager.IsMaster)
            {
                return;
            }

            // The allowed time goes through GetPlayerTime with an argument of 8 before it is used
            // as the throw delay.
            time = GetPlayerTime(player, time, 8);

            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    CountDownAutoChoose(player, AutoThrowCard(player, time));

                    break;
            }
        }

        private void CountDownAutoChoose(CobraPlayer p, IEnumerator routine)
        {
            // The automatic throw coroutine starts only for AI players or in quick play; a human
            // in any other play type throws by hand.
            if (p.IsAI() || GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
            {
                StartPlayerCoroutine(p, routine);
            }
        }

        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);

            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    break;
            }
        }

        protected override void GotActivated(CobraPlayer player, string action, float time)
        {
            base.GotActivated(player, action, time);

            // While this client is activated, the table region accepts dropped cards.
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
        }

        protected override void GotDeactivated()
        {
            base.GotDeactivated();

            // Switching the flag back off when deactivated stops drops on the table outside this
            // client's turn.
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
        }

        protected override void CalculateScores()
        {
            // Add last round points
            DebugConsole.Log("Scores are calculated during the game");

            // Turns each room player's last-round points into a string and hands the map to
            // GameEnded.
            Dictionary<CobraPlayer, string> lastRoundPoints = new Dictionary<CobraPlayer, string>();

            foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players)
            {
                lastRoundPoints.Add(p, GameManager.Singleton.PointManager.GetPointsLastRound(p).ToString());
            }

            this.GameStateUtil.GameEnded(lastRoundPoints);
        }

        protected override void CalculatePlayerWinnings()
        {
            // The local player counts as winning the current game when their last-round points are
            // above zero.
            if (GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.Me) > 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            // Offers the whole hand of the player; the region argument does not limit the choice.
            return CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
        }

        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            Debug.Log("Request card move\nplayer: " + player + "\ncard: " + card + "\nregion: " + region);

            // Both conditions must hold: a request from a player who is not active, or one aimed
            // at any other region, is refused.
            if (player == cgManager.ActivePlayer && region.GetData().Id == REGION_ID_TABLE)
            {
                return true;
            }

            return false;
        }

        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
        {
            base.HandleOnCardEnterRegion(region, obj);

            switch (region.GetData().Id)
            {
                case REGION_ID_TABLE:
                    // Update game state with throw card action
                    int numTricks = this.GameStateUtil.GetNumTricks();
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("card", this.GameStateUtil.CreateCardNode(obj));
                    // Files the throw under a trick node named by the current trick count, with
                    // the card node as data and the card's owner as actor.
                    this.GameStateUtil.AddDataToNode(this.GameStateUtil.AddNode("trick", numTricks.ToString(), "throw-card", obj.GetOwner()), data);


                    if (region.GetRegionObjectList().Count == 4)
                    {
                        // 4 cards have been played in the table region, meaning the trick is over
                        gameStateUtil.AddTrickNode(null);
                    }

                    // Only the master decides what follows a throw, so turns are passed from one
                    // place.
                    if (cgManager.IsMaster)
                    {
                        HandleCardEnterTable();
                    }

                    // Runs on every client, not just the master, and adds the card data's Value to
                    // its owner's points.
                    GameManager.Singleton.PointManager.AddPoints(obj.GetOwner(), obj.GetData().Value);

                    break;
            }
        }

        private IEnumerator AutoThrowCard(CobraPlayer player, float delay)
        {
            // Waits the computed delay, then asks the AI container for a card and plays it to the
            // table.
            yield return new WaitForSeconds(delay);

            IRegion reg = CGManager.GetRegion(REGION_ID_TABLE);
            IRegionObject card = aiContainer.GetCardToPlay(player, reg);
            PlayCardToRegion(card, reg);
        }

        /// <summary>
        /// Handles the game flow after each card reaches the table on the master: the fourth card
        /// closes the trick, any earlier card passes the turn on.
        /// </summary>
        private void HandleCardEnterTable()
        {
            if (!cgManager.IsMaster)
            {
                return;
            }

            List<IRegionObject> cards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

            if (cards.Count == 4)
            {
                // A copy: the table's own list loses each card as it moves, and may gain the next
                // player's card before the delay ends.
                StartCoroutine(Discard(new List<IRegionObject>(cards), "discard-pile-team-0"));

                // Check whether the player should pass the turn
                int numCards = 0;
                // Adds up the cards still held across all hands to tell whether another trick can
                // be played.
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    numCards += cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
                }

                // Cards left in any hand mean play continues with the next player; with none left,
                // the round-finished message is sent.
                if (numCards > 0)
                {
                    CobraPlayer nextPlayer = CGManager.GetNextPlayer();
                    cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
                else if (numCards == 0)
                {
                    // The round is finished
                    SendRoundFinishedMessage();
                }
            }
            else
            {
                // With fewer than four cards on the table, the trick continues and the next player
                // is activated.
                CobraPlayer nextPlayer = CGManager.GetNextPlayer();
                cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
            }
        }

        /// <summary>
        /// Waits 2 seconds, then cancels touches on held cards and stops all movement before moving
        /// each listed card to the named discard region.
        /// </summary>
        private IEnumerator Discard(List<IRegionObject> cardList, string toRegion)
        {
            yield return new WaitForSeconds(2);

            cgManager.CancelTouchOnHoldingCards();
            cgManager.StopAllMovement();
            IRegion reg = CGManager.GetRegion(toRegion);

            for (int i = 0; i < cardList.Count; i++)
            {
                cgManager.MoveCardToRegion(cardList[i], reg);
            }

            yield return null;
        }
    }
}
