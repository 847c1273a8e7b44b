/*
 * Runs one round of the four-player team card game on top of ClassicGame. Teams and a dealer are
 * set up and twelve cards are dealt to each hand. The dealer, or the dealer's teammate after a
 * pass, picks a trump suit or none, the sides may raise the stakes up to three times, and then
 * tricks are played until the hands are empty. Each decision follows a request-and-broadcast
 * pattern: a client sends a "Request..." room message, only the master checks it against the
 * active player and rebroadcasts the accepted command, and every client applies that command to
 * its own state. The master drives turn order through ActivatePlayer, whose callback shows screens
 * to humans or starts AI coroutines, while the trump, raise and last-trick fields are shared
 * across these handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using System.Linq;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Core.Manager;
using JalvaNor.Cobra.Core.Util;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using TMPro;
using JalvaNor.Cobra.Game.AI;

namespace JalvaNor.Bulldog.Game.Botifarra
{
	public class BotifarraGame : ClassicGame
	{
		/// <summary>
		/// Timeout in seconds given to the ActivatePlayer calls for throwing, choosing trump and
		/// raising; the teammate's trump choice after a pass uses the base default action time
		/// instead.
		/// </summary>
		public static float DELAY_BEFORE_AUTO_PICK = 20.0f;

		protected GameStateUtil gameStateUtil;
		protected BotifarraAIContainer aiContainer;

		public GameObject ScoreBoard;
		public BotifarraTrumpScreen trumpScreen;
		public GameObject lastTrickScreen;
		public GameObject chosenTrumpIconPlaceHolder;
		public GameObject raisedIconPlaceHolder;
		public GameObject LastTrickButton;
		public TextMeshPro ourScoreText;
		public TextMeshPro theirScoreText;

		private BaseGameButton chosenTrumpIcon;
		private GameObject raisedIcon;

		/// <summary>
		/// Current trump; SUIT.NONE after HandleSetTrump means a no-trump round, which doubles the
		/// score in CalculateScores.
		/// </summary>
		private SUIT trump;

		/// <summary>
		/// Set on every client by HandleSetTrump. Once true, the trump buttons send a stop-raising
		/// request instead of a trump request, and the master rejects further trump requests.
		/// </summary>
		private bool trumpChosen = false;
		/// <summary>
		/// Count of accepted raises this round, from 0 to 3. HandleRaise uses it to pick which flag
		/// to set, and ActivatePlayerRaising uses it to pick the next raise action.
		/// </summary>
		private int numOfTimesRaised = 0;

		/// <summary>
		/// Id of the discard pile that last received a card from the table; ShowLastTrick deals
		/// from it.
		/// </summary>
		private string lastDiscardPileRegionId;
		/// <summary>
		/// Pile the shown last trick came from, kept apart so HideLastTrick sends the cards back
		/// there even if lastDiscardPileRegionId changes in the meantime.
		/// </summary>
		private string lastTrickRegionId;
		private bool isShowingLastTrick;

		/// <summary>
		/// True while last-trick cards move between regions. ShowLastTrick and HideLastTrick set
		/// it, and HandleOnDealFinished clears it when a deal from the discard pile or last-trick
		/// region ends, which blocks toggling mid-move.
		/// </summary>
		private bool isAnimatingLastTrick;
		private const string PLAYER_ACTION_CHOOSE_TRUMP = "choose_trump";
		private const string PLAYER_ACTION_RAISE = "raise";
		private const string PLAYER_ACTION_RAISE_AGAIN = "raise_again";
		private const string PLAYER_ACTION_RAISE_LAST_TIME = "raise_last_time";
		/// <summary>
		/// Becomes true when a full trick lands in a pile while the active player still holds
		/// cards, and false again once four cards are on the table.
		/// </summary>
		private bool canViewLastTrick;

		/// <summary>
		/// isContrar, isRecontrar and isSantVincens are set in that order by the first, second and
		/// third accepted raise, and each one doubles the round score.
		/// </summary>
		private bool isContrar = false;
		private bool isRecontrar;
		private bool isSantVincens;
		/// <summary>
		/// Set when the first chooser passes on trump; the trump screen receives it, and it stops
		/// the AI from passing a second time.
		/// </summary>
		private bool passedTrump = false;
		/// <summary>
		/// Owner of the pile that received the latest full trick; DetermineAIHandling makes this
		/// player lead.
		/// </summary>
		private CobraPlayer _winnerLastTrick;
		private CobraPlayer playerWhoHasChosenTrump;
		/// <summary>
		/// Whether the current raising side has already declined once. A side's first stop request
		/// hands the decision to the teammate, and the second ends raising; HandleRaise and
		/// HandleSetTrump reset it.
		/// </summary>
		private bool TeamRaiseSecondTime = false;

		public BotifarraGame() : base()
		{
		}

		public override GameStateUtil GameStateUtil
		{
			get{ return gameStateUtil; }
		}

		public override global::JalvaNor.Cobra.Game.AI.IAIContainer AIContainer
		{
			get
			{
				return aiContainer;
			}
		}

		public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
		{
			get
			{
				// A new generator instance is built on every access.
				return new ScoreScreenInfoGeneraterTeamsSimple();
			}
		}

		protected override void Awake()
		{
			base.Awake();

			gameDataPath = "GameConfig/Layout/botifarra";
			deckDataPath = "GameConfig/DeckData/botifarra_data";

			this.gameStateUtil = new GameStateUtil("botifarra", "1.0");
			// Logs the first room player as the one who started the game.
			gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

			this.aiContainer = new BotifarraAIContainer(this);
		}

		protected override void ApplyPreLayout()
		{
			base.ApplyPreLayout();

			// Prepare card ranking
			CCGManager.SuitSortIndex = new List<SUIT>(new SUIT[] { SUIT.SPADES, SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS });
			// Hand sort orders: suits sort in this sequence, and ranks sort with 9 first, then 1,
			// 13, 12, 11, and 8 down to 2.
			CCGManager.RankSortIndex = new List<int>(new int[] { 9, 1, 13, 12, 11, 8, 7, 6, 5, 4, 3, 2 });

			// Both overlays stay hidden until the trump phase or a last-trick view.
			this.trumpScreen.gameObject.SetActive(false);
			this.lastTrickScreen.SetActive(false);
		}

		protected override void ApplyPostLayout()
		{
			base.ApplyPostLayout();

			// Colliders are turned off on every region except discard piles. The cast expects each
			// region to be a RegionView; any other type would give null and throw here.
			List<IRegion> regions = cgManager.GetRegions();
			foreach (IRegion r in regions)
			{
				if (r.GetData().Name != REGION_NAME_DISCARD_PILE)
				{
					RegionView region = r as RegionView;
					region.GetComponent<Collider>().enabled = false;
				}
			}
		}

		#region Home Sweep Home

		protected override void SubscribeToEventHandlers()
		{
			base.SubscribeToEventHandlers();

			// Team registration is what triggers the region, avatar and AI assignment, through
			// OnTeamRegistered.
			cgManager.OnTeamRegistered += OnTeamRegistered;
		}

		protected override void UnsubscribeToEventHandlers()
		{
			base.UnsubscribeToEventHandlers();

			cgManager.OnTeamRegistered -= OnTeamRegistered;
		}

		protected override void AssignPlayersToRegions()
		{
			// Player to region assignment can only happen after team registration
		}

		protected override void AssignPlayersToAvatars()
		{
			// With no teams registered yet this does nothing; OnTeamRegistered calls it again once
			// teams exist.
			if (cgManager.TeamList == null || cgManager.TeamList.Count == 0)
			{
				return;
			}

			foreach (CobraPlayer player in cgManager.Room.Players)
			{
				IRegion region = cgManager.GetRegion(player, REGION_NAME_HAND);
				// Avatars are indexed by the PlayerId of the hand region, and every label starts
				// at zero points.
				int regionId = region.GetData().PlayerId;
				avatars[regionId].avatarView.ShowLabel = true;
				avatars[regionId].SetPlayer(region.GetPlayer());
				this.SetLabelPoints(player, 0);
			}
			ShowAllAvaters();
		}

		protected override void AssignAIToPlayers()
		{
			// Same guard as AssignPlayersToAvatars: AI assignment waits for team registration.
			if (cgManager.TeamList == null || cgManager.TeamList.Count == 0)
			{
				return;
			}

			base.AssignAIToPlayers();
		}

		#endregion

		#region Game Flow

		protected override void StartGame() {

			List<Team> teamList = new List<Team>();
			// A game-data entry under the current theme key marks a continuing match, and the team
			// list and dealer stored by PrepareGameData are reused. Otherwise seats 0 and 2 form
			// team 0 and seats 1 and 3 form team 1.
			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
			{
				teamList = (List<Team>)GameManager.Singleton.GameData["teamList"];
			}
			else
			{
				Team team1 = new Team(0, "team1");
				team1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[0], 0));
				team1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[2], 2));

				Team team2 = new Team(1, "team2");
				team2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[1], 1));
				team2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[3], 3));

				teamList.Add(team1);
				teamList.Add(team2);
			}
			// Registering teams raises OnTeamRegistered through the subscription made in
			// SubscribeToEventHandlers.
			cgManager.RegisterTeams(teamList);

			// All players satisfied? Good. Dispose dealer.
			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
			{
				cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData["dealer"];
			}
			else
			{
				// Random dealer: a random team, then a random member index bounded by the first
				// team's member count. Both teams hold two members in the default setup.
				cgManager.Dealer = cgManager.TeamList[Random.Range(0, cgManager.TeamList.Count)].MemberList[Random.Range(0, cgManager.TeamList[0].MemberList.Count)].Player;
			}

			cgManager.ShuffleCards(this.startRegion, ShuffleType.FULL);
		}

		// Start the dealing process.
		protected override void StartDealingCards()
		{
			ShowDealerIcon ();
			this.ScoreBoard.SetActive (true);

			List<string> regionList = cgManager.GetDealRegionsByTeam(cgManager.Dealer, REGION_NAME_HAND);
			// Reorders the deal: element 3 moves to the front, then the array is reversed. With
			// [A, B, C, D], the insert gives [D, A, B, C, D], removing index 4 gives [D, A, B, C],
			// and reversing gives [C, B, A, D]. This needs exactly four hand regions.
			regionList.Insert(0, regionList [3]);
			regionList.RemoveAt (4);

			string[] regions = regionList.ToArray();
			System.Array.Reverse(regions);

			// Deals in the {4, 4, 4} pattern; DetermineAIHandling later checks for twelve cards in
			// each hand before the first lead.
			cgManager.Deal(startRegion, 1, new int[]{4, 4, 4}, regions, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true);
		}

		/// <summary>
		/// Skips the deal animation. On the first call it pulls every card back to the deck and
		/// deals instantly in the same pattern, then sorts my hand. A trump request calls this so
		/// that a client still animating has its hands in place before trump is applied.
		/// </summary>
		protected override void CompleteDealIfNeeded()
		{
			if (!dealIsFinished)
			{
				dealIsFinished = true;

				//Return all cards to deck one more time.
				ReturnAllCardsToDeck();

				List<string> regionList = cgManager.GetDealRegionsByTeam(cgManager.Dealer, REGION_NAME_HAND);
				cgManager.InstantDeal(REGION_ID_DECK, 1, new int[]{4, 4, 4}, regionList.ToArray());

				cgManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
			}
		}

		protected override void HandleOnDealFinished(IRegion fromRegion)
		{
			base.HandleOnDealFinished(fromRegion);

			aiContainer.CheckOwnHands();
			gameStateUtil.SetPlayerInfo(cgManager, true);
			// Avoid hand sorting when coming from Table and Discard pile (discard cards animation/last trick animation).
			if (fromRegion.GetData().Name == REGION_NAME_DISCARD_PILE || fromRegion.GetData().Name == REGION_NAME_LAST_TRICK)
			{
				// Arriving from the discard pile or the last-trick region means a last-trick show
				// or hide has finished. That unblocks the toggle, and returning keeps the trump
				// phase from starting again.
				this.isAnimatingLastTrick = false;
				return;
			}
			if (cgManager.IsMaster)
			{
				// Only the master starts the trump phase, and it gives the dealer the first
				// choice.
				cgManager.ActivatePlayer(cgManager.Dealer, PLAYER_ACTION_CHOOSE_TRUMP, DELAY_BEFORE_AUTO_PICK, true);
			}

			cgManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
		}

		#endregion

		#region Botifarra Logic

		// Returns a list of cards a player is allowed to play in the specified region.
		public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
		{
			List<IRegionObject> cardList = region.GetRegionObjectList();
			// The region's cards are the ones already played; AdjustPossibleCardsToPlay passes the
			// table. The util filters the player's options against those cards and the trump.
			return BotifarraUtil.GetPossibleCardsToPlay(this.CCGManager, this.trump, player, cardList);
		}

		protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
		{
			base.HandleOnCardEnterRegion(region, card);

			string regionName = region.GetData().Name;
			string regionId = region.GetData().Id;
			if (regionName == REGION_NAME_DISCARD_PILE && card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE) // From table to discard pile...
			{
				this.lastDiscardPileRegionId = regionId;

				// A pile count divisible by 4 means a whole trick has just landed; for example,
				// the 8th card completes that team's second trick. The last trick can only be
				// viewed while the active player still has cards.
				if (region.GetRegionObjectList().Count % 4 == 0 && this.cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count != 0)
				{
					this.canViewLastTrick = true;
				}

				if (region.GetRegionObjectList().Count % 4 == 0)
				{
					LastTrickButton.SetActive(true);

					foreach (CobraPlayer player in cgManager.Room.Players)
					{
						// After each full trick, every label shows its team's running raw points
						// from GetPoints.
						this.SetLabelPoints(player, this.GetPoints(player));
					}

					// The pile's player is recorded as the trick winner, who will lead in
					// DetermineAIHandling.
					_winnerLastTrick = region.GetPlayer();
				}
			}

			if (regionName == REGION_NAME_HAND)
			{
				if (cgManager.ActivePlayer != null && cgManager.ActivePlayer.IsMe() && dealIsFinished)
				{
					EnableUI(true);
				}
				// A card entering a hand takes that hand's player as owner, which later identifies
				// who played each table card.
				card.SetOwner(region.GetPlayer());
			}
			else if (regionId == REGION_ID_TABLE)
			{
				// Trick index from the completed tricks in both piles: 8 and 4 cards give 12 / 4 =
				// 3, so the card is logged under trick 3.
				int trickCounter = (cgManager.GetRegion("discard-pile-team-0").GetRegionObjectList().Count + cgManager.GetRegion("discard-pile-team-1").GetRegionObjectList().Count) / 4;
				Dictionary<string, object> dict = new Dictionary<string, object>();
				dict.Add("card", gameStateUtil.CreateCardNode(card));
				gameStateUtil.AddDataToNode(gameStateUtil.AddNode("trick", trickCounter + "", "throw-card", card.GetOwner()), dict);

				aiContainer.CardThrownByPlayer(card, card.GetOwner(), region);

				if (cgManager.ActivePlayer.IsMe())
				{
					EnableUI(false);
				}

				DisableAllAvatars();

				// A fourth card completes the trick. The last trick can no longer be opened, and
				// any open view is hidden after a delay.
				if (region.GetRegionObjectList().Count == 4)
				{
					this.canViewLastTrick = false;

					this.HideLastTrickBecauseOfTableFull();
				}

				// Only the master moves the game on. Stopping the active player's coroutines
				// cancels any pending AI or auto-throw for the card just played.
				if (cgManager.IsMaster)
				{
					StopPlayerCoroutines(cgManager.ActivePlayer);
					HandleCardOnTable();
				}
			}
		}

		#endregion

		#region Smart Fox Events

		//AI
		protected override void DetermineAIHandling()
		{
			// Master-only: works out the pending action from visible state and resumes it. While
			// the trump screen is open, it picks the choose or raise step from trumpChosen and the
			// raise flags. Otherwise it checks the table and discard piles for a trick to score or
			// a player to activate.
			if (cgManager.IsMaster)
			{
				if (this.trumpScreen.gameObject.activeSelf)
				{
					if (!trumpChosen)
					{
						float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
						ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_CHOOSE_TRUMP, time);
					}
					else if (trumpChosen && !isContrar) {
						//Show raise screen
						float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
						ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_RAISE, time);
					}
					else if (trumpChosen && isContrar && !isRecontrar) {
						//Show raise screen
						float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
						ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_RAISE_AGAIN, time);
					}
					else if (trumpChosen && isContrar && isRecontrar && !isSantVincens) {
						//Show raise screen
						float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
						ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_RAISE_LAST_TIME, time);
					}
				}
				else
				{
					if (cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 4) // Table is full
					{
						HandleCardOnTable();
					}
					else
					{
						int discardCount1 = cgManager.GetRegion("discard-pile-team-0").GetRegionObjectList().Count;
						int discardCount2 = cgManager.GetRegion("discard-pile-team-1").GetRegionObjectList().Count;
						// A total not divisible by 4 means a trick was only partly moved into a
						// pile. Example: team 0's pile holds 10 and team 1's holds 8, so the total
						// is 18 and i = 10 % 4 = 2, and the last two cards of pile 0 are scored
						// with the table cards. If pile 0 divides evenly, pile 1 is taken as the
						// partial one.
						if ((discardCount1 + discardCount2) % 4 != 0)
						{
							int i = discardCount1 % 4;
							string discardPileTeam = "discard-pile-team-0";

							if (i == 0)
							{
								i = discardCount2 % 4;
								discardPileTeam = "discard-pile-team-1";
							}

							List<IRegionObject> currentTrick = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
							List<IRegionObject> cardsOnDiscardPile = cgManager.GetRegion(discardPileTeam).GetRegionObjectList();
							List<IRegionObject> actualTrick = new List<IRegionObject>();

							// Collects the last i cards of the pile, newest first.
							for (int a = cardsOnDiscardPile.Count - 1; a >= cardsOnDiscardPile.Count - i; a--)
							{
								actualTrick.Add(cardsOnDiscardPile[a]);
							}

							actualTrick.AddRange(currentTrick);

							DetermineScore(actualTrick);
						}
						else
						{
							// The active player already played to this trick, so the turn passes
							// to the next seat.
							if (HasThrownCard(cgManager.ActivePlayer)) //Next Player needs to throw
							{
								CobraPlayer nextPlayer = GetNextPlayer(cgManager.ActivePlayer);
								cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
							}
							else if (cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 0)
							{
								// No cards left in any hand ends the round.
								if (AllPlayersHaveNumberOfCardsInHand(0)) //Set scores
								{
									SendRoundFinishedMessage();
								}
								else if (cgManager.ActivePlayer == null && _winnerLastTrick == null && AllPlayersHaveNumberOfCardsInHand(12))
								{
									CobraPlayer nextPlayer = GetNextPlayer(GetNextPlayer(cgManager.Dealer));
									cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
								}
								else
								{
									// Otherwise the winner of the last trick leads.
									cgManager.ActivatePlayer(_winnerLastTrick, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
								}
							}
							else
							{
								// The active player still has to act, so their AI or auto-play
								// resumes with the time left on their avatar timer.
								float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();

								ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, time);
							}
						}
					}
				}
			}
		}

		//AI
		protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
		{
			if (!cgManager.IsMaster)
			{
				return;
			}
			float checkedTime = time;
			if (player.IsAI())
			{
				// AI players wait a delay from GetRandomDelay, based on their hand size, instead
				// of the remaining time.
				checkedTime = GetRandomDelay(player, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count);
			}
			// Coroutines start only when the active player is AI or the game is in quick play;
			// otherwise the player acts through the UI.
			if ((cgManager.ActivePlayer.IsAI() || QuickPlay()))
			{
				switch (action)
				{
				case PLAYER_ACTION_CHOOSE_TRUMP:
					StartPlayerCoroutine(player, AutoChooseTrump(checkedTime));
					break;
				case PLAYER_ACTION_RAISE:
				case PLAYER_ACTION_RAISE_AGAIN:
				case PLAYER_ACTION_RAISE_LAST_TIME: 
					// All three raise stages share one AI decision routine.
					StartPlayerCoroutine(player, AutoSendRaise(player, checkedTime));
					break;
				case PLAYER_ACTION_THROW_CARD:
					StartPlayerCoroutine(player, AutoThrowCardForPlayer(checkedTime));
					break;
				}
			}
		}

		//AI
		protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
		{
			// Runs on every client when a player is activated: the activated client gets the
			// interactive screen, and the others see a waiting screen naming the active player.
			base.HandleOnPlayerActivatedWithAction(player, action, time);
			
			if (PLAYER_ACTION_CHOOSE_TRUMP.Equals(action))
			{
				if (player.IsMe())
				{
					ShowChooseTrumpScreen();
				} else {
					ShowTrumpBeingChosenScreen();
				}
				
			}
			else if (PLAYER_ACTION_RAISE.Equals(action))
			{
				if (player.IsMe())
				{
					ShowRaiseScreen();
				} else {
					ShowBeingRaisedScreen(cgManager.ActivePlayer);
				}
			}
			else if (PLAYER_ACTION_RAISE_AGAIN.Equals(action))
			{
				if (player.IsMe())
				{
					ShowRaiseAgainScreen();
				} else
				{
					ShowBeingRaisedAgainScreen(cgManager.ActivePlayer);
				}
			}
			else if (PLAYER_ACTION_RAISE_LAST_TIME.Equals(action))
		    {
				if (player.IsMe())
				{
					ShowLastRaisedScreen();
				}else
				{
					ShowBeingRaisedlastTimeScreen(cgManager.ActivePlayer);
				}
			}	
			else if (PLAYER_ACTION_THROW_CARD.Equals(action))
			{
				OnPlayerMustThrowCard(player);
			}
		}

		//AI
		protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
		{
			base.HandleOnRoomMessage(services, room, player, data);

			try
			{
				// Are there any commands?
				if (data.ContainsKey(COMMAND))
				{
					string command = data.GetString(COMMAND);

					// 1: Client wants to set the trump suit. Must be checked out by server.
					if (command == "RequestSetTrump")
					{
						// Finishes any running deal animation first, so the dealt hands are in
						// place before trump is settled.
						CompleteDealIfNeeded();

						// Only master client is allowed to check if it is ok to set the trump. Make sure trumpscreen is shown at client first!
						if (cgManager.IsMaster)
						{
							SUIT suit = (SUIT)data.GetInt("suit");
							CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
							this.HandleRequestSetTrump(suit, p);
						}
					}
						// 2: Trump was accepted by master. Each player hide trump selection and shows trump in gameLayout.
					else if (command == "SetTrump")
					{
						SUIT suit = (SUIT)data.GetInt("suit");
						HandleSetTrump(suit);
					}
					else if (command == "RequestRaise")
					{
						// Only master client is allowed to send X player needs to raise. Make sure trumpscreen is shown at client first!
						if (cgManager.IsMaster)
						{
							CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
							this.HandleRequestRaise(p);
						} 
					}
					else if (command == "Raise")
					{
						//All players get the signal that X player has raised.
						CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
						this.HandleRaise(p);
					} 
					else if (command == "HideLastTrick")
					{
						HideLastTrickBecauseOfTableFull();
					} 
					else if (command == "RequestPassTrump")
					{
						if (cgManager.IsMaster)
						{
							CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
							HandleRequestNotTakeTrump(p);
						}
					}
					else if (command == "NotTakeTrump")
					{
						HandleNotTakeTrump();
					}
					else if (command == "RequestStopRaising")
					{
						CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");

						// Handled by every client so the flag stays in step. A side's first stop
						// deactivates all players and passes the same raise decision to the
						// requester's teammate; the second stop ends raising and starts play.
						if (!TeamRaiseSecondTime)
						{
							cgManager.DeactivateAllPlayers();

							List<TeamMember> teamMatesPlayer = cgManager.GetTeamMatesByPlayer(p);

							TeamRaiseSecondTime = true;
							ActivatePlayerRaising(teamMatesPlayer[0].Player);
						}
						else
						{
							this.HandleEndRaising(p);
						}
					} 
				}
			}
			catch (System.Exception e)
			{
				// An exception while handling a message is logged and not rethrown.
				DebugConsole.LogException(e);
			}
		}

		#endregion

		protected override void CalculateScores()
		{
			// Team points come only from my team's pile: card values plus one per trick, minus 36.
			// A positive result goes to my team, and a negative one, negated, goes to the other.
			// Example: 50 gives us 14 and them 0; 30 gives us 0 and them 6.
			Team teamUs = !cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0]) ?
				cgManager.TeamList[1] :
				cgManager.TeamList[0];
			Team teamOther = !cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0]) ?
				cgManager.TeamList[0] :
				cgManager.TeamList[1];

			int teamUsScoreThisRound = 0;
			int teamOtherScoreThisRound = 0;

			List<IRegionObject> cardListUs = cgManager.GetRegion(teamUs, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
			foreach (IRegionObject card in cardListUs)
			{
				teamUsScoreThisRound += ((ClassicCard)card.GetData()).Value;
			}

			teamUsScoreThisRound += cgManager.GetRegion(teamUs, REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count / 4;
			teamOtherScoreThisRound = Mathf.Max(-(teamUsScoreThisRound - 36), 0);
			teamUsScoreThisRound = Mathf.Max(teamUsScoreThisRound - 36, 0);

			// No trump, contrar, recontrar and sant vincens each double both results, so 14 with
			// no trump and one raise becomes 56.
			if (this.trump == SUIT.NONE)
			{
				teamUsScoreThisRound *= 2;
				teamOtherScoreThisRound *= 2;
			}
			if (this.isContrar == true)
			{
				teamUsScoreThisRound *= 2;
				teamOtherScoreThisRound *= 2;
			}
			if (this.isRecontrar == true)
			{
				teamUsScoreThisRound *= 2;
				teamOtherScoreThisRound *= 2;
			}
			if (this.isSantVincens == true)
			{
				teamUsScoreThisRound *= 2;
				teamOtherScoreThisRound *= 2;
			}

			// Every member of a team gets the same round points.
			foreach (TeamMember teamMember in teamUs.MemberList)
			{
				GameManager.Singleton.PointManager.SetPoints(teamMember.Player, teamUsScoreThisRound);
			}
			foreach (TeamMember teamMember in teamOther.MemberList)
			{
				GameManager.Singleton.PointManager.SetPoints(teamMember.Player, teamOtherScoreThisRound);
			}

			Dictionary<CobraPlayer, string> playerscoreresult = new Dictionary<CobraPlayer, string>();
			foreach(CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
			{
				playerscoreresult.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound(player) + "");
			}
			gameStateUtil.GameEnded(playerscoreresult);
			Debug.Log(gameStateUtil.ToString());
		}

		public override int GetGameEntryDataValue1(CobraPlayer player)
		{
			return GameManager.Singleton.PointManager.GetPointsLastRound(player);
		}

		public override int GetGameEntryDataValue2(CobraPlayer player)
		{
			int score = GameManager.Singleton.PointManager.GetPointsLastRound(player);
			// A zero score reports the loss as the negative of the first opponent's points; if the
			// opponents scored 6, this returns -6.
			if (score == 0)
			{
				return -GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.GetOpponents(player)[0]);
			}
			return score;
		}

		protected override void CalculatePlayerWinnings()
		{
			// The game counts as won only when my last-round points are positive.
			if (GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) > 0)
			{
				GameManager.Singleton.GainCurrentGame();
			}
		}

		protected override void PrepareGameData() {
			base.PrepareGameData();

			// Stores the next seat after the dealer (per GetNextPlayer) as the next dealer, plus
			// the teams; StartGame reads both back in the next round.
			GameManager.Singleton.GameData["dealer"] = GetNextPlayer(cgManager.Dealer);
			GameManager.Singleton.GameData["teamList"] = cgManager.TeamList;
		}

		protected CobraPlayer GetNextPlayer(CobraPlayer currentPlayer)
		{
			// Steps one seat backwards in room order, because adding count - 1 and taking the
			// modulus wraps around. With 4 players, index 0 gives 3 and index 2 gives 1.
			int curIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.CurrentRoom.GetPlayerById(currentPlayer.Id()));
			curIndex += GameManager.Singleton.CurrentRoom.Players.Count - 1;
			CobraPlayer nextPlayer = GameManager.Singleton.CurrentRoom.Players[curIndex % GameManager.Singleton.CurrentRoom.Players.Count];

			return nextPlayer;
		}

		private bool AllPlayersHaveNumberOfCardsInHand(int numberOfCards)
		{
			int cardCount = 0;
			foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players)
			{
				cardCount += cgManager.GetRegion(p, REGION_NAME_HAND).GetRegionObjectList().Count;
			}
			// Compares the total across all hands with numberOfCards * 4, not each hand; a check
			// for 12 looks for 48 cards.
			return cardCount == numberOfCards * 4;
		}

		#region Last Trick

		public void ToggleViewLastTrick()
		{
			// Toggles only when a finished trick is viewable, no last-trick deal is moving, and
			// some pile has received a table card.
			if (canViewLastTrick && !isAnimatingLastTrick && lastDiscardPileRegionId != null)
			{
				if (!isShowingLastTrick) { ShowLastTrick(); }
				else { HideLastTrick(); }
			}
		}

		private void ShowLastTrick()
		{
			if (!isShowingLastTrick)
			{
				// Broadcasts a chat notice that this player opened the last trick.
				MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.quickchat.openlasttrick", new string[]{});
				this.lastTrickScreen.SetActive(true);

				isAnimatingLastTrick = true;
				isShowingLastTrick = true;

				lastTrickRegionId = lastDiscardPileRegionId;
				// Deals four cards from that pile into the last-trick region; HandleOnDealFinished
				// clears isAnimatingLastTrick when they arrive.
				cgManager.Deal(lastTrickRegionId, 4, new int[]{1}, new string[]{REGION_NAME_LAST_TRICK}, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true);

				// Invoke calls the method by name, so renaming AutoHideLastTrick breaks the
				// auto-hide.
				Invoke("AutoHideLastTrick", DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);

				AnalyticsUtil.TrackEvent("Game", GameManager.Singleton.CurrentGame.GameScene, "Show last trick");
			}
		}

		private void AutoHideLastTrick()
		{
			HideLastTrick();
		}

		private void HideLastTrick()
		{
			if (isShowingLastTrick)
			{
				this.lastTrickScreen.SetActive(false);

				isAnimatingLastTrick = true;
				isShowingLastTrick = false;

				cgManager.Deal(REGION_NAME_LAST_TRICK, 4, new int[]{1}, new string[]{lastTrickRegionId}, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true);
			}
			// The cancel runs even when nothing is shown, so a pending auto-hide cannot fire later
			// against a newer view.
			CancelInvoke("AutoHideLastTrick");
		}

		private void HideLastTrickBecauseOfTableFull()
		{
			// Delays the hide; DiscardCardsAndActivatePlayer waits this same delay plus the
			// discard delay before moving the trick.
			Invoke("HideLastTrickBecauseOfTableFull_part2", BaseGame.DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
		}

		private void HideLastTrickBecauseOfTableFull_part2()
		{
			this.HideLastTrick();
		}

		#endregion

		#region Gameplay

		private void AdjustPossibleCardsToPlay() // Deactivate cards in hand
		{
			List<IRegionObject> cardListInTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			List<IRegionObject> cardListInHand = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();

			// Every card in the active hand is disabled, then only the cards BotifarraUtil allows
			// against the table and trump are re-enabled.
			foreach (IRegionObject c in cardListInHand)
			{
				DisableCard(c);
			}

			List<IRegionObject> possibleCardsForActivePlayer = BotifarraUtil.GetPossibleCardsToPlay(this.CCGManager, this.trump, cgManager.ActivePlayer, cardListInTable);
			foreach (IRegionObject c in possibleCardsForActivePlayer)
			{
				EnableCard(c);
			}
		}

		private void HandleCardOnTable()
		{
			List<IRegionObject> _cardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			// Four cards complete the trick and get scored; fewer pass the turn to the next seat.
			if (_cardList.Count == 4)
			{
				DetermineScore(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
			}
			else
			{
				CobraPlayer nextPlayer = GetNextPlayer(cgManager.ActivePlayer);
				cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
			}
		}

		private void HandleRequestNotTakeTrump(CobraPlayer player)
		{
			// A pass is accepted only by the master, only while trump is still NONE, and only from
			// the active player.
			if (cgManager.IsMaster && this.trump == SUIT.NONE)
			{
				if (cgManager.ActivePlayer == player)
				{
					SendNotTakeTrump(player);
				}
			}
		}

		#endregion

		#region Choose trump

		private void SendNotTakeTrump(CobraPlayer player)
		{
			CobraObject sendObject = new CobraObject();
			sendObject.Put(COMMAND, "NotTakeTrump");
			sendObject.Put("player", player.ToCobraObject());
			cgManager.SendRoomMessage(sendObject, true);
		}

		private void HandleNotTakeTrump()
		{
			MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.pass", new string[]{});

			// Every client records the pass.
			passedTrump = true;

			if (cgManager.Dealer == cgManager.Me)
			{
				trumpScreen.ShowWaitForTeamMate();
			}

			if (cgManager.IsMaster)
			{
				CobraPlayer teamMate = null;
				// Finds the active player's partner as the other room player on the same team; the
				// partner gets the default action time instead of the auto-pick delay.
				foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players)
				{
					if (p != cgManager.ActivePlayer && cgManager.AreTeamMates(p, cgManager.ActivePlayer))
					{
						teamMate = p;
					}
				}

				cgManager.ActivatePlayer(teamMate, PLAYER_ACTION_CHOOSE_TRUMP, BaseGame.DEFAULT_ACTION_TIME, true);
			}
		}

		#endregion

		private void DetermineScore(List<IRegionObject> cardList)
		{
			int score = 0;

			DebugConsole.Log("DetermineScoreMethode");

			for (int i = 0; i < cardList.Count; i++)
			{
				IRegionObject card = cardList[i];
				ClassicCard cardData = (ClassicCard)card.GetData();
				score += cardData.Value;
			}

			// Score is card values plus one per trick; it is only logged with the trick, since
			// team points are recomputed from the piles in GetPoints and CalculateScores.
			score++; // Each trick adds 1 point

			IRegionObject winningCard = BotifarraUtil.CalculateWinningCard(cardList, trump);
			// The winning card's owner decides which team's discard pile receives the trick.
			CobraPlayer winningPlayer = winningCard.GetOwner();
			Team winningTeam = cgManager.GetTeamByPlayer(winningPlayer);
			IRegion region = cgManager.GetRegion(winningTeam, REGION_NAME_DISCARD_PILE);

			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("result", score);
			gameStateUtil.AddDataToNode(gameStateUtil.AddTrickNode(winningPlayer), dict);

			StartPlayerCoroutine(cgManager.Me, DiscardCardsAndActivatePlayer(cardList, region, winningPlayer, winningTeam));
		}

		// The winning player starts the new round of concurrent card handling
		private IEnumerator DiscardCardsAndActivatePlayer(List<IRegionObject> cardList, IRegion toRegion, CobraPlayer player, Team winningTeam)
		{
			// Waits at least as long as the pending last-trick hide started when the table filled.
			yield return new WaitForSeconds(BaseGame.DELAY_BEFORE_DISCARDING + BaseGame.DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);

			cgManager.CancelTouchOnHoldingCards();
			cgManager.StopAllMovement();

			// Cards are disabled first, then moved one at a time from last to first with a delay
			// between each.
			foreach (IRegionObject card in cardList)
			{
				card.Disable();
			}

			for (int i = cardList.Count - 1; i >= 0; i--)
			{
				yield return new WaitForSeconds(BaseGame.DELAY_BETWEEN_EACH_CARD_DISCARD);

				cgManager.MoveCardToRegion(cardList[i], toRegion);
			}

			if (cgManager.IsMaster)
			{
				// If the active player's hand is empty the round ends; otherwise the trick winner
				// leads next.
				if (cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0)
				{
					SendRoundFinishedMessage();
				}
				else
				{
					cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
				}

				HandleOnCardHandlingSound(CardHandlingSoundType.DISCARD_CARDS, 4);
			}
		}

		private void OnTeamRegistered(List<Team> teamList)
		{
			// Order matters: regions, then avatars, then AI. The last two return early without
			// teams, and avatars look up hand regions.
			AssignPlayersToRegions();
			AssignPlayersToAvatars();
			AssignAIToPlayers();

			// In a continuing match, the score board shows each team's total, read from the team's
			// first member.
			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
			{
				Team ourTeam = cgManager.GetTeamByPlayer(cgManager.Me);
				Team theirTeam = cgManager.TeamList[0];
				if (cgManager.AreTeamMates(cgManager.Me, theirTeam.MemberList[0].Player))
				{
					theirTeam = cgManager.TeamList[1];
				}

				this.ourScoreText.text = GameManager.Singleton.PointManager.GetPoints(ourTeam.MemberList[0].Player).ToString();
				this.theirScoreText.text = GameManager.Singleton.PointManager.GetPoints(theirTeam.MemberList[0].Player).ToString();
			}
		}
			
		#region MEEEEEEEEE

		#region CHOOSE TRUMP

		/// <summary>
		/// UI entry points, one for each trump button.
		/// </summary>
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

		public void ChooseTrumpNone()
		{
			ChooseTrump(SUIT.NONE);
		}

		private void ChooseTrump(SUIT trump)
		{
			this.ChooseTrump(trump, false);
		}

		private void ChooseTrump(SUIT trump, bool autoPick)
		{
			// Clicks are ignored while the trump screen is locked, but auto picks bypass the lock.
			// The screen is locked before sending, so a double tap sends only one request.
			if (!this.trumpScreen.Interactable && !autoPick) { return; }
			if (!autoPick) {
				MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play("Sounds/game/suit_click");
			}
			this.trumpScreen.Interactable = false;

			// The same buttons serve two phases: before trump is set they request a trump, and
			// afterwards any of them sends a stop-raising request.
			if(!trumpChosen)
			{
				SendRequestSetTrump(trump, cgManager.Me);
			} else {
				SendRequestStopRaising(cgManager.Me);
			}

		}
			
		private void SendRequestSetTrump(SUIT trump, CobraPlayer player)
		{
			CobraObject sendObject = new CobraObject();
			sendObject.Put(COMMAND, "RequestSetTrump");
			sendObject.Put("suit", (int)trump);
			sendObject.Put("player", player.ToCobraObject());
			cgManager.SendRoomMessage(sendObject, true);
		}

		private void SendRequestPassTrump(CobraPlayer player)
		{
			CobraObject sendObject = new CobraObject();
			sendObject.Put(COMMAND, "RequestPassTrump");
			sendObject.Put("player", player.ToCobraObject());
			cgManager.SendRoomMessage(sendObject, true);
		}

		private IEnumerator AutoChooseTrump(float delay)
		{
			yield return new WaitForSeconds(delay);

			SUIT chosenTrumpSuit = aiContainer.ChooseTrumps(cgManager.ActivePlayer, cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList());
			// An AI answer of NONE means a pass at the first chance. After a pass has already
			// happened, NONE is sent as a real no-trump choice.
			if (chosenTrumpSuit == SUIT.NONE && !passedTrump)
			{
				SendNotTakeTrump(cgManager.ActivePlayer);
			}
			else
			{
				SendRequestSetTrump(chosenTrumpSuit, cgManager.ActivePlayer);
			}
		}

		private IEnumerator AutoThrowCardForPlayer(float delay)
		{
			yield return new WaitForSeconds(delay);

			AutoThrowCard(cgManager.ActivePlayer);
		}

		private void AutoThrowCard(CobraPlayer player)
		{
			IRegion tableRegion = CGManager.GetRegion(REGION_ID_TABLE);

			IRegionObject card = this.aiContainer.GetCardToPlay(player, tableRegion);
			this.PlayCardToRegion(card, tableRegion);
		}

		private void HandleRequestSetTrump(SUIT trump, CobraPlayer player)
		{
			// The master accepts only the first trump request, and only from the active player.
			if (cgManager.IsMaster && !trumpChosen && cgManager.ActivePlayer == player) // Check validity
			{
				// Send global trump is chosen message
				CobraObject sendObject = new CobraObject();
				sendObject.Put(COMMAND, "SetTrump");
				sendObject.Put("suit", (int)trump);
				cgManager.SendRoomMessage(sendObject, true);
			}
		}

		private void HandleSetTrump(SUIT trump)
		{
			this.trump = trump;
			trumpChosen = true;
			gameStateUtil.AddNode("bid", null, "choose-trump", cgManager.ActivePlayer, new string[]{"suit", SuitHelper.NameFromSuit(trump),});

			// Each suit maps to its own icon and chat key; NONE gets the no-trump icon and
			// message.
			if (trump == SUIT.SPADES)
			{
				ShowIcon(cgManager.ActivePlayer, "batons");
			}
			else if (trump == SUIT.CLUBS)
			{
				ShowIcon(cgManager.ActivePlayer, "sword");
			}
			else if (trump == SUIT.HEARTS)
			{
				ShowIcon(cgManager.ActivePlayer, "cups");
			}
			else if (trump == SUIT.DIAMONDS)
			{
				ShowIcon(cgManager.ActivePlayer, "coins");
			}
			else if (trump == SUIT.NONE)
			{
				ShowIcon(cgManager.ActivePlayer, "none");
			}

			aiContainer.SetTrumpSuit(trump);

			if (this.trump != SUIT.NONE)
			{
				if (trump == SUIT.SPADES)
				{
					MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.batons", new string[]{});
				}
				else if (trump == SUIT.CLUBS)
				{
					MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.swords", new string[]{});
				}
				else if (trump == SUIT.HEARTS)
				{
					MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.cups", new string[]{});
				}
				else if (trump == SUIT.DIAMONDS)
				{
					MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.coins", new string[]{});
				}
			}
			else
			{
				MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.quickchat.notrumps", new string[]{});
			}

			InitTrumpForGameLayout();

			DisableAllAvatars();

			//Stop ChooseTrump for this AI
			StopPlayerCoroutines(cgManager.ActivePlayer);

			// Wait until the next player starts raising
			CobraPlayer nextPlayer = GetNextPlayer(cgManager.ActivePlayer);
			// Remembered so that raising starts at the seat after the trump chooser.
			playerWhoHasChosenTrump = cgManager.ActivePlayer;
			
			foreach (var p in GameManager.Singleton.CurrentRoom.Players)
			{
				if (p != nextPlayer)
				{
					ShowBeingRaisedScreen(nextPlayer);
				}
			}

			if (cgManager.IsMaster)
			{

				// The master resets the side's decline flag and offers the first raise to the next
				// seat, which is an opponent of the chooser in the default seating.
				TeamRaiseSecondTime = false;
				ActivatePlayerRaising(GetNextPlayer(playerWhoHasChosenTrump));
			}
		}

		private void OnPlayerMustThrowCard(CobraPlayer player)
		{
			// On my turn: cancels any drag, lays out the hand again, announces the turn and
			// enables only playable cards. Other clients just lock input.
			if (player.IsMe())
			{
				cgManager.CancelTouchOnHoldingCards();
				cgManager.StopAllMovement();
				cgManager.GetRegion(player, REGION_NAME_HAND).SortAndLayout();
				MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn", new string[] { });

				EnableUI(true);
			}
			else
			{
				EnableUI(false);
			}
		}
		private List<IRegionObject> GetFirstSequenceFromOrderedList(List<IRegionObject> cards)
		{
			// Returns the leading run of cards whose InternalValue drops by at most one from the
			// last kept card, stopping at the first larger gap. Example: 12, 11, 10, 8 gives [12,
			// 11, 10]. cards must not be empty, because First() throws.
			IRegionObject card = cards.First();
			List<IRegionObject> firstSequencedCards = new List<IRegionObject>();

			foreach (IRegionObject c in cards)
			{
				if (((ClassicCard)c.GetData()).InternalValue >= ((ClassicCard)card.GetData()).InternalValue - 1)
				{
					card = c;
					firstSequencedCards.Add(c);
				}
				else if (((ClassicCard)c.GetData()).InternalValue < ((ClassicCard)card.GetData()).InternalValue - 1) // No sequence
				{
					break;
				}
			}
			return firstSequencedCards;
		}

		private void ShowChooseTrumpScreen(){
			MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn", new string[] { });
			trumpScreen.ShowChooseTrump(this.passedTrump);
		}

		private void ShowTrumpBeingChosenScreen(){
			trumpScreen.ShowTrumpBeingChosen(cgManager.ActivePlayer);
		}

		private void GameWillStart() {
			this.trumpScreen.RemoveScreens();

			// Play opens with the next seat after the dealer in GetNextPlayer order.
			CobraPlayer nextPlayer = GetNextPlayer(cgManager.Dealer);
			if (cgManager.IsMaster)
			{
				cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
			}
		}

		private void InitTrumpForGameLayout() {

			// NoneButton is the default and is replaced by the button of the chosen suit.
			BaseGameButton trumpButton = this.trumpScreen.NoneButton;
			if (trump != SUIT.NONE)
			{
				if (trump == SUIT.SPADES) {
					trumpButton = trumpScreen.SpadesButton;
				}
				else if (trump == SUIT.CLUBS) {
					trumpButton = trumpScreen.ClubsButton;
				}
				else if (trump == SUIT.HEARTS) {
					trumpButton = trumpScreen.HeartsButton;
				}
				else if (trump == SUIT.DIAMONDS) {
					trumpButton = trumpScreen.DiamondsButton;
				}
			}

			// Create trump button
			if (this.chosenTrumpIcon == null)
			{
				this.chosenTrumpIcon = UnityEngine.Object.Instantiate<BaseGameButton>(trumpButton);
			}
			this.chosenTrumpIcon.Button.GetComponent<Collider>().enabled = false;
			this.chosenTrumpIcon.transform.parent = this.chosenTrumpIconPlaceHolder.transform.parent;
			this.chosenTrumpIcon.transform.position = this.chosenTrumpIconPlaceHolder.transform.position;
			this.chosenTrumpIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			this.chosenTrumpIcon.gameObject.SetActive(true);
			this.chosenTrumpIcon.Text.gameObject.SetActive(false);

			DebugConsole.Log ("initTrumpForGameLayout" + trump);
			this.FadeIn(this.chosenTrumpIcon, 0.3f);
			// A no-trump round already doubles the score, so the multiplier icon appears straight
			// away.
			if (trump == SUIT.NONE) {
				InitRaiseForGameLayout ();
			}
		}

		private void InitRaiseForGameLayout() {
			// A new raise icon is cloned on every call, and the trump icon slides to a fixed local
			// spot beside it.
			BaseGameButton raiseButton = UnityEngine.Object.Instantiate<BaseGameButton>(trumpScreen.RaiseButton);
			raiseButton.transform.parent = this.raisedIconPlaceHolder.transform.parent;
			raiseButton.transform.position = this.raisedIconPlaceHolder.transform.position;
			raiseButton.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			raiseButton.gameObject.SetActive(true);
			raiseButton.Text.gameObject.SetActive(false);

			this.MoveTo(this.chosenTrumpIcon.gameObject, new Vector3(-0.312f, 0.239f, -0.3f), 0f, 0.3f, true);

			this.FadeIn(raiseButton, 0.3f);

			GameObject scoreMultiplier = this.raisedIconPlaceHolder.transform.Find("ScoreMultiplierText").gameObject;
			TextMeshPro textMeshPro = scoreMultiplier.GetComponent<TextMeshPro>();
			// The text matches CalculateScores: no trump starts at 2x and each raise doubles it
			// (4x, 8x, 16x). With a trump the text is blank until the first raise, then 2x, 4x,
			// 8x.
			if (this.trump == SUIT.NONE)
			{
				if (this.isContrar == true && this.isRecontrar == false && this.isSantVincens == false)
				{
					textMeshPro.text = "4x";
				}
				else if (this.isContrar == true && this.isRecontrar == true && this.isSantVincens == false)
				{
					textMeshPro.text = "8x";
				}
			    else if(this.isContrar == true && this.isRecontrar == true && this.isSantVincens == true)
				{
					textMeshPro.text = "16x";
				}
				else
				{
					textMeshPro.text = "2x";
				}
			}
			else {
				if (this.isContrar == true && this.isRecontrar == false && this.isSantVincens == false) {
					textMeshPro.text = "2x";
				} else if (this.isContrar == true && this.isRecontrar == true && this.isSantVincens == false) {
					textMeshPro.text = "4x";
				} else if (this.isContrar == true && this.isRecontrar == true && this.isSantVincens == true) {
					textMeshPro.text = "8x";
				} else
				{
					textMeshPro.text = string.Empty;
				}
			}
		}

		private void PassTrump() {
			this.SendRequestPassTrump(GameManager.Singleton.Me);
		}

		private void MoveTo(GameObject button, Vector3 pos, float delay, float duration, bool isLocal) {
			// Animates with iTween using an ease-out-expo curve.
			iTween.MoveTo(button, iTween.Hash("easeType", "easeOutExpo", "time", duration, "position", pos, "islocal", isLocal, "delay", delay));
		}

		private void IgnoreClicksForBackgroundLayers() {
		}

		#endregion

		#region Raise
		public void Raise()
		{
			if (!this.trumpScreen.Interactable) { return; }
			
			SendRequestRaise(this.cgManager.Me);
		}

		private void SendRequestRaise(CobraPlayer player)
		{
			// Only humans lock the screen; AI requests come from coroutines, not buttons.
			if (!player.IsAI())
			{
				this.trumpScreen.Interactable = false;
			}

			CobraObject sendObject = new CobraObject();
			sendObject.Put(COMMAND, "RequestRaise");
			sendObject.Put("player", player.ToCobraObject());
			cgManager.SendRoomMessage(sendObject, true);
		}

		private void SendRequestStopRaising(CobraPlayer player)
		{
			CobraObject sendObject = new CobraObject();
			sendObject.Put(COMMAND, "RequestStopRaising");
			sendObject.Put("player", player.ToCobraObject());
			cgManager.SendRoomMessage(sendObject, true);
		}

		private IEnumerator AutoSendRaise(CobraPlayer raisee, float delay)
		{

			yield return new WaitForSeconds(delay);

			// Only the master lets the AI decide, from the active hand and the trump, whether to
			// raise or stop.
			if (cgManager.IsMaster)
			{

				bool raise = this.aiContainer.CheckIfShouldRaise(cgManager.ActivePlayer, cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList(), trump);
				if (raise)
				{
					SendRequestRaise(raisee);
				}
				else
				{
					SendRequestStopRaising(raisee);
				}
			}
		}


		public void DontRaiseButStartGame()
		{
			// Sends for the active player, who is not necessarily me.
			SendRequestStopRaising(cgManager.ActivePlayer);
		}

		private void HandleRequestRaise(CobraPlayer player)
		{
			if (cgManager.IsMaster)
			{
				CobraObject sendObject = new CobraObject();
				sendObject.Put(COMMAND, "Raise");
				sendObject.Put("player", player.ToCobraObject());
				cgManager.SendRoomMessage(sendObject, true);
			}
		}

		private void HandleEndRaising(CobraPlayer player)
		{
			//remove Raising screen
			this.trumpScreen.RemoveScreens();
			MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.quickchat.stopraise", new string[]{});
			if (cgManager.IsMaster)
			{
				cgManager.ActivatePlayer (this.GetNextPlayer(cgManager.Dealer), PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
			}
		}

		private void HandleRaise(CobraPlayer player)
		{
			// Each accepted raise gives the responding side two chances again.
			TeamRaiseSecondTime = false;

			// The first, second and third raise set contrar, recontrar and sant vincens in turn.
			// After the first two, the next seat decides whether to raise again; after the third,
			// play starts at once.
			if (numOfTimesRaised == 0)
			{
				MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.quickchat.goalong", new string[]{});
				isContrar = true;
				numOfTimesRaised++;
				gameStateUtil.AddNode("bidtime", numOfTimesRaised + "", PLAYER_ACTION_RAISE, player);
				
				ActivatePlayerRaising(this.GetNextPlayer(cgManager.ActivePlayer));
			}
			else if(numOfTimesRaised == 1)
		    {
				MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.quickchat.counter", new string[]{});
				isRecontrar = true;
				numOfTimesRaised++;
				gameStateUtil.AddNode("bidtime", numOfTimesRaised + "", PLAYER_ACTION_RAISE, player);
				ActivatePlayerRaising(this.GetNextPlayer(cgManager.ActivePlayer));
			}
			else if(numOfTimesRaised == 2)
			{
				MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.quickchat.counteragain", new string[]{});
				isSantVincens = true;
				numOfTimesRaised++;
				this.GameWillStart();
			}
			// Redraws the multiplier icon for the new raise level.
			this.InitRaiseForGameLayout();
		}

		private void ActivatePlayerRaising(CobraPlayer player)
		{
			if (cgManager.IsMaster)
			{
				// Picks the raise stage from the number of accepted raises; with three, nothing is
				// activated.
				if (numOfTimesRaised == 0)
				{
					cgManager.ActivatePlayer(player, PLAYER_ACTION_RAISE, DELAY_BEFORE_AUTO_PICK, true);
				}
				else if (numOfTimesRaised == 1)
				{
					cgManager.ActivatePlayer(player, PLAYER_ACTION_RAISE_AGAIN, DELAY_BEFORE_AUTO_PICK, true);
				}
				else if (numOfTimesRaised == 2)
				{
					cgManager.ActivatePlayer(player, PLAYER_ACTION_RAISE_LAST_TIME, DELAY_BEFORE_AUTO_PICK, true);
				}
			}
		}


		private void ShowRaiseScreen() {
			// Tells the screen whether the side has not yet declined once.
			trumpScreen.ShowFirstRaisOption(!TeamRaiseSecondTime);
			MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn", new string[] { });
		}

		private void ShowBeingRaisedScreen(CobraPlayer player) {
			trumpScreen.ShowBeingRaised(player);
		}

		private void ShowBeingRaisedAgainScreen(CobraPlayer player)
		{
			trumpScreen.ShowBeingRaisedAgain(player);
		}
		private void ShowBeingRaisedlastTimeScreen(CobraPlayer player)
		{
			trumpScreen.ShowBeingRaisedLastTime(player);
		}
		private void ShowLastRaisedScreen()
		{
			trumpScreen.ShowLastRaised(!TeamRaiseSecondTime);
		}
		private void ShowRaiseAgainScreen()
		{
			trumpScreen.ShowRaisedAgain(!TeamRaiseSecondTime);
		}
		#endregion

		private int GetPoints(CobraPlayer player)
		{
			// Raw team points for the labels: one per trick plus the card values in the team's
			// pile, before the 36-point threshold and the multipliers of CalculateScores.
			Team playerTeam = !cgManager.PlayerIsPartOfTeam(player, this.cgManager.TeamList[0]) ?
				this.cgManager.TeamList[1] :
				this.cgManager.TeamList[0];
			int playerScoreThisRound = 0;
			playerScoreThisRound += cgManager.GetRegion(playerTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count / 4;
			List<IRegionObject> cardList = cgManager.GetRegion(playerTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
			foreach (IRegionObject card in cardList)
			{
				playerScoreThisRound += ((ClassicCard)card.GetData()).Value;
			}
			return playerScoreThisRound;
		}

		private void EnableUI(bool enable)
		{
			// With true, only legal cards are enabled. With false, every card in my hand is
			// enabled again. Either way the table's drop flag follows enable, so no card can be
			// dropped on the table while it is false.
			if (enable)
			{
				AdjustPossibleCardsToPlay();
			}
			else
			{
				IRegion region = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND);
				if (region != null)
				{
					List<IRegionObject> cards = region.GetRegionObjectList();
					foreach (IRegionObject card in cards)
					{
						EnableCard(card);
					}
				}
			}
			cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = enable;
		}
			
		private IEnumerator HideCards(List<IRegionObject> cards, float delay, float deltaX, float deltaY)
		{
			// Slides the cards by the offsets one by one and waits for the animation. It then
			// places them above the deck, assigns them to the deck from last to first, and lays
			// the deck out again.
			yield return new WaitForSeconds(delay);

			foreach (IRegionObject card in cards)
			{
				Vector3 pos = card.GetPos();
				pos.x += deltaX;
				pos.y += deltaY;
				card.Place(pos, card.GetRot());
				yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
			}

			yield return new WaitForSeconds(1.1f); // wait for animation to finish

			IRegion deck = cgManager.GetRegion(this.startRegion);
			Vector3 deckPos = deck.Position;

			deckPos.y += 0.5f;
			foreach (IRegionObject card in cards)
			{
				card.SetPos(deckPos);
			}
			for (int i = cards.Count - 1; i >= 0; i--)
			{
				cards[i].SetCurrentRegion(deck);
			}

			deck.SortAndLayout();
		}

		#endregion

		#region Give me back my hand fast boy

		private bool HasThrownCard(CobraPlayer player)
		{
			// Compares each table card's owner id with the player's id.
			List<IRegionObject> cardListInTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			foreach (IRegionObject c in cardListInTable)
			{
				if (c.GetOwner().Id() == player.Id())
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		public bool SinglePlayer()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.SINGLE_PLAYER;
		}

		public bool InvitePlay()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.INVITE_PLAY;
		}

		public bool QuickPlay()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
		}
	}
}
