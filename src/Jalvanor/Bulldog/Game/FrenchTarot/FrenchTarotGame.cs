/*
 * Runs a French Tarot round on top of ClassicGame: a deal that slips chien cards into the deal
 * order, bidding, the chien exchange, an optional poignée, trick play and scoring. The room master
 * drives each phase by activating players and broadcasting commands. HandleOnRoomMessage replays
 * those commands on every client, so all copies hold the same bid, taker and chien positions. Card
 * arrivals reported to HandleOnCardEnterRegion and HandleOnDealFinished start the next step, and
 * DetermineAIHandling rebuilds the next action from table state on a new master. Rules and
 * counting go to FrenchTarotUtil, and automated choices go to FrenchTarotAIContainer.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalvanor.Thylacine.Commons.View;
using JalvaNor.Cobra.Game;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

namespace JalvaNor.Bulldog.Game.FrenchTarot {

    public class FrenchTarotGame : ClassicGame {
        /// <summary>
        /// Bid strengths in increasing order. The int value is what the RequestSetBid message
        /// carries in its "bid" field and is cast back on receipt. CalculateScores maps GARDE,
        /// GARDESANSCHIEN and GARDECONTRECHIEN to multipliers 2, 4 and 6, while PETIT keeps the
        /// base score.
        /// </summary>
        public  enum BID{NONE=0,PETIT=1,GARDE=2,GARDESANSCHIEN=3,GARDECONTRECHIEN=4}

        protected GameStateUtil gameStateUtil;
        protected FrenchTarotAIContainer aiContainer;
        public LocalizedTextMeshPro _passingText;
        public GameObject DiscardYourCards;
        public const string REGION_PLAYER_1 = "player-1";

        public FrenchTarotBidScreen bidScreen;
        public GameObject lastTrickScreen;
        public GameObject lastTrickButton;

        
        /// <summary>
        /// trump is only assigned at its declaration in this class, so every trump test here
        /// (OnePlayerWithJustOneTrump, CalculateWinningCard, the playable-card checks) compares
        /// against SUIT.NONE.
        /// </summary>
        private  SUIT trump = SUIT.NONE;
        /// <summary>
        /// Trump counts that qualify for a poignée, parsed in ApplyPostLayout from the
        /// comma-separated "poigneePlayers" game property; int.Parse throws if an entry is not a
        /// number. LookingForPoignée uses First() as the entry threshold, and
        /// ShowChoosePoigneeScreen expects the list in ascending order.
        /// </summary>
        private  List<int> minimumPoignee = new List<int>();
        /// <summary>
        /// Passed unchanged to FrenchTarotUtil.GetPointsByCardsWon and TakerHasWon, together with
        /// the taker team's point total and its discard cards.
        /// </summary>
        private  List<int> neededPointsToWin = new List<int>{56,51,41,36};
        private  int dealPatternThisGame=0;
        /// <summary>
        /// poigneePointList and poigneeValue run parallel to minimumPoignee by index.
        /// ShowChoosePoigneeScreen picks a label from poigneeValue with the chosen threshold's
        /// index, so only the first three thresholds have a label.
        /// </summary>
        private  List<int> poigneePointList = new List<int>{20,30,40};
        private  List<string> poigneeValue = new List<string>{"single","double","triple"};
        protected static float CHIENDISCARD_ACTION_TIME = 30f;
        private  const string PLAYER_ACTION_CHOOSE_BID = "choose_bid";
        private  const string PLAYER_ACTION_CHOOSE_CHIENDISCARD = "choose_chiendiscard";
        private  const string PLAYER_ACTION_CHOOSE_POIGNEE = "choose_poignee";
        private  const string REGION_TABLE_CHIEN= "deck2";
        private  const string REGION_TABLE_SHOWINGOFFTRUMPS= "trumpcardsshowing";
        private  const float DELAY_BEFORE_THROWING = 2.5f;
        private  const float DEFAULT_ACTION_TIME_CHOOSING_POIGNEE = 10f;
        /// <summary>
        /// Size of the chien. It sets the number of chien slots spread through the deal and the
        /// chien-region capacity enforced in HandleOnRequestCardMoveToRegion. It is also the count
        /// at which the discard button appears.
        /// </summary>
        private  const int chienCards = 6;
        private  BID highestBid= BID.NONE;
        /// <summary>
        /// Set only on the master, in FullTrickEndHandling. CalculateScores and GetPoints use it to
        /// shift the fool's points between teams.
        /// </summary>
        private  CobraPlayer realOwnerOfTheFool;
        private  CobraPlayer highestbidPlayer;
        private  CobraPlayer poigNeePlayer;
        private  CobraPlayer chelemPlayer;
        private  CobraPlayer petitAuBoutPlayer;
        /// <summary>
        /// True while the taker picks discards after the chien went to their hand. During that
        /// time, cards arriving in the "player-1" region refresh the discard button.
        /// </summary>
        private  bool _cardDiscarding;
        /// <summary>
        /// Set when StartDealingCards starts the animated deal. HandleOnDealFinished uses it to run
        /// the single-trump redeal check once, right after that deal, and not after later deals
        /// such as the last-trick animations.
        /// </summary>
        private  bool firstDeal = false;
        /// <summary>
        /// These flags gate ToggleViewLastTrick: a toggle is ignored while a last-trick deal
        /// animates or while the table is full. lastDiscardPileRegionId records the discard pile
        /// that most recently received cards from the table. lastTrickRegionId keeps the pile the
        /// shown trick came from, so HideLastTrick returns the cards there.
        /// </summary>
        private  bool isShowingLastTrick = false;
        private  bool isAnimatingLastTrick = false;
        private  bool canViewLastTrick = false;
        private  string lastTrickRegionId = null;
        private  string lastDiscardPileRegionId = null;

        /// <summary>
        /// Owner of the last completed trick. It is set both from the trick's winning card and from
        /// the discard pile that receives the trick, and it decides who leads next.
        /// </summary>
        private  CobraPlayer winnerLastTrick;

        /// <summary>
        /// One-based slot numbers within the whole deal sequence at which a card goes to the chien,
        /// sorted ascending. They are built by MakePositionListChienCards and reach every client
        /// through the RequestSetChienCardPositionList message.
        /// </summary>
        private  List<int> chienCardDealPositions = new List<int>();
        /// <summary>
        /// Threshold chosen in ShowChoosePoigneeScreen. ShowPoigneeToAll shows this many trumps,
        /// and CalculateScores passes it on for the bonus.
        /// </summary>
        private  int declaredPoigneeCount=0;

        public override GameStateUtil GameStateUtil {
            get { return gameStateUtil; }
        }

        public override IAIContainer AIContainer {
            get { return aiContainer; }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
            get {
                // A new generator is built on every access of this property.
                return new ScoreScreenInfoGeneraterTeamsSimple (false, true);
            }
        }


        protected override void Awake ()
        {
            base.Awake ();

            DiscardYourCards.SetActive(false);
            // The layout depends on room size; with four players this loads
            // "GameConfig/Layout/FrenchTarot_4".
            gameDataPath = "GameConfig/Layout/FrenchTarot_" + GameManager.Singleton.CurrentRoom.Players.Count;
            deckDataPath = "GameConfig/DeckData/FrenchTarot_data";

            gameStateUtil = new GameStateUtil ("frenchtarot", "1.0");
            gameStateUtil.GameStarted (GameManager.Singleton.CurrentRoom.Players [0]);
            aiContainer = new FrenchTarotAIContainer (this);
        }

        protected override void ApplyPreLayout ()
        {
            base.ApplyPreLayout ();
            // Cards are laid out by these lists: suits in the listed order with SUIT.NONE last,
            // and ranks from 22 down to 1, so higher ranks sort first.
            CCGManager.SuitSortIndex = new List<SUIT> { SUIT.SPADES, SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS ,SUIT.NONE};
            CCGManager.RankSortIndex = new List<int> { 22,21,20,19,18,17,16,15,14,13,12,11,10,9,8,7,6,5,4,3,2,1          };
            bidScreen.gameObject.SetActive(false);
            lastTrickScreen.SetActive(false);
        }

        protected override void ApplyPostLayout ()
        {
            base.ApplyPostLayout ();
            dealPatternThisGame = cgManager.Game.GetPropertyAsInt("dealpattern");
            minimumPoignee = cgManager.Game.GetProperty("poigneePlayers").Split(',').Select(int.Parse).ToList();
            List<IRegion> listofRegions = cgManager.GetRegions();
            // Every region except the discard piles loses its collider; only discard piles keep
            // theirs.
            foreach(RegionView ctRegion in listofRegions){
                
                if (ctRegion.GetData().Name != REGION_NAME_DISCARD_PILE){
                    ctRegion.GetComponent<Collider>().enabled = false;
                }
            }
        }

        protected override void SubscribeToEventHandlers ()
        {
            base.SubscribeToEventHandlers ();
        }

        protected override void UnsubscribeToEventHandlers ()
        {
            base.UnsubscribeToEventHandlers ();
        }

        protected override void AssignPlayersToRegions ()
        {
            List<CobraPlayer> roomPList = this.cgManager.Room.Players;
            // Seats are assigned relative to the local player. Room player i takes the layout
            // regions of id (meIndex - i), wrapped into range, so the local player always gets id
            // 0. With four players and meIndex 2, players 0 to 3 get ids 2, 1, 0 and 3.
            int meIndex = roomPList.FindIndex (plyr => plyr.IsMe ());

            for (int i = 0; i < this.cgManager.Room.Players.Count; i++) {
                int listIndex = meIndex - i;
                if (listIndex < 0) {
                    listIndex += this.cgManager.Room.Players.Count;
                }
                List<IRegion> regionList = this.cgManager.GetRegionsByPlayerId (listIndex);
                foreach (IRegion region in regionList) {
                    region.SetPlayer (this.cgManager.Room.Players [i]);
                }
            }
            foreach (CobraPlayer player2 in GameManager.Singleton.CurrentRoom.Players)
            {
                Debug.Log("playerstoregion : "+player2.Name()+"  "+this.cgManager.GetRegion(player2, REGION_NAME_HAND).GetData().Id);
            }
        }

        protected override void AssignPlayersToAvatars ()
        {
            if (cgManager.Room.Players.Count() == 0) {
                return;
            }

            // Avatars are indexed by the layout id of each player's hand region, so the seats from
            // AssignPlayersToRegions are needed first. Every point label starts at 0.
            foreach (CobraPlayer player in cgManager.Room.Players) {
                IRegion region = cgManager.GetRegion (player, REGION_NAME_HAND);
                int playerId = region.GetData ().PlayerId;
                avatars[playerId].avatarView.ShowLabel = true;
                avatars[playerId].SetPlayer(region.GetPlayer());
                SetLabelPoints(player,0);
            }

            ShowAllAvaters();
        }

        protected override void AssignAIToPlayers ()
        {
            if (cgManager.Room.Players.Count() == 0) {
                return;
            }
            base.AssignAIToPlayers ();
        }

        protected override void StartGame ()
        {
            // When a redeal stored a flag under the theme key (see RestartGame), the dealer comes
            // from GameData["dealer"]. Otherwise a random dealer is picked, but only if none is
            // set yet. Each start then draws fresh chien positions; their message also triggers
            // the master's shuffle.
            if (GameManager.Singleton.GameData.ContainsKey (GameManager.Singleton.CurrentGame.Theme.Key)) {
                cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData ["dealer"];
            } else if (cgManager.Dealer == null) {
                List<CobraPlayer> roomPList = cgManager.Room.Players;
                cgManager.Dealer = roomPList[UnityEngine.Random.Range(0, GameManager.Singleton.CurrentRoom.Players.Count)];
            }
            MakePositionListChienCards();

        }

        protected override void StartDealingCards(){
            List<IRegion> dealRegions = getDealregions();
            // The deal only starts when the region list has exactly 78 entries, one per card. With
            // four players and a deal pattern of 3, that is 6 rounds × 4 players × 3 cards = 72,
            // plus 6 chien slots. Any other combination leaves the deal unstarted.
            if(dealRegions.Count==78){
                IRegion firstRegion = cgManager.GetRegion (startRegion);
                cgManager.Deal (firstRegion, 1, new int[] {1}, dealRegions.ToArray (), 0.05f, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
                firstDeal=true;
            }
        }

        private List<IRegion> getDealregions(){

            List<IRegion> regionList = new List<IRegion>();

            ShowDealerIcon();
            List<IRegion> regionsToDeal = new List<IRegion>();

            // get list of regions to deal to, sorted by distance from dealer
            CobraPlayer p = cgManager.Dealer;
            
            // Hands are listed starting with the player after the dealer and ending with the
            // dealer. They are found by walking GetNextPlayer one time fewer than the player
            // count, then adding the dealer.
            for (int i = 0, ii = GameManager.Singleton.CurrentRoom.Players.Count; i < ii - 1; i++) {
                p = cgManager.GetNextPlayer (p);
                regionsToDeal.Add (cgManager.GetRegion (p, REGION_NAME_HAND));
            }
            regionsToDeal.Add (cgManager.GetRegion (cgManager.Dealer, REGION_NAME_HAND));

            // regionCounter is the 1-based slot the next entry will occupy. It is compared with
            // the next chien position before each player's packet, so at most one chien card goes
            // in per packet and the positions must be ascending.
            int regionCounter= 1 ;
            int nextChienCardIndex =0;
            for (int i = 0; i < chienCards; i++) {
                foreach (IRegion region in regionsToDeal) {
                    
                    // Example with deal pattern 3: the first chien position is v*3+1 for a drawn
                    // value v. regionCounter reaches that just before packet v (0-based); v=2
                    // gives slot 7, after two packets filling slots 1–6. Each later position adds
                    // its index i, because the i-1 earlier chien cards also used slots.
                    if(nextChienCardIndex < chienCardDealPositions.Count && regionCounter == chienCardDealPositions[nextChienCardIndex]){
                        regionList.Add(cgManager.GetRegion (REGION_TABLE_CHIEN ));
                        regionCounter++;
                        nextChienCardIndex++;
                    }
                    for(int j =0;j < dealPatternThisGame;j++){

                        regionList.Add (region);
                        regionCounter++;
                    }
                }
            }
            return regionList;
        }


        protected override void HandleOnDealFinished (IRegion fromRegion)
        {
            base.HandleOnDealFinished (fromRegion);
            if (firstDeal) {
                firstDeal = false;
                // Only the master decides a redeal: it logs the event and broadcasts "redeal",
                // which every client answers with RestartGame. Non-master clients skip this branch
                // and carry on. The bid activation below is master-only and is also skipped while
                // a single-trump hand exists.
                if (cgManager.IsMaster && (OnePlayerWithJustOneTrump())) {
                    gameStateUtil.AddNode ("OnePlayerWithJustOneTrump", null, "redeal", cgManager.ActivePlayer, "Redeal", "ForPlayerWithOneTrump");

                    CobraObject messageData = new CobraObject();
                    messageData.Put(COMMAND, "redeal");
                    this.cgManager.SendRoomMessage(messageData, true);
                    return;
                }
            }

            // ShowLastTrick and HideLastTrick deal out of these regions. Their completion only
            // ends that animation and must not start bidding again.
            if(fromRegion.GetData().Name == REGION_NAME_DISCARD_PILE || fromRegion.GetData().Name == REGION_NAME_LAST_TRICK){
                DebugConsole.Log("HandleOnDealFinished from last trick");
                isAnimatingLastTrick = false;
                return;
            }
                DebugConsole.Log("HandleOnDealFinished");

            aiContainer.CheckOwnHands ();
            gameStateUtil.SetPlayerInfo (cgManager, true);

            // Bidding starts with the player after the dealer, the same player who receives the
            // first packet.
            if (cgManager.IsMaster && (!OnePlayerWithJustOneTrump())) {
                cgManager.ActivatePlayer (cgManager.GetNextPlayer(cgManager.Dealer), PLAYER_ACTION_CHOOSE_BID, DEFAULT_ACTION_TIME, true);
            }
            CGManager.GetRegion (CGManager.Me, REGION_NAME_HAND).SetSort ("suit_rank");


        } 

        /// <summary>
        /// Returns true as soon as any hand holds exactly one card of the trump suit. A hand with
        /// no trumps or with several does not count.
        /// </summary>
        private bool OnePlayerWithJustOneTrump(){
            
        foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                List<IRegionObject> handCards = this.CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                List<IRegionObject> trumpCards = new List<IRegionObject>();
                foreach (IRegionObject card in handCards)
                {
                    if (((ClassicCard)card.GetData()).Suit == trump)
                    {
                        trumpCards.Add(card);
                    }
                }
                if (trumpCards.Count() == 1)
                {
                    return true;
                }
            }
            return false;
        }

        private void LookingForPoignée(){
            // When several players qualify, the last one in room order is kept, because the loop
            // keeps overwriting. Only that player is offered the poignée.
            CobraPlayer playerWithPoignee = null;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
                if(TrumpsList(player).Count >= minimumPoignee.First()){
                    playerWithPoignee = player;
                }
            }
                CobraObject messageData = new CobraObject ();
                messageData.Put (COMMAND, "LookingForPoigneeMessage");
            // With no qualifying player, a random wait of 3 to 6 whole seconds is sent (Next
            // excludes its upper bound), so all clients pause for the same time. A qualifying
            // player is sent with DEFAULT_ACTION_TIME_CHOOSING_POIGNEE, the value the receiver
            // uses to tell the two cases apart.
            if(playerWithPoignee == null){
                System.Random randomnumber = new System.Random ();
                float time = randomnumber.Next(3, 7);
                messageData.Put("time",(double)time);
            } else{
                messageData.Put("time",(double)DEFAULT_ACTION_TIME_CHOOSING_POIGNEE);
                messageData.Put("player",playerWithPoignee.ToCobraObject());
            }
                this.cgManager.SendRoomMessage (messageData, true);
        }

        private List<IRegionObject> TrumpsList(CobraPlayer player){
            return FrenchTarotUtil.TrumpsList(player, REGION_NAME_HAND, CCGManager);
        }

        protected override void HandleOnPlayerActivatedWithAction (CobraPlayer player, string action, float time)
        { if (action == PLAYER_ACTION_CHOOSE_POIGNEE) {
                if (lastAction.ContainsKey (player.Id ())) {
                    lastAction [player.Id ()] = action;
                }
                ActivateAIHandling (player, action, time);
            } else {
                base.HandleOnPlayerActivatedWithAction (player, action, time);
            }

            switch (action) {
            case PLAYER_ACTION_CHOOSE_BID:
                    if (player.IsMe()) {
                        ShowChooseBidScreen ();
                    } else {
                        ShowBidBeingChosenScreen ();
                    }
                break;
            case PLAYER_ACTION_CHOOSE_CHIENDISCARD:
                    if(player.IsMe()){
                    RemoveCardsFromHand(player);
                }else{
                    ShowPlayerIsRemovingCards ();
                }
                break;
            case PLAYER_ACTION_CHOOSE_POIGNEE:
                    ShowChoosePoigneeScreen ();
                break;
                    case PLAYER_ACTION_THROW_CARD:
                        OnPlayerMustThrowCard (player);
                        break;
                    default:
                        break;
                }
           
        }

        private void OnPlayerMustThrowCard(CobraPlayer player)
        {
            if (player.IsMe())
            {
                this.cgManager.CancelTouchOnHoldingCards();
                this.cgManager.StopAllMovement();
                this.cgManager.GetRegion(player, REGION_NAME_HAND).SortAndLayout();
                MonoSingleton<QuickChat>.Instance.Send(this.cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
                EnableUI(true);
                return;
            }
            EnableUI(false);
        }


        private void RemoveCardsFromHand(CobraPlayer player){
            CardPassingMessage ("game.frenchtarot.choose6cardstoremove", null);

            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
            cgManager.GetRegion(REGION_TABLE_CHIEN ).GetData().CanTakeCards = true;
            cgManager.GetRegion(REGION_TABLE_CHIEN ).GetData().CanDropCards = true;
            cgManager.GetRegion(player, REGION_NAME_HAND).GetData().CanTakeCards = true;
            cgManager.GetRegion(player, REGION_NAME_HAND).GetData().CanDropCards = true;
            
            this.cgManager.CancelTouchOnHoldingCards();
            this.cgManager.StopAllMovement();
            DetermineDiscardCards ();
            MonoSingleton<QuickChat>.Instance.Send(this.cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
        }

        protected override void ActivateAIHandling (CobraPlayer player, string action, float time)
        {
            // Only the master drives automatic moves. The given time is first adjusted through
            // GetPlayerTime with the player's hand size. Nothing happens unless the active player
            // is AI or the game is in quick play.
            if (!cgManager.IsMaster) {
                return;
            }
            time = GetPlayerTime (player, time, CGManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ().Count);

            if (cgManager.ActivePlayer.IsAI () || QuickPlay()) {
                switch (action) {
                case PLAYER_ACTION_CHOOSE_BID:
                        StartPlayerCoroutine (player, AutoChooseBid (time, player));
                    break;
                case PLAYER_ACTION_CHOOSE_POIGNEE:
                        StartPlayerCoroutine (player, AutoChoosePoignee (time, player));
                    break;
                case PLAYER_ACTION_THROW_CARD:
                        StartPlayerCoroutine (player, AutoThrowCardForPlayer (time, player));
                    break;
                case PLAYER_ACTION_CHOOSE_CHIENDISCARD:
                        // AI takers wait one second before the discard routine; a human in quick
                        // play keeps the adjusted time.
                        if(player.IsAI()){
                           time = 1; 
                        }
                        AutoChooseChienDiscards(player,time);
                    break;
                default:
                    break;
                }
            }
        }
        private IEnumerator AutoThrowCardForPlayer(float delay, CobraPlayer player) {
            yield return new WaitForSeconds (delay);
            IRegion reg = this.CGManager.GetRegion (REGION_ID_TABLE);
            IRegionObject card = aiContainer.GetCardToPlay (player, reg);
            PlayCardToRegion (card, reg);
        }

        private IEnumerator AutoChoosePoignee(float delay, CobraPlayer player){
            yield return new WaitForSeconds(delay);
            List<IRegionObject> handTrumpCards = TrumpsList(player);
            bool ChosePoignee =aiContainer.ChoosePoignee(player,handTrumpCards,minimumPoignee);
            if(ChosePoignee){
                OnYesPoignee();
            }else{
                OnNoPoignee();
            }
        }

        private void AutoChooseChienDiscards (CobraPlayer player, float maxTime) {
            List<IRegionObject> playerCards = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            // The AI is asked to prepare its discards first; the coroutine collects them later
            // through GetChienCardToDiscard.
            aiContainer.PrepareChienCardToDiscard(player, playerCards, chienCards);
            StartPlayerCoroutine(player, AutoChooseChienDiscardsThrowing(null,maxTime,player));
        }

        private IEnumerator AutoChooseChienDiscardsThrowing (List<IRegionObject> disCardCards, float maxTime, CobraPlayer player) {
            yield return new WaitForSeconds (maxTime);
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // Polls the AI once per frame until it returns a list; the stopwatch measures that
            // wait.
            while (disCardCards == null) {
                disCardCards = aiContainer.GetChienCardToDiscard(player);
                if (disCardCards == null) {
                    DebugConsole.Log ("Thread wasn't ready yet, we need to keep on waiting for it");
                    yield return null;
                }
            }
            watch.Stop();
            float elapsedMs = watch.ElapsedMilliseconds;

            float remainingTime = GetAvatar (cgManager.ActivePlayer).GetRemainingTime ();
            // GetRemainingTime returning -1 is treated as no running timer. The remaining time is
            // then derived from CHIENDISCARD_ACTION_TIME minus the initial wait and the measured
            // poll time.
            if(remainingTime == -1){
                remainingTime = CHIENDISCARD_ACTION_TIME - maxTime - (elapsedMs);
            }

            List<float> randomTimes = new List<float>();
            // Count+1 random delays are drawn, each below remainingTime/(Count+1), and only the
            // first Count are used, so their total stays under remainingTime. With 30 seconds and
            // 6 discards, each delay is below about 4.3 seconds.
            for (int i = 0; i <= disCardCards.Count ; i++) {
                randomTimes.Add(UnityEngine.Random.Range(0f,remainingTime/(disCardCards.Count +1)));
            }
            
            List<IRegionObject> chienCards = CGManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList();
            
            // Chien cards still on the table are first moved into the taker's hand, last card
            // first.
            if(chienCards.Count != 0){
                IRegion toRegion = cgManager.GetRegion (highestbidPlayer , REGION_NAME_HAND);
                for (int i = chienCards.Count - 1; i >= 0 ; i--) {
                    yield return new WaitForSeconds(0f);
                    cgManager.MoveCardToRegion(chienCards[i], toRegion);
                }
            }

            // The chosen discards then go to the chien region, one at a time with the random
            // delays. OnDone afterwards broadcasts the end of the discard step.
            for (int i = 0; i < disCardCards.Count; i++) {
                cgManager.MoveCardToRegion(disCardCards[i],CGManager.GetRegion(REGION_TABLE_CHIEN));
                if(randomTimes[i] > 0){
                    yield return new WaitForSeconds(randomTimes[i]);
                }
            }

            OnDone();
        }

        private IEnumerator AutoChooseBid (float delay, CobraPlayer player) {
            yield return new WaitForSeconds (delay);
            BID chosenBid = aiContainer.ChooseBid (player, this.CGManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList (), highestBid);
            // BID.NONE from the AI means pass. Any other bid goes through the same request as a
            // human bid, which is dropped unless that player is active.
            if (chosenBid == BID.NONE) {
                PassBid ();
            } else {
                SendRequestSetBid (chosenBid, player);
            }
        }

        protected override void CalculatePlayerWinnings ()
        {
            // The local player gains the game only when their points for the last round are
            // positive.
            if (GameManager.Singleton.PointManager.GetPointsLastRound (GameManager.Singleton.CurrentRoom.Me) > 0) {
                GameManager.Singleton.GainCurrentGame ();
            }
        }

        protected override void CalculateScores(){
            Team takerTeam = this.cgManager.GetTeamByPlayer(highestbidPlayer);
            // The taker's score starts at 25 and is built in a fixed order: fool correction, card
            // points, petit au bout ±10, the bid multiplier, then the poignée and chelem terms.
            // Only the parts added before the switch get multiplied.
            int scoreTaker = 25;
            if (realOwnerOfTheFool != null){
				// FrenchTarotUtil.ChangeFoolCardFromDiscardPiles is called with the team indexes
				// swapped, depending on whether the fool's owner belongs to TeamList[0].
				if(CCGManager.PlayerIsPartOfTeam(realOwnerOfTheFool, this.CCGManager.TeamList [0])){
                    FrenchTarotUtil.ChangeFoolCardFromDiscardPiles(this.CCGManager ,1,0);
                }else{
                    FrenchTarotUtil.ChangeFoolCardFromDiscardPiles(this.CCGManager ,0,1);
                }
            }

            scoreTaker += FrenchTarotUtil.GetPointsByCardsWon(GetPoints(takerTeam.MemberList.First().Player), neededPointsToWin ,FrenchTarotUtil.getDiscardRegionObjectListFromTeam(takerTeam.MemberList,CCGManager));
            // Adds 10 when the petit au bout went to the taker's team and subtracts 10 otherwise.
            // Because this comes before the multiplier, a GARDE turns it into ±20.
            if (petitAuBoutPlayer != null){
                if(CCGManager.PlayerIsPartOfTeam(petitAuBoutPlayer, takerTeam)){
                    scoreTaker+= 10;
                }else{
                    scoreTaker-= 10;
                }
            }
            switch (highestBid)
            {
                case BID.GARDE:
                    scoreTaker *= 2;
                    break;
                case BID.GARDESANSCHIEN:
                    scoreTaker *= 4;
                    break;
                case BID.GARDECONTRECHIEN:
                    scoreTaker *= 6;
                    break;
                default:
                    break;
            }
            if(poigNeePlayer != null){
                // The poignée term depends on whether the taker won. This is checked again with
                // TakerHasWon on the same inputs that gave the card points.
                bool pointsInLocalDiscardPile = FrenchTarotUtil.TakerHasWon(GetPoints(takerTeam.MemberList.First().Player), neededPointsToWin ,FrenchTarotUtil.getDiscardRegionObjectListFromTeam(takerTeam.MemberList,CCGManager));
                scoreTaker += FrenchTarotUtil.GetPointsforTakerPoignee(pointsInLocalDiscardPile,declaredPoigneeCount,minimumPoignee,poigneePointList);
            }
            // chelem stays true unless an announced chelem succeeded. The unannounced check below
            // therefore runs when none was announced or when an announced one failed. In the
            // failed case the count is neither 0 nor 78, so that check adds nothing.
            bool chelem = true;
            if(chelemPlayer != null){
                gameStateUtil.AddNode ("chelemPlayerAnnounced", null, "YesChelem", chelemPlayer, null);
                int intList = FrenchTarotUtil.getDiscardRegionObjectListFromTeam(takerTeam.MemberList,CCGManager).Count();
                // A count of 78 means the taker's team took every card, and 0 means it took none.
                // Relative to the taker, the announcer's side gains 400 on success and loses 200
                // on failure.
                if(intList == 0 || intList == 78){
                    gameStateUtil.AddNode ("chelemPlayerAnnounced", null, "yesChelemGotIt", chelemPlayer, "chelem", "haseGotIt");
                    chelem = false;
                    if(CCGManager.PlayerIsPartOfTeam(chelemPlayer, takerTeam)){
                        scoreTaker+= 400;
                    }else{
                        scoreTaker-= 400;
                    }
                }else{
                    gameStateUtil.AddNode ("chelemPlayerAnnounced", null, "yesChelemNotGotIt", chelemPlayer, "chelem", "haseNOTGotIt");
                    if(CCGManager.PlayerIsPartOfTeam(chelemPlayer, takerTeam)){
                        scoreTaker-= 200;
                    }else{
                        scoreTaker+= 200;
                    }
                }
            }
            if(chelem){
                int intList = FrenchTarotUtil.getDiscardRegionObjectListFromTeam(takerTeam.MemberList,CCGManager).Count();
                // For an unannounced chelem, all 78 cards to the taker's team add 200, and none
                // subtracts 200.
                if(intList == 0 || intList == 78 ){
                    if(intList == 78){
                        gameStateUtil.AddNode ("Chelem", null, "NonAnoncé", null, "chelem", "takerTeam");
                        scoreTaker+= 200;
                    }else{
                        gameStateUtil.AddNode ("Chelem", null, "NonAnoncé", null, "chelem", "defenderteam");
                        scoreTaker-= 200;
                    }
                }
            }
            Team defenderTeam = CCGManager.GetTeamByPlayer(CCGManager.GetOpponents(highestbidPlayer).First());
            // Each defender gets the negative of the taker's per-opponent score, and the taker
            // gets that score times the number of opponents, so the round sums to zero. With 4
            // players and a taker score of 50, each defender gets −50 and the taker gets 150.
            int scoreDeffender = scoreTaker*-1;
            scoreTaker *= GameManager.Singleton.CurrentRoom.Players.Count -1 ;
            Debug.Log("scoreTaker :"+scoreTaker);
            Debug.Log("defenderscore :"+scoreDeffender);
            foreach (TeamMember player in defenderTeam.MemberList){
                GameManager.Singleton.PointManager.SetPoints(player.Player, scoreDeffender);
            }
            foreach (TeamMember player in takerTeam.MemberList){
                GameManager.Singleton.PointManager.SetPoints(player.Player, scoreTaker);
            }

            Dictionary<CobraPlayer ,string> score = new Dictionary<CobraPlayer ,string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players){
                score.Add(player ,GameManager.Singleton.PointManager.GetPointsLastRound(player)+ string.Empty);
            }
            gameStateUtil.GameEnded (score);
            Debug.Log(gameStateUtil.ToString ());
        }

        protected override void CompleteDealIfNeeded ()
        {
            // If the deal was cut short, every card goes back to the deck and the same region list
            // is dealt instantly. The chien slots therefore stay where the broadcast positions put
            // them.
            if (!dealIsFinished) {
                dealIsFinished = true;

                ReturnAllCardsToDeck ();

                List<IRegion> regionList = getDealregions();
                CCGManager.InstantDeal (CGManager.GetRegion (startRegion), 1, new int[] { 1 }, regionList.ToArray());
                CGManager.GetRegion (CGManager.Me, REGION_NAME_HAND).SetSort ("suit_rank");
            }
        }

        protected override void DetermineAIHandling() {
        if (cgManager.IsMaster)
        {
            DebugConsole.Log("DetermineAIHandling :: I'm master, taking over AI control! activePlayer:" + cgManager.ActivePlayer);
            // Nothing is decided while dealing; the end of the deal triggers the next step through
            // HandleOnDealFinished.
            if (cgManager.IsDealing)
            {
                return;
            }
            IRegion tableReg = CGManager.GetRegion(REGION_ID_TABLE);

            string activePLayerLastAction = null;
            if (cgManager.ActivePlayer != null)
            {
                activePLayerLastAction = GetPlayerLastAction(cgManager.ActivePlayer);
            }

            // The checks run from the earliest phase to the latest, and the first match wins. In
            // order: an open bid screen resumes a bid or poignée choice, chien cards with a known
            // taker resume the chien step, then the discard choice, a full table, a half-moved
            // trick and finally normal turn order.
            if (bidScreen.gameObject.activeSelf)
            {
                DebugConsole.Log("trumpscreen is active, checking state... or trumpscreen has yet to be shown");
                if (cgManager.ActivePlayer != null)
                {
                    if (activePLayerLastAction == PLAYER_ACTION_CHOOSE_POIGNEE)
                    {
                        float remainingTime = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                        ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_CHOOSE_POIGNEE, remainingTime);
                    }
                    else if (activePLayerLastAction == PLAYER_ACTION_CHOOSE_BID)
                    {
                        float remainingTime = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                        ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_CHOOSE_BID, remainingTime);
                    }
                }
            }
            else if (highestbidPlayer != null && cgManager.ActivePlayer != null && cgManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList().Count != 0)
            {
                List<IRegionObject> chienCards = cgManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList();
                // The owner of the first chien card decides the path: with an owner the chien step
                // restarts through HandleChienCards, without one the cards are sent on as
                // discards.
                if (chienCards[0].GetOwner() != null)
                {
                    HandleChienCards();
                }
                else
                {
                    discardChienCardsFromPlayer();
                }
            }
            else if (activePLayerLastAction == PLAYER_ACTION_CHOOSE_CHIENDISCARD)
            {
                float remainingTime = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_CHOOSE_CHIENDISCARD, remainingTime);
            }
            else if (tableReg.GetRegionObjectList().Count == GameManager.Singleton.CurrentRoom.Players.Count)
            {
                    HandleCardOnTable();
            }
            else
            {
                int countOfWinnerDiscardPile = 0;
                if (winnerLastTrick != null)
                {
                    countOfWinnerDiscardPile = cgManager.GetRegion(winnerLastTrick , REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count;
                }
                // A winner's discard pile whose size is not a multiple of the player count means a
                // trick was only partly moved. The cards still on the table are moved there, and
                // the winner is then activated.
                if (countOfWinnerDiscardPile != 0 && countOfWinnerDiscardPile % GameManager.Singleton.CurrentRoom.Players.Count != 0)
                {
                    DebugConsole.Log("The master was discarding cards...");
                    List<IRegionObject> cardList = tableReg.GetRegionObjectList();
                    StartPlayerCoroutine(cgManager.Me, DiscardCardsAndActivatePlayer(cardList, cgManager.GetRegion(winnerLastTrick  , REGION_NAME_DISCARD_PILE), winnerLastTrick ));
                }
                else if (HasThrownCard(cgManager.ActivePlayer))
                {
                    DebugConsole.Log("The active player threw a card already so I'm just activating the next player.");
                    CobraPlayer nextToThrow = cgManager.GetNextPlayerByTeams();
                    cgManager.ActivatePlayer(nextToThrow, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
                else if (tableReg.GetRegionObjectList().Count == 0)
                {
                    // With an empty table, all hands empty ends the round. No active player and no
                    // previous winner means the first trick, led by the player after the dealer.
                    // Otherwise the last trick's winner leads.
                    if (AllPlayersHaveNumberOfCardsInHand(0))
                    {
                        SendRoundFinishedMessage();
                    }
                    else if (cgManager.ActivePlayer == null && winnerLastTrick == null)
                    {
                        CobraPlayer nextToThrow = cgManager.GetNextPlayer(cgManager.Dealer);
                        cgManager.ActivatePlayer(nextToThrow, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                    }
                    else
                    {
                            DebugConsole.Log("FrenchTarot : DetermineAI : LastTrickWinner : "+ winnerLastTrick);
                            if (winnerLastTrick != null)
                            {
                                 cgManager.ActivatePlayer(winnerLastTrick, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                            }
                    }
                }
                else
                {
                    DebugConsole.Log("The active player didn't throw a card yet so I'm doing it for it.");
                    float remainingTime = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                    ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, remainingTime);
                }
            }
        }
    }


        public override List<IRegionObject> GetPossibleCardsToPlay (CobraPlayer player, IRegion region)
        {
            return FrenchTarotUtil.GetPossibleCardsToPlay(CCGManager , trump,player,region.GetRegionObjectList ());
        }

        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            // Only active players may move cards. A table drop is refused when the player already
            // has a card in the trick, or when the card is not among the playable ones.
            if (cgManager.ActivePlayers.Contains(player))
            {
                if(region.GetData().Id == REGION_ID_TABLE){
                    if (region.GetData().Id == REGION_ID_TABLE)
                    {
                        // check if player has already played a card during this trick
                        int count = region.GetRegionObjectList().Count(value => value.GetOwner().Id() == card.GetOwner().Id());
                        if (count > 0)
                        {
                            DebugConsole.LogWarning("HandleOnRequestCardMoveToRegion: player already has card on table");
                            return false;
                        }
                        List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                        bool validCard = FrenchTarotUtil.GetPossibleCardsToPlay(cgManager, SUIT.NONE,player,tableCards).Count(value => value.GetData().Id == card.GetData().Id) == 1;
                        if (!validCard)
                        {
                            DebugConsole.LogWarning("Invalid card move request to table, card: " + card.GetData().Id);
                        }
                        return validCard;
                    }
                }else if (region.GetData().Id == REGION_TABLE_CHIEN)
                {
                    int count = cgManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList().Count;
                    // The chien region accepts cards only while it holds fewer than chienCards, so
                    // at most six can be put back.
                    if(count <chienCards ){
                        return true;
                    }return false;
                }else{
                    if (region.GetData().Name == REGION_NAME_HAND)
                    {
                        // && binds tighter than ||, so the hand accepts the card when the owner
                        // moves it with time left, or in any case whenever quick play is off.
                        if (card.GetOwner() == player && GetAvatar (player).GetRemainingTime()>0 || !QuickPlay())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        private void HandleCardsToDismissButton(){
            int count = cgManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList().Count;
            // The discard button is shown only when the chien region holds exactly chienCards
            // cards; any other count hides it.
            if(count == chienCards){
                DiscardYourCards.SetActive(true);
            }else{
                DiscardYourCards.SetActive(false);
            }
        }

        private void OnDone(){
            // The master ends the discard turn. Every client then runs discardChienCardsFromPlayer
            // when the "OnDone" message arrives.
            if(cgManager.IsMaster){
               cgManager.DeactivateAllPlayers();
            }
            CobraObject data = new CobraObject();
            data.Put(COMMAND, "OnDone");
            this.cgManager.SendRoomMessage(data, true);
        }

        private void OnNoPoignee () {
            // StopAllCoroutines halts the coroutines started on this component before the choice
            // is broadcast.
            StopAllCoroutines ();
            CobraObject messageData = new CobraObject ();
            messageData.Put (COMMAND, "OnNoPoignee");
            this.cgManager.SendRoomMessage (messageData, true);
        }
        private void OnYesPoignee () {
            StopAllCoroutines ();
            // The declared threshold and the active player are logged. The message carries the
            // active player, who becomes poigNeePlayer on every client.
            gameStateUtil.AddNode ("PoigneePlayer", null, "YesPoignee", cgManager.ActivePlayer, "poigneeCount", declaredPoigneeCount+string.Empty);
            CobraObject messageData = new CobraObject ();
            messageData.Put (COMMAND, "OnYesPoignee");
            messageData.Put("player",cgManager.ActivePlayer.ToCobraObject());
            this.cgManager.SendRoomMessage (messageData, true);
        }

        private IEnumerator ShowPoigneeToAll(CobraPlayer activePlayer){
            List<IRegionObject> suitCards = TrumpsList(activePlayer);
            // Trumps are sorted, and the first declaredPoigneeCount of them go one by one to the
            // showing region. After DELAY_BEFORE_THROWING they return to the hand, last first. The
            // first trick starts only once all are back.
            suitCards = FrenchTarotUtil.GetAndSortCards(suitCards);
            int i = 0;
                foreach (IRegionObject card in suitCards)
                {
                    if (i < declaredPoigneeCount)
                    {
                        yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                        cgManager.MoveCardToRegion(card, CGManager.GetRegion(REGION_TABLE_SHOWINGOFFTRUMPS));
                        i++;
                    }
                }
                yield return new WaitForSeconds(DELAY_BEFORE_THROWING);
                IRegion toRegion = cgManager.GetRegion (activePlayer , REGION_NAME_HAND);
                List<IRegionObject> trumpCards = CGManager.GetRegion(REGION_TABLE_SHOWINGOFFTRUMPS).GetRegionObjectList();
                for (int j = trumpCards.Count -1; j >=0 ; j--) {
                    yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                    cgManager.MoveCardToRegion(trumpCards[j], toRegion);
                }
                OnSetFirstPlayerAndStartGame ();
        }

        protected override void HandleOnCardEnterRegion (IRegion region, IRegionObject card)
        {
            base.HandleOnCardEnterRegion (region, card);
            string regionId = region.GetData ().Id;
            string regionName = region.GetData().Name;
            if (regionId == REGION_ID_TABLE) {
                // For each table card, a throw node goes into the current trick's log and the AI
                // is told about the card. The local controls are disabled at once.
                int noTricks = gameStateUtil.GetNumTricks ();
                Dictionary<string,object> carData = new Dictionary<string,object> ();
                carData.Add("card", this.gameStateUtil.CreateCardNode (card));

                gameStateUtil.AddDataToNode (gameStateUtil.AddNode ("trick", noTricks + string.Empty, "throw-card", card.GetOwner ()), carData);
                aiContainer.CardThrownByPlayer (card, card.GetOwner (), region);
                if (cgManager.ActivePlayer.IsMe ()) {
                    EnableUI (false);
                }
                DisableAllAvatars ();
                // When the trick is complete, viewing the last trick is blocked and any shown last
                // trick is hidden after a delay. The values of the trick's cards are summed and
                // logged with the winner.
                if (region.GetRegionObjectList ().Count == GameManager.Singleton.CurrentRoom.Players.Count) {
                    canViewLastTrick = false;
                    HideLastTrickBecauseOfTableFull();

                    int score = 0;
                    for (int i = 0; i < region.GetRegionObjectList().Count ; i++) {
                        score+= ((ClassicCard)region.GetRegionObjectList() [i].GetData()).Value;
                    }
                    var winningCard = FrenchTarotUtil.CalculateWinningCard (region.GetRegionObjectList(),trump,false);
                    CobraPlayer winningPlayer = winningCard.GetOwner();
                    Dictionary<string,object> newTrickData = new Dictionary<string,object> ();
                    newTrickData.Add("score",score);
                    gameStateUtil.AddDataToNode (gameStateUtil.AddTrickNode (winningPlayer), newTrickData);
                }
                // Only the master stops the active player's coroutines. HandleCardOnTable then
                // runs on every client, but only the master activates anyone there.
                if(cgManager.IsMaster){
                    StopPlayerCoroutines(cgManager.ActivePlayer);
                }
                HandleCardOnTable();
            } else if (regionId == REGION_TABLE_CHIEN ){

                // Only the taker sees chien cards face up and can handle them. For PETIT and
                // GARDE, each arrival updates the discard button.
                if(cgManager.Me == highestbidPlayer){
                    card.Enable();
                        card.FaceUp ();
                    if(highestBid== BID.PETIT || highestBid == BID.GARDE){
                        HandleCardsToDismissButton();
                    }
                }
                // Once a poignée has been declared, cards entering the chien are turned face up
                // for everyone.
                if(poigNeePlayer != null){
                    card.FaceUp();
                }
                
            }else if (region.GetData().Id == REGION_PLAYER_1 && _cardDiscarding){
                if(highestBid== BID.PETIT || highestBid == BID.GARDE){
                    HandleCardsToDismissButton();
                }
            }
            // A discard pile fed from the table marks where the last trick went. When its count
            // reaches a multiple of the player count, the trick is complete. Viewing is then
            // allowed if the active player still has cards, and the pile's owner becomes
            // winnerLastTrick.
            if(regionName == REGION_NAME_DISCARD_PILE && card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE){
                lastDiscardPileRegionId = regionId;


            if (region.GetRegionObjectList().Count % GameManager.Singleton.CurrentRoom.Players.Count == 0 && cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count !=0) {
                canViewLastTrick = true;
            }

            if(region.GetRegionObjectList().Count % GameManager.Singleton.CurrentRoom.Players.Count == 0){
                lastTrickButton.SetActive(true);
                    winnerLastTrick = region.GetPlayer();
                }
            }
            // Any change to a discard pile refreshes every player's label with GetPoints; the cast
            // to int drops the fraction, so 49.5 shows as 49.
            if(regionName == REGION_NAME_DISCARD_PILE){
                foreach (CobraPlayer pp in cgManager.Room.Players)
                {
                    SetLabelPoints(pp, (int) GetPoints(pp));
                }
            }
        }

        protected override void HandleOnPlayerReplaced (Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            base.HandleOnPlayerReplaced (services, room, newPlayer, oldPlayer);
            // The chain stops at the first field that holds the old player, so only one role field
            // is switched per replacement.
            if (highestbidPlayer == oldPlayer) {
                highestbidPlayer = newPlayer;
            } else if (realOwnerOfTheFool == oldPlayer) {
                realOwnerOfTheFool = newPlayer;
            } else if (poigNeePlayer == oldPlayer) {
                poigNeePlayer = newPlayer;
            } else if (chelemPlayer == oldPlayer) {
                chelemPlayer = newPlayer;
            } else if (petitAuBoutPlayer == oldPlayer) {
                petitAuBoutPlayer = newPlayer;
            }

        }

        private double GetPoints(CobraPlayer player){
            Team player_team = null;
            double points = 0;

            // A player not in TeamList[0] is counted with TeamList[1]. The points are the summed
            // card values of that team's discard piles.
            if (cgManager.PlayerIsPartOfTeam(player, this.cgManager.TeamList [0])) {
                player_team = this.cgManager.TeamList [0];
            } else {
                player_team = this.cgManager.TeamList [1];
            }

            List<IRegionObject> temp = FrenchTarotUtil.getDiscardRegionObjectListFromTeam(player_team.MemberList,CCGManager);

            foreach (IRegionObject card in temp) {
                points += ((ClassicCard)card.GetData ()).Value;
            }

            // With a known fool owner, the owner's team gets 45 added, and 5 removed once if its
            // pile holds a card of value 5. Any other team gets 45 removed, and 5 added back once
            // when the scanned list holds such a card.
            if (realOwnerOfTheFool != null)
            {

                if (CCGManager.PlayerIsPartOfTeam(realOwnerOfTheFool, player_team))
                {
                    points += 45;
					if(temp.Count != 0){
						foreach (IRegionObject card in temp) {
	                        if(((ClassicCard)card.GetData ()).Value == 5){
	                            points -= 5;
	                            break;
	                        }
						}
					}
                }
                else
                {
                    points -= 45;
					foreach(Team team in this.CCGManager.TeamList){
						if(team != player_team){
							List<IRegionObject> tempTeam = FrenchTarotUtil.getDiscardRegionObjectListFromTeam(player_team.MemberList,CCGManager);
							if(tempTeam.Count != 0){
								foreach (IRegionObject card in tempTeam) {
			                        if(((ClassicCard)card.GetData ()).Value == 5){
			                            points += 5;
			                            break;
			                        }
								}
							}
						}
					}       
                    }
                }
            // The sum is divided by 10: values totalling 455, plus 45, minus 5 give 49.5.
            return points /10;
        }

        private void HandleCardOnTable(){
            List<IRegionObject> cardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList ();
            // A full table ends the trick; otherwise the master activates the next player in seat
            // order.
            if (cardList.Count == GameManager.Singleton.CurrentRoom.Players.Count) {
                FullTrickEndHandling (cardList);
            } else {
                CobraPlayer nextTOThrow = cgManager.GetNextPlayer(cgManager.ActivePlayer);
            if (cgManager.IsMaster) {
                cgManager.ActivatePlayer (nextTOThrow, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
            }
        }

        private void FullTrickEndHandling (List<IRegionObject> cardList) {

	IRegionObject winningCard;	
            // On the last trick (active hand empty), CalculateWinningCard gets true when one team
            // has no discards yet, and false otherwise.
            if (cgManager.GetRegion (cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList ().Count == 0 ) {
                if(FrenchTarotUtil.getDiscardRegionObjectListFromTeam(cgManager.TeamList[0].MemberList,CCGManager).Count == 0 || FrenchTarotUtil.getDiscardRegionObjectListFromTeam(cgManager.TeamList[1].MemberList,CCGManager).Count == 0 ){
	            winningCard = FrenchTarotUtil.CalculateWinningCard (cardList, trump,true);
                }else{
	            winningCard = FrenchTarotUtil.CalculateWinningCard (cardList, trump,false);
                }
            }else{
	            winningCard = FrenchTarotUtil.CalculateWinningCard (cardList, trump,false);
            }

                winnerLastTrick = winningCard.GetOwner();

            // A card of suit 0 and rank 1 in the last trick makes that trick's winner the
            // petit-au-bout player.
            if(cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0 ){
                foreach (IRegionObject card in cardList)
                {
                    if((int)((ClassicCard)card.GetData ()).Suit == 0 && ((ClassicCard)card.GetData ()).Rank == 1){
                        petitAuBoutPlayer = winnerLastTrick;
                    }
                }
            }
            Team allTeamCards = cgManager.GetTeamByPlayer(winnerLastTrick);
            //calculating & putting the fool to the right team
            if (cgManager.IsMaster) {
                // On tricks before the last, the master records the owner of a suit 0, rank 22
                // card as realOwnerOfTheFool when that owner is outside the winning team.
                if(cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count != 0 ){
                    foreach (IRegionObject card in cardList)
                    {
                        if((int)((ClassicCard)card.GetData ()).Suit == 0 && ((ClassicCard)card.GetData ()).Rank == 22 && !CCGManager.PlayerIsPartOfTeam(card.GetOwner(), allTeamCards)){
                                realOwnerOfTheFool = card.GetOwner();
                        }
                    }
                }
                // On the last trick, when both teams already have discards, such a card played by
                // the winning team sets realOwnerOfTheFool to that player's first opponent.
                if(this.cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0 && FrenchTarotUtil.getDiscardRegionObjectListFromTeam(cgManager.TeamList[0].MemberList,CCGManager).Count != 0 && FrenchTarotUtil.getDiscardRegionObjectListFromTeam(cgManager.TeamList[1].MemberList,CCGManager).Count != 0 ){
                    foreach (IRegionObject card in cardList)
                    {
                        if((int)((ClassicCard)card.GetData ()).Suit == 0 && ((ClassicCard)card.GetData ()).Rank == 22 && CCGManager.PlayerIsPartOfTeam(card.GetOwner(), allTeamCards)){
                            List<CobraPlayer> otherTeamplayers = CCGManager.GetOpponents(card.GetOwner());
                            realOwnerOfTheFool = otherTeamplayers[0];
                        }
                    }
                }

                // The master alone moves the trick to the winner's discard pile.
                IRegion discardPile = cgManager.GetRegion(winnerLastTrick, REGION_NAME_DISCARD_PILE);
                StartPlayerCoroutine (cgManager.Me, DiscardCardsAndActivatePlayer (cardList, discardPile, winnerLastTrick  ));
            }
        }
     

        private IEnumerator DiscardCardsAndActivatePlayer (List<IRegionObject> cardList, IRegion toRegion, CobraPlayer winningPlayer) {
            // The wait runs past the delayed last-trick hide. The cards are disabled so they
            // cannot be dragged during the move.
            yield return new WaitForSeconds (DELAY_BEFORE_DISCARDING + DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);

            cgManager.CancelTouchOnHoldingCards ();
            cgManager.StopAllMovement ();

            foreach (IRegionObject card in cardList) {
                card.Disable ();
            }

            // Cards move last to first, one per DELAY_BETWEEN_EACH_CARD_DISCARD. Afterwards the
            // master ends the round if the active player's hand is empty, or else lets the winner
            // lead.
            for (int i = cardList.Count - 1; i >= 0; i--) {
                yield return new WaitForSeconds (DELAY_BETWEEN_EACH_CARD_DISCARD);
                cgManager.MoveCardToRegion (cardList [i], toRegion);
            }

            if (cgManager.IsMaster) {
                // check if all players have no more cards in hand
                if (cgManager.GetRegion (cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList ().Count == 0) {
                    SendRoundFinishedMessage ();
                } else {
                    cgManager.ActivatePlayer (winningPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
                HandleOnCardHandlingSound (CardHandlingSoundType.DISCARD_CARDS, GameManager.Singleton.CurrentRoom.Players.Count);
            }
        }

        private void EnableUI(bool enable) {

            // true enables only the playable cards. false calls EnableCard on each card of the
            // local hand and closes the table to drops.
            if (enable) {
                DeterminePlayableCards ();
            } else {
                IRegion hand = cgManager.GetRegion (cgManager.Me, REGION_NAME_HAND);
                if (hand != null) {
                    List<IRegionObject> playerhand = hand.GetRegionObjectList ();
                    foreach (IRegionObject card in playerhand) {
                        EnableCard (card);
                    }
                }
            }
            cgManager.GetRegion (REGION_ID_TABLE).GetData().CanDropCards = enable;
        }

        private void ShowChooseBidScreen () {
            MonoSingleton<QuickChat>.Instance.Send(this.cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
            bidScreen.ShowChooseBid (highestBid);
        }

        private void ShowBidBeingChosenScreen () {
            bidScreen.ShowBidBeingChosenScreen(cgManager.ActivePlayer);
        }


        private void ShowChoosePoigneeScreen () {
            // minimumPoignee is walked from last to first and the first threshold not above the
            // trump count is taken, so the list is expected from smallest to largest. If no threshold fits,
            // IndexOf returns -1 and the next index throws; callers only activate a player who
            // reached minimumPoignee.First().
            int maxTrumps = TrumpsList(cgManager.ActivePlayer).Count();
            foreach (int item in Enumerable.Reverse(minimumPoignee)) {
                if(item <= maxTrumps) {
                    maxTrumps = item;
                    break;
                }
            }
            int index = minimumPoignee.IndexOf(maxTrumps);
            // Example: with thresholds {8, 10, 13} and 11 trumps, the reverse walk skips 13 and
            // stops at 10. Index 1 is used, so declaredPoigneeCount becomes 10 and "double" is
            // offered.
            declaredPoigneeCount = minimumPoignee[index];
            if(cgManager.ActivePlayer.IsMe()){
                bidScreen.showChooseIfYouWantPoigneeBonus(poigneeValue[index]);
            }
        }



        public void DeterminePlayableCards () {
            List<IRegionObject> cardsOnTable = cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ();
            List<IRegionObject> cardsInHand = cgManager.GetRegion (cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList ();

            // Every card of the active player's hand is disabled first; then only the cards
            // FrenchTarotUtil allows for the current table are enabled again.
            foreach (IRegionObject card in cardsInHand) {
                DisableCard (card);
            }
            List<IRegionObject> playableCards = FrenchTarotUtil.GetPossibleCardsToPlay(CCGManager , trump,cgManager.ActivePlayer,cardsOnTable);
            foreach (IRegionObject card in playableCards) {
                    EnableCard (card);
            }
        }
		
		private void DetermineDiscardCards () {
            List<IRegionObject> cardsInHand = cgManager.GetRegion (cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList ();
            // Same pattern for the chien discard: only the cards GetValidCardsToDiscard returns
            // end up enabled.
            foreach (IRegionObject card in cardsInHand) {
                DisableCard (card);
            }
            List<IRegionObject> playableCards = FrenchTarotUtil.GetValidCardsToDiscard(CCGManager , trump,cgManager.ActivePlayer);
            foreach (IRegionObject card in playableCards) {
                    EnableCard (card);
            }
        }
		
        private void ShowPlayerIsRemovingCards () {
            bidScreen.ShowTakerIsRemovingCards(highestbidPlayer);
        }

        private void ChooseBid(BID bid,bool autoPick){
            // Human picks play a click sound before the request is sent on behalf of the local
            // player.
            if(!autoPick){
                MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play("Sounds/game/suit_click");
            }
            SendRequestSetBid(bid, cgManager.Me);
        }

        private void SendRequestSetBid(BID bid, CobraPlayer player){
            // Requests from a non-active player are dropped locally. The bid only takes effect
            // when HandleOnRoomMessage receives RequestSetBid.
            if(cgManager.ActivePlayer == player){
                CobraObject messageData = new CobraObject ();
                messageData.Put (COMMAND, "RequestSetBid");
                messageData.Put ("bid", (int) bid);

                this.cgManager.SendRoomMessage (messageData, true);
            }else{
                DebugConsole.Log("invalid request: set bid");
            }
        }

        /// <summary>
        /// UI entry points: each closes the bid screens and sends the chosen bid as the local
        /// player.
        /// </summary>
        public  void ChooseBidPetite(){
            ChooseBid(BID.PETIT);
        }

        public  void ChooseGarde()
        {
           ChooseBid(BID.GARDE);
        }
        public  void ChooseGardeSansLeChien()
        {
            ChooseBid(BID.GARDESANSCHIEN);
        }
        public  void ChooseGardeContreLeChien()
        {
            ChooseBid(BID.GARDECONTRECHIEN);
        }

        private void PassBid(){
            SendRequestPassBid(cgManager.ActivePlayer);
        }

        private void ChooseBid(BID bid){
                    bidScreen.RemoveScreens ();
                    ChooseBid(bid, false);

        }

        private void SendRequestPassBid(CobraPlayer player){
            // The message carries no player; receivers treat the active player as the one passing.
            CobraObject messageData = new CobraObject();
            messageData.Put(COMMAND, "RequestPassBid");
            this.cgManager.SendRoomMessage(messageData, true);
        }

        private IEnumerator EndOfBiddingStartToHandleFurder(float delay ){
            // Only the master waits, clears the screens, logs the bid, registers teams,
            // deactivates everyone and shows the taker icon. Other clients skip the wait and reach
            // HandleChienCards at once.
            if(cgManager.IsMaster){
                yield return new WaitForSeconds(delay);
                bidScreen.RemoveScreens();
                    gameStateUtil.AddNode ("bid", null, "choosen-Highest-bid", highestbidPlayer, "bid", highestBid.ToString()); 
                TeamMaker();
                CGManager.DeactivateAllPlayers();
                SetTakerIcon();
            }
            HandleChienCards();
        }

        private IEnumerator ShowGameDeclaringPoignee(CobraPlayer playerWithPoignee, float time){
            // The master activates the chosen player. Clients other than that player show the
            // declaring screen for the sent time. When nobody qualified, the first trick then
            // starts, but only the master acts on that call.
            if (cgManager.IsMaster) {
                CGManager.DeactivateAllPlayers ();
                cgManager.ActivatePlayer (playerWithPoignee, PLAYER_ACTION_CHOOSE_POIGNEE, DEFAULT_ACTION_TIME_CHOOSING_POIGNEE, true);
            }
            if ((playerWithPoignee == null) || (playerWithPoignee != CGManager.Me)) {
                bidScreen.DeclaringPoignee ();
                yield return new WaitForSeconds (time);
                bidScreen.RemoveScreens ();
                if(playerWithPoignee == null){
                    OnSetFirstPlayerAndStartGame ();
                }
            }
        }

        private void OnSetFirstPlayerAndStartGame () {
            if (cgManager.IsMaster) {
                // The first trick is led by the player after the dealer.
                cgManager.ActivatePlayer (cgManager.GetNextPlayer (cgManager.Dealer), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
            }
        }

        private void HandleChienCards () {
                // PETIT and GARDE give the chien to the taker's hand on every client.
                // GARDESANSCHIEN sends it to the taker's discard pile and GARDECONTRECHIEN to the
                // discard pile of the next player by teams; both are started only on the master.
                switch (highestBid) {
                    case BID.PETIT:
                        StartPlayerCoroutine(CGManager.Me,HandleChienToHand ());
                        break;
                    case BID.GARDE:
                        StartPlayerCoroutine(CGManager.Me,HandleChienToHand ());
                        break;
                    case BID.GARDESANSCHIEN:
                        if(cgManager.IsMaster){
                            HandleChienGardeSans ();
                        }
                        break;
                    case BID.GARDECONTRECHIEN:
                        if(cgManager.IsMaster){
                        HandleChienGardeContre ();
                        }
                        break;
                    default:
                        break;
                    }
        }
        
        private IEnumerator HandleChienToHand () {
            // All clients turn the chien face up and tell the AI. After DELAY_BEFORE_THROWING, the
            // master moves the cards into the taker's hand, last first. The taker then gets
            // CHIENDISCARD_ACTION_TIME to discard.
            _cardDiscarding=true;
                IRegion toRegion = cgManager.GetRegion (highestbidPlayer , REGION_NAME_HAND);
                List<IRegionObject> chienCards = CGManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList();
                foreach (IRegionObject card in chienCards)
                {
                card.FaceUp ();
                    aiContainer.ChienCardShowedToEveryOne(card,highestbidPlayer,CGManager.Room.Players);
                }
                yield return new WaitForSeconds (DELAY_BEFORE_THROWING);
                if(cgManager.IsMaster){
                    for (int i = chienCards.Count - 1; i >= 0 ; i--) {
                        yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                        cgManager.MoveCardToRegion(chienCards[i], toRegion);
                    }
                    cgManager.ActivatePlayer (highestbidPlayer, PLAYER_ACTION_CHOOSE_CHIENDISCARD, CHIENDISCARD_ACTION_TIME, true);
                }
        }

        private void HandleChienGardeSans () {
            IRegion toRegion = cgManager.GetRegion (highestbidPlayer , REGION_NAME_DISCARD_PILE);
            List<IRegionObject> cardList = CGManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList();

            StartPlayerCoroutine(CGManager.Me,DiscardCards (cardList, toRegion));
        }
        
        private void ChienDiscardLookForTrumpsToShow (List<IRegionObject> cardListForDiscard, IRegion toRegion) {
            foreach (IRegionObject card in cardListForDiscard) {
                // Discarded cards of suit 0 are turned face up, and the AI is told which discards
                // were shown.
                if((int) ((ClassicCard)card.GetData()).Suit == 0){
                    card.FaceUp ();
                    aiContainer.ChienCardDiscard(card,card.GetOwner(),true);
                }else{
                    aiContainer.ChienCardDiscard(card,card.GetOwner(),false);
                }
                
            }
            if (cgManager.IsMaster) {
            StartPlayerCoroutine( cgManager.Me,DiscardCards (cardListForDiscard, toRegion));
            }
        }

        private IEnumerator DiscardCards (List<IRegionObject> cardListForDiscard, IRegion toRegion) {
            yield return new WaitForSeconds (DELAY_BEFORE_DISCARDING + DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);

            cgManager.CancelTouchOnHoldingCards ();
            cgManager.StopAllMovement ();
            foreach (IRegionObject card in cardListForDiscard) {
                card.Disable ();
            }

            // Only the master moves the cards. After the last one it starts the poignée search, so
            // every chien outcome leads into LookingForPoignée.
            if(cgManager.IsMaster){
                for (int i = cardListForDiscard.Count - 1; i >= 0; i--) {
                    yield return new WaitForSeconds (DELAY_BETWEEN_EACH_CARD_DISCARD);
                    cgManager.MoveCardToRegion (cardListForDiscard[i], toRegion); 
                }
                LookingForPoignée();
            }
        }

        private void HandleChienGardeContre(){
            IRegion toRegion = cgManager.GetRegion (cgManager.GetNextPlayerByTeams(highestbidPlayer) , REGION_NAME_DISCARD_PILE);
            List<IRegionObject> cardList = CGManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList();

            StartPlayerCoroutine(CGManager.Me,DiscardCards(cardList, toRegion));
        }


        private void SetTakerIcon(){
            // Each bid has its own icon on the taker's avatar.
            if(highestBid == BID.PETIT){
                ShowIcon(highestbidPlayer, "batons");
            }else if(highestBid == BID.GARDE){
                ShowIcon(highestbidPlayer, "sword");
            }else if(highestBid == BID.GARDESANSCHIEN){
                ShowIcon(highestbidPlayer, "cups");
            }else if(highestBid == BID.GARDECONTRECHIEN){
                ShowIcon(highestbidPlayer, "coins");
            }
        }


        private void TeamMaker(){
            // Every non-taker joins team 0 "defenders", and the taker alone forms team 1 "taker".
            // Each member keeps its hand region's layout id, and the teams are registered
            // defenders first.
            List<Team> teams = new List<Team>();
            Team defenders = new Team (0, "defenders");
            int num = 0;
            int num2 = 0;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players){
                if(player != highestbidPlayer){
                    num2 = CGManager.GetRegion (player, REGION_NAME_HAND).GetData ().PlayerId;
                    defenders.AddMember (new TeamMember (player, num2));
                    num++;
                }
            }

            Team taker = new Team (1, "taker");
            num2 = CGManager.GetRegion (highestbidPlayer, REGION_NAME_HAND).GetData ().PlayerId;
            taker.AddMember (new TeamMember (highestbidPlayer, num2));
            teams.Add(defenders);
            teams.Add(taker);

            cgManager.RegisterTeams (teams);
        }

        protected override void HandleOnRoomMessage (Services services, CobraRoom room, CobraPlayer player, CobraObject data) {
            base.HandleOnRoomMessage (services, room, player, data);
            // Exceptions while handling a command are logged and not rethrown.
            try {
                if (data.ContainsKey (COMMAND)) {
                    String command = data.GetString (COMMAND);
                    if (command == "LookingForPoigneeMessage") {
                        CobraPlayer playerWithPoignee = null;
                        float time = (float)data.GetFloat("time");
                        // The player is read only when the time equals
                        // DEFAULT_ACTION_TIME_CHOOSING_POIGNEE; the random waits of 3 to 6 seconds
                        // never match it.
                        if(time == DEFAULT_ACTION_TIME_CHOOSING_POIGNEE){
                            playerWithPoignee = GetPlayerRefFromCobraObject(data,"player");
                        }
                        StartCoroutine (ShowGameDeclaringPoignee (playerWithPoignee, time));
                        
                    }else if (command == "OnDone") {
                        discardChienCardsFromPlayer();

                    } else if (command == "redeal") {
                        this.bidScreen.RedealPlayerWithOneTrump ();
                        StartCoroutine (RestartGame (0.5f, DELAY_BEFORE_THROWING));
                    } else if (command == "redeal2") {
                        this.bidScreen.ShowNoBidsHadBeenMadeRedeal ();
                        StartCoroutine (RestartGame (0.5f, DELAY_BEFORE_THROWING));
                    } else if (command == "OnYesPoignee") {
                        bidScreen.RemoveScreens ();
                        poigNeePlayer = GetPlayerRefFromCobraObject(data,"player");
                        if (cgManager.IsMaster) {
                            StartPlayerCoroutine (poigNeePlayer, ShowPoigneeToAll (poigNeePlayer));
                        }
                    } else if (command == "declaredPoigneeCountMessage") {
                        declaredPoigneeCount = data.GetInt("declaredPoigneeCount");
                    } else if (command == "OnNoPoignee") {
                        bidScreen.RemoveScreens ();
                        if (cgManager.IsMaster) {
                            OnSetFirstPlayerAndStartGame ();
                        }
                    } else if (command == "RequestSetChienCardPositionList") {
                        // Every client stores the positions, and the master then shuffles the
                        // start region.
                        chienCardDealPositions = data.GetIntArray("positions").ToList();
                        if(this.cgManager.IsMaster){
                            this.cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
                        }
                    } else if (command == "RequestPassBid") {
                        this.bidScreen.RemoveScreens ();
                        HandleNotTakeBid ();
                    } else if (command == "RequestSetBid") {
                        this.bidScreen.RemoveScreens ();

                        BID bid = (BID)data.GetInt ("bid");
                        HandleSetBid (bid);

                    }else if (command == "HideLastTrick") {                            
                        HideLastTrickBecauseOfTableFull();
                    }
                }
            } catch (Exception ex) {
                DebugConsole.LogException (ex);
            }
        }

        private void discardChienCardsFromPlayer(){
            // Clears the passing message and screens, ends discarding, and locks the chien region.
            // Its cards then go to the taker's discard pile, with discarded cards of suit 0 shown.
            ClearCardPassingMessage ();
            bidScreen.RemoveScreens ();
            this._cardDiscarding=false;
            EnableUI (false);
            DiscardYourCards.SetActive(false);
            this.cgManager.GetRegion(REGION_TABLE_CHIEN).GetData().CanTakeCards = false;
            this.cgManager.GetRegion(REGION_TABLE_CHIEN ).GetData().CanDropCards = false;
            IRegion toRegion = CGManager.GetRegion (highestbidPlayer, REGION_NAME_DISCARD_PILE);
            List<IRegionObject> cardList = CGManager.GetRegion(REGION_TABLE_CHIEN).GetRegionObjectList();
            
            ChienDiscardLookForTrumpsToShow(cardList,toRegion);
        }

        private void HandleSetBid (BID bid) {
            // Each accepted bid replaces the stored one, and its bidder becomes the taker.
            highestBid = bid;
            highestbidPlayer= cgManager.ActivePlayer;
            MonoSingleton<QuickChat>.Instance.Send(this.cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, bid+"");
            
            // A GARDECONTRECHIEN, or any bid by the dealer, ends bidding after 3 seconds.
            // Otherwise the master hands the bid to the next player.
            if(bid == BID.GARDECONTRECHIEN){
                    
                    StartCoroutine(EndOfBiddingStartToHandleFurder(3));
            }else{
                
                if(cgManager.Dealer == cgManager.ActivePlayer){
                    StartCoroutine(EndOfBiddingStartToHandleFurder(3));
                }else if(cgManager.IsMaster){
                    this.cgManager.ActivatePlayer (this.cgManager.GetNextPlayer(this.cgManager.ActivePlayer), PLAYER_ACTION_CHOOSE_BID, DEFAULT_ACTION_TIME, true);
                }
            }
        }

        private void HideLastTrickBecauseOfTableFull()
        {
            Invoke("HideLastTrickBecauseOfTableFull_part2", DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
        }
        
        private void HandleNotTakeBid () {
            MonoSingleton<QuickChat>.Instance.Send(this.cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.frenchtarot.pass");
            // A pass by the dealer ends bidding if anyone bid. With no bid at all, the event is
            // logged and the master broadcasts "redeal2", which restarts with a new dealer.
            if (cgManager.ActivePlayer == cgManager.Dealer) {
                if(highestbidPlayer != null){
                    StartCoroutine(EndOfBiddingStartToHandleFurder(3));
                } else {
                    gameStateUtil.AddNode ("NoBids", null, "choose-bid", cgManager.ActivePlayer, "bid", "PASS");
                    gameStateUtil.AddNode ("OneNoBids", null, "redeal", cgManager.ActivePlayer, "Redeal","ForNoBids");

                    if (cgManager.IsMaster) {
                        CobraObject messageData = new CobraObject ();
                        messageData.Put (COMMAND, "redeal2");
                        this.cgManager.SendRoomMessage (messageData, true);
                    }
                    return;
                }
            }else{
                if(cgManager.IsMaster){
                        this.cgManager.ActivatePlayer (this.cgManager.GetNextPlayer(this.cgManager.ActivePlayer), PLAYER_ACTION_CHOOSE_BID, DEFAULT_ACTION_TIME, true);
                    }
            }
        }

        private IEnumerator RestartGame (float d1, float d2) {
            yield return new WaitForSeconds (d1);
            // Cards return to the deck and dealIsFinished is reset. The theme-key flag and the
            // next dealer stored in GameData make StartGame pick that dealer.
            ReturnAllCardsToDeck ();
            dealIsFinished = false;
            yield return new WaitForSeconds (d2);
            Avatar ava = GetAvatar (cgManager.Dealer);
            ava.avatarView.ShowIcon = false;
            GameManager.Singleton.GameData [GameManager.Singleton.CurrentGame.Theme.Key] = true;
            GameManager.Singleton.GameData ["dealer"] = cgManager.GetNextPlayer (cgManager.Dealer);

            bidScreen.RemoveScreens ();
            if (CGManager.IsMaster) {
                cgManager.DeactivateAllPlayers ();
                StartGame ();
            }
        }


        public bool QuickPlay() {
            return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
        }

        protected void CardPassingMessage(string key, params string[] args)
        {
            if (_passingText != null) _passingText.SetKey(key,args);
        }
        protected void ClearCardPassingMessage()
        {
            CardPassingMessage(string.Empty,null);
        }
		
		public void ToggleViewLastTrick(){
            // A toggle is ignored while a last-trick deal animates, before any trick has reached a
            // discard pile, or while the table is full.
            if(canViewLastTrick && !isAnimatingLastTrick && lastDiscardPileRegionId != null){
                if (!isShowingLastTrick){
                    ShowLastTrick();
                }else{
                    HideLastTrick();
                }
            }
        }
        
        private void ShowLastTrick(){
            if (!isShowingLastTrick){
                MonoSingleton<QuickChat>.Instance.Send(this.cgManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.quickchat.openlasttrick");
                lastTrickScreen.SetActive(true);
                isAnimatingLastTrick = true;
                isShowingLastTrick = true;
                lastTrickRegionId = lastDiscardPileRegionId;
                // The trick is dealt from that pile into the last-trick region and hidden again
                // after DELAY_BEFORE_AUTO_HIDE_LAST_TRICK. HandleOnDealFinished clears
                // isAnimatingLastTrick when the deal ends.
                cgManager.Deal(lastTrickRegionId, GameManager.Singleton.CurrentRoom.Players.Count, new int[] {1}, new string[] {REGION_NAME_LAST_TRICK}, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);

                Invoke("AutoHideLastTrick", DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);
                AnalyticsUtil.TrackEvent("Game", GameManager.Singleton.CurrentGame.GameScene, "Show last trick");
            }
        }
        
        private void AutoHideLastTrick(){
            HideLastTrick();
        }
        
        private void HideLastTrick(){
            if (isShowingLastTrick){
                lastTrickScreen.SetActive(false);
                isAnimatingLastTrick = true;
                isShowingLastTrick = false;
                // Cards go back to the pile they came from. Any pending auto-hide is cancelled,
                // even when nothing was shown.
                cgManager.Deal(REGION_NAME_LAST_TRICK, GameManager.Singleton.CurrentRoom.Players.Count, new int[] {1}, new string[] {lastTrickRegionId}, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
            }
            CancelInvoke("AutoHideLastTrick");
        }
        
        private void HideLastTrickBecauseOfTableFull_part2(){
            HideLastTrick();
        }

        protected override void PrepareGameData(){
            base.PrepareGameData();
            // The next round's dealer is the player after the current one.
            GameManager.Singleton.GameData["dealer"] = cgManager.GetNextPlayer (cgManager.Dealer);
            
        }
        
        private void MakePositionListChienCards(){
            List<int> listOfChienPos = new List<int>();
            System.Random rnd = new System.Random();
            // Worked example with deal pattern 3: randomStart is (78-3-6)/3 = 23, so six distinct
            // values from 1 to 22 are drawn, since Next excludes its upper bound.
            int randomStart = ((78 - dealPatternThisGame - chienCards)/ dealPatternThisGame);
            for(int i =1; i<= chienCards;i++){
                int positionChien = rnd.Next(1,randomStart);
                
                while(listOfChienPos.Contains(positionChien)){
                    positionChien = rnd.Next(1, randomStart);
                }
                listOfChienPos.Add(positionChien);
            }
            
            // After sorting, the value v at 1-based index i becomes v*pattern+i, so values 2 and 5
            // become slots 7 and 17. This matches regionCounter in getDealregions, which also
            // counts the i-1 earlier chien cards.
            listOfChienPos.Sort();
            for(int i =1;i<= chienCards;i++){
                listOfChienPos[i-1] = listOfChienPos[i-1] * dealPatternThisGame + i;
            }
            CobraObject messageData = new CobraObject();
            messageData.Put(COMMAND, "RequestSetChienCardPositionList");
            messageData.Put("positions", listOfChienPos.ToArray());
            this.cgManager.SendRoomMessage(messageData, true);
        }

        private bool HasThrownCard (CobraPlayer player) {
            List<IRegionObject> cardList = cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ();
            // True when the player already has a card in the current trick, matched by player id.
            foreach (IRegionObject card in cardList) {
                if (card.GetOwner ().Id () == player.Id ()) {
                    return true;
                }
            }
            return false;
        }

        private bool AllPlayersHaveNumberOfCardsInHand (int numberOfCards) {
            int total = 0;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
                total += cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList().Count;
            }

            // Compares the total with 4×numberOfCards; with 0, as used here, it is true exactly
            // when every hand is empty.
            return total == 4 * numberOfCards;
        }
    }
}
