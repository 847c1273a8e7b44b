/*
 * Runs a trick-taking card game for the current room on top of ClassicGame. It picks a dealer,
 * deals the hands, and chooses a per-round contract from the round counter; that contract then
 * decides valid cards, trick winners, the next player and points. Play is coordinated through room
 * messages. Any client may request a trump, but only the master validates it, detects finished
 * tricks, activates players and drives AI or timed-out players through delayed coroutines. Every
 * client applies the broadcast trump, played-card updates and trick counts. At round end the next
 * dealer and a wrapped round index are written to shared game data for the following round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.View.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Bulldog.Game.KingenGame.Contracts;
using JalvaNor.Bulldog.Game.Kingen.Screens;
using JalvaNor.Cobra.Core.Service;
using Jalvanor.Thylacine.Commons.Util;

namespace JalvaNor.Bulldog.Game.KingenGame {

    /*
     * The engine for Kingen.
     */
    public class KingenGame : ClassicGame {
    
        /// <summary>
        /// Announces the contract chosen in PrepareCurrentContract; its screens are removed in
        /// HandleOnDealFinished once dealing is done.
        /// </summary>
        public ContractScreen contractScreen;
        /// <summary>
        /// While this screen's GameObject is active, HandleOnRequestCardMoveToRegion refuses table
        /// moves and DetermineAIHandling treats the active player as still choosing trump.
        /// </summary>
        public TrumpScreen trumpScreen;
    
        /// <summary>
        /// Rules for the round in play. It is null during a trump round until HandleSetTrump builds
        /// a TrumpContract, and most play paths call into it, so trump must be set before any card
        /// is thrown.
        /// </summary>
        protected IContract _currentContract;
        /// <summary>
        /// Round type index: 0 to 5 select fixed contracts in PrepareCurrentContract, and any
        /// higher value falls to the trump default.
        /// </summary>
        protected int _currentRound;
        /// <summary>
        /// NONE means no trump has been chosen; HandleRequestSetTrump accepts a suit only while
        /// this is still NONE.
        /// </summary>
        protected SUIT _trump = SUIT.NONE;
        /// <summary>
        /// One-shot flag set by HandleSetTrump so that the local player's next activation skips
        /// base GotActivated handling.
        /// </summary>
        protected bool _ShouldSilentSwitchPlayer = false;
    
        protected const string PLAYER_ACTION_CHOOSE_TRUMP = "choose_trump";

        /// <summary>
        /// Won-trick count per player, indexed by the player's position in the room player list;
        /// one zero entry is appended per player with an avatar in AssignPlayersToAvatars.
        /// </summary>
        protected List<int> _wonTricks = new List<int>();

        /// <summary>
        /// Fallback for DetermineAIHandling when no player is active; it is set to the first player
        /// of the deal and then to each player as they are deactivated.
        /// </summary>
        protected CobraPlayer _lastPlayer;

        protected KingenAIContainer aiContainer;
        public override GameStateUtil GameStateUtil
        {
            get {                
                return null;
            }
        }

        public override IAIContainer AIContainer
        {
            get {
                return aiContainer;
            }
        }

        public override JalvaNor.Bulldog.Game.BaseGame.IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
            get {
                // A new generator instance is built on every read of this property.
                return new JalvaNor.Bulldog.Game.BaseGame.ScoreScreenInfoGeneraterSortedNoTeams (true);
            }
        }

        protected override void Awake() {
            base.Awake();
            // Layout and deck data depend on the room size, so a three-player room loads
            // "GameConfig/Layout/kingen_3" and "GameConfig/DeckData/kingen_data_3".
            gameDataPath = "GameConfig/Layout/kingen_" + GameManager.Singleton.CurrentRoom.Players.Count;
            deckDataPath = "GameConfig/DeckData/kingen_data_" + GameManager.Singleton.CurrentRoom.Players.Count;
            // The AI container gets a reference back to this game and is exposed through
            // AIContainer.
            aiContainer = new KingenAIContainer(this);
        }

        /*
         * Set parameters for ClassicGameManager.
         */
        protected override void ApplyPreLayout() {
            base.ApplyPreLayout();

            // Hand sorting order for suits is fixed as hearts, clubs, diamonds, spades.
            CCGManager.SuitSortIndex = new List<SUIT>();
            CCGManager.SuitSortIndex.Add(SUIT.HEARTS);
            CCGManager.SuitSortIndex.Add(SUIT.CLUBS);
            CCGManager.SuitSortIndex.Add(SUIT.DIAMONDS);
            CCGManager.SuitSortIndex.Add(SUIT.SPADES);

            // Ranks are ordered with the ace (1) first and then king (13) down to 2, so an ace
            // sorts as the highest card.
            CCGManager.RankSortIndex = new List<int>();
            CCGManager.RankSortIndex.Add(1);
            CCGManager.RankSortIndex.Add(13);
            CCGManager.RankSortIndex.Add(12);
            CCGManager.RankSortIndex.Add(11);
            CCGManager.RankSortIndex.Add(10);
            CCGManager.RankSortIndex.Add(9);
            CCGManager.RankSortIndex.Add(8);
            CCGManager.RankSortIndex.Add(7);
            CCGManager.RankSortIndex.Add(6);
            CCGManager.RankSortIndex.Add(5);
            CCGManager.RankSortIndex.Add(4);
            CCGManager.RankSortIndex.Add(3);
            CCGManager.RankSortIndex.Add(2);
        }
    
        /**
         * Assigns the players to the regions they are seated at.
         * Player at lowest position should be assigned to their region.
         * Static: regions always have same position.
         */
        protected override void AssignPlayersToRegions() {
            // Index of the local player in the room list, used as the rotation origin.
            int indexMe = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++) {
                // Rotates room indices so the local player always maps to region 0 and the others
                // follow in seat order. Example with 4 players and the local player at index 2:
                // i=2 gives 0, i=3 gives 1, i=0 gives 2, i=1 gives 3.
                int offset = (i + GameManager.Singleton.CurrentRoom.Players.Count - indexMe) % GameManager.Singleton.CurrentRoom.Players.Count;
                foreach (IRegion region in cgManager.GetRegionsByPlayerId(offset)) {
                    region.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        /**
         * Assigns the players to the avatars.
         * Player at lowest position should be assigned to the avatar of that region (starting at 0).
         * Static: avatar numbers always have same position.
         */
        protected override void AssignPlayersToAvatars() {
            int indexMe = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++) {
                // Uses the same rotation as AssignPlayersToRegions, so avatar keys line up with
                // the regions of the same seat.
                int offset = (i + GameManager.Singleton.CurrentRoom.Players.Count - indexMe) % GameManager.Singleton.CurrentRoom.Players.Count;
                if (avatars.ContainsKey(offset)) {
                    CobraPlayer p = GameManager.Singleton.CurrentRoom.Players[i];
                    avatars[offset].SetPlayer(p);
                    // Each player's trick label starts at zero for the new round.
                    SetLabelTricks(cgManager.Room.Players[i], 0);
                    _wonTricks.Add(0);
                }
            }
        }

        protected override void HandleOnAllClientsAreReady(Dictionary<CobraPlayer, string> competitions)
        {
            base.HandleOnAllClientsAreReady(competitions);
            // Saved game data from a previous round marks a continuing session; only then is the
            // round index stored by PrepareGameData restored, otherwise _currentRound keeps its
            // current value.
            if(GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                _currentRound = (int)GameManager.Singleton.GameData["round"];
            }
            // The contract is chosen only after the round index has been restored, because the
            // index selects it.
            PrepareCurrentContract();
        }

        /*
         * Instant start a new game: reset card deck, shuffle without animation, etc.
         */
        protected override void StartGame() {
            // In a continuing session the dealer written by PrepareGameData (the seat after the
            // previous dealer) is reused; otherwise a random seat deals.
            if(GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                cgManager.Dealer = (CobraPlayer) GameManager.Singleton.GameData["dealer"];
            }
            else
            {
                int randomStartIndex = UnityEngine.Random.Range(0, GameManager.Singleton.CurrentRoom.Players.Count);
                cgManager.Dealer = GameManager.Singleton.CurrentRoom.Players[randomStartIndex];
            }

            // The deck is positioned at the dealer before the full shuffle, so dealing starts from
            // the dealer's side.
            RepositionDeck(cgManager.Dealer);
            cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        /*
         * Container method to determine rules for the current round.
         */
        protected virtual void PrepareCurrentContract() {
            // Becomes true only for contracts where the number of won tricks matters, and controls
            // the avatar trick labels at the end.
            bool showTricks = false;
            if(GameManager.Singleton.CurrentRoom.Players.Count == 3)
            {
                // Three-player rules. They differ from the other branch in the numeric argument
                // for the queens and king-of-hearts contracts and in which tricks are penalized.
                switch (_currentRound)
                {
                    case 0: // all players have to make the smallest number of tricks
                        DebugConsole.Log("Mode: Least tricks");
                        _currentContract = new LowTrickCountContract(CCGManager, 1);
                        contractScreen.ShowCurrentContract(CONTRACT.LOWTRICKCOUNT);
                        showTricks = true;
                        break;
                    case 1: // all players have to make the smallest number of hearts
                        DebugConsole.Log("Mode: Least hearts");
                        _currentContract = new LowHeartsCountContract(CCGManager, 1);
                        contractScreen.ShowCurrentContract(CONTRACT.LOWHEARTSCOUNT);
                        break;
                    case 2: // all players have to make the smallest number of kings and jacks
                        DebugConsole.Log("Mode: Least kings and jacks");
                        _currentContract = new LowSpecificRankCountContract(CCGManager, new List<int>() {11, 13}, 1);
                        contractScreen.ShowCurrentContract(CONTRACT.LOWKINGANDJACKCOUNT);
                        break;
                    case 3: // all players have to make the smallest number of queens
                        DebugConsole.Log("Mode: Least queens");
                        _currentContract = new LowSpecificRankCountContract(CCGManager, new List<int>() {12}, 1);
                        contractScreen.ShowCurrentContract(CONTRACT.LOWQUEENCOUNT);
                        break;
                    case 4: // the player with the king of hearts has to make zero tricks
                        DebugConsole.Log("Mode: No king of hearts");
                        _currentContract = new NoKingOfHeartsContract(CCGManager, 4);
                        contractScreen.ShowCurrentContract(CONTRACT.NOKINGOFHEARTS);
                        break;
                    case 5: // the 10th and the 17th trick are penalized.
                        DebugConsole.Log("Mode: No 10th or 17th trick");
                        // Maps a trick number to its penalty. Trick 17 is the last trick, because
                        // each of three players holds 17 cards.
                        Dictionary<int, int> tricksWithRewardNotFullfilled = new Dictionary<int, int>();
                        tricksWithRewardNotFullfilled[10] = -3;
                        tricksWithRewardNotFullfilled[17] = -2;
                        _currentContract = new NoSpecificTrickContract(CCGManager, tricksWithRewardNotFullfilled);
                        contractScreen.ShowCurrentContract(CONTRACT.NOSPECIFICTRICK);
                        break;
                    default: // player with highest card of trump has to make the most tricks. Trump is chosen first by the trump chooser.
                        DebugConsole.Log("Mode: Trump");
                        // A null contract marks a trump round; HandleOnDealFinished then asks the
                        // player after the dealer to choose trump instead of leading.
                        _currentContract = null;
                        contractScreen.ShowCurrentContract(CONTRACT.TRUMP);
                        showTricks = true;
                        break;
                }
            }
            else
            {
                switch (_currentRound)
                {
                    case 0: // all players have to make the smallest number of tricks
                        DebugConsole.Log("Mode: Least tricks");
                        _currentContract = new LowTrickCountContract(CCGManager, 1);
                        contractScreen.ShowCurrentContract(CONTRACT.LOWTRICKCOUNT);
                        showTricks = true;
                        break;
                    case 1: // all players have to make the smallest number of hearts
                        DebugConsole.Log("Mode: Least hearts");
                        _currentContract = new LowHeartsCountContract(CCGManager, 1);
                        contractScreen.ShowCurrentContract(CONTRACT.LOWHEARTSCOUNT);
                        break;
                    case 2: // all players have to make the smallest number of kings and jacks
                        DebugConsole.Log("Mode: Least kings and jacks");
                        _currentContract = new LowSpecificRankCountContract(CCGManager, new List<int>() {11, 13}, 1);
                        contractScreen.ShowCurrentContract(CONTRACT.LOWKINGANDJACKCOUNT);
                        break;
                    case 3: // all players have to make the smallest number of queens
                        DebugConsole.Log("Mode: Least queens");
                        _currentContract = new LowSpecificRankCountContract(CCGManager, new List<int>() {12}, 2);
                        contractScreen.ShowCurrentContract(CONTRACT.LOWQUEENCOUNT);
                        break;
                    case 4: // the player with the king of hearts has to make zero tricks
                        DebugConsole.Log("Mode: No king of hearts");
                        _currentContract = new NoKingOfHeartsContract(CCGManager, 5);
                        contractScreen.ShowCurrentContract(CONTRACT.NOKINGOFHEARTS);
                        break;
                    case 5: // the 7th and the 13th trick are penalized.
                        DebugConsole.Log("Mode: No 7th or 13th trick");
                        // Same penalties as the three-player case, applied to tricks 7 and 13; 13
                        // is the last trick of a 13-card hand.
                        Dictionary<int, int> tricksWithRewardFullfilled = new Dictionary<int, int>();
                        tricksWithRewardFullfilled[7] = -3;
                        tricksWithRewardFullfilled[13] = -2;
                        _currentContract = new NoSpecificTrickContract(CCGManager, tricksWithRewardFullfilled);
                        contractScreen.ShowCurrentContract(CONTRACT.NOSPECIFICTRICK);
                        break;
                    default: // player with highest card of trump has to make the most tricks. Trump is chosen first by the trump chooser.
                        DebugConsole.Log("Mode: Trump");
                        _currentContract = null;
                        contractScreen.ShowCurrentContract(CONTRACT.TRUMP);
                        showTricks = true;
                        break;
                }
            }

            // Label to indicate amount of won tricks is only shown in the trick counting rounds.
            foreach(int key in avatars.Keys) {
                avatars[key].avatarView.ShowLabel = showTricks;
            }
            
        }
    
        protected override void StartDealingCards() {
            DebugConsole.Log("Start dealing cards");

            // Hand region ids of every player, collected in room order and given to the deal.
            List<String> playerHands = new List<string>();
            foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players) {
                playerHands.Add(cgManager.GetRegion(p, REGION_NAME_HAND).GetData().Id);
            }

            // The per-pass counts 6+5+6 give 17 cards per hand with three players, and 4+5+4 give
            // 13 otherwise. These totals match the single pass used by CompleteDealIfNeeded.
            if (GameManager.Singleton.CurrentRoom.Players.Count == 3) {
                cgManager.Deal(  
                    startRegion, 1, new int[]{6, 5, 6}, playerHands.ToArray(), 
                    BaseGame.DELAY_BETWEEN_EACH_DEALT_REGION, BaseGame.DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
            } else {
                cgManager.Deal( 
                    startRegion, 1, new int[]{4, 5, 4}, playerHands.ToArray(), 
                    BaseGame.DELAY_BETWEEN_EACH_DEALT_REGION, BaseGame.DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
            }
        }
    
        protected override void CompleteDealIfNeeded() {
            // The dealIsFinished guard makes the instant deal run at most once per deal, even if
            // several messages trigger it.
            if (!dealIsFinished) {
                dealIsFinished = true;
                // Cards are returned to the deck before the instant deal, so a half-finished
                // animated deal does not leave cards in the hands as well.
                ReturnAllCardsToDeck();
            
                List<String> playerHands = new List<string>();
                foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players) {
                    playerHands.Add(cgManager.GetRegion(p, REGION_NAME_HAND).GetData().Id);
                }

                if (GameManager.Singleton.CurrentRoom.Players.Count == 3) {
                    // Deals the full hand in one pass without animation: 17 cards each for three
                    // players, 13 otherwise.
                    cgManager.InstantDeal(  
                        REGION_ID_DECK, 1, new int[]{17}, playerHands.ToArray());
                } else { 
                    cgManager.InstantDeal(  
                        REGION_ID_DECK, 1, new int[]{13}, playerHands.ToArray());
                }
            }        
        }
        
        /*
         * Send a request to set the current trump to one of the players.
         */
        protected override void HandleOnDealFinished(IRegion fromRegion) {       
            base.HandleOnDealFinished(fromRegion);

            // Only the local hand is re-sorted, using the suit and rank orders set in
            // ApplyPreLayout.
            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank"); 

            // The seat after the dealer acts first: it chooses trump in a trump round, or leads
            // the first trick otherwise.
            CobraPlayer player = GetNextPlayer(cgManager.Dealer);
            if (_currentContract == null) {
                // The trump screens are shown on every client, but only the master activates the
                // player below.
                if (player.IsMe()) {
                    trumpScreen.ShowChooseTrump();
                } else {
                    trumpScreen.ShowTrumpBeingChosen();
                }
            }

            // Recorded so DetermineAIHandling has a player to act on before anyone has been
            // activated.
            _lastPlayer = player;

            contractScreen.RemoveScreens();
            if(cgManager.IsMaster) {
                if (_currentContract == null) {
                    // A timed activation for choosing trump; if the player does not choose in
                    // time, ActivateAIHandling may choose for them.
                    cgManager.ActivatePlayer(player, PLAYER_ACTION_CHOOSE_TRUMP, BaseGame.DEFAULT_ACTION_TIME, false);
                } else {
                    cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, BaseGame.DEFAULT_ACTION_TIME, false);   
                }
            }
        }

        protected override void PrepareGameData()
        {
            base.PrepareGameData();
            // The next dealer is the seat after the current dealer, so dealing rotates around the
            // table each round.
            GameManager.Singleton.GameData["dealer"] = GetNextPlayer(cgManager.Dealer);            

            // The total number of round types is six fixed contracts plus one trump round per
            // player: 9 with three players, 10 with four.
            int numberOfRounds = 6 + GameManager.Singleton.CurrentRoom.Players.Count;
            // Increments _currentRound and stores it modulo the round count. With three players,
            // round 8 becomes 9 and 9 % 9 = 0 is stored, so the cycle restarts; _currentRound
            // itself holds 9 until it is restored from game data.
            GameManager.Singleton.GameData["round"] = (_currentRound=++_currentRound) % numberOfRounds;
        }

        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data) {            
            base.HandleOnRoomMessage(services, room, player, data);
            try {
                if (data.ContainsKey(COMMAND)) {	
                    string command = data.GetString(COMMAND);
				
                    // A trump request may arrive before this client's animated deal has ended, so
                    // the deal is completed instantly first. Only the master then validates the
                    // request.
                    if (command == "RequestSetTrump") {
                        CompleteDealIfNeeded();
						
                        if (cgManager.IsMaster) {
                            SUIT trump = (SUIT) data.GetInt("suit");
                            CobraPlayer tricker = GetPlayerRefFromCobraObject(data, "player");
                            HandleRequestSetTrump(trump, tricker);
                        }
                    } else if (command == "SetTrump") {
                        // SetTrump is applied on every client, including the master that sent it.
                        SUIT trump = (SUIT) data.GetInt("suit");
                        HandleSetTrump(trump);
                    } else if (command == "UpdatePlayedCards") {
                        UpdatePlayedCards();
                    } else if (command == "NextTrick") {
                        // The winner arrives as a player Id and is matched against the room
                        // players.
                        int playerId = data.GetInt("winner");
                        CobraPlayer winner = null;
                        foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players) {
                            if (p.Id() == playerId) {
                                winner = p;
                                break;
                            }
                        }

                        // When no room player matches, the winner is worked out locally from the
                        // table cards by the current contract.
                        if (winner == null) { // the winner is not among the room players, 
                            // so determine it from the table.
                            List<IRegionObject> tableCardList = new List<IRegionObject>(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
                            winner = _currentContract.GetWinningPlayer(tableCardList);
                        }

                        // The master sends an absolute trick count, not a delta.
                        int tricks = data.GetInt("tricks");
                        HandleWonTrick(winner, tricks);
                    }
                }
            } catch (Exception e) {
                // Any exception is logged and swallowed, so one bad message does not break
                // handling of later ones.
                DebugConsole.LogException(e);
            }
        }
    
        /*
         * If master: determine if the AI should handle the next player.
         */
        protected override void DetermineAIHandling() {
            // Only the master makes AI decisions, so other clients return immediately.
            if (!cgManager.IsMaster) {
                return;
            }

            Debug.Log("DetermineAIHandling: I'm master!");
            CobraPlayer currentPlayer = cgManager.ActivePlayer;

            // With no active player, the last activated or deactivated player is used; if there is
            // none either, the deal has not finished and nothing is done.
            if (currentPlayer == null) {
                currentPlayer = _lastPlayer;
                if (_lastPlayer == null) {
                    // We have to wait till HandleRequestSetTrump is performed.
                    Debug.Log("There is no active and no last player, so wait till the deal is finished.");
                    return;
                }
            }
            Debug.Log("Current player: " + currentPlayer);

            float time;
            // Trump round with no trump yet: act only once the trump screen is up, otherwise wait
            // for the deal to finish.
            if (_currentContract == null) {
                if (trumpScreen.gameObject.activeSelf) {
                    // active player is trying to choose trump.
                    Debug.Log("Trumpscreen active: choose trump");
                    // The remaining timer time is passed on, so the automatic choice fires no
                    // later than the player's timeout.
                    time = GetAvatar(currentPlayer).GetRemainingTime();
                    ActivateAIHandling(currentPlayer, PLAYER_ACTION_CHOOSE_TRUMP, time);
                    return;
                }
                // We have to wait till HandleRequestSetTrump is performed.
                Debug.Log("Trumpscreen not yet active: wait for deal to finish");
                return;
            }

            List<IRegionObject> tableCardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            // A complete trick on the table that nobody has processed is handled here as if a card
            // had just entered the table.
            if (_currentContract.IsRoundFinished(tableCardList)) {
                // If master but no AI activated HandleCardEnterTable.
                Debug.Log("Table full.");
                HandleCardEnterTable();
            } 
            else if (HasThrownCard(currentPlayer)) {
                // player just threw a card.
                Debug.Log("Player already threw card.");
                // The current player's card is already on the table, so the master activates
                // whoever the contract says plays next.
                cgManager.ActivatePlayer(_currentContract.GetNextPlayer(tableCardList), PLAYER_ACTION_THROW_CARD,  BaseGame.DEFAULT_ACTION_TIME, true);
            }
            else if (cgManager.GetRegion(currentPlayer, REGION_NAME_HAND).GetRegionObjectList().Count > 0) {
                // active player is trying to throw card.
                Debug.Log("Player has not yet thrown a card.");
                // The player still holds cards and has not played, so an automatic throw is
                // scheduled within their remaining time.
                time = GetAvatar(currentPlayer).GetRemainingTime();
                ActivateAIHandling(currentPlayer, PLAYER_ACTION_THROW_CARD, time);
            } else {
                // no clue what is going on so let the table check
                Debug.Log("I don't know, let the table check.");
                // With an empty hand and no card on the table, the table check decides what
                // happens next.
                HandleCardEnterTable();
            }
        }    
    
        protected override void ActivateAIHandling(CobraPlayer player, string action, float time) {
            // Only the master starts automatic actions; a human's timeout is handled by the timer.
            if (!cgManager.IsMaster) {
                return;
            }   
        
            if (action == PLAYER_ACTION_CHOOSE_TRUMP) {
                if (player.IsAI()) {
                    // this is an AI player, so start an AI choice flow instead
                    int numberOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
                    // The delay scales with hand size: t=(cards-1)/7, and Mathf.Lerp clamps t to
                    // 0..1. One card uses the NO_CARDS bounds and eight or more use the ALL_CARDS
                    // bounds; 4 cards gives t≈0.43.
                    float range1 = Mathf.Lerp(BaseGame.DELAY_AI_MIN_NO_CARDS, BaseGame.DELAY_AI_MIN_ALL_CARDS, (numberOfCards - 1) / 7f);
                    float range2 = Mathf.Lerp(BaseGame.DELAY_AI_MAX_NO_CARDS, BaseGame.DELAY_AI_MAX_ALL_CARDS, (numberOfCards - 1) / 7f);
                    // Picks a random delay in that range, capped by the remaining time. A
                    // timed-out human in quick play is instead handled after the full remaining
                    // time.
                    StartPlayerCoroutine(player, AutoChooseTrump(player, Mathf.Min(UnityEngine.Random.Range(range1, range2), time)));
                } else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
                    // this is a timed out human player but the game is quickplay, so start an AI choice flow instead
                    StartPlayerCoroutine(player, AutoChooseTrump(player, time)); 
                }
            
            } else if (action == PLAYER_ACTION_THROW_CARD) {
                if (player.IsAI()) {
                    // this is an AI player, so start an AI choice flow instead
                    int numberOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
                    
                    // Same hand-size based delay as for choosing trump.
                    float range1 = Mathf.Lerp(BaseGame.DELAY_AI_MIN_NO_CARDS, BaseGame.DELAY_AI_MIN_ALL_CARDS, (numberOfCards - 1) / 7f);
                    float range2 = Mathf.Lerp(BaseGame.DELAY_AI_MAX_NO_CARDS, BaseGame.DELAY_AI_MAX_ALL_CARDS, (numberOfCards - 1) / 7f);
                    
                    // An AI throws after a random delay capped by its remaining time; a quick-play
                    // human who timed out gets an automatic throw instead.
                    StartPlayerCoroutine(player, AutoThrowCard(player, Mathf.Min(UnityEngine.Random.Range(range1, range2), time)));
                
                } else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
                    // this is a timed out human player but the game is quickplay, so start an AI choice flow instead
                    StartPlayerCoroutine(player, AutoThrowCard(player, time));    
                }
            }
        
            // timeout for HUMAN player is handled by timer, keep in mind that also when master says something, the rules are handled as when human said it

        }
    
        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time) {       
            base.HandleOnPlayerActivatedWithAction(player, action, time);

            if (action == PLAYER_ACTION_THROW_CARD) {
                List<IRegionObject> myCards = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND).GetRegionObjectList();

                // When the local player is active, all of their cards are disabled first and only
                // the cards the contract allows are enabled again.
                if (player.IsMe()) {
                    List<IRegionObject> cardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                    List<IRegionObject> validCards = _currentContract.GetValidCards(myCards, cardList);

                    foreach (IRegionObject card in myCards) {
                        DisableCard(card);
                    }

                    foreach (IRegionObject card in validCards) {
                        EnableCard(card);
                    }
                } else {
                    // When another player is active, the local cards are enabled; table moves are
                    // still refused for inactive players by HandleOnRequestCardMoveToRegion.
                    foreach (IRegionObject card in myCards) {
                        EnableCard(card);
                    }
                }
            }
        }

        /*
         * When the player becomes active, allow cards to be dropped on the table.
         */
        protected override void GotActivated(CobraPlayer player, string action, float time) {
            // The flag is cleared here, so only one activation after HandleSetTrump skips the base
            // handling.
            if (_ShouldSilentSwitchPlayer) {
                _ShouldSilentSwitchPlayer = false; // Do nothing for local Player when becomming ACTIVE
            } else {
                base.GotActivated(player, action, time);
            }
            // The table accepts drops whenever the local player is activated, including in the
            // silent case.
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
        }

        protected override void GotDeactivated() {
            base.GotDeactivated();
            // Drops are closed again as soon as the local player stops being active.
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
        }

        protected override void HandleOnPlayerDeactivated(CobraPlayer player) {
            base.HandleOnPlayerDeactivated(player);
            // Remembered so DetermineAIHandling can act on this player when nobody is active.
            _lastPlayer = player;
        }
    
        /// <summary>
        /// Each of these four public methods asks for one fixed suit on behalf of the local player.
        /// </summary>
        public void ChooseTrumpSpades() {
            SendRequestSetTrump(SUIT.SPADES, GameManager.Singleton.Me);
        }
    
        public void ChooseTrumpHearts() {
            SendRequestSetTrump(SUIT.HEARTS, GameManager.Singleton.Me);
        }

        public void ChooseTrumpClubs() {
            SendRequestSetTrump(SUIT.CLUBS, GameManager.Singleton.Me);
        }

        public void ChooseTrumpDiamonds() {
            SendRequestSetTrump(SUIT.DIAMONDS, GameManager.Singleton.Me);
        }
        
        protected void SendRequestSetTrump(SUIT trump, CobraPlayer player) {
            //  Send the message via room-broadcast and have the master react
            CobraObject data = new CobraObject();
            data.Put(COMMAND, "RequestSetTrump");
            data.Put("suit", (int) trump);
            data.Put("player", player.ToCobraObject());
            // The request is broadcast and only the master acts on it, in HandleOnRoomMessage.
            cgManager.SendRoomMessage(data, true);
        }
    
        protected void HandleRequestSetTrump(SUIT trump, CobraPlayer player) {
            if (cgManager.IsMaster) {
                // Three conditions must hold: no trump set yet, a trump round in play, and a real
                // suit. A second request or one in a fixed-contract round is logged and dropped.
                if (_trump == SUIT.NONE && _currentContract == null && IsTrumpSuit(trump)) {
                    SendSetTrump(trump);
                } else {    
                    DebugConsole.Log("invalid request: set trump");
                }
            }
        }
    
        private static bool IsTrumpSuit(SUIT suit) {
            // Only the four playing suits pass; NONE is rejected, which is what AutoChooseTrump
            // yields for an empty hand.
            return suit == SUIT.SPADES || suit == SUIT.HEARTS || suit == SUIT.CLUBS || suit == SUIT.DIAMONDS;
        }

        protected void SendSetTrump(SUIT trump) {
            CobraObject data = new CobraObject();
            data.Put(COMMAND, "SetTrump");
            data.Put("suit", (int) trump);
            cgManager.SendRoomMessage(data, true);
        }
    
        protected void HandleSetTrump(SUIT trump) {
            _trump = trump;
            // The trump contract replaces the null contract, so from here on play runs through the
            // same contract calls as in the other rounds.
            _currentContract = new TrumpContract(CCGManager, trump, 1);
            // The trump chooser is still the active player, so the icon and chat message are
            // attached to them.
            ShowIcon(cgManager.ActivePlayer, trump);
            QuickChat.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, SuitHelper.NameFromSuit(trump), new string[0]);
            
            trumpScreen.RemoveScreens();
            // The trump chooser then leads the first trick. Their own client reactivates them with
            // the throw action and sets the flag so the base activation handling is skipped once.
            if (cgManager.ActivePlayer.IsMe()) {
                _ShouldSilentSwitchPlayer = true;
                cgManager.ActivatePlayer(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, BaseGame.DEFAULT_ACTION_TIME, true);
            }
            else if (cgManager.IsMaster && cgManager.ActivePlayer.IsAI()) {
                // For an AI chooser the master does the reactivation, because an AI has no client
                // of its own to do it.
                cgManager.ActivatePlayer(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, BaseGame.DEFAULT_ACTION_TIME, true);
            }
        }

        protected void SendUpdatePlayedCards() {
            CobraObject data = new CobraObject();
            data.Put(COMMAND, "UpdatePlayedCards");
            cgManager.SendRoomMessage(data, true);
        }

        protected void UpdatePlayedCards() {
            if (!cgManager.Me.IsAI()) {
                // A copy of the table list is passed, so later card moves do not change what the
                // contract received.
                List<IRegionObject> cardList = new List<IRegionObject>(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
                // Each non-AI client keeps its own contract up to date with the cards played so
                // far.
                _currentContract.UpdatePlayedCards(cardList);
            }
        }

        protected void SendWonTrick(CobraPlayer winner, int tricks) {
            CobraObject data = new CobraObject();
            data.Put(COMMAND, "NextTrick");
            data.Put("winner", winner.Id());
            data.Put("tricks", tricks);
            cgManager.SendRoomMessage(data, true);
        }

        protected void HandleWonTrick(CobraPlayer winner, int tricks) {
            // Skipped when the local player is an AI, like the other broadcast handlers.
            if (!cgManager.Me.IsAI()) {
                int winPos = GameManager.Singleton.CurrentRoom.Players.IndexOf(winner);
                // The count is overwritten rather than incremented, so it always matches the
                // master's count even if the message is handled twice.
                _wonTricks[winPos] = tricks;
                DebugConsole.Log("New won tricks: " + _wonTricks[winPos]);
                SetLabelTricks(winner, _wonTricks[winPos]);
            }
        }

        protected override void CalculateScores() {
            if (!cgManager.Me.IsAI()) {
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
                    // Points for the round come from the contract that was active when the round
                    // ended.
                    int points  = _currentContract.GetPoints(player);
                    GameManager.Singleton.PointManager.SetPoints(player, points); 
                    DebugConsole.Log(player.Name() + " has earned " + points + " points for this round."); 
                }
            }
        }

        protected override void CalculatePlayerWinnings() {    
            List<CobraPlayer> topScoringPlayers = new List<CobraPlayer>();

            // Starting at int.MinValue means the first player always sets the maximum, even when
            // every score is negative.
            int maxPoints = int.MinValue;
            foreach (CobraPlayer i in GameManager.Singleton.CurrentRoom.Players) {
                int points = GameManager.Singleton.PointManager.GetPointsLastRound(i);
                if (points > maxPoints) {
                    // A higher score replaces the whole leader list.
                    topScoringPlayers.Clear();
                    topScoringPlayers.Add(i);
                    maxPoints = points;
                } else if (points == maxPoints) {
                    // Equal scores are kept, so a tie has several winners; with scores 2, 5 and 5,
                    // both players with 5 win.
                    topScoringPlayers.Add(i);
                }
            }

            // Award the player with the most points
            foreach (CobraPlayer p in topScoringPlayers) {
                // Each client awards only its own local player, and only if that player is among
                // the leaders.
                if (p.IsMe()) {
                    GameManager.Singleton.GainCurrentGame(); 
                }
            }
        }

        /**
         * Get the current valid cards that a player can play (for example, given the table and current trump).
         */
        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region) {
            List<IRegionObject> pCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            List<IRegionObject> cardList = region.GetRegionObjectList();
            // The region argument supplies the table cards that the contract checks the hand
            // against.
            return _currentContract.GetValidCards(pCards, cardList);
        }

        /*
         * A card may only be moved to the table by the active player, when it is a valid card.
         */
        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot) {
            // A move is allowed only when the trump screen is closed, the mover is the active
            // player, and the target is the table.
            if (!trumpScreen.gameObject.activeSelf && player == cgManager.ActivePlayer && region.GetData().Id == REGION_ID_TABLE) {
                List<IRegionObject> pCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                List<IRegionObject> cardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                List<IRegionObject> validCards = _currentContract.GetValidCards(pCards, cardList);

                // Only a card the contract allows may go to the table; any other drop is refused.
                if (validCards.Contains(card)) {
                    return true; // let the room broadcast the next best action then
                }             
            }
            return false; // no valid card for this player (not yet active or no cards matching the suit)
        }

        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj) {
            base.HandleOnCardEnterRegion(region, obj);
            switch (region.GetData().Id) {
            case REGION_ID_TABLE:
                // Only the master evaluates the table after a card lands, so trick results are
                // decided in one place.
                if (cgManager.IsMaster) {
                    HandleCardEnterTable();
                }
                break;
            }
        }

        protected CobraPlayer GetNextPlayer(CobraPlayer currentPlayer) {
            // Moves one seat along and wraps from the last player to the first, e.g. index 3 of 4
            // gives 0. A player not in the list gives IndexOf -1, which becomes index 0.
            int currentPlayerId = GameManager.Singleton.CurrentRoom.Players.IndexOf(currentPlayer);
            currentPlayerId = (currentPlayerId + 1) % GameManager.Singleton.CurrentRoom.Players.Count;
            return GameManager.Singleton.CurrentRoom.Players[currentPlayerId];
        }

        /*
         * Called after a delay, when the player cannot make a decision.
         * Etiher the player is an AI, or the timer exceeded and it is perhaps time to take some short cuts.
         * Chosen is for a high suit the Suit with the most cards.
         */
        protected IEnumerator AutoChooseTrump(CobraPlayer player, float delay){
            // Waits first, so an AI choice looks like a human's thinking time and a timed-out
            // human is given the full remaining time.
            yield return new WaitForSeconds(delay);
        
            // Analyze hand, in order to make a smart choice.
            List<IRegionObject> cards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            Dictionary<SUIT, int> numberOfCardsOfSuit = new Dictionary<SUIT, int>();
            Dictionary<SUIT, int> pointsOfCardsOfSuit = new Dictionary<SUIT, int>();
            // Counts cards and sums InternalValue per suit in the hand.
            foreach (IRegionObject card in cards) {
                ClassicCard classicCard = (ClassicCard) card.GetData();
                if (numberOfCardsOfSuit.ContainsKey(classicCard.Suit)) {
                    numberOfCardsOfSuit[classicCard.Suit]++;
                    pointsOfCardsOfSuit[classicCard.Suit] += classicCard.InternalValue;
                } else {
                    numberOfCardsOfSuit[classicCard.Suit] = 1;
                    pointsOfCardsOfSuit[classicCard.Suit] = classicCard.InternalValue;
                }
            }
        
            // Determine the best Suit.
            SUIT bestSuit = SUIT.NONE;
            int bestNumberOfCards = 0;
            int bestPoints = 0;
            // Takes the suit with the most cards, breaking ties by the higher value sum. With 4
            // hearts worth 30 and 4 spades worth 35, spades is chosen; on a full tie the suit met
            // first in the dictionary is kept.
            foreach(SUIT key in numberOfCardsOfSuit.Keys) {
                if (bestSuit == SUIT.NONE) {
                    bestSuit = key;
                
                    bestNumberOfCards = numberOfCardsOfSuit[bestSuit];
                    bestPoints = pointsOfCardsOfSuit[bestSuit];
                } else if (bestNumberOfCards < numberOfCardsOfSuit[key]) {
                    bestSuit = key;

                    bestNumberOfCards = numberOfCardsOfSuit[bestSuit];
                    bestPoints = pointsOfCardsOfSuit[bestSuit];
                } else if (bestNumberOfCards == numberOfCardsOfSuit[key]
                           && bestPoints < pointsOfCardsOfSuit[key]) {
                    bestSuit = key;

                    bestNumberOfCards = numberOfCardsOfSuit[bestSuit];
                    bestPoints = pointsOfCardsOfSuit[bestSuit];
                }
            }
        
            // Choose for Kingen
            SendRequestSetTrump(bestSuit, player);
        }

        /**
         * Throw the best card according to the current contract from the hand of the player.
         */
        protected IEnumerator AutoThrowCard(CobraPlayer player, float delay){
            yield return new WaitForSeconds(delay);
            IRegion reg = CGManager.GetRegion(REGION_ID_TABLE);
            // The contract picks the card from this player's hand and the current table.
            IRegionObject card = _currentContract.GetBestMove(CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList(), reg.GetRegionObjectList());
            // The card is played only if this player is still active, so a coroutine that outlived
            // its turn does nothing.
            if (cgManager.ActivePlayer == player) {
                PlayCardToRegion(card, reg);
            }
        }

        /**
         * Handles the check of the table after a card is thrown or retrieved from the 
         * player hand.
         */
        private void HandleCardEnterTable() {

            // The played-card update is broadcast first, so every client's contract sees the card
            // before the trick is judged.
            SendUpdatePlayedCards();

            // Pending AI coroutines on this component are stopped and all players deactivated
            // before the next step is decided.
            StopAllCoroutines();
            cgManager.DeactivateAllPlayers();
        
            DebugConsole.Log("Handle Card Enter Table");
            // A copy is taken, so the discard coroutine keeps this trick's cards while the table
            // region changes.
            List<IRegionObject> tableCardList = new List<IRegionObject>(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
        
            // A complete trick goes to the winner's discard pile; otherwise the next player is
            // activated.
            if (_currentContract.IsRoundFinished(tableCardList)) {
            
                // If the player wins, send message that he/she wins that round
                CobraPlayer _winner = _currentContract.GetWinningPlayer(tableCardList);
                // This coroutine is started after StopAllCoroutines, so it is not cancelled by it.
                StartCoroutine(DiscardAndStartNewRound(tableCardList, cgManager.GetRegion(_winner, REGION_NAME_DISCARD_PILE)));

                int winPos = GameManager.Singleton.CurrentRoom.Players.IndexOf(_winner);
                // This increments the winner's count by exactly one.
                _wonTricks[winPos] = ++_wonTricks[winPos];
                DebugConsole.Log("New won tricks: " + _wonTricks[winPos]);
                // The new absolute count is broadcast, and HandleWonTrick on each client sets its
                // label to match.
                SendWonTrick(_winner, _wonTricks[winPos]);
            } else {
                CobraPlayer i = _currentContract.GetNextPlayer(tableCardList);
                cgManager.ActivatePlayer(i, PLAYER_ACTION_THROW_CARD,  BaseGame.DEFAULT_ACTION_TIME, true);
            }
        }
    
        /**
         * After a delay, discards the table cards to the winner, and activates the starting player of the next trick.
         */
        private IEnumerator DiscardAndStartNewRound(List<IRegionObject> cardList, IRegion toRegion) {
            // Waits for the discard to finish before asking the contract who leads next.
            yield return StartCoroutine(Discard(cardList, toRegion));     
            CobraPlayer nextPlayer = _currentContract.GetStartingPlayerForNextRound(cardList);
            
            // A null starting player means the hands are empty and the round is over.
            if (nextPlayer == null) {
                // All cards are used
                // Start the next round
                SendRoundFinishedMessage();
            } else {
                cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD,  BaseGame.DEFAULT_ACTION_TIME, true);
            }
        }
    
        private IEnumerator Discard(List<IRegionObject> cardList, IRegion toRegion) {
            // Two-second pause so players can see the finished trick.
            yield return new WaitForSeconds(2);
            // Pending touches and movement are cancelled first so the trick cards can be moved.
            cgManager.CancelTouchOnHoldingCards();
            cgManager.StopAllMovement();
                    
            for (int i=0; i < cardList.Count; i++) {  
                cgManager.MoveCardToRegion(cardList[i], toRegion);        
            }
        
            yield return null;
        }
    
        /**
         * Retrieves a specific card from the specified region.
         */
        private IRegionObject GetCardFromRegion(SUIT suit, int rank, string region) {
            // Looks up the region by id and returns the first card with matching suit and rank.
            List<IRegionObject> cards = cgManager.GetRegion(region).GetRegionObjectList();
        
            foreach (IRegionObject i in cards) {
                ClassicCard card = (ClassicCard) i.GetData();
                if (card.Suit == suit && card.Rank == rank) {
                    return i;
                }
            }
        
            // Returns null when the region holds no such card.
            return null;
        }

        protected bool HasThrownCard(CobraPlayer player) { // the card is not yet in an (other) region.
            List<IRegionObject> cardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            foreach (IRegionObject card in cardList) {
                // Players are matched by Id, so any table card owned by this player counts as a
                // thrown card.
                if (card.GetOwner().Id() == player.Id()) {
                    return true;
                }
            }
            return false;
        }
    }
}
