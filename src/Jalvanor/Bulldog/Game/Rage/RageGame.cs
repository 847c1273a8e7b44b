/*
 * Runs a trick-taking card game on top of ClassicGame. Each deal gives every player numOfTricks
 * cards, reveals a trump from the deck, collects one bid per player and then plays tricks until
 * the hands are empty. Decisions travel as room messages: a client sends a request command, the
 * master client checks it and broadcasts the matching confirm command, and each client applies it
 * in its handler. The master also picks the dealer, activates players in turn and drives AI or
 * quick-play moves through coroutines. The playerBids map and the face-up trumpCard are shared by
 * bidding, trick resolution, labels and scoring. At round end the dealer and trick count are
 * stored in GameManager.GameData so the next StartGame can continue from them.
 */
using JalvaNor.Bulldog;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.AI;
using Jalvanor.Thylacine.Commons.Util;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Rage
{
    public class RageGame : ClassicGame
    {
        /// <summary>
        /// Keys into GameManager.Singleton.GameData. PrepareGameData writes them and StartGame
        /// reads them back to continue the dealer rotation and shrink the hand size between deals.
        /// </summary>
        private const string keyPrevDealer = "prevDealer";
        private const string keyPrevNumOfTricks = "prevNumOfTricks";

        /// <summary>
        /// Property names on card data. keySuit is also the payload field that carries the chosen
        /// suit in the suit commands.
        /// </summary>
        public const string keySuit = "suit";
        public const string keyRank = "rank";
        public const string keyPoints = "value";

        /// <summary>
        /// Suit identifiers. Their order here matches the sort order registered in ApplyPreLayout,
        /// so sorted hands show colour suits 0 to 5 first and then the special suits.
        /// </summary>
        public const string suitColor0 = "0";
        public const string suitColor1 = "1";
        public const string suitColor2 = "2";
        public const string suitColor3 = "3";
        public const string suitColor4 = "4";
        public const string suitColor5 = "5";
        public const string suitWild = "wild";
        public const string suitBonus = "bonus";
        public const string suitMad = "mad";
        public const string suitChange = "change";
        public const string suitOut = "out";

        #region actions & commands
        /// <summary>
        /// Action names passed to ActivatePlayer. They select which screen
        /// HandleOnPlayerActivatedWithAction shows and which automatic routine ActivateAIHandling
        /// starts.
        /// </summary>
        private const string PLAYER_ACTION_CHOOSE_TRICKS = "choose_tricks";
        private const string PLAYER_ACTION_CHOOSE_SUIT = "choose_suit";
        
        /// <summary>
        /// Each request command goes from the acting client to the master. The master validates it
        /// and answers with the plain command, which every client applies.
        /// </summary>
        private const string CMD_REQUEST_CHOOSE_TRICKS = "requestChooseTricks";
        private const string CMD_CHOOSE_TRICKS = "chooseTricks";
        private const string CMD_REQUEST_CHOOSE_SUIT = "requistChooseSuit";
        private const string CMD_CHOOSE_SUIT = "chooseSuit";

        #endregion

        #region tricks and trump related

        /// <summary>
        /// Waits in seconds that ChangeTrump uses around hiding the trump, revealing a card and
        /// moving the deck back.
        /// </summary>
        private const float TRUMP_HIDE_DELAY = 1f;
        private const float TRUMP_SHOW_DELAY = 1f;
        private const float TRUMP_DECK_MOVEOUT_DELAY = 1f;

        /// <summary>
        /// Ranks minRank through maxRank inclusive make up the sixteen entries of the rank sort
        /// index.
        /// </summary>
        public const int minRank = 0;
        public const int maxRank = 15;

        /// <summary>
        /// Starting hand size and upper bound for a bid. StartGame lowers numOfTricks from here by
        /// one per deal.
        /// </summary>
        public const int maxTricks = 10;

        /// <summary>
        /// Added in CalculateScores when the tricks taken equal the bid. A correct bid of zero gets
        /// the smaller bonus.
        /// </summary>
        public const int correctBidBonus = 10;
        public const int correctBidBonusZero = 5;

        [SerializeField]
        private RageBidScreen bidScreen;

        [SerializeField]
        private RageTrumpBoard trumpBoard;

        /// <summary>
        /// The deck card currently face up as trump, or null while none is shown. Trump reads its
        /// suit.
        /// </summary>
        private IRegionObject trumpCard;

        /// <summary>
        /// Cards dealt to each hand in this deal, and also the largest bid HandleRequestBidTricks
        /// accepts.
        /// </summary>
        private int numOfTricks = maxTricks;

        // mapping playerId to Bid amount
        private Dictionary<int, int> playerBids = new Dictionary<int, int>();

        /// <summary>
        /// Records deal, throw and trick nodes, plus the end-of-game results.
        /// </summary>
        private GameStateUtil gameStateUtil;
        private RageAIContainer aiContainer;
        #endregion

        public override GameStateUtil GameStateUtil
        {
            get
            {
                return gameStateUtil;
            }
        }

        public override IAIContainer AIContainer
        {
            get
            {
                return aiContainer;
            }
        }

        /// <summary>
        /// A new generator is created on each read.
        /// </summary>
        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                return new ScoreScreenInfoGeneraterSortedNoTeams(true);
            }
        }

        public int NumOfTricks
        {
            get { return numOfTricks; }
        }

        /// <summary>
        /// One card per player makes a full trick, so HandleCardEnterTablePart2 resolves the trick
        /// once the table holds this many cards.
        /// </summary>
        public int TrickCardCount
        {
            get
            {
                return CGManager.Room.Players.Count;
            }
        }

        /// <summary>
        /// Empty string when no trump card is face up, for instance after an out card hid the trump
        /// without choosing a new one.
        /// </summary>
        public string Trump
        {
            get
            {
                string trump = string.Empty;
                if (trumpCard != null)
                {
                    trump = RageUtil.Suit(trumpCard.GetData());
                }
                return trump;
            }
        }

        /// <summary>
        /// Sum of the bids made so far. Players who have not bid add nothing.
        /// </summary>
        public int BidTotal
        {
            get
            {
                int total = 0;
                foreach (int bid in playerBids.Values)
                {
                    total += bid;
                }
                return total;
            }
        }

        public bool PlayerMadeBid(CobraPlayer player)
        {
            return playerBids.ContainsKey(player.Id());
        }

        /// <returns>
        /// Player bid or -1 if player has no player bid saved.
        /// </returns>
        public int GetPlayerBid(CobraPlayer player)
        {
            // A missing bid is reported as -1. No trick count can equal that, so CalculateScores
            // gives no correct-bid bonus to a player who never bid.
            int bid = 0;
            if (playerBids.TryGetValue(player.Id(), out bid))
            {
                return bid;
            }
            return -1;
        }

        public int GetPlayerTricks(CobraPlayer player)
        {
            // Tricks are counted from the won cards in the player's discard pile. With 4 players
            // and 8 discarded cards this gives 8 / 4 = 2, and integer division drops any partial
            // trick.
            List<IRegionObject> discardCards = CGManager.GetRegion(player, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
            return discardCards.Count / TrickCardCount;
        }

        protected override void Awake()
        {
            base.Awake();
            // Resource paths for this game's layout, deck data and card prefab.
            gameDataPath = "GameConfig/Layout/rage";
            deckDataPath = "GameConfig/DeckData/rage_data";
            cardPrefabLocation = "CardGameEngine/Prefabs/DebugCard";

            gameStateUtil = new GameStateUtil("rage", "1.0");
            // Starts the game-state record with the room's first player.
            GameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

            aiContainer = new RageAIContainer(this);
        }

        /// <summary>
        /// Registers sort orders before layout: suits in the order of the suit constants, and ranks
        /// minRank to maxRank inclusive (0 to 15). It then hides the bid screen until a bid or suit
        /// action shows it.
        /// </summary>
        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();
            //sort
            CGManager.SetSortIndex(keySuit, new List<string>() { suitColor0, suitColor1, suitColor2, suitColor3, suitColor4, suitColor5, suitWild, suitBonus, suitMad, suitChange, suitOut });
            List<int> rankIndexList = new List<int>(maxRank);
            for (int i = minRank; i <= maxRank; i++)
            {
                rankIndexList.Add(i);
            }

            CCGManager.RankSortIndex = rankIndexList;
            bidScreen.gameObject.SetActive(false);
        }

        protected override void AssignPlayersToRegions()
        {  
            // Each room player at index idx is mapped to region slot (idx + count - myIndex) %
            // count, so the local player lands in slot 0. With 4 players and the local player at
            // index 2, player 2 goes to slot 0, player 3 to slot 1, player 0 to slot 2 and player
            // 1 to slot 3. Adding playerCount before the modulo keeps the value non-negative.
            int positionIndex = CGManager.Room.Players.IndexOf(CGManager.Me);

            // Shift the players array index so that index 0 is always the
            // local player, then set all the others accordingly.
            var playerCount = CGManager.Room.Players.Count;

            for (var idx = 0; idx < playerCount; idx++)
            {
                var shiftedIndex = (idx + playerCount - positionIndex) % playerCount;

                foreach (var r in CGManager.GetRegionsByPlayerId(shiftedIndex))
                {
                    r.SetPlayer(CGManager.Room.Players[idx]);
                }
            } 
        }

        protected override void AssignPlayersToAvatars()
        {
            // Uses the same seat rotation as AssignPlayersToRegions. Slots with no avatar entry
            // are skipped.
            int positionIndex = CGManager.Room.Players.IndexOf(CGManager.Me);

            // Shift the players array index so that index 0 is always the
            // local player, then set all the others accordingly.
            var playerCount = CGManager.Room.Players.Count;

            for (var idx = 0; idx < playerCount; idx++)
            {
                var shiftedIndex = (idx + playerCount - positionIndex) % playerCount;

                if (avatars.ContainsKey(shiftedIndex))
                {
                    avatars[shiftedIndex].SetPlayer(CGManager.Room.Players[idx]);
                }
            }
        }

        // master does not receive this callback because master gets it when sending the message
        protected override void HandleOnAllClientsAreReady(Dictionary<CobraPlayer, string> competitions)
        {
            // Non-master clients start their game here, since the master does not get this
            // callback.
            base.HandleOnAllClientsAreReady(competitions);
            if (!CGManager.IsMaster)
            {
                StartGame();
            }
        }


        protected override void StartGame()
        {
            // Find the dealer of the previous game and continue with the next player
            var singleton = GameManager.Singleton;
            // An entry under the current theme key is taken as the sign that earlier values exist.
            // Only then are the stored dealer and trick count read.
            var isNotOurFirstRageDeal = singleton.GameData.ContainsKey(singleton.CurrentGame.Theme.Key);
         
            CobraPlayer prevDealer = null;

            if (isNotOurFirstRageDeal)
            {
                object temp;
                if (GameManager.Singleton.GameData.TryGetValue(keyPrevDealer, out temp))
                {
                    prevDealer = temp as CobraPlayer;
                }

                if (GameManager.Singleton.GameData.TryGetValue(keyPrevNumOfTricks, out temp))
                {
                    // Each deal shrinks the hand by one: a stored 10 gives 9 cards. A stored 1
                    // gives 0, which the check below resets to maxTricks, so the cycle restarts at
                    // 10.
                    numOfTricks = (int)temp - 1;

                    // Fail Safe
                    if (numOfTricks <= 0)
                    {
                        numOfTricks = maxTricks;
                    }
                }
            }
            
            // Only the master picks the dealer, as the player after the previous dealer, and
            // shuffles the start region.
            if (CGManager.IsMaster)
            {
                CGManager.Dealer = CGManager.GetNextPlayer(prevDealer);
                CGManager.ShuffleCards(startRegion);
            }
        }

        protected override void StartDealingCards()
        {
            DebugConsole.Log("Start dealing cards");
            var staple = CGManager.GetRegion(startRegion);
            // Hand regions are taken in the deal order for the current dealer. Each receives
            // numOfTricks cards from the start pile, with the shown delays between regions and
            // between cards.
            var dealRegions = CGManager.GetDealRegions(CGManager.Dealer, REGION_NAME_HAND);

            // do the deal
            CGManager.Deal(staple,
                          numOfTricks,
                          new int[] { 1 },
                          dealRegions.ToArray(),
                          DELAY_BETWEEN_EACH_DEALT_REGION,
                          DELAY_BETWEEN_EACH_DEALT_CARD);
        }

        protected override void CompleteDealIfNeeded()
        {
            // Runs when a room message arrives before the animated deal has finished. Cards go
            // back to the deck and are dealt again the same way without animation, and the finish
            // handler runs so bidding can begin.
            if (!dealIsFinished)
            {
                DebugConsole.Log("Completing Deal");
                ReturnAllCardsToDeck();
                var staple = CGManager.GetRegion(startRegion);
                var dealRegions = CGManager.GetDealRegions(CGManager.Dealer, REGION_NAME_HAND);
                CGManager.InstantDeal(staple, numOfTricks, new int[] { 1 }, dealRegions.ToArray());

                HandleOnDealFinished(staple);
            }
        }

        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            // After dealing, the local hand is sorted by suit then rank and player info is stored,
            // before bids are reset and the trump is revealed.
            base.HandleOnDealFinished(fromRegion);

            // auto sort hand card region
            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");

            gameStateUtil.SetPlayerInfo(CGManager, true);

            // Bids from the previous deal must be cleared, or PlayerMadeBid would report players
            // as having bid and play would skip straight to throwing.
            playerBids.Clear();
            
            // Bidding starts only after the trump reveal finishes. The master then activates the
            // player after the dealer to choose tricks.
            StartCoroutine(ChangeTrump(true, () =>
            {
                if (CGManager.IsMaster)
                {
                    var nextPlayer = CGManager.GetNextPlayer(CGManager.Dealer);
                    CGManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_CHOOSE_TRICKS, DEFAULT_ACTION_TIME, true);
                    
                }
            }));
           
        }

        protected override void DetermineAIHandling()
        {
            // ai only handled by master client
            if (!CGManager.IsMaster)
            {
                return;
            }

            DebugConsole.Log("DetermineAIHandling :: I'm master, taking over AI control! activePlayer:" + CGManager.ActivePlayer);

            var table = CGManager.GetRegion(REGION_ID_TABLE);
            // Bidding is over once the map holds one bid per room player. Until then, if the
            // active player has bid, the next player is activated; if not, the AI bids for them.
            var allPlayersBidded = playerBids != null && playerBids.Keys.Count == CGManager.Room.Players.Count;

            if (CGManager.ActivePlayer == null)
            {
                return;
            }

            // The active avatar's remaining time becomes the delay before an automatic move.
            float currentTime = GetAvatar(CGManager.ActivePlayer).GetRemainingTime();

            if (!allPlayersBidded)
            {
                // check if active player has chosen tricks
                if (PlayerMadeBid(CGManager.ActivePlayer))
                {
                    // if so, the next player must be activated to continue
                    var nextPlayer = CGManager.GetNextPlayer();
                    // When the next player already holds a bid, bidding has come back round, so
                    // that player throws a card instead of bidding.
                    var nextAction = PLAYER_ACTION_CHOOSE_TRICKS;
                    if (PlayerMadeBid(nextPlayer))
                    {
                        nextAction = PLAYER_ACTION_THROW_CARD;
                    }
                    DebugConsole.Log("The active player did choose the amount of tricks, so activate the next player with " + nextAction);
                    CGManager.ActivatePlayer(nextPlayer, nextAction, DEFAULT_ACTION_TIME, true);
                }
                else
                {
                    DebugConsole.Log("The active player didn't choose the amount of tricks yet so I'm doing it for it.");
                    ActivateAIHandling(CGManager.ActivePlayer, PLAYER_ACTION_CHOOSE_TRICKS, currentTime);
                }
            }
            else
            {
                // During play, a card from the active player already on the table means the throw
                // happened, and only the table handling remains.
                if (RageUtil.HasCardInRegion(table, CGManager.ActivePlayer))
                {
                    DebugConsole.Log("The active player has thrown a card, so handling cards on table.");

                    HandleCardEnterTable(table);
                }
                else
                {
                    DebugConsole.Log("The active player didn't throw a card yet so I'm doing it for it.");
                    ActivateAIHandling(CGManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, currentTime);
                }
            }
        }

        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            // only the master client should handle AI
            if (!CGManager.IsMaster)
            {
                return;
            }

            // GetPlayerTime adjusts the delay for this player. The action then selects which Auto
            // coroutine runs after that delay.
            time = GetPlayerTime(player, time);
            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    CountDownAutoChoose(player, AutoThrowCard(player, time));
                    break;
                case PLAYER_ACTION_CHOOSE_TRICKS:
                    CountDownAutoChoose(player,AutoChooseTricks(player, time));
                    break;
                case PLAYER_ACTION_CHOOSE_SUIT:
                    CountDownAutoChoose(player,AutoChooseSuit(player, time));
                    break;
            }
        }
        /// <summary>
        /// Starts the automatic move only for AI players or in quick play. For other human players
        /// the routine is created but never started, so they must act themselves.
        /// </summary>
        private void CountDownAutoChoose(CobraPlayer p, IEnumerator routine)
        {
            if (p.IsAI() || GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
            {
                StartPlayerCoroutine(p, routine);
            }
        }


        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);

            // The player who must act sees the bid or suit picker, and everyone else sees a
            // waiting screen for that choice. Throwing a card needs no screen.
            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    break;
                case PLAYER_ACTION_CHOOSE_TRICKS:
                    if (player.IsMe())
                    {
                        bidScreen.ShowChooseTricks(this.numOfTricks);
                    }
                    else
                    {
                        bidScreen.ShowTricksBeingChosen();
                    }
                    break;
                case PLAYER_ACTION_CHOOSE_SUIT:
                    if (player.IsMe())
                    {
                        bidScreen.ShowChooseSuit();
                    }
                    else
                    {
                        bidScreen.ShowSuitBeingChosen();
                    }
                    break;
            } 

        }

        protected override void GotActivated(CobraPlayer player, string action, float time)
        {
            base.GotActivated(player, action, time);
            // Only a throw action makes hand cards selectable, and EnableCards limits this to
            // legal cards.
            if (action == PLAYER_ACTION_THROW_CARD)
            {
                this.EnableCards(true);
            }
        }

        protected override void GotDeactivated()
        {
            base.GotDeactivated();
            this.EnableCards(false);
        }

        /// <summary>
        /// Both public choices only send a request. Nothing is recorded until the master's confirm
        /// message comes back.
        /// </summary>
        public void ChooseTricks(CobraPlayer player, int tricks)
        {
            SendRequestBidTricks(player, tricks);
        }

        public void ChooseSuit(CobraPlayer player, string suit)
        {
            SendRequestChooseSuit(player, suit);
        }

        protected override void HandleOnPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            base.HandleOnPlayerReplaced(services, room, newPlayer, oldPlayer);
            // A replacement player inherits the replaced player's bid, so bid checks, BidTotal and
            // scoring still count it.
            int bid = 0;
            if (playerBids.TryGetValue(oldPlayer.Id(), out bid))
            {
                playerBids.Remove(oldPlayer.Id());
                playerBids.Add(newPlayer.Id(), bid);
            }
        }

        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, player, data);
            if (data.ContainsKey(COMMAND))
            {
                // Any pending animated deal is completed first, so commands act on fully dealt
                // hands.
                CompleteDealIfNeeded();
                
                switch (data.GetString(COMMAND))
                {
                    case CMD_REQUEST_CHOOSE_TRICKS:
                        var player1 = GetPlayerRefFromCobraObject(data, "player");
                        var tricks = data.GetInt("tricks");
                        HandleRequestBidTricks(player1, tricks);
                        break;

                    case CMD_CHOOSE_TRICKS:
                        var player2 = GetPlayerRefFromCobraObject(data, "player");
                        var tricks2 = data.GetInt("tricks");
                        HandleBidTricks(player2, tricks2);
                        break;

                    case CMD_REQUEST_CHOOSE_SUIT:
                        var player3 = GetPlayerRefFromCobraObject(data, "player");
                        var suit3 = data.GetString(keySuit);
                        HandleRequestChooseSuit(player3, suit3);
                        break;

                    case CMD_CHOOSE_SUIT:
                        var player4 = GetPlayerRefFromCobraObject(data, "player");
                        var suit4 = data.GetString(keySuit);
                        HandleChooseSuit(player4, suit4);
                        break;
                }
            }
        }

        private void SendRequestBidTricks(CobraPlayer player, int tricks)
        {
            CobraObject payload = new CobraObject();
            payload.Put(COMMAND, CMD_REQUEST_CHOOSE_TRICKS);
            payload.Put("player", player.ToCobraObject());
            payload.Put("tricks", tricks);

            CGManager.SendRoomMessage(payload, true);
        }
        
        private void HandleRequestBidTricks(CobraPlayer player, int tricks)
        {
            // ignore if i'm not master
            if (!CGManager.IsMaster)
            {
                return;
            }

            // A bid is accepted only from the active player, once per deal, and within 0 to
            // numOfTricks; with 7 cards dealt, bids 0 through 7 pass. Other requests are logged
            // and dropped.
            if (CGManager.ActivePlayer == player && !this.PlayerMadeBid(player) && tricks >= 0 && tricks <= numOfTricks)
            {   
                CobraObject payload = new CobraObject();
                payload.Put(COMMAND, CMD_CHOOSE_TRICKS);
                payload.Put("player", player.ToCobraObject());
                payload.Put("tricks", tricks);

                CGManager.SendRoomMessage(payload, true);
            }
            else
            {
                DebugConsole.Log("invalid request: bid tricks");
            }
        }

        private void HandleBidTricks(CobraPlayer player, int tricks)
        {
            // Runs on every client: it closes the bid screens, stores the bid and shows it on the
            // player's avatar label. Only the master moves the turn on.
            bidScreen.RemoveScreens();

            playerBids[player.Id()] = tricks;
            this.GetAvatar(player).avatarView.ShowLabel = true;
            SetLabelTricks(player, tricks);

            // only do actions for the master
            if (CGManager.IsMaster)
            {
                // Bidding goes round starting from the player after the dealer. Once the next
                // player already holds a bid, bidding has come back round and that player throws
                // the first card.
                var nextPlayer = CGManager.GetNextPlayer();
                var nextAction = PLAYER_ACTION_CHOOSE_TRICKS;
                if (PlayerMadeBid(nextPlayer))
                {
                    nextAction = PLAYER_ACTION_THROW_CARD;
                }
                CGManager.ActivatePlayer(nextPlayer, nextAction, DEFAULT_ACTION_TIME, true);
            }
        }

        private void SendRequestChooseSuit(CobraPlayer player, string suit)
        {
            CobraObject payload = new CobraObject();
            payload.Put(COMMAND, CMD_REQUEST_CHOOSE_SUIT);
            payload.Put("player", player.ToCobraObject());
            payload.Put(keySuit, suit);

            CGManager.SendRoomMessage(payload, true);
        }

        private void HandleRequestChooseSuit(CobraPlayer player, string suit)
        {
            // ignore if i'm not master
            if (!CGManager.IsMaster)
            {
                return;
            }

            // A suit choice is accepted only from the active player whose card is the last one on
            // the table.
            var tableRegion = CGManager.GetRegion(REGION_ID_TABLE);
            var lastCard = tableRegion.GetRegionObjectList().Last();
            
            if (CGManager.ActivePlayer == player && lastCard.GetOwner() == player)
            {
                CobraObject payload = new CobraObject();
                payload.Put(COMMAND, CMD_CHOOSE_SUIT);
                payload.Put("player", player.ToCobraObject());
                payload.Put(keySuit, suit);

                CGManager.SendRoomMessage(payload, true);
            }
            else
            {
                DebugConsole.Log("invalid request: bid tricks");
            }
        }

        private void HandleChooseSuit(CobraPlayer player, string suit)
        {
            // Runs on every client once the master confirms the suit.
            bidScreen.RemoveScreens();

            // The top table card gets rank 16, one above maxRank, and its suit property is
            // overwritten with the chosen suit.
            int rank = 16;
            var table = CGManager.GetRegion(REGION_ID_TABLE);

            IRegionObject lastCard = table.GetRegionObjectList().Last();
            lastCard.GetData().SetProperty(keyRank, rank.ToString());
            lastCard.GetData().SetProperty(keySuit, suit);

            // request quick chat
            var suitKey = RageUtil.SuitKey(suit);
            // Announces the chosen suit to the room as a personal quick-chat message carrying the
            // suit's key.
            MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE, "game.rage.chosensuit", new string[] { suitKey });


            // Table handling runs again with the card's new suit property, which then resolves the
            // trick or passes the turn.
            HandleCardEnterTable(table);
        }

        /// <summary>
        /// Reveals or hides the trump, pausing between steps for animation. The deck is moved to
        /// the centre, any current trump is turned face down and put back at the bottom of the deck
        /// list, and with chooseNew the last card of the deck is turned up. Drawing repeats until
        /// RageUtil.IsTrumpValid accepts the suit, and each rejected card is hidden first. With
        /// chooseNew false the trump is only hidden, leaving Trump empty. The deck then returns to
        /// its old place, the trump board is updated and onComplete runs.
        /// </summary>
        private IEnumerator ChangeTrump(bool chooseNew, System.Action onComplete)
        {
            DebugConsole.Log("Changing trump, choosing new tump = " + chooseNew);
            var deck = CGManager.GetRegion(REGION_ID_DECK);
            var oriPos = deck.Position;
            // Keeps the deck's z value and moves x and y to 0. The original position saved above
            // is restored at the end.
            deck.Position = new Vector3(0, 0, oriPos.z);
            deck.SortAndLayout();

            yield return new WaitForSeconds(TRUMP_HIDE_DELAY);

            do
            {
                // hide any currenct trump
                if (trumpCard != null)
                {
                    trumpCard.FaceDown();
                    // Moving the old trump to index 0 takes it out of the last slot, so the next
                    // draw from the end of the list picks a different card.
                    deck.GetRegionObjectList().Remove(trumpCard);
                    deck.GetRegionObjectList().Insert(0, trumpCard);
                    deck.SortAndLayout();
                    trumpCard = null;

                    yield return new WaitForSeconds(TRUMP_SHOW_DELAY);
                }

                //choose new trump if needed
                if (chooseNew)
                {
                    trumpCard = deck.GetRegionObjectList().LastOrDefault();
                    trumpCard.FaceUp();
                    DebugConsole.Log("new trump = " + trumpCard.GetData().Id + ", valid trump: " + RageUtil.IsTrumpValid(Trump));
                    yield return new WaitForSeconds(TRUMP_SHOW_DELAY);
                }
            } while (chooseNew && !RageUtil.IsTrumpValid(Trump));

            yield return new WaitForSeconds(TRUMP_DECK_MOVEOUT_DELAY);
            deck.Position = oriPos;
            deck.SortAndLayout();
            trumpBoard.SetTrump(Trump);

            if (onComplete != null)
            {
                onComplete();
            }
        }

        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            // we can always play a card from our hand
            List<IRegionObject> handCards = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            
            // With no suit card led yet, the whole hand is playable. If the hand holds the led
            // suit, those cards plus any wild cards are playable. If it holds none, the whole hand
            // is playable.
            IRegionObject firstCard = RageUtil.GetFirstSuitCard(region.GetRegionObjectList());

            if (firstCard == null)
            {
                return handCards;
            }

            List<IRegionObject> suitCards = RageUtil.GetCardsOfSuit(handCards, RageUtil.Suit(firstCard.GetData()));

            var canFollow = suitCards.Count > 0;

            if (canFollow)
            {
                List<IRegionObject> wildCards = RageUtil.GetCardsOfSuit(handCards, suitWild);
                suitCards.AddRange(wildCards);
                return suitCards;
            }

            return handCards;
        }

        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
        {
            base.HandleOnCardEnterRegion(region, obj);

            switch (region.GetData().Id)
            {
                case REGION_ID_TABLE:

                    // Each throw is stored as a throw-card node under the current trick number,
                    // with the card's data and owner, before the table is handled.
                    var trick = this.GameStateUtil.GetNumTricks();

                    var gs = this.GameStateUtil;

                    var cardNode = gs.CreateCardNode(obj);

                    var tricks = new Dictionary<string, object>();
                    tricks.Add("card", cardNode);
                   
                    var p = this.gameStateUtil.AddNode("trick", trick.ToString(),"throw-card", obj.GetOwner());

                    this.gameStateUtil.AddDataToNode(p, tricks);


                    HandleCardEnterTable(region);
                    break;
                default:
                    break;
            }
        }

        private IEnumerator AutoThrowCard(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            var reg = CGManager.GetRegion(REGION_ID_TABLE);
            var card = aiContainer.GetCardToPlay(player, reg);
            PlayCardToRegion(card, reg);
        }

        private IEnumerator AutoChooseTricks(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            int tricks = aiContainer.GetBid(player);
            ChooseTricks(player, tricks);
        }

        private IEnumerator AutoChooseSuit(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            string suit = aiContainer.GetSuit(player);
            ChooseSuit(player, suit);
        }

        private void HandleCardEnterTable(IRegion table)
        {
            // Avatars are disabled while the thrown card is resolved.
            DisableAllAvatars();

            List<IRegionObject> cardList = table.GetRegionObjectList();
            IRegionObject lastCard = cardList.Last();

            var lastCardSuit = RageUtil.Suit(lastCard.GetData());

            // if the last card is a wild card, the player has to chose a suit
            if (RageUtil.EqualSuits(lastCardSuit, suitWild))
            {
                // For a wild card, the master decides how the suit gets set. If CanFollow finds a
                // suit the owner must follow, it is requested at once on the owner's behalf; with
                // no such suit, the owner is activated to pick one.
                if (CGManager.IsMaster)
                {
                    var owner = lastCard.GetOwner();
                    var hand = CGManager.GetRegion(owner, REGION_NAME_HAND).GetRegionObjectList();
                    var suitToFollow = RageUtil.CanFollow(hand, cardList);

                    // if player does not have a follow suit, he can chose any suit he wants
                    if (string.IsNullOrEmpty(suitToFollow))
                    {
                        CGManager.ActivatePlayer(owner, PLAYER_ACTION_CHOOSE_SUIT, DEFAULT_ACTION_TIME, true);
                    }
                    else
                    {
                        SendRequestChooseSuit(owner, suitToFollow);
                    }
                }
            }

            // if the player has thrown out or requested a change, we first have to  reveal a new trump
            else if (RageUtil.EqualSuits(lastCardSuit, suitOut)
                     || RageUtil.EqualSuits(lastCardSuit, suitChange))
            {
                // An out card hides the trump without drawing a new one, and a change card hides
                // it and reveals a new one. In both cases the trick continues after the animation.
                var toChange = RageUtil.EqualSuits(lastCardSuit, suitChange);
                StartCoroutine(ChangeTrump(toChange, () =>
                {
                    HandleCardEnterTablePart2(table);
                }));
            }

            else
            {
                // Ordinary cards go straight on to trick resolution.
                HandleCardEnterTablePart2(table);
            }

        }

        private void HandleCardEnterTablePart2(IRegion table)
        {
            List<IRegionObject> cardList = table.GetRegionObjectList();
            IRegionObject lastCard = cardList.Last();

            // inform ai that a card has been played
            aiContainer.CardThrownByPlayer(lastCard, lastCard.GetOwner(), table);

            // if we got the last card of this trick, discard trick and set winning player active
            if (cardList.Count >= TrickCardCount)
            {
                // The winner of a full trick is decided from the table cards and the current
                // trump, which may have changed or been cleared during this trick.
                IRegionObject winningCard = RageUtil.GetWinningCard(cardList, Trump);
                CobraPlayer winningPlayer = winningCard.GetOwner();
                gameStateUtil.AddTrickNode(winningPlayer);

                // The won cards are not yet in the discard pile here, so one is added to the count
                // shown. A player with 2 tricks in their pile is shown 3.
                var playerTricks = GetPlayerTricks(winningPlayer);
                playerTricks++;
                UpdateTrickLabel(winningPlayer, playerTricks);

                // Only the master moves the cards and activates the winner, who then leads the
                // next trick.
                if (CGManager.IsMaster)
                {
                    StartCoroutine(DiscardCardsAndActivatePlayer(cardList, winningPlayer));
                }
            }
            else
            {
                if (CGManager.IsMaster)
                {
                    // activate next player
                    var nextPlayer = CGManager.GetNextPlayer();
                    CGManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
            }
        }

        private IEnumerator DiscardCardsAndActivatePlayer(List<IRegionObject> cardList, CobraPlayer winningPlayer)
        {
            // deactivate all players, so they can neither choose tricks nor throw cards during discarding and 
            // starting the new round
            CGManager.DeactivateAllPlayers();
            // Waits before moving the cards so players can see the finished trick.
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING + DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
            var toRegion = CGManager.GetRegion(winningPlayer, REGION_NAME_DISCARD_PILE);

            // prevent players from moving cards to another region during winning animation
            CGManager.CancelTouchOnHoldingCards();
            // Stops drags and ongoing moves so no card is pulled away while the trick moves to the
            // winner's pile.
            CGManager.StopAllMovement();
            
            foreach (IRegionObject card in cardList)
            {
                card.Disable();
            }
            
            HandleOnCardHandlingSound(CardHandlingSoundType.DISCARD_CARDS, cardList.Count);

            // Cards move to the winner's discard pile one by one, last thrown first.
            for (int i = cardList.Count - 1; i >= 0; i--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                CGManager.MoveCardToRegion(cardList[i], toRegion);
            }

            // An empty hand for the local player ends the round; otherwise the winner is activated
            // to lead. This runs only on the master, so the master's own hand is the one tested.
            if (this.CGManager.GetRegion(this.CGManager.Me, REGION_NAME_HAND).GetRegionObjectList().Count == 0)
            {
                SendRoundFinishedMessage();
            }
            else
            {
                CGManager.ActivatePlayer(winningPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
            }
        }

        protected override void PrepareGameData()
        {
            base.PrepareGameData();
            // Saved for the next deal's StartGame: the dealer to move on from, and the hand size
            // to lower by one.
            GameManager.Singleton.GameData[keyPrevDealer] = CGManager.Dealer;
            GameManager.Singleton.GameData[keyPrevNumOfTricks] = numOfTricks;
        }

        protected override void CalculateScores()
        {
            var playersEndPoints = new Dictionary<CobraPlayer, string>();

            foreach (CobraPlayer player in CGManager.Room.Players)
            {
                int points = 0;

                // Score is tricks won, plus Points of each card in the discard pile, plus a bonus
                // for a correct bid. Bid 3 with 3 tricks and cards worth 4 in total gives 3 + 4 +
                // 10 = 17. Bid 0 with 0 tricks gives 0 + 5 = 5.
                int playerTricks = GetPlayerTricks(player);
                points += playerTricks;

                // sum points of rage cards
                List<IRegionObject> cards = CGManager.GetRegion(player, REGION_NAME_DISCARD_PILE).GetRegionObjectList();

                foreach (IRegionObject card in cards)
                {
                    points += RageUtil.Points(card.GetData());
                }
                // calculate bonus "correct bid"
                {
                    // A player without a bid gets -1 here, which no trick count matches, so no
                    // bonus is added.
                    int bid = GetPlayerBid(player);

                    if (playerTricks == bid)
                    {
                        points += bid == 0 ? correctBidBonusZero : correctBidBonus;
                    }

                    playersEndPoints.Add(player, points.ToString());
                    // Points go both into the game-state results and into PointManager, which
                    // CalculatePlayerWinnings reads.
                    GameManager.Singleton.PointManager.SetPoints(player, points);
                }
            }

            this.GameStateUtil.GameEnded(playersEndPoints);
        }

        protected override void CalculatePlayerWinnings()
        {
            // The game counts as gained when the local player scored more than zero in the last
            // round.
            if (GameManager.Singleton.PointManager.GetPointsLastRound(CGManager.Me) > 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        private void EnableCards(bool enable)
        {
            // only enable cards of the hand cards we could throw
            var hand = CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND);
            var handCards = hand.GetRegionObjectList();

            var table = CGManager.GetRegion(REGION_ID_TABLE);
            
            // Drops onto the table follow the enable flag, so a card can be played only while the
            // local player is activated to throw.
            table.GetData().CanDropCards = enable;
            
            if (enable)
            {
                // While enabled, all hand cards are disabled first, and then only the cards
                // GetPossibleCardsToPlay returns are enabled again.
                foreach (IRegionObject card in handCards)
                {
                    DisableCard(card);
                }

                var possibleCards = GetPossibleCardsToPlay(CGManager.Me, table);

                foreach (IRegionObject card in possibleCards)
                {
                    EnableCard(card);
                }
            }
            else {
                // When deactivated, hand cards are re-enabled, and playing is blocked by the table
                // refusing drops instead.
                foreach (IRegionObject card in handCards)
                {
                    EnableCard(card);
                }
            }
        }

        #region bid handling methods

        // should be called when a trick was won
        private void UpdateTrickLabel(CobraPlayer player, int tricks)
        {
            // The label shows tricks won against the bid, for example 2 of 3. The singular key is
            // chosen when the bid is 1.
            int bidTricks = GetPlayerBid(player);

            string key = "game.rage.tricksofbid";

            if (bidTricks == 1)
            {
                key = "game.rage.trickofbid";
            }

            SetLabelKey(player, key, new string[] { tricks.ToString(), bidTricks.ToString() });
        }

        protected override void SetLabelTricks(CobraPlayer player, int tricks)
        {
            // Singular key for exactly one trick, plural for any other count, including 0.
            string key = "game.tricks";

            if (tricks == 1)
            {
                key = "game.trick";
            }

            // Request your name tag to set a new label
            SetLabelKey(player, key, new string[] { tricks.ToString() });

            // The same text is also sent as a personal quick-chat message for this player.
            MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE, key, new string[] { tricks.ToString() });
        }
        #endregion
    }
}
