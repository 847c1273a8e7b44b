/*
 * Runs a four-seat, two-team trump card game: teams and dealer are set, each hand gets five cards,
 * the top deck card is turned onto the table and players bid in two rounds to take its suit or
 * name another. Any client sends a bid as a request room message; only the master checks it
 * against the active player and broadcasts the result, which every client applies so shared
 * counters stay in step. After trump the hands are filled to eight and tricks are played, with the
 * master scoring each full table and activating the winner. DetermineAIHandling lets a new master
 * resume mid-game.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.Belote.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Bulldog.Game.Belote.Manager;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;
using UnityEngine.EventSystems;
using System.Text;
using TMPro;

namespace JalvaNor.Bulldog.Game.Belote {	
	
	public class BeloteGame : ClassicGame {
		#region members
		/// <summary>
		/// Game log: the turned card, bids, trick throws and trick scores are added as nodes, and
		/// CalculateScores closes it with each player's points.
		/// </summary>
		protected GameStateUtil _gameStateUtil;
		protected BeloteAIContainer _aiContainer;
		
		public GameObject ScoreBoard;
		public GameObject chosenTrumpIconPlaceHolder;

		public BeloteTrumpScreen trumpScreen;
		
		public TextMeshPro ourScoreText;
		public TextMeshPro theirScoreText;
		
		/// <summary>
		/// True in the first bidding round (accept or pass on the turned card's suit), false in the
		/// second (name another suit); RedealCards sets it back to true.
		/// </summary>
		private bool _firstBidding = true;
		private BaseGameButton _chosenTrumpIcon;
		
		/// <summary>
		/// Deals counted in the current hand: 0 before dealing, 1 once StartDealingCards runs, 2
		/// once the turned card lands on the table. HandleOnDealFinished and
		/// HandleOnCardEnterRegion test for 1 to treat that card specially; RedealCards resets it
		/// to 0.
		/// </summary>
		private int _numberOfDeals;
		/// <summary>
		/// Passes since the last deal, from 0 to 7; HandlePass moves to the second bidding round on
		/// the fourth pass and asks for a redeal on the eighth.
		/// </summary>
		private int _numberOfPasses;
		
		private bool _trumpChosen = false;
		/// <summary>
		/// Set by GetPoints when the dix-de-der team's opponents hold no tricks; read by
		/// GetGameEntryDataValue2 and carried into the next game by PrepareGameData.
		/// </summary>
		private bool _dixDeDerIsHundredPoints;
		
		private SUIT _trump = SUIT.NONE;
		/// <summary>
		/// Player who announced belote, set on every client by RM_SET_PLAYER_WITH_BELOTE; while it
		/// is null GetPoints adds no 20-point bonus and a table card is checked for belote.
		/// </summary>
		private CobraPlayer _playerWithBelote = null;
		/// <summary>
		/// Winner of the last trick, set on every client by RM_SET_PLAYER_WITH_DIX_DE_DER;
		/// GetPoints uses it for the 10 or 100 bonus and to decide whether the contract rules
		/// apply.
		/// </summary>
		private CobraPlayer _playerWithDixDeDer = null;	
		/// <summary>
		/// Winner of the most recent trick; DetermineAIHandling uses it to give the lead back when
		/// resuming on an empty table.
		/// </summary>
		private	CobraPlayer _winnerLastTrick = null;
		/// <summary>
		/// Player who set trump; HandleOnPlayerReplaced swaps it by id when that seat is replaced.
		/// </summary>
		private CobraPlayer _playerWhoMadeTrump = null;
		/// <summary>
		/// Team of the player who set trump; GetPoints zeroes or doubles a team's score depending
		/// on whether it is this team.
		/// </summary>
		private Team _teamWithContract = null;
		
		// States
		private const string PLAYER_ACTION_TAKE_TRUMP = "take_trump";
		private const string PLAYER_ACTION_CHOOSE_TRUMP = "choose_trump";
		/// <summary>
		/// Action time given when DetermineAIHandling re-activates a player while resuming; normal
		/// turns use DEFAULT_ACTION_TIME.
		/// </summary>
		private const float DELAY_BEFORE_AUTO_PICK = 7.0f;		

		//Roommessage commands
        private const string RM_REQUEST_SET_TRUMP = "request_set_trump"; 
		/// <summary>
		/// request_* commands travel from any client to the master, which validates them; the pass,
		/// set_trump, redeal and set_player_* commands are applied by every client that receives
		/// them.
		/// </summary>
		private const string RM_SET_TRUMP = "set_trump";
		private const string RM_REQUEST_PASS = "request_pass"; 
		private const string RM_PASS = "pass"; 
        private const string RM_REDEAL = "redeal"; 
		private const string RM_SET_PLAYER_WITH_DIX_DE_DER = "set_player_with_dixdeder"; 
		private const string RM_SET_PLAYER_WITH_BELOTE = "set_player_with_belote";
		private const string RM_SET_FIRSTBIDDING_FALSE = "set_first_bidding-false";
		private const string RM_INCREMENT_NUMBER_OF_PASSES = "increment_number_of_passes";
		#endregion

		#region properties
		public override CardGameManager CGManager {
			get { return cgManager; }
		}

		public override GameStateUtil GameStateUtil {
			get{ return _gameStateUtil; }
		}
		
		public override IAIContainer AIContainer {
			get { return _aiContainer; }
		}
		
		public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
			get { return new ScoreScreenInfoGeneraterTeamsSimple(); }
		}
		
		
		#endregion

		#region BaseGame Methodes
		/// <summary>
		/// Sets the layout and deck config paths after base.Awake, opens the game log with room
		/// player 0 and builds the AI container with this game instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			gameDataPath = "GameConfig/Layout/Belote";
			deckDataPath = "GameConfig/DeckData/Belote_data";
			_gameStateUtil = new GameStateUtil("belote", "1.0");
			_gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);
			_aiContainer = new BeloteAIContainer(this);
		}

		protected override void ApplyPreLayout()
		{
			base.ApplyPreLayout();
			
			// Hand sorting order: suits in this order, then the eight rank values in the listed
			// order.
			CCGManager.SuitSortIndex = new List<SUIT>{
				SUIT.HEARTS,
				SUIT.CLUBS,
				SUIT.DIAMONDS,
				SUIT.SPADES
			};

			CCGManager.RankSortIndex = new List<int>{
				1,
				10,
				13,
				12,
				11,
				9,				
				8,
				7,
			};
            // Hidden at layout time; the Show...Screen methods below drive it during bidding.
            trumpScreen.gameObject.SetActive(false);
			
		}

		protected override void ApplyPostLayout()
		{
			base.ApplyPostLayout();

		}

		protected override void SubscribeToEventHandlers()
		{
			base.SubscribeToEventHandlers();
			// Team registration drives avatar and AI assignment through OnTeamRegistered, so it
			// must be subscribed before StartGame registers teams.
			cgManager.OnTeamRegistered += OnTeamRegistered;
		}

		protected override void UnsubscribeToEventHandlers()
		{
			base.UnsubscribeToEventHandlers();
			cgManager.OnTeamRegistered -= OnTeamRegistered;
		}

		/// <summary>
		/// Left empty: avatars are bound from the hand regions in AssignPlayersToAvatars instead.
		/// </summary>
		protected override void AssignPlayersToRegions()
		{
		}

		protected override void AssignPlayersToAvatars()
		{
			// Skipped until teams exist; OnTeamRegistered calls it again once they do.
			if(cgManager.TeamList == null || cgManager.TeamList.Count == 0) {
				return;
			}
			
			foreach(CobraPlayer player in cgManager.Room.Players)
            {
                // The avatar slot comes from the hand region's PlayerId, so avatars follow the
                // layout seat rather than the room order; every label starts at 0 points.
                IRegion handRegion = cgManager.GetRegion(player, REGION_NAME_HAND);

                int pid = handRegion.GetData().PlayerId;
                avatars[pid].avatarView.ShowLabel = true;
                avatars[pid].SetPlayer(handRegion.GetPlayer());
                SetLabelPoints(player, 0);
            }
			
			ShowAllAvaters();
		}
		
		protected override void AssignAIToPlayers()
		{
			// Same guard as AssignPlayersToAvatars: AI is assigned only after OnTeamRegistered.
			if(cgManager.TeamList == null || cgManager.TeamList.Count == 0) {
				return;
			}
			
			base.AssignAIToPlayers();
		}
		
		protected override void CreateCardGameManager()
		{
			cgManager = BeloteGameManager.InitBeloteGame();
		}

		/// <summary>
		/// When GameData holds the current theme's key a previous game is continued and its teams
		/// and dealer are reused; otherwise room seats 0 and 2 form one team and 1 and 3 the other,
		/// which needs four players in the room. The start region is then fully shuffled.
		/// </summary>
		protected override void StartGame()
		{
			List<Team> teamList = new List<Team>();
			if(GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key)) {
				teamList = (List<Team>)GameManager.Singleton.GameData["teamList"];
			}else{
				Team t1 = new Team(0, "wieder");
				t1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[0], 0));
				t1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[2], 2));
				
				Team t2 = new Team(1, "zieder");
				t2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[1], 1));
				t2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[3], 3));
				
				teamList.Add(t1);
				teamList.Add(t2);
			}
			cgManager.RegisterTeams(teamList);
			
			if(GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key)) {
				cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData["dealer"];
			}else{
				cgManager.Dealer = cgManager.GetNextPlayer (null);
			}
			
			cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
		}
		
		/// <summary>
		/// Deals 3 then 2 cards to each hand, five each, in the reversed team order from the
		/// dealer, and counts the deal.
		/// </summary>
		protected override void StartDealingCards() 
		{		
			ShowDealerIcon();
			ScoreBoard.SetActive(true);
			List<string> dealRegions = cgManager.GetDealRegionsByTeam(cgManager.Dealer, REGION_NAME_HAND);
			dealRegions.Reverse();
			cgManager.Deal(startRegion, 1, new int[]{3, 2}, dealRegions.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD);
			
            _numberOfDeals++;
		}
		
		/// <summary>
		/// Called after both the first deal and the post-trump deal; _trumpChosen tells the two
		/// apart.
		/// </summary>
		protected override void HandleOnDealFinished(IRegion fromRegion)
		{
			base.HandleOnDealFinished(fromRegion);
			if(!_trumpChosen) {
				if(_numberOfDeals == 1) {
                    // Put a new card on the table, pick next player and set him as the active player
					IRegion tableRegion = cgManager.GetRegion(REGION_ID_TABLE);
					IRegion deck = cgManager.GetRegion(REGION_ID_DECK);
					List<IRegionObject> cardList = deck.GetRegionObjectList();
					
					var nodeData = new System.Collections.Generic.Dictionary<string, object>();
					// The last card of the deck list is the one turned up; it is logged before it
					// moves to the table.
					nodeData.Add("trumpcard", _gameStateUtil.CreateCardNode(cardList[cardList.Count - 1]));
					_gameStateUtil.AddDataToNode(_gameStateUtil.AddNode("trumpcard", null, null, null), nodeData);
					
					// Random.Range with int arguments returns an integer from -15 to 14, used as
					// the card's tilt in degrees.
					Vector3 rot = new Vector3(0, 0, UnityEngine.Random.Range(-15, 15));
					cgManager.MoveCardToRegion(cardList[cardList.Count - 1], tableRegion, new Vector3(0.0f, -0.3f, 0.0f), rot);
				}
				
				if(cgManager.IsMaster) {
					// Bidding starts with the player after the dealer; only the master activates
					// players.
					CobraPlayer nextPlayer = GetNextPlayerAfter (cgManager.Dealer);
					cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_TAKE_TRUMP, DEFAULT_ACTION_TIME);
				}
				// Hand sorted by suit then rank during bidding; HandleSetTrump switches it to
				// BELOTESORT.
				CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
				
			}else{
				if(cgManager.IsMaster) {
					// The hands are now complete, so the player after the dealer leads the first
					// trick.
					_gameStateUtil.SetPlayerInfo(cgManager, true);
					
					CobraPlayer nextPlayer = GetNextPlayerAfter(cgManager.Dealer);
					cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
				}
			}
		}
		#endregion

		#region local methodes
		/// <summary>
		/// Guarded by dealIsFinished so it acts once per deal. Only when no deal has been counted
		/// does it return every card to the deck and deal 3 then 2 instantly; otherwise it only
		/// marks the deal as done.
		/// </summary>
		protected override void CompleteDealIfNeeded() 
		{
			if(dealIsFinished) {
				return;
			}

			dealIsFinished = true;
			
			if(_numberOfDeals == 0) {
				ReturnAllCardsToDeck();
				List<string> dealRegions = cgManager.GetDealRegionsByTeam(cgManager.Dealer, REGION_NAME_HAND);
				cgManager.InstantDeal(REGION_ID_DECK, 1, new int[]{3, 2}, dealRegions.ToArray());
				
			}
		}
		
		/// <summary>
		/// Run when this client takes over as master, to pick up the game where it stands. Returns
		/// while a deal is running, since HandleOnDealFinished activates the next player. Otherwise
		/// it resumes bidding, scores a full table, finishes a half-moved discard, advances past a
		/// player who already threw, starts the next trick or round on an empty table, or plays for
		/// the active player, checked in that order.
		/// </summary>
		protected override void DetermineAIHandling () 
		{		
			if(!cgManager.IsMaster) {
				return;
			}
			
			DebugConsole.Log("DetermineAIHandling :: I'm master, taking over AI control! activePlayer:" + cgManager.ActivePlayer);
			
			if(!dealIsFinished) {
				DebugConsole.Log("DetermineAi: deal isn't finished: i don't have to do anything, the handleondealfinished will activate the next player when deal is finished");
				return;
			}
			
			// An open trump screen with no trump means bidding was under way; the active player's
			// remaining avatar time carries over to the automated bid.
			if(trumpScreen.gameObject.activeSelf && !_trumpChosen) {
				DebugConsole.Log("trumpscreen is active, checking state");
				if(_firstBidding) {
					DebugConsole.Log("trump hasn't been chosen, state: in first bidding round.");
					float tl = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
					ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_TAKE_TRUMP, tl);
				}else {
					DebugConsole.Log("trump hasn't been chosen, state: in second bidding round.");
					float tl = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
					ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_CHOOSE_TRUMP, tl);
				}
			}else if(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 4) {
				DebugConsole.Log("Four cards on the table");
				HandleCardEnterTable();
			}else {				
				int numCardsInDiscPileT0 = cgManager.GetRegion("discard-pile-team-0").GetRegionObjectList().Count;
				int numCardsInDiscPileT1 = cgManager.GetRegion("discard-pile-team-1").GetRegionObjectList().Count;
				
				// Discard piles only grow by whole tricks, so a total not divisible by 4 means a
				// discard stopped midway. Example: team 0 has 10 cards and team 1 has 4, total 14,
				// remainder 2.
				if((numCardsInDiscPileT0 + numCardsInDiscPileT1) % 4 != 0) {
					DebugConsole.Log("The master was discarding cards...");
					int numCardsDiscarded = numCardsInDiscPileT0 % 4;
					string regionToDiscardFrom = "discard-pile-team-0";
					// Only one trick is discarded at a time, so at most one pile has a remainder;
					// team 0 is checked first. In the example 10 % 4 gives 2 from team 0.
					if(numCardsDiscarded == 0) {
						numCardsDiscarded = numCardsInDiscPileT1 % 4;
						regionToDiscardFrom = "discard-pile-team-1";
					}
					
					List<IRegionObject> cardListFromTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
					List<IRegionObject> cardListFromDiscPile = cgManager.GetRegion(regionToDiscardFrom).GetRegionObjectList();
					List<IRegionObject> compiledCardList = new List<IRegionObject>();
					// Takes the last numCardsDiscarded cards of the pile, newest first, then adds
					// the cards still on the table, rebuilding the four cards of the trick (2 + 2
					// in the example).
					for(int i = cardListFromDiscPile.Count - 1; i >= cardListFromDiscPile.Count - numCardsDiscarded; i--) {
						compiledCardList.Add( cardListFromDiscPile[i] );
					}
					compiledCardList.AddRange( cardListFromTable );
					DetermineScoreAndDiscard(compiledCardList);
				}else if(HasThrownCard(cgManager.ActivePlayer)) {
					DebugConsole.Log("The active player threw a card already so I'm just activating the next player.");
					CobraPlayer nextPlayer = GetNextPlayerAfter(cgManager.ActivePlayer);
					cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
				}else if(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 0) { 
							//if all hands have zero cards
							//create new round
							if(AllPlayersHaveNumberOfCardsInHand(0)) {
								SendRoundFinishedMessage();
							}
							//if it's only the first trick after trump is chosen
							else if (cgManager.ActivePlayer == null && _winnerLastTrick == null && AllPlayersHaveNumberOfCardsInHand(8)) {
								CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams (cgManager.Dealer);
								cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
							//give round to the winner of the trick
							}else if(_winnerLastTrick != null) {
								cgManager.ActivatePlayer(_winnerLastTrick, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);	
							}
							return; 
				}else {
					DebugConsole.Log("The active player didn't throw a card yet so I'm doing it for it.");
					float tl = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
					ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, tl);
				}
			}
		}
		
		/// <summary>
		/// Only the master schedules automated moves: AI players act after a random delay, humans
		/// only in quick play, where the full remaining time passes first. Other human turns are
		/// left to the player.
		/// </summary>
		protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
		{
			if(!cgManager.IsMaster) {
				return;
			}
			DebugConsole.Log("Activating AI handling...");
			time = GetPlayerTime(player, time, 8);
			
			switch(action) {
				case PLAYER_ACTION_THROW_CARD:
					if(player.IsAI()) {
						int numOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
						// (numOfCards - 1) / 7 maps 8 cards to 1 and 1 card to 0; with 5 cards
						// while bidding it is 4/7. Mathf.Lerp clamps, so 0 cards acts like 1. The
						// delay never exceeds the turn time.
						float minDelay = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (numOfCards-1)/7.0f);
						float maxDelay = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (numOfCards-1)/7.0f);
						DebugConsole.Log("activated " + player.Name() + " to throw a card");
						StartPlayerCoroutine(player, AutoThrowCard(player, Mathf.Min(UnityEngine.Random.Range(minDelay, maxDelay),time)));
					}
					else if(GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
						StartPlayerCoroutine(player, AutoThrowCard(player, time));
					}
					break;
				case PLAYER_ACTION_TAKE_TRUMP:
					if(player.IsAI()) {
						int numOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
						float minDelay = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (numOfCards-1)/7.0f);
						float maxDelay = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (numOfCards-1)/7.0f);
						StartPlayerCoroutine(player, AutoTakeTrumpForPlayer(Mathf.Min(UnityEngine.Random.Range(minDelay, maxDelay), time), player));
					}
					else if(GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
						StartPlayerCoroutine(player, AutoTakeTrumpForPlayer(time, player));
					}
					break;
				case PLAYER_ACTION_CHOOSE_TRUMP:
					if(player.IsAI()) {
						int numOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
						float minDelay = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (numOfCards-1)/7.0f);
						float maxDelay = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (numOfCards-1)/7.0f);
						StartPlayerCoroutine(player, AutoChooseTrumpForPlayer(Mathf.Min(UnityEngine.Random.Range(minDelay, maxDelay), time), player));
					}
					else if(GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
						StartPlayerCoroutine(player, AutoChooseTrumpForPlayer(time, player));
					}
					break;
			}
		}
		
		/// <summary>
		/// Runs on every client when a player is activated: the local player gets a bidding screen
		/// or playable cards, others see the waiting screen or a blocked table.
		/// </summary>
		protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
		{
			base.HandleOnPlayerActivatedWithAction(player, action, time);
			switch(action) {
				case PLAYER_ACTION_THROW_CARD:
					OnPlayerMustThrowCard(player);
					break;
				case PLAYER_ACTION_TAKE_TRUMP:
					if(player.IsMe()) {
						ShowTakeTrumpScreen();
					}else{
						ShowTrumpBeingChosenScreen();
					}
					break;
				case PLAYER_ACTION_CHOOSE_TRUMP:
					if(player.IsMe()) {
						ShowChooseTrumpScreen();
					}else{
						ShowTrumpBeingChosenScreen();
					}
					break;
			}
		}

		protected override void GotActivated(CobraPlayer player, string action, float time)
		{
			base.GotActivated(player, action, time);
			DebugConsole.Log("Player activated by master: " + player + " for action " + action);
		}
		
		protected override void HandleOnPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer) {
			base.HandleOnPlayerReplaced(services, room, newPlayer, oldPlayer);
			// Matched by id because the replacing player is a different reference; the AI
			// container's record of the trump maker is updated along with the field.
			if(_playerWhoMadeTrump != null && _playerWhoMadeTrump.Id() == oldPlayer.Id()) {
				_aiContainer.SetPLayerWhoSetTrump(newPlayer);
				_playerWhoMadeTrump = newPlayer;
			}
		}
		
		protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
		{
			base.HandleOnRoomMessage(services, room, sender, data);

            //Get original player refs from cobra data, since the 'sender' player ref is not always an identical reference (no equals-overriding)
            try
            {
                if (data.ContainsKey(COMMAND))
                {				
			        string cmd = data.GetString(COMMAND);
			        DebugConsole.Log("RoomMessage, cmd: " + cmd);
			        if(cmd == RM_REQUEST_SET_TRUMP) {
				        if(cgManager.IsMaster) {
					        // Only the master validates requests; other clients ignore them.
					        SUIT trump = (SUIT)data.GetInt("suit");
					        var player  = GetPlayerRefFromCobraObject(data, "player");
					        HandleRequestSetTrump(trump, player);
				        }
			        }else if(cmd == RM_SET_TRUMP) {
				        // Every client applies the confirmed trump, so all copies of the bidding
				        // state agree.
				        SUIT trump = (SUIT)data.GetInt("suit");
				        var player  = GetPlayerRefFromCobraObject(data, "player");
				        HandleSetTrump(trump, player);
			        }else if(cmd == RM_REQUEST_PASS) {				
				        if(cgManager.IsMaster) {
					        var player  = GetPlayerRefFromCobraObject(data, "player");
					        HandleRequestPass(player);
				        }
			        }else if(cmd == RM_PASS) {				
				        var player  = GetPlayerRefFromCobraObject(data, "player");
				        HandlePass(player);
			        }else if(cmd == RM_REDEAL) {
				        if(cgManager.IsMaster) {
							// The master logs the redeal with the next dealer before RedealCards
							// moves cgManager.Dealer on every client.
							CobraPlayer nextDealer = GetNextPlayerAfter(cgManager.Dealer);
					        _gameStateUtil.AddNode("bid", null, RM_REDEAL, nextDealer);
				        }
				        RedealCards();
			        }else if(cmd == RM_SET_PLAYER_WITH_DIX_DE_DER) {
				        CobraPlayer player  = GetPlayerRefFromCobraObject(data, "player");
				        _playerWithDixDeDer = player;
				
				        if(cgManager.IsMaster) {
					        // The master logs 100 when the opposing team's discard pile is empty,
					        // meaning it won no trick, and 10 otherwise, the same rule GetPoints
					        // applies.
					        Team opponentTeam = cgManager.PlayerIsPartOfTeam(player, cgManager.TeamList[0]) ? cgManager.TeamList[1] : cgManager.TeamList[0];
					        if(cgManager.GetRegion(opponentTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count == 0) {
						        _gameStateUtil.AddNode("Dix-de-der", 100 + "", null, player);
					        }else{
						        _gameStateUtil.AddNode("Dix-de-der", 10 + "", null, player);
					        }
				        }
			        }else if(cmd == RM_SET_PLAYER_WITH_BELOTE) {
				        CobraPlayer player  = GetPlayerRefFromCobraObject(data, "player");
				        _playerWithBelote = player;
				        if(cgManager.IsMaster) {
					        _gameStateUtil.AddNode("Belote-rebelote", null, null, player);
				        }
			        }
                }
            }
            catch (Exception e)
            {
                // Any exception while reading or applying a message is logged and not rethrown.
                DebugConsole.LogException(e);
            }
		}
		
		/// <summary>
		/// Stores each player's points from GetPoints, own team first, then closes the game log
		/// with every room player's last-round points. GetPoints may set _dixDeDerIsHundredPoints
		/// here, which ranking and PrepareGameData read.
		/// </summary>
		protected override void CalculateScores()
		{
			Team myTeam = cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0]) ? cgManager.TeamList[0] : cgManager.TeamList[1];
			Team otherTeam = cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0]) ? cgManager.TeamList[1] : cgManager.TeamList[0];
			
			foreach(TeamMember member in myTeam.MemberList) {
				GameManager.Singleton.PointManager.SetPoints(member.Player, GetPoints(member.Player));
			}
			foreach(TeamMember member in otherTeam.MemberList) {
				GameManager.Singleton.PointManager.SetPoints(member.Player, GetPoints(member.Player));
			}
			
			var pointsPerPlayer = new Dictionary<CobraPlayer, string>();
			foreach(CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
				pointsPerPlayer.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound(player) + "");
			}
			_gameStateUtil.GameEnded(pointsPerPlayer);
			Debug.Log(_gameStateUtil.ToString());
		}
		
		protected override void CalculatePlayerWinnings()
		{
			// A game counts as gained only with more than 0 points in the last round.
			if(GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.Me) > 0) {
				GameManager.Singleton.GainCurrentGame();
			}
		}
		
		public override int GetGameEntryDataValue1(CobraPlayer player)
		{
			return GameManager.Singleton.PointManager.GetPointsLastRound(player);
		}
		
		public override int GetGameEntryDataValue2(CobraPlayer player)
		{
			return BeloteUtil.GetRankingByPoints(GetPoints(player), _playerWithBelote, _dixDeDerIsHundredPoints);
		}
		
		protected override void PrepareGameData()
		{
			base.PrepareGameData();
			// The next game's dealer is the player after this dealer; teams, the belote player and
			// the 100-point flag are carried over with it.
			GameManager.Singleton.GameData["dealer"] = GetNextPlayerAfter(cgManager.Dealer);
			GameManager.Singleton.GameData["teamList"] = cgManager.TeamList;
			GameManager.Singleton.GameData["playerwithbelote"] = _playerWithBelote;
			GameManager.Singleton.GameData["dixdederishundredpoints"] = _dixDeDerIsHundredPoints;
		}
		
		public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
		{
			// Returns a copy of the whole hand; legal-move filtering for the local player is done
			// in AdjustPossibleCardsToPlay.
			return new List<IRegionObject>(CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
		}
		
		protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
		{
			Debug.Log("Request card move\nplayer: " + player + "\ncard: " + card + "\nregion: " + region);
			// Only the active player may move a card, and only onto the table; every other drop is
			// refused.
			if(player == cgManager.ActivePlayer && region.GetData().Id == REGION_ID_TABLE) {
				return true;
			}
			return false;
		}
		
		protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
		{
			base.HandleOnCardEnterRegion(region, obj);
			string regionId = region.GetData().Id;
			string regionName = region.GetData().Name;
			
			if(regionId == REGION_ID_TABLE) {
				//the first card on the table is the trump card
				if(_numberOfDeals == 1) {
					_numberOfDeals++;
					cgManager.GetRegion(REGION_ID_TABLE).GetData().CanTakeCards = false;
				}else{
					DisableAllAvatars();
					CobraPlayer owner = obj.GetOwner();
					List<IRegionObject> ownerHand = cgManager.GetRegion(owner, REGION_NAME_HAND).GetRegionObjectList();
					
					// Rebelote is checked first, given whether belote was already announced;
					// belote is checked against the owner's remaining hand and announced once, and
					// only the master broadcasts who holds it.
					if(BeloteUtil.HasRebelote(obj, _playerWithBelote != null, _trump)) {
						QuickChat.Instance.Send(owner, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.belote.rebelote");
					}else if(BeloteUtil.HasBelote(obj, ownerHand, _trump) && _playerWithBelote == null) {
						QuickChat.Instance.Send(owner, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.belote.belote");
						if(cgManager.IsMaster) {
							SendSetPlayerWithBelote(owner);
						}
					}
					
					if(cgManager.IsMaster) {
						// Stops any pending auto-throw for the active player, then the master logs
						// the throw, tells the AI and moves the trick on.
						StopPlayerCoroutines(cgManager.ActivePlayer);
						int trickNumber = _gameStateUtil.GetNumTricks();
						var nodeData = new System.Collections.Generic.Dictionary<string, object>();
						nodeData.Add("card", _gameStateUtil.CreateCardNode(obj));
						_gameStateUtil.AddDataToNode(_gameStateUtil.AddNode("trick", trickNumber + "", "throw-card", obj.GetOwner()), nodeData);
						_aiContainer.CardThrownByPlayer(obj, owner, region);
						HandleCardEnterTable();
					}
				}
			}
			
			// Any card landing in a discard pile refreshes every player's point label.
			if(regionName == REGION_NAME_DISCARD_PILE) {
				foreach(CobraPlayer player in cgManager.Room.Players) {
					SetLabelPoints(player, GetPoints(player));
				}
			}
		}
		
		/// <summary>
		/// Runs on every client on RM_REDEAL: resets the bidding counters, moves the dealer one
		/// seat on, and gathers the table and hand cards to send back to the deck.
		/// </summary>
		private	void RedealCards() 
		{
			_firstBidding = true;
            _numberOfDeals = 0;
			_numberOfPasses = 0;
			
            //Cleanup
            trumpScreen.RemoveScreens();
			HideIcon(cgManager.Dealer);
            cgManager.Dealer = GetNextPlayerAfter (cgManager.Dealer);
			
            //Set all my cards back to the region so they are used to shuffle
			List<IRegionObject> cardsToReturnToDeck = new List<IRegionObject>();			
			cardsToReturnToDeck.AddRange(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
			foreach(CobraPlayer player in cgManager.Room.Players) {
				string playerHandRid = cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id;
				cardsToReturnToDeck.AddRange(cgManager.GetRegion(playerHandRid).GetRegionObjectList());
			}
			// A master takeover during the redeal waits in DetermineAIHandling while this is
			// false.
			dealIsFinished = false;
			
			IRegion deck = cgManager.GetRegion(REGION_ID_DECK);
			StartCoroutine(Redeal(cardsToReturnToDeck, deck, 0.5f, 1.0f));
		}
		
		/// <summary>
		/// Waits d1, moves the cards to the deck last to first, waits d2, then only the master
		/// shuffles so a single shuffle is made.
		/// </summary>
		private IEnumerator Redeal(List<IRegionObject> cards, IRegion deck, float d1, float d2) 
		{
			yield return new WaitForSeconds(d1);
			
			for(int i = cards.Count - 1; i >= 0; i--) {
				cards[i].SetCurrentRegion(deck);
			}
			
			yield return new WaitForSeconds(d2);
			
            if(cgManager.IsMaster) {			
                cgManager.ShuffleCards(REGION_ID_DECK, ShuffleType.FULL);					
            }
		}
		
		private void OnTeamRegistered(List<Team> teamList)
		{
			DebugConsole.Log("OnTeamRegistered");
			AssignPlayersToRegions();
			AssignPlayersToAvatars();
			AssignAIToPlayers();
			
			// When continuing a game, shows each team's running points, read from its first
			// member; their team is whichever of the two lists the local player is not a team mate
			// in.
			if(GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key)) {
				Team ourTeam = cgManager.GetTeamByPlayer(cgManager.Me);
				Team theirTeam = cgManager.TeamList[0];
				if(cgManager.AreTeamMates(cgManager.Me, theirTeam.MemberList[0].Player)) {
					theirTeam = cgManager.TeamList[1];
				}
				ourScoreText.text = GameManager.Singleton.PointManager.GetPoints(ourTeam.MemberList[0].Player).ToString();
				theirScoreText.text = GameManager.Singleton.PointManager.GetPoints(theirTeam.MemberList[0].Player).ToString();
			}
		}
		
		private void ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump) {
			ChooseTrump(trump, false);
		}
		
		/// <summary>
		/// Clicks are ignored while the screen is not interactable, and the first accepted click
		/// locks it so one request is sent. Auto picks skip the check and the click sound.
		/// </summary>
		private void ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump, bool autoPick) {
			//If its a autopick, we dont need to check if the player really needs to pick
			if(!trumpScreen.Interactable && !autoPick) {
				return;
			}
			
			//We cant click anymore after selecting the trump
			if(!autoPick) AudioManager.Instance.ChannelGameInterface.Play("Sounds/game/suit_click");
			trumpScreen.Interactable = false;

			SendRequestSetTrump(trump, cgManager.Me);
		}

		public void ChooseTrumpSpades() 
		{			
			ChooseTrump(SUIT.SPADES);	
		}

		public void ChooseTrumpHearts() 
		{
			ChooseTrump(SUIT.HEARTS);	
		}

		public void ChooseTrumpClubs() 
		{
			ChooseTrump(SUIT.CLUBS);	
		}

		public void ChooseTrumpDiamonds() 
		{
			ChooseTrump(SUIT.DIAMONDS);	
		}
		
		public void PassTrump()
		{
			// The pass takes effect only when the master echoes RM_PASS back.
			SendRequestPass(cgManager.Me);
		}

		private void SendRequestPass(CobraPlayer player)
		{
			var co = new CobraObject();
			co.Put(COMMAND, RM_REQUEST_PASS);
			co.Put("player", player.ToCobraObject());
			cgManager.SendRoomMessage(co, true);
		}

		private void SendRequestSetTrump(SUIT trump, CobraPlayer player)
		{
			var co = new CobraObject();
			co.Put(COMMAND, RM_REQUEST_SET_TRUMP);
			co.Put("suit", (int)trump);
			co.Put("player", player.ToCobraObject());
			cgManager.SendRoomMessage(co, true);
		}
		
		private void SendSetPlayerWithDixDeDer(CobraPlayer playerWithDixDeDer)
		{
			var co = new CobraObject();
			co.Put(COMMAND, RM_SET_PLAYER_WITH_DIX_DE_DER);
			co.Put("player", playerWithDixDeDer.ToCobraObject());
			cgManager.SendRoomMessage(co, true);
		}
		
		private void SendSetPlayerWithBelote(CobraPlayer playerWithBelote)
		{
			var co = new CobraObject();
			co.Put(COMMAND, RM_SET_PLAYER_WITH_BELOTE);
			co.Put("player", playerWithBelote.ToCobraObject());
			cgManager.SendRoomMessage(co, true);
		}
		
		/// <summary>
		/// Accepted only before trump is set and from the active player; == compares references,
		/// which matches because the handler resolves the player through
		/// GetPlayerRefFromCobraObject. A first-round accept is logged as take-trump, a
		/// second-round one as choose-trump.
		/// </summary>
		private void HandleRequestSetTrump(SUIT trump, CobraPlayer player)
		{
			if(!cgManager.IsMaster) {
				return;
			}
			if(!_trumpChosen && cgManager.ActivePlayer == player) {
				CobraObject co = new CobraObject();
				co.Put(COMMAND, RM_SET_TRUMP);
				co.Put("suit", (int)trump);
				co.Put("player", player.ToCobraObject());
				
				if(_firstBidding) {
					_gameStateUtil.AddNode("bid", null, "take-trump", player, new string[]{"suit", SuitHelper.NameFromSuit(trump)});
				}else{
					_gameStateUtil.AddNode("bid", null, "choose-trump", player, new string[]{"suit", SuitHelper.NameFromSuit(trump)});
				}					
				cgManager.SendRoomMessage(co, true);
			}else{
				DebugConsole.Log("invalid request: set trump");
			}
		}
		
		/// <summary>
		/// Runs on every client on RM_SET_TRUMP: stores trump in this game, the manager and the AI,
		/// shows the icon, resorts the hand, gives the turned card to the bidder and deals the rest
		/// of the cards.
		/// </summary>
		private void HandleSetTrump(SUIT trump, CobraPlayer player)
		{
			_trump = trump;
			((BeloteGameManager)cgManager).trump = trump;
			_trumpChosen = true;
			
			_teamWithContract = cgManager.GetTeamByPlayer(player);
			_playerWhoMadeTrump = player;
			_aiContainer.SetPlayerWithTrumpCard (player, GetTrumpCardOnTable ());
			_aiContainer.SetTrumpSuit(trump);
			
			ShowIcon(player, trump);
			QuickChat.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, SuitHelper.NameFromSuit(trump));
			
			DisableAllAvatars();
			StopPlayerCoroutines(cgManager.Dealer);
			
			InitTrumpForGameLayout();
			CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(BeloteGameManager.BELOTESORT);
			trumpScreen.RemoveScreens();
			
			IRegion playerHand = GetPlayerHand (player);
			IRegionObject trumpCard = GetTrumpCardOnTable();
			
			// The turned card goes into the bidder's hand and the table takes cards again for
			// trick play.
			cgManager.MoveCardToRegion(trumpCard, playerHand);
			cgManager.GetRegion (REGION_ID_TABLE).GetData().CanTakeCards = true;
			
			cgManager.DeactivatePlayer(cgManager.ActivePlayer);
			// A master takeover during this deal waits in DetermineAIHandling while this is false.
			dealIsFinished = false;
			// The bidder now holds 6 cards and the others 5, so GetDealRegionsToCompleteDeal lists
			// 2 + 3 + 3 + 3 = 11 hand entries.
			cgManager.Deal(REGION_ID_DECK, 11, new int[]{1}, GetDealRegionsToCompleteDeal(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD);
		}

		private void HandleRequestPass(CobraPlayer player)
		{
			DebugConsole.Log("HandleRequestPass");
			if(!cgManager.IsMaster) {
				return;
			}
			// Same check as HandleRequestSetTrump; the log entry records which bidding round the
			// pass was in.
			if(!_trumpChosen && cgManager.ActivePlayer == player) {
				CobraObject co = new CobraObject();
				co.Put(COMMAND, RM_PASS);
				co.Put("player", player.ToCobraObject());
				
				_gameStateUtil.AddNode("bid", _firstBidding? "first-bid" : "second-bid", RM_PASS, player);
				cgManager.SendRoomMessage(co, true);
			}else{
				DebugConsole.Log("invalid request: pass");
			}
		}
		
		/// <summary>
		/// Runs on every client so _numberOfPasses and _firstBidding agree everywhere; only the
		/// master activates the next bidder.
		/// </summary>
		private void HandlePass(CobraPlayer player)
		{
			DebugConsole.Log("HandlePass");
			
			//we add a passed screen
			ShowTrumpBeingChosenScreen();
			QuickChat.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.belote.pass");
			DisableAllAvatars();
			
			CobraPlayer activePlayer = CGManager.ActivePlayer;
			
			if(cgManager.IsMaster) {
				cgManager.DeactivateAllPlayers();
			}
			
			if(_firstBidding) {
				// Trace: passes 1 to 3 raise the count to 3; the fourth finds 3, starts the second
				// round and raises it to 4; passes 5 to 7 raise it to 7; the eighth finds 7 and
				// asks for a redeal.
				if(_numberOfPasses < 3) {
					_numberOfPasses++;
					//We weave through players, clockwise
					if(CGManager.IsMaster) {
						cgManager.ActivatePlayer(GetNextPlayerAfter (activePlayer), PLAYER_ACTION_TAKE_TRUMP, DEFAULT_ACTION_TIME);
					}
				}
				//after four passes the second bidding round starts
				else if(_numberOfPasses == 3) {
					_firstBidding = false;
					_numberOfPasses++;
					if(CGManager.IsMaster) {
						cgManager.ActivatePlayer(GetNextPlayerAfter (activePlayer), PLAYER_ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME);
					}
				}
			}
			else {
				if(_numberOfPasses < 7) {
					_numberOfPasses++;
					if(CGManager.IsMaster) {
						cgManager.ActivatePlayer(GetNextPlayerAfter (activePlayer), PLAYER_ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME);
					}
				}else if(_numberOfPasses == 7){
					//Last player with passes will redeal
					if(CGManager.IsMaster) {
						CobraObject co = new CobraObject();
						co.Put(COMMAND, RM_REDEAL);
						cgManager.SendRoomMessage(co, true);
					}
				}
			}
		}

		private void OnPlayerMustThrowCard(CobraPlayer player) {
				// On the local turn any held card is released, the turn is announced and only
				// legal cards are enabled; on other turns the hand is enabled but drops on the
				// table are blocked.
				if(player.IsMe()) {
					cgManager.CancelTouchOnHoldingCards();
					cgManager.StopAllMovement();
					QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");

					EnableUI(true);
				}else{
					EnableUI(false);
				}
		}
		
		/// <summary>
		/// Disables the whole hand of the active player, then re-enables the cards BeloteUtil
		/// allows for the trump and the cards already on the table. Only reached through
		/// EnableUI(true) on the local player's turn.
		/// </summary>
		private void AdjustPossibleCardsToPlay()
		{
			List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			List<IRegionObject> myCards = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();
			DisableCards(myCards);
						
			List<IRegionObject> cards = BeloteUtil.GetPossibleCardsToPlay((BeloteGameManager)cgManager, _trump, cgManager.ActivePlayer, cardsOnTable);
			foreach(IRegionObject card in cards) {
				EnableCard(card);
			}
		}
		
		/// <summary>
		/// After the delay the AI decides on the turned card's suit and sends the same request a
		/// human would, still validated by the master. Needs exactly one card on the table, since
		/// GetTrumpCardOnTable returns null otherwise.
		/// </summary>
		private IEnumerator AutoTakeTrumpForPlayer (float delay, CobraPlayer player) 
		{
			yield return new WaitForSeconds(delay);
			ClassicCard cardOnTable = (ClassicCard)GetTrumpCardOnTable().GetData();
			bool taketrump = _aiContainer.TakeTrump(player, cardOnTable, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
			if(taketrump) {
				SendRequestSetTrump(cardOnTable.Suit, player);
			}else{
				SendRequestPass(player);
			}
		}
		
		/// <summary>
		/// Offers every suit except NONE and the turned card's suit, in enum order, and requests
		/// the first one the AI accepts; if none is accepted it passes. With a heart turned up only
		/// the three other suits are tried.
		/// </summary>
		private IEnumerator AutoChooseTrumpForPlayer (float delay, CobraPlayer player) 
		{
			yield return new WaitForSeconds(delay);
			ClassicCard cardOnTable = (ClassicCard)GetTrumpCardOnTable().GetData();
			List<SUIT> suitList = (Enum.GetValues(typeof(SUIT)).Cast<SUIT>()).ToList();
			suitList.Remove(SUIT.NONE);
			suitList.Remove(cardOnTable.Suit);

			bool taketrump = false;
			foreach(SUIT trump in suitList) {
				taketrump = _aiContainer.ChooseTrump(player, trump, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList(), cardOnTable);
				if(taketrump) {
					_aiContainer.SetPLayerWhoSetTrump(player);
					SendRequestSetTrump(trump, player);
					break;
				}
			}
			if(!taketrump) {
				SendRequestPass(player);
			}			
		}
		
		private void ShowTakeTrumpScreen()
		{
			QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
			trumpScreen.ShowTakeTrump(((ClassicCard)GetTrumpCardOnTable().GetData()).Suit);
		}
		
		private void ShowChooseTrumpScreen()
		{
			QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
			trumpScreen.ShowChooseTrump(((ClassicCard)GetTrumpCardOnTable().GetData()).Suit);
		}
		
		private void ShowTrumpBeingChosenScreen()
		{
			trumpScreen.ShowTrumpBeingChosen();
		}
		
		/// <summary>
		/// Picks the trump screen's button for the chosen suit and places a half-size,
		/// non-clickable copy at the placeholder. The copy is made only on the first call; later
		/// calls reposition and fade in the same object.
		/// </summary>
		private void InitTrumpForGameLayout()
		{
			BaseGameButton chosenTrump = trumpScreen.NoneButton;
			switch (_trump)
			{
				case SUIT.NONE:
					chosenTrump = trumpScreen.NoneButton;
					break;
				case SUIT.SPADES:
					chosenTrump = trumpScreen.SpadesButton;
					break;
				case SUIT.CLUBS:
					chosenTrump = trumpScreen.ClubsButton;
					break;
				case SUIT.HEARTS:
					chosenTrump = trumpScreen.HeartsButton;
					break;
				case SUIT.DIAMONDS:
					chosenTrump = trumpScreen.DiamondsButton;
					break;
			}
			
			if(_chosenTrumpIcon == null)
			{
				_chosenTrumpIcon = GameObject.Instantiate(chosenTrump);				
			}
			
			_chosenTrumpIcon.Button.GetComponent<Collider>().enabled = false;
			_chosenTrumpIcon.transform.parent = chosenTrumpIconPlaceHolder.transform.parent;
			_chosenTrumpIcon.transform.position = chosenTrumpIconPlaceHolder.transform.position;
			_chosenTrumpIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			_chosenTrumpIcon.gameObject.SetActive(true);
			_chosenTrumpIcon.Text.gameObject.SetActive(false);
			FadeIn(_chosenTrumpIcon, 0.3f);
			
		}
		
		private void DisableCards(List<IRegionObject> cards) 
		{
			foreach(IRegionObject card in cards) {
				DisableCard(card);
			}
		}

		/// <summary>
		/// Sums a team's discarded card values plus the dix-de-der bonus, applies the contract
		/// rule, then adds 20 for belote. Each member of a team gets the same result.
		/// </summary>
		private int GetPoints(CobraPlayer player)
		{			
			Team oppTeam = null;
			Team currentTeam = null;
			
			if(cgManager.PlayerIsPartOfTeam(player, cgManager.TeamList[0])) {
				oppTeam = cgManager.TeamList[1];
				currentTeam = cgManager.TeamList[0];
			}else{
				oppTeam = cgManager.TeamList[0];
				currentTeam = cgManager.TeamList[1];
			}
			
			int points = 0;
			
			// if the player's team has the dix-de-der
			if(_playerWithDixDeDer != null && cgManager.PlayerIsPartOfTeam(_playerWithDixDeDer, currentTeam)) {

				//if the other team has no tricks, the dix-de-der is worth 100
				if(cgManager.GetRegion(oppTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count == 0) {
					points += 100;
					_dixDeDerIsHundredPoints = true;
					
				//otherwise its just + 10
				}else{
					points += 10;
				}
			}
			
			foreach(IRegionObject o in cgManager.GetRegion(currentTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList()) {
				BeloteCard bc = (BeloteCard)o.GetData();
				points = points + GetScore(bc);
			}
			
			if(_playerWithDixDeDer != null) {
				if(_dixDeDerIsHundredPoints) {
					// Thresholds are 126 and 252 with a 100-point dix-de-der, 81 and 162 with a
					// 10-point one, and they apply only once dix-de-der is set; a score equal to
					// the threshold is left as is. Example: the contract team ends on 75, below
					// 81, and gets 0; the defenders on 87 get 162.
					if (points > 126 && !cgManager.PlayerIsPartOfTeam(player, _teamWithContract)) {
						points = 252;
					}
					else if (points < 126 && cgManager.PlayerIsPartOfTeam(player, _teamWithContract)) {
						points = 0;
					}
				}
				else {
					if (points > 81 && !cgManager.PlayerIsPartOfTeam(player, _teamWithContract)) {
						points = 162;
					}
					else if (points < 81 && cgManager.PlayerIsPartOfTeam(player, _teamWithContract)) {
						points = 0;
					}
				}
			}

			// The belote bonus comes after the contract rule, so a team set to 0 still ends on 20
			// if it holds belote.
			if(_playerWithBelote != null && cgManager.PlayerIsPartOfTeam(_playerWithBelote, currentTeam)) {
				return points + 20;
			}
			
			return points;
		}
		
		private bool HasThrownCard(CobraPlayer player)
		{
			List<IRegionObject> cardsFromTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			
			foreach(IRegionObject card in cardsFromTable) {
				// Compared by id, because table cards may carry a different reference for the same
				// player.
				if(card.GetOwner().Id() == player.Id()) {
					return true;
				}
			}
			
			return false;
		}

		private bool AllPlayersHaveNumberOfCardsInHand(int numberOfCards)
		{
			// Checks the total across the room's hands against numberOfCards × 4 rather than each
			// hand on its own; for 8 that is 32.
			int totalNumberOfCardsInHand = 0;

			foreach(CobraPlayer p in GameManager.Singleton.CurrentRoom.Players) {
				totalNumberOfCardsInHand += cgManager.GetRegion(p, REGION_NAME_HAND).GetRegionObjectList().Count;
			}

			return totalNumberOfCardsInHand == (numberOfCards * 4);
		}

		/// <summary>
		/// Turn order runs backwards through the room list: index i goes to i - 1, and 0 wraps to
		/// Count - 1. With no active player index 0 is used, so Players[Count - 1] comes back. The
		/// active player is looked up by id, so a different reference still finds its index.
		/// </summary>
		protected CobraPlayer GetNextPlayer()
		{
			int activePlayerIndex = 0;
			if(cgManager.ActivePlayer != null)
			{
				activePlayerIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.CurrentRoom.GetPlayerById(cgManager.ActivePlayer.Id()));
			}
			
			return GameManager.Singleton.CurrentRoom.Players[(activePlayerIndex + GameManager.Singleton.CurrentRoom.Players.Count-1) % GameManager.Singleton.CurrentRoom.Players.Count];
		}
		
		protected CobraPlayer GetNextPlayerAfter(CobraPlayer player)
		{						
			// Same step as GetNextPlayer, but IndexOf needs a reference the room list matches.
			// With four players index 2 gives 1 and index 0 gives 3.
			var activePlayerIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(player);	
			return GameManager.Singleton.CurrentRoom.Players[(activePlayerIndex + GameManager.Singleton.CurrentRoom.Players.Count-1) % GameManager.Singleton.CurrentRoom.Players.Count];
		}
		
		/// <summary>
		/// Callers read GetData on the result without a null check, so they may only run while the
		/// turned card lies alone on the table.
		/// </summary>
		private IRegionObject GetTrumpCardOnTable()
		{
			IRegion tableRegion = cgManager.GetRegion(REGION_ID_TABLE);
			List<IRegionObject> cardsOnTable = tableRegion.GetRegionObjectList();
			//if there is only one card, that is the trump card
			if(cardsOnTable.Count == 1) {
				return cardsOnTable[0];
			}else{
				DebugConsole.Log("Multiple cards on table isn't allowed while choosing trump");
			}
			return null;
		}
		
		private IRegion GetPlayerHand (CobraPlayer player) 
		{
			List<IRegion> regions = cgManager.GetRegions();
			foreach(IRegion region in regions) {
				// Linear scan, matched by player id rather than reference; null if no hand region
				// belongs to the player.
				if(region.GetData().Name == REGION_NAME_HAND && region.GetPlayer().Id() == player.Id()) {
					return region;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Starts with the player after the dealer and adds that hand's region id once per card
		/// short of 8, going round once. Example: hands of 6, 5, 5, 5 give 2, 3, 3, 3 entries; a
		/// hand with 8 or more adds none.
		/// </summary>
		private string[] GetDealRegionsToCompleteDeal() 
		{
            List<string> regions = new List<string>();            
            var cards = GetNumberOfCardsInHandByPlayer();
			CobraPlayer currentPlayer = GetNextPlayerAfter(cgManager.Dealer);
			
            for(int i=0; i<cgManager.Room.Players.Count; i++) {
                int cardsIHave = cards[currentPlayer.Id()];

                for(int j=0; j<8-cardsIHave; j++) {                    
                    regions.Add(cgManager.GetRegion(currentPlayer, REGION_NAME_HAND).GetData().Id);
                }
			
				currentPlayer = GetNextPlayerAfter(currentPlayer);
            }			
			return regions.ToArray();
        }
		
        private Dictionary<int, int> GetNumberOfCardsInHandByPlayer()
        {
            List<IRegion> regions = cgManager.GetRegions();

            Dictionary<int, int> cardsPerPlayer = new Dictionary<int, int>();
            foreach(IRegion region in regions)  {
                if(region.GetData().Name == REGION_NAME_HAND) {
                    int cards = region.GetRegionObjectList().Count;
                    // Dictionary.Add throws if two hand regions report the same player id.
                    cardsPerPlayer.Add(region.GetPlayer().Id(), cards);
                }
            }
            return cardsPerPlayer;
        }

		private void EnableUI(bool enable) 
		{
			// true enables only legal cards and lets cards drop on the table; false enables the
			// whole local hand but blocks dropping on the table.
			if(enable) {
				AdjustPossibleCardsToPlay();
			}else{
				IRegion region = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND);
				if(region != null) {					
					List<IRegionObject> cardList = region.GetRegionObjectList();
					foreach(IRegionObject card in cardList) {
						EnableCard(card);
					}
				}
			}
			cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = enable;
		}

		public bool QuickPlay()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
		}
		
		private int GetScore(BeloteCard card)
		{
			// Cards of the trump suit score their trump value, all others their plain value.
			return card.Suit == _trump ? card.TrumpValue : card.Value;
		}
		
		/// <summary>
		/// Finds the winning card, logs the trick score, flags dix-de-der when the winner has no
		/// cards left, and starts discarding to the winner's team pile. Called by the master from
		/// HandleCardEnterTable and by DetermineAIHandling.
		/// </summary>
		private void DetermineScoreAndDiscard(List<IRegionObject> cardList)
		{
			//Determine the winner of the trick and add the points, 
			//The winner becomes the active player
			
			IRegionObject winningCard = BeloteUtil.CalculateWinningCard(cardList, _trump);
			CobraPlayer winningPlayer = winningCard.GetOwner();
			_winnerLastTrick = winningPlayer;
			
			//Calculate the new amount of points of the trick (sum of cards)
			int trickScore = 0;
			foreach(IRegionObject card in cardList){
				BeloteCard bc = (BeloteCard)card.GetData();
				if(bc.Suit == _trump) {
					trickScore += bc.TrumpValue;
				}else{
					trickScore += bc.Value;
				}
			}
			
			var nodeData = new System.Collections.Generic.Dictionary<string, object>();
			nodeData.Add("score", trickScore);
			_gameStateUtil.AddDataToNode(_gameStateUtil.AddTrickNode(winningPlayer), nodeData);
			
			//Keep track of the last trick for the dix-de-der
			if(cgManager.GetRegion(winningPlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0) {
				QuickChat.Instance.Send(winningPlayer, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.belote.dixdeder");
				SendSetPlayerWithDixDeDer (winningPlayer);
			}
			
			Team currentTeam = cgManager.GetTeamByPlayer (winningPlayer);
			string teamDiscardPile = cgManager.GetRegion(currentTeam, REGION_NAME_DISCARD_PILE).GetData().Id;
			
			// The discard coroutine is keyed to the local player, not to the trick winner.
			StartPlayerCoroutine(cgManager.Me, DiscardCardsAndActivatePlayer(cardList, teamDiscardPile, winningPlayer, currentTeam));
		}
		
		/// <summary>
		/// Cards are disabled so nobody can drag them, then moved newest first with a pause each.
		/// The master then ends the round if the active player's hand is empty, or activates the
		/// trick winner.
		/// </summary>
		private IEnumerator DiscardCardsAndActivatePlayer(List<IRegionObject> cardList, string toRegion, CobraPlayer player, Team winningTeam)
		{
			yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);
			
			cgManager.CancelTouchOnHoldingCards();
			cgManager.StopAllMovement();
			
            foreach(IRegionObject card in cardList){
                card.Disable();
            }
			
			for(int i=cardList.Count-1;i>=0;i--){
				yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
				IRegion reg = CGManager.GetRegion(toRegion);
				cgManager.MoveCardToRegion(cardList[i], reg);
			}
			
			if(cgManager.IsMaster){
				
				if(cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0)
				{
					SendRoundFinishedMessage();
				}
				else
				{
					DebugConsole.Log("ActivatePlayer: DiscardCardsAndActivatePlayer");
					cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
				}
				
				HandleOnCardHandlingSound(CardHandlingSoundType.DISCARD_CARDS, 4);
			}
		}
		
		private IEnumerator AutoThrowCard(CobraPlayer player, float delay)
		{
			yield return new WaitForSeconds(delay);
			IRegion table = CGManager.GetRegion(REGION_ID_TABLE);
			// The AI picks the card and it is played like a human drop, so it goes through
			// HandleOnCardEnterRegion.
			IRegionObject card = _aiContainer.GetCardToPlay(player, table);
			
			DebugConsole.Log(player+"\nthrows\n"+card);
			PlayCardToRegion(card, table);
			HandleOnCardHandlingSound(CardHandlingSoundType.SHOVE_CARD, 1);
		}

		/// <summary>
		/// Master only: with four cards on the table the trick is scored, otherwise the next player
		/// in turn order is activated. Example: the second card lands, so GetNextPlayer moves one
		/// seat back in the room list.
		/// </summary>
		private void HandleCardEnterTable()
		{			
			if(!cgManager.IsMaster) {
				return;
			}
			
			if(cgManager.ActivePlayer.IsMe()) {
				EnableUI(false);
			}
			
			List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			if(cardsOnTable.Count == 4) {
				DetermineScoreAndDiscard(cardsOnTable);

			}else{
				cgManager.ActivatePlayer(GetNextPlayer(), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
			}
		}


		/// <summary>
		/// Waits 2 seconds, then moves every card in list order with no pause, without disabling
		/// them or activating anyone.
		/// </summary>
		private IEnumerator Discard(List<IRegionObject> cardList, string toRegion)
		{
			yield return new WaitForSeconds(2);
			cgManager.CancelTouchOnHoldingCards();
			cgManager.StopAllMovement();
			IRegion reg = CGManager.GetRegion(toRegion);
			for(int i=0;i<cardList.Count;i++){
				cgManager.MoveCardToRegion(cardList[i], reg);
			}
			yield return null;
		}
		#endregion
	}
}
