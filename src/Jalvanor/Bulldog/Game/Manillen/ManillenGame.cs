/*
 * Runs one round of a four-player, two-team trick-taking card game on top of ClassicGame. It forms
 * the teams, deals eight cards to each hand in packets of 3, 2 and 3, and lets the dealer choose a
 * trump suit or no trump. It then runs a two-step raise, first by the dealer's opponents and then
 * by the dealer's team, plays tricks until every hand is empty, and scores the round. Each shared
 * decision takes a round trip through room messages: a client sends a Request command, the master
 * checks it and broadcasts the confirmed command, and every client applies it. Only the master
 * activates players, starts AI coroutines and moves won tricks to discard piles. When a client
 * becomes master, DetermineAIHandling works out the current phase from trumpChosen, the raise
 * flags and counters, and the card counts on the table and in the discard piles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Manillen
{
	public class ManillenGame : ClassicGame {

		/// <summary>
		/// Action names passed to ActivatePlayer and matched again in ActivateAIHandling and
		/// HandleOnPlayerActivatedWithAction, so the strings must stay identical across both.
		/// </summary>
		private const string PLAYER_ACTION_CHOOSE_TRUMP = "choose_trump";
		private const string PLAYER_ACTION_RAISE = "raise";
		private const string PLAYER_ACTION_RAISE_AGAIN = "raise_again";
		/// <summary>
		/// Time limit handed to every ActivatePlayer call in this class before an automatic choice
		/// is made.
		/// </summary>
		public static float DELAY_BEFORE_AUTO_PICK = 20f;

		protected GameStateUtil gameStateUtil;

		protected ManillenAIContainer aiContainer;

		public GameObject ScoreBoard;
		public ManillenTrumpScreen trumpScreen;
		public GameObject lastTrickScreen;
		public GameObject chosenTrumpIconPlaceHolder;
		public GameObject raisedIconPlaceHolder;
		public GameObject LastTrickButton;
		public GameObject RequestHintButton;

		public TMPro.TextMeshPro ourScoreText;
		public TMPro.TextMeshPro theirScoreText;

		private BaseGameButton chosenTrumpIcon;
		private GameObject raisedIcon;
		/// <summary>
		/// SUIT.NONE means a no-trump round, which doubles the score and skips the raise phase.
		/// </summary>
		private JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump;
		/// <summary>
		/// Set to true only by HandleSetTrump; DetermineAIHandling and RequestHint use it to tell
		/// whether the round is still in the trump phase.
		/// </summary>
		private bool trumpChosen = false;
		/// <summary>
		/// Id of the discard pile that most recently received a card from the table; ShowLastTrick
		/// takes its cards from here.
		/// </summary>
		private string lastDiscardPileRegionId;
		/// <summary>
		/// Copy of lastDiscardPileRegionId taken when the view opens, so HideLastTrick returns the
		/// cards to the same pile even if a later trick lands elsewhere.
		/// </summary>
		private string lastTrickRegionId;
		private bool isShowingLastTrick = false;
		/// <summary>
		/// True while cards are travelling to or from the last-trick region; HandleOnDealFinished
		/// clears it, and ToggleViewLastTrick ignores clicks until then.
		/// </summary>
		private bool isAnimatingLastTrick = false;
		private bool canViewLastTrick = false;
		/// <summary>
		/// Count every applied Raise command from each side, whether it raised or declined; a count
		/// of 2 means both members of that side have answered.
		/// </summary>
		private int numTimesRaisedByOpponent = 0;
		private int numTimesRaisedByTeam = 0;
		/// <summary>
		/// Whether a side actually raised; each true flag doubles the score in CalculateScores.
		/// </summary>
		private bool raisedByOpponent = false;
		private bool raisedByTeam = false;
		/// <summary>
		/// Owner of the winning card of the latest completed trick, worked out on every client as
		/// cards reach a discard pile; DetermineAIHandling uses it to pick who leads next.
		/// </summary>
		private CobraPlayer _winnerLastTrick;
		
		public ManillenGame () : base()
		{
		}

		public override GameStateUtil GameStateUtil {
			get {
				return gameStateUtil;
			}
		}

		public override JalvaNor.Cobra.Game.AI.IAIContainer AIContainer {
			get {
				return aiContainer;
			}
		}
		
		/// <summary>
		/// A new generator is created on every read of the property.
		/// </summary>
		public override BaseGame.IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
			get {
				return new ScoreScreenInfoGeneraterTeamsSimple();
			}
		}
		
		protected override void Awake ()
		{
			// Layout
			base.Awake();
			// Layout and deck data are loaded from these paths; they are set after base.Awake
			// runs.
			gameDataPath = "GameConfig/Layout/manillen";
			deckDataPath = "GameConfig/DeckData/manillen_data";
			
			// Game analytics data
			this.gameStateUtil = new GameStateUtil("manillen", "1.0");
			// The analytics record starts with the room's first player as the starting player.
			this.gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

			// AI
			aiContainer = new ManillenAIContainer(this);
		}

		protected override void ApplyPreLayout()
		{
			base.ApplyPreLayout();
			
			// Order in which suits are grouped when a hand is sorted with "suit_rank".
			CCGManager.SuitSortIndex = new List<JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT> {
				JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.SPADES,
				JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.HEARTS,
				JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.CLUBS,
				JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.DIAMONDS
			};
			// Rank order used when sorting inside a suit: 10 comes first and 7 last, rather than
			// numeric order.
			CCGManager.RankSortIndex = new List<int> { 10, 1, 13, 12, 11, 9, 8, 7 };

			// Both overlays stay hidden until the trump phase or a last-trick request shows them.
			trumpScreen.gameObject.SetActive(false);
			lastTrickScreen.SetActive(false);
		}

		/// <summary>
		/// Turns off the collider of every region except the discard piles. The test compares
		/// region names rather than ids, so each team's discard pile keeps its collider.
		/// </summary>
		protected override void ApplyPostLayout ()
		{
			base.ApplyPostLayout();

			// Disable picking cards
			List<IRegion> regions = cgManager.GetRegions();
			foreach (IRegion region in regions) {
				if (region.GetData().Name != REGION_NAME_DISCARD_PILE) {
					RegionView regionV = region as RegionView;
					regionV.GetComponent<Collider>().enabled = false;
				}
			}
		}

		/// <summary>
		/// OnTeamRegistered drives avatar and AI setup once the teams exist; the matching removal
		/// is in UnsubscribeToEventHandlers.
		/// </summary>
		protected override void SubscribeToEventHandlers ()
		{
			base.SubscribeToEventHandlers();
			cgManager.OnTeamRegistered += OnTeamRegistered;
		}
		
		protected override void UnsubscribeToEventHandlers ()
		{
			base.UnsubscribeToEventHandlers();
			cgManager.OnTeamRegistered -= OnTeamRegistered;
		}
		
		/// <summary>
		/// Deliberately empty and does not call base, so the base class assigns no players to
		/// regions here; OnTeamRegistered still calls it.
		/// </summary>
		protected override void AssignPlayersToRegions ()
		{
		}

		/// <summary>
		/// Returns early until teams are registered, then runs again from OnTeamRegistered. The
		/// avatar slot is taken from the hand region's PlayerId rather than from room order, and
		/// each label is reset to 0 points.
		/// </summary>
		protected override void AssignPlayersToAvatars ()
		{
			if (cgManager.TeamList == null || cgManager.TeamList.Count == 0) {
				return;
			}

			foreach (CobraPlayer player in cgManager.Room.Players) {
				IRegion playerRegion = cgManager.GetRegion(player, REGION_NAME_HAND);
				int playerId = playerRegion.GetData().PlayerId;
				avatars[playerId].avatarView.ShowLabel = true;
				avatars[playerId].SetPlayer(playerRegion.GetPlayer());
				SetLabelPoints(player, 0);
			}

			// Force show the same avatars
			ShowAllAvaters();
		}

		/// <summary>
		/// The same team guard applies, so base AI assignment waits until RegisterTeams has fired
		/// OnTeamRegistered.
		/// </summary>
		protected override void AssignAIToPlayers ()
		{
			if (cgManager.TeamList == null || cgManager.TeamList.Count == 0) {
				return;
			}
			base.AssignAIToPlayers();
		}
		
		/// <summary>
		/// Reuses the teams and dealer that PrepareGameData stored for the previous round; the
		/// presence of the theme key in GameData is taken as the sign that such data exists.
		/// </summary>
		protected override void StartGame ()
		{
			List<Team> teamList = new List<Team>();;

			// Check if we have stored a previous teamlist
			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key)) {
				teamList = (List<Team>)GameManager.Singleton.GameData["teamList"];
			} 
			// Generate a new teamlist
			else {
				// New teams pair seats 0 and 2 against seats 1 and 3.
				Team team1 = new Team(0, "wieder");
				team1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[0], 0));
				team1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[2], 2));
				Team team2 = new Team(1, "zieder");
				team2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[1], 1));
				team2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[3], 3));
				teamList.Add(team1);
				teamList.Add(team2);
			}

			// RegisterTeams raises OnTeamRegistered, which assigns avatars and AI before the cards
			// are shuffled.
			cgManager.RegisterTeams(teamList);
			
			// Check if there was a preferred first player
			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key) ) {
				cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData ["dealer"];
			} else {
				// Without stored data, the dealer is whoever GetNextPlayer returns.
				cgManager.Dealer = cgManager.GetNextPlayer();
			}
			
			cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
		}

		protected override void StartDealingCards ()
		{
			ShowDealerIcon();
			ScoreBoard.SetActive(true);

			// Set the region dealing order (4 players, 8 cards)
			List<string> dealRegions = cgManager.GetDealRegionsByTeam(cgManager.Dealer, REGION_NAME_HAND);
			// Deals one card at a time in packets of 3, 2 and 3, which makes 8 cards per hand. The
			// hands are visited in team order starting from the dealer, with animation.
			cgManager.Deal(startRegion, 1, new int[] { 3, 2, 3 }, dealRegions.ToArray(), BaseGame.DELAY_BETWEEN_EACH_DEALT_REGION, BaseGame.DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
		}
		
		/// <summary>
		/// Called when a RequestSetTrump arrives. If the dealing animation is still running on this
		/// client, the cards go back to the deck and the same 3-2-3 deal runs instantly, so every
		/// hand is complete before the trump is applied. dealIsFinished stops this from happening
		/// twice.
		/// </summary>
		protected override void CompleteDealIfNeeded ()
		{
			if (dealIsFinished == false) {
				dealIsFinished = true;
				ReturnAllCardsToDeck();
				
				List<string> dealRegions = cgManager.GetDealRegionsByTeam(cgManager.Dealer, REGION_NAME_HAND);
				cgManager.InstantDeal(REGION_ID_DECK, 1, new int[] { 3, 2, 3 }, dealRegions.ToArray());
				
				CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
			}
		}

		/// <summary>
		/// Deals that finish from a discard pile or from the last-trick region are last-trick
		/// moves, not the round's deal, so they only clear isAnimatingLastTrick.
		/// </summary>
		protected override void HandleOnDealFinished (IRegion fromRegion)
		{
			if (fromRegion.GetData().Name == BaseGame.REGION_NAME_DISCARD_PILE || fromRegion.GetData().Name == BaseGame.REGION_NAME_LAST_TRICK) {
				DebugConsole.Log("HandleOnDealFinished from last trick");
				isAnimatingLastTrick = false;
				return;
			}

			DebugConsole.Log("HandleOnDealFinished");
			base.HandleOnDealFinished(fromRegion);
			// After the real deal, the AI reviews its hands and the analytics record stores each
			// player's cards.
			this.aiContainer.CheckOwnHands();
			this.gameStateUtil.SetPlayerInfo(cgManager, true);

			// Is it a new game?
			if (cgManager.IsMaster) {
				// Only the master starts the trump phase, by activating the dealer with the
				// auto-pick time limit.
				cgManager.ActivatePlayer(cgManager.Dealer, PLAYER_ACTION_CHOOSE_TRUMP, DELAY_BEFORE_AUTO_PICK, true);
			}
			
			CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
		}
		
		public override List<IRegionObject> GetPossibleCardsToPlay (CobraPlayer player, IRegion region)
		{
			// The cards of the region passed in decide which cards may follow, under the current
			// trump.
			return ManillenUtil.GetPossibleCardsToPlay(CCGManager, trump, player, region.GetRegionObjectList());
		}

		protected override void HandleOnCardEnterRegion (IRegion region, IRegionObject card)
		{
			base.HandleOnCardEnterRegion(region, card);
			string regionName = region.GetData().Name;
			string regionId = region.GetData().Id;
			// Card gets discarded
			if (regionName == REGION_NAME_DISCARD_PILE && card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE) {
				lastDiscardPileRegionId = regionId;

				IRegion activePlayersHand = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND);
				// Each trick adds four cards to one pile, so a count that is a multiple of 4 means
				// the trick's last card has landed. For example, a second trick won by the same
				// team leaves 8 cards there. The view is not allowed after the final trick, when
				// the active player's hand is already empty.
				if (region.GetRegionObjectList().Count % 4 == 0 && activePlayersHand.GetRegionObjectList().Count != 0) {
					// Was not yet last card
					canViewLastTrick = true;
				}

				// Show last trick button after the first trick of the round
				if (region.GetRegionObjectList().Count % 4 == 0) {
					LastTrickButton.SetActive(true);

					// Update scores
					foreach (CobraPlayer player in cgManager.Room.Players) {
						// In-round labels show raw card points taken from each team's discard
						// pile, before the 30-point deduction made by CalculateScores.
						SetLabelPoints(player, GetPoints(player));
					}
				
					// Update the information about the winner of the last trick
					List<IRegionObject> lastTrickCards = region.GetRegionObjectList().Skip(region.GetRegionObjectList().Count - 4).Reverse().ToList();
					_winnerLastTrick = ManillenUtil.CalculateWinningCard(lastTrickCards, trump).GetOwner();
				}
			}
			
			// Player receives a card on his hand
			if (regionName == REGION_NAME_HAND) {
				if (cgManager.ActivePlayer != null && cgManager.ActivePlayer.IsMe() && dealIsFinished) {
					EnableUI (true);
				}

				// Flag player as owner of card
				card.SetOwner(region.GetPlayer());
			}
			// Player throws a card
			else if (regionId == REGION_ID_TABLE) {
				int numTricks = this.gameStateUtil.GetNumTricks();
				var cardNodeData = new Dictionary<string, object>() {
					{"card", this.gameStateUtil.CreateCardNode(card)},
				};
				// Each thrown card is logged under the current trick number for analytics.
				this.gameStateUtil.AddDataToNode(this.gameStateUtil.AddNode("trick", numTricks+string.Empty, "throw-card", card.GetOwner()), cardNodeData);

				// Inform AI
				this.aiContainer.CardThrownByPlayer(card, card.GetOwner(), region);

				if (cgManager.ActivePlayer.IsMe()) {
					EnableUI (false);
				}
				DisableAllAvatars();
				
				// A fourth card completes the trick; the last-trick view is closed and any open
				// view is hidden after a delay.
				if (region.GetRegionObjectList().Count == 4) {
					
					// Not done yet in previous if, because last can't be viewed.
					canViewLastTrick = false;

					HideLastTrickBecauseOfTableFull();
					
					// Calculate score for this trick
					int totalValue = 0;
					int i;
					for (i = 0; i < region.GetRegionObjectList().Count; i++) {
						// The trick's value is the sum of each card's Value; together with the
						// winner it is used only for the analytics node.
						totalValue += ((JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard)region.GetRegionObjectList()[i].GetData()).Value;
					}

					// Calculate who will get this trick for analytics purposes
					CobraPlayer trickWinnerPlayer = ManillenUtil.CalculateWinningCard(region.GetRegionObjectList(), trump).GetOwner();

					var trickWinnerData = new Dictionary<string, object>() {
						{"score", totalValue},
					};
					this.gameStateUtil.AddDataToNode(this.gameStateUtil.AddTrickNode(trickWinnerPlayer), trickWinnerData);
				}
				
				// Only the master advances the game: it cancels the thrower's pending auto-play
				// and either resolves the trick or activates the next player.
				if (cgManager.IsMaster) {
					StopPlayerCoroutines(cgManager.ActivePlayer);
					HandleCardOnTable();
				}
			}
		}
		
		/// <summary>
		/// Runs when this client is master and must take over AI control. It works out the current
		/// phase from local state and restarts whatever step was pending.
		/// </summary>
		protected override void DetermineAIHandling ()
		{
			if (cgManager.IsMaster) {
				DebugConsole.Log("DetermineAIHandling :: I'm master, taking over AI control! activePlayer:" + cgManager.ActivePlayer);
				IRegion tableRegion = CGManager.GetRegion(REGION_ID_TABLE);
				
				// The trump phase is recognised either by the visible trump screen or by no trump
				// having been applied yet.
				if (trumpScreen.gameObject.activeSelf || trumpChosen == false) {
					DebugConsole.Log("trumpscreen is active, checking state... or trumpscreen has yet to be shown");
					if (trumpChosen == false) {
						DebugConsole.Log("trump hasn't been chosen, choosing trump automatically.");
						// The remaining time is read from the dealer's avatar, so the automatic
						// pick keeps the clock that was already running.
						float remaining = GetAvatar(cgManager.Dealer).GetRemainingTime();
						ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_CHOOSE_TRUMP, remaining);
					} else if (trumpChosen == true && raisedByOpponent == false) {
						DebugConsole.Log("trump has been chosen, opponnent didn't raise yet, let the opponent choose NOT to raise automatically...");
						if (trump != JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE) {
							foreach (Team team in cgManager.TeamList) {
								foreach (TeamMember member in team.MemberList) {
									DebugConsole.Log("isme :: " + member.Player.IsMe() + " || areteammates :: " + cgManager.AreTeamMates(member.Player, cgManager.Dealer));
									if (cgManager.AreTeamMates(member.Player, cgManager.Dealer) == false) {
										float remaining = GetAvatar(member.Player).GetRemainingTime();
										ActivateAIHandling(member.Player, PLAYER_ACTION_RAISE, remaining);
									}
								}
							}
						}
					} else if (trumpChosen == true && raisedByOpponent == true && raisedByTeam == false) {
						DebugConsole.Log("trump has been chosen, opponnent raised, 'we' didn't decide yet: let 'me' and my 'teammate' choose NOT to raise automatically...");
						foreach (Team team in cgManager.TeamList) {
							foreach (TeamMember member in team.MemberList) {
								if (cgManager.AreTeamMates(member.Player, cgManager.Dealer) == true) {
									float remaining = GetAvatar(member.Player).GetRemainingTime();
									ActivateAIHandling(member.Player, PLAYER_ACTION_RAISE_AGAIN, remaining);
								}
							}
						}
					}
					
				} else if (tableRegion.GetRegionObjectList().Count == 4) {
					HandleCardOnTable();
				} else {
					
					int numCardsDiscarded1 = cgManager.GetRegion("discard-pile-team-0").GetRegionObjectList().Count;
					int numCardsDiscarded2 = cgManager.GetRegion("discard-pile-team-1").GetRegionObjectList().Count;

					// A discard total that isn't a multiple of 4 means the master stopped partway
					// through moving a trick. Example: team 0 holds 9 and team 1 holds 4; 13 % 4 =
					// 1, and 9 % 4 = 1 points to team 0's pile.
					if ((numCardsDiscarded1 + numCardsDiscarded2) % 4 != 0) {
						DebugConsole.Log("The master was discarding cards...");
						int numCardsInLastTrick = numCardsDiscarded1 % 4;
						string activeDiscardRegionName = "discard-pile-team-0";
						if (numCardsInLastTrick == 0) {
							numCardsInLastTrick = numCardsDiscarded2 % 4;
							activeDiscardRegionName = "discard-pile-team-1";
						}

						List<IRegionObject> cardList = tableRegion.GetRegionObjectList();
						List<IRegionObject> discardedCardList = cgManager.GetRegion(activeDiscardRegionName).GetRegionObjectList();

						List<IRegionObject> lastFourCards = new List<IRegionObject>();
						// Takes the partial trick's cards from the end of that pile, newest first,
						// then adds the cards still on the table, so the trick is resolved again
						// as four cards.
						for (int i = discardedCardList.Count - 1; i >= discardedCardList.Count - numCardsInLastTrick; i--) {
							lastFourCards.Add(discardedCardList[i]);
						}
						lastFourCards.AddRange(cardList);
						DetermineTrickWinnerAndDiscard(lastFourCards);
					} else if (HasThrownCard(cgManager.ActivePlayer)) {
						DebugConsole.Log("The active player threw a card already so I'm just activating the next player.");
						CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams();
						cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
					} else if (tableRegion.GetRegionObjectList().Count == 0) {
						// Empty hands with an empty table mean the round is over.
						if (AllPlayersHaveNumberOfCardsInHand(0)) {
							SendRoundFinishedMessage();
						} else if (cgManager.ActivePlayer == null && _winnerLastTrick == null && AllPlayersHaveNumberOfCardsInHand(8)) {
							CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams(cgManager.Dealer);
							cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
							// In the first round turn the next player is not determined by the last trick winner but the dealer instead
						} else {
							// If there was NO last winner then something is wrong, but we'll just fail silently because there is really nothing we can do...
							DebugConsole.Log("ManillenGame : DetermineAI : LastTrickWinner : " + _winnerLastTrick);
							if (_winnerLastTrick != null) {
								// Let winner of last trick start
								cgManager.ActivatePlayer(_winnerLastTrick, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
							}
						}
					} else {
						DebugConsole.Log("The active player didn't throw a card yet so I'm doing it for it.");
						float remaining = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
						// Otherwise the active player still owes a card, and the AI plays it with
						// that player's remaining time.
						ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, remaining);
					}
				}
			}
		}

		/// <summary>
		/// Starts the delayed automatic action for a player; it does nothing on non-master clients.
		/// The time first passes through GetPlayerTime.
		/// </summary>
		protected override void ActivateAIHandling (CobraPlayer player, string action, float time)
		{
			if (cgManager.IsMaster == false) {
				return;
			}

			time = GetPlayerTime(player, time);

			if (PLAYER_ACTION_CHOOSE_TRUMP.Equals(action)) {
				// The dealer's trump is picked automatically when the dealer is an AI or the game
				// is in quick play.
				if (cgManager.Dealer.IsAI() == true || QuickPlay() == true) {
					StartPlayerCoroutine (player, AutoChooseTrumpForDealer (time));
				}
			}
			else if (PLAYER_ACTION_RAISE.Equals(action)) {
				if (player.IsAI() == true) {
					StartPlayerCoroutine (player, AutoSendRaise (false, player, time));
				} else if (QuickPlay() == true) {
					StartPlayerCoroutine (player, AutoRaiseForRealOpponents (time));
				}
			}
			else if (PLAYER_ACTION_RAISE_AGAIN.Equals(action)) {
				// Same as the first raise, but for the dealer's team after the opponents raised.
				if (player.IsAI() == true) {
					StartPlayerCoroutine (player, AutoSendRaise (false, player, time));
				} else if (QuickPlay() == true) {
					StartPlayerCoroutine (player, AutoRaiseForRealTeamMates (time));
				}
			}
			else if (PLAYER_ACTION_THROW_CARD.Equals(action)) {
				if (player.IsAI() == true || QuickPlay() == true) {
					StartPlayerCoroutine(player, AutoThrowCardForPlayer(time));
				}
			}
		}

		/// <summary>
		/// Updates this client's screens when any player is activated; the base handler runs first.
		/// </summary>
		protected override void HandleOnPlayerActivatedWithAction (CobraPlayer player, string action, float time)
		{
			base.HandleOnPlayerActivatedWithAction(player, action, time);

			if (PLAYER_ACTION_CHOOSE_TRUMP.Equals(action)) {
				if (player.IsMe()) {
					ShowChooseTrumpScreen();
				} else {
					ShowTrumpBeingChosenScreen();
				}
			}
			else if (PLAYER_ACTION_RAISE.Equals(action)) {
				if (player.IsMe()) {
					ShowRaiseScreen();
				} else {
					if (!CGManager.ActivePlayers.Contains(CGManager.Me)) {
						ShowBeingRaisedScreen();
					}
				}
			}
			else if (PLAYER_ACTION_RAISE_AGAIN.Equals(action)) {
				if (player.IsMe()) {
					ShowOpponentRaisedScreen(player);
				} else if (!CGManager.ActivePlayers.Contains(CGManager.Me)) {
					ShowBeingRaisedAgainScreen();
				}
			}
			else if (PLAYER_ACTION_THROW_CARD.Equals(action)) {
				OnPlayerMustThrowCard(player);
			}
		}

		/// <summary>
		/// Handles the Request/confirm message pairs. Request commands are acted on only by the
		/// master. Confirmed commands are applied on every client.
		/// </summary>
		protected override void HandleOnRoomMessage (Services services, CobraRoom room, CobraPlayer player, CobraObject data) {
			
			base.HandleOnRoomMessage(services, room, player, data);

			try {
				if (data.ContainsKey (COMMAND)) {
					String command = data.GetString(COMMAND);
					
					if (command == "RequestSetTrump") {
						// Every client finishes dealing instantly before trump handling, so no
						// hand is left incomplete.
						CompleteDealIfNeeded();

						if (cgManager.IsMaster) {
							JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump = (JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT) data.GetInt("suit");
							CobraPlayer requestPlayer = GetPlayerRefFromCobraObject(data, "player");
							// The sender must be the player named in the request, or the master
							// acting for that player.
							if (IsSentByPlayerOrMaster(player, requestPlayer)) {
								HandleRequestSetTrump(trump, requestPlayer);
							} else {
								DebugConsole.Log("invalid request: set trump");
							}
						}
					}
					else if (command == "SetTrump") {
						JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump = (JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT) data.GetInt("suit");
						HandleSetTrump(trump);
					}
					else if (command == "RequestRaise") {
						if (cgManager.IsMaster) {
							bool raised = data.GetBool("raised");
							CobraPlayer requestPlayer = GetPlayerRefFromCobraObject(data, "player");
							if (IsSentByPlayerOrMaster(player, requestPlayer)) {
								HandleRequestRaise(raised, requestPlayer);
							} else {
								DebugConsole.Log("invalid request: raise");
							}
						}
					}
					else if (command == "Raise") {
						bool raised = data.GetBool("raised");
						CobraPlayer requestPlayer = GetPlayerRefFromCobraObject(data, "player");
						HandleRaise(raised, requestPlayer);
					}	
					else if (command == "HideLastTrick") {
						HideLastTrickBecauseOfTableFull();
					}	
				}
			} catch (Exception ex) {
				DebugConsole.LogException(ex);
			}
		}

		/// <summary>
		/// Despite the names, winningTeam is just the team containing Me and losingTeam is the
		/// other team. The 30-point split decides which of them scores.
		/// </summary>
		protected override void CalculateScores() {
			Team winningTeam = (!cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0])) ? cgManager.TeamList[1] : cgManager.TeamList[0];
			Team losingTeam = (!cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0])) ? cgManager.TeamList[0] : cgManager.TeamList[1];

			int scoreWinningTeam = 0;
			int scoreLosingTeam = 0;
			
			List<IRegionObject> discards = cgManager.GetRegion(winningTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
			foreach (IRegionObject card in discards) {
				scoreWinningTeam += ((JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard)card.GetData()).Value;
			}

			// Points above 30 go to my team and points below 30 go to the other team. Example: 38
			// in my pile gives 8 and 0, while 25 gives 0 and 5.
			scoreLosingTeam = Math.Max(-(scoreWinningTeam - 30), 0);
			scoreWinningTeam = Math.Max((scoreWinningTeam - 30), 0);

			// Apply double or four times scoring if we have a trump and raised
			if (trump == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE) {
				scoreWinningTeam *= 2;
				scoreLosingTeam *= 2;
			} else {
				if (raisedByOpponent == true) {
					scoreWinningTeam *= 2;
					scoreLosingTeam *= 2;
				}
				if (raisedByTeam == true) {
					scoreWinningTeam *= 2;
					scoreLosingTeam *= 2;
				}
			}

			// Give points to winning team
			foreach (TeamMember member in winningTeam.MemberList) {
				// Every member of a team gets the same points, which OnTeamRegistered relies on
				// when it reads only the first member.
				GameManager.Singleton.PointManager.SetPoints(member.Player, scoreWinningTeam);
			}
			foreach (TeamMember member in losingTeam.MemberList) {
				GameManager.Singleton.PointManager.SetPoints(member.Player, scoreLosingTeam);
			}

			// Update analytics
			var playerScores = new Dictionary<CobraPlayer, string>();
			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
				playerScores.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound(player) + string.Empty);
			}
			this.gameStateUtil.GameEnded(playerScores);
			Debug.Log(this.gameStateUtil.ToString());
		}
		
		public override int GetGameEntryDataValue1 (CobraPlayer player)
		{
			// Score of player
			return GameManager.Singleton.PointManager.GetPointsLastRound(player);
		}
		
		/// <summary>
		/// Returns a signed result for the round: the player's own points, or minus the first
		/// opponent's points when the player scored 0. Example: 0 for the player and 12 for the
		/// opponent gives -12.
		/// </summary>
		public override int GetGameEntryDataValue2 (CobraPlayer player)
		{
			// Score of other
			int value1 = GameManager.Singleton.PointManager.GetPointsLastRound(player);
			if (value1 == 0) {
				return -GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.GetOpponents(player)[0]);
			}
			return value1;
		}
		
		// Every player can win or lose, depending on the game scores
		// There are no fixed winners
		protected override void CalculatePlayerWinnings ()
		{
			// The game counts as won when my points for the last round are above 0.
			if (GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) > 0) {
				GameManager.Singleton.GainCurrentGame();
			}
		}
		
		/// <summary>
		/// Stores the next dealer, the player after the current dealer in team order, and the team
		/// list, so the next StartGame can reuse them.
		/// </summary>
		protected override void PrepareGameData ()
		{
			base.PrepareGameData();
			CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams(cgManager.Dealer);
			GameManager.Singleton.GameData["dealer"] = nextPlayer;
			GameManager.Singleton.GameData["teamList"] = cgManager.TeamList;
		}
		
		// A request may only be sent by the player it concerns, or by the master acting for another player
		private bool IsSentByPlayerOrMaster(CobraPlayer sender, CobraPlayer requestPlayer) {
			if (sender == null || requestPlayer == null) {
				return false;
			}
			return sender.Id() == requestPlayer.Id() || sender.Id() == cgManager.Me.Id();
		}

		/// <summary>
		/// Compares the total of all hands with 4 × n rather than checking each hand. For n = 8 the
		/// total must be 32; for n = 0 every hand must be empty.
		/// </summary>
		private Boolean AllPlayersHaveNumberOfCardsInHand(int numberOfCards) {
			int numberOfCardsInHands = 0;
			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
				numberOfCardsInHands += cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
			}
			
			return numberOfCardsInHands == (4 * numberOfCards);	
		}

		public void ToggleViewLastTrick() {
			// Clicks are ignored while viewing isn't allowed, while cards are still moving, or
			// before any trick has been discarded.
			if (canViewLastTrick == true && isAnimatingLastTrick == false && lastDiscardPileRegionId != null) {
				if (isShowingLastTrick == false) {

					ShowLastTrick();
				} else {

					HideLastTrick();
				}
			}
		}

		private void ShowLastTrick() {
			// Check prevents showing last trick multiple times.
			if (isShowingLastTrick == false) {
				// The other players get a quick-chat broadcast saying the last trick was opened.
				QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.manillen.quickchat.openlasttrick");
				lastTrickScreen.SetActive(true);
				isAnimatingLastTrick = true;
				isShowingLastTrick = true;
				lastTrickRegionId = lastDiscardPileRegionId;

				// Show the last trick
				cgManager.Deal(lastTrickRegionId, 4, new int[] { 1 }, new string[] { REGION_NAME_LAST_TRICK }, BaseGame.DELAY_BETWEEN_EACH_DEALT_REGION, BaseGame.DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);

				// Auto hide after a short period
				Invoke("AutoHideLastTrick", BaseGame.DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);
				AnalyticsUtil.TrackEvent("Game", GameManager.Singleton.CurrentGame.GameScene, "Show last trick");
			}
		}

		private void AutoHideLastTrick() {
			HideLastTrick();
		}
		
		/// <summary>
		/// Sends the cards back to the pile they came from and marks them as moving again. The
		/// pending auto-hide is cancelled even when nothing is showing.
		/// </summary>
		private void HideLastTrick() {
			if (isShowingLastTrick == true) {
				lastTrickScreen.SetActive(false);
				isAnimatingLastTrick = true;
				isShowingLastTrick = false;
				cgManager.Deal(REGION_NAME_LAST_TRICK, 4, new int[] { 1 }, new string[] { lastTrickRegionId }, BaseGame.DELAY_BETWEEN_EACH_DEALT_REGION, BaseGame.DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
			}

			CancelInvoke("AutoHideLastTrick");
		}

		private void HideLastTrickBecauseOfTableFull() {
			// Hides the view after a delay when the table fills; it calls by string name, so the
			// target method must keep its name.
			Invoke("HideLastTrickBecauseOfTableFull_part2", BaseGame.DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
		}
		
		private void HideLastTrickBecauseOfTableFull_part2() {
			HideLastTrick();
		}
		
		/// <summary>
		/// Disables every card in the active player's hand, then re-enables only the cards
		/// ManillenUtil allows against the cards on the table.
		/// </summary>
		private void AdjustPossibleCardsToPlay() {
			List<IRegionObject> cards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			List<IRegionObject> objs = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();
			
			foreach (IRegionObject obj in objs) {
				DisableCard(obj);
			}
			
			List<IRegionObject> enableObjs = ManillenUtil.GetPossibleCardsToPlay(CCGManager, trump, cgManager.ActivePlayer, cards);
			foreach (IRegionObject obj in enableObjs) {
				EnableCard(obj);
			}
		}
		
		/// <summary>
		/// Called only on the master. Four cards resolve the trick; fewer cards pass the turn to
		/// the next player in team order.
		/// </summary>
		private void HandleCardOnTable() {
			List<IRegionObject> cardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			
			// If 4 cards are on the table, determine who wins and discard those cards.
			if (cardList.Count == 4) {
				DetermineTrickWinnerAndDiscard(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
			}
			// else the next player has to throw a card
			else {
				CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams();
				cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
			}
		}
		
		/// <summary>
		/// The cards go to the discard pile of the team that owns the winning card. The winner is
		/// passed on so it can lead the next trick.
		/// </summary>
		private void DetermineTrickWinnerAndDiscard(List<IRegionObject> cardList) {
			IRegionObject winningCard = ManillenUtil.CalculateWinningCard(cardList, trump);
			CobraPlayer player = winningCard.GetOwner();

			Team winningTeam = cgManager.GetTeamByPlayer(player);
			IRegion toRegion = cgManager.GetRegion(winningTeam, REGION_NAME_DISCARD_PILE);
			
			StartPlayerCoroutine(cgManager.Me, DiscardCardsAndActivatePlayer(cardList, toRegion, player, winningTeam));
		}
		
		private IEnumerator DiscardCardsAndActivatePlayer(List<IRegionObject> cardList, IRegion toRegion, CobraPlayer player, Team winningTeam) {
			// Waits for the normal discard delay plus the delay used to hide the last-trick view,
			// so that view closes before the cards move.
			yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING + BaseGame.DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);

			cgManager.CancelTouchOnHoldingCards();
			cgManager.StopAllMovement();

			foreach (IRegionObject card in cardList) {
				card.Disable();
			}
			
			// Cards move from the last table card to the first, one per delay;
			// HandleOnCardEnterRegion reverses them to get back the play order.
			for (int i = cardList.Count - 1; i >= 0; i--) {
				yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
				cgManager.MoveCardToRegion(cardList[i], toRegion);
			}
			
			if (cgManager.IsMaster) {
				// An empty hand for the active player means this was the final trick; otherwise
				// the trick winner leads the next one.
				if (cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0) {
					SendRoundFinishedMessage();
				} else {
					cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
				}				
		
				HandleOnCardHandlingSound(CardHandlingSoundType.DISCARD_CARDS, 4);
			}
		}

		/// <summary>
		/// Runs after RegisterTeams. It does the player setup that the overrides above skip while
		/// no teams exist.
		/// </summary>
		private void OnTeamRegistered (List<Team> teamList)
		{
			AssignPlayersToRegions();
			AssignPlayersToAvatars();
			AssignAIToPlayers();

			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key)) {
				Team team1 = cgManager.GetTeamByPlayer(cgManager.Me);
				// team2 is whichever team doesn't contain my teammate. Score labels read each
				// team's first member, because all members hold the same points.
				Team team2 = cgManager.TeamList[0];

				if (cgManager.AreTeamMates(cgManager.Me, team2.MemberList[0].Player)) {
					team2 = cgManager.TeamList[1];
				}

				ourScoreText.text = GameManager.Singleton.PointManager.GetPoints(team1.MemberList[0].Player).ToString();
				theirScoreText.text = GameManager.Singleton.PointManager.GetPoints(team2.MemberList[0].Player).ToString();
			}
		}

		/// <summary>
		/// The five public trump methods are entry points for the trump screen buttons; each passes
		/// its suit to ChooseTrump.
		/// </summary>
		public void ChooseTrumpSpades() {
			ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.SPADES);
		}

		public void ChooseTrumpHearts() {
			ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.HEARTS);
		}

		public void ChooseTrumpClubs() {
			ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.CLUBS);
		}

		public void ChooseTrumpDiamonds() {
			ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.DIAMONDS);
		}

		public void ChooseTrumpNone() {
			ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE);
		}

		public void Raise() {
			// Ignored while the screen is locked; a confirmed request is needed before any state
			// changes.
			if (!trumpScreen.Interactable) {
				return;
			}
			SendRequestRaise(true, cgManager.Me);
		}
		
		public void DontRaiseButStartGame() {
			// Shows the waiting screen when exactly one Raise from the dealer's team has been
			// applied, then sends a decline.
			if (numTimesRaisedByTeam == 1) {
				trumpScreen.ShowWaitForTeamMate();
			}
			SendRequestRaise(false, cgManager.Me);
		}

		private void ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump) {
			ChooseTrump(trump, false);
		}

		/// <summary>
		/// Locks the trump screen, so a second tap is ignored until a new screen re-enables it.
		/// Before a trump exists, a suit button requests it; after that, the same buttons act as a
		/// decline of the raise.
		/// </summary>
		private void ChooseTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump, bool autoPick) {
			if (!trumpScreen.Interactable && !autoPick) {
				return;
			}
			if (!autoPick) {
				MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play ("Sounds/game/suit_click", null);
			}

			trumpScreen.Interactable = false;
			
			if (!trumpChosen) {
				SendRequestSetTrump(trump, cgManager.Me);
			} else {
				InitTrumpForGameLayout();

				if (numTimesRaisedByOpponent == 0) {
					trumpScreen.ShowWaitForTeamMate();
				}
				SendRequestRaise(false, cgManager.Me);
			}
		}

		/// <summary>
		/// Carries the suit as an int and the player as a serialised object; HandleOnRoomMessage
		/// reads back the same keys.
		/// </summary>
		private void SendRequestSetTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump, CobraPlayer player) {
			CobraObject requestSetTrumpData = new CobraObject();
			requestSetTrumpData.Put (COMMAND, "RequestSetTrump");
			requestSetTrumpData.Put ("suit", (int)trump);
			requestSetTrumpData.Put ("player", player.ToCobraObject());
			cgManager.SendRoomMessage(requestSetTrumpData, true);
		}

		private void SendRequestRaise(bool raised, CobraPlayer player) {
			// Only non-AI players lock the screen, because AI decisions come from the master's
			// coroutines.
			if (!player.IsAI()) {
				trumpScreen.Interactable = false;
			}

			CobraObject requestRaiseData = new CobraObject();
			requestRaiseData.Put (COMMAND, "RequestRaise");
			requestRaiseData.Put ("raised", raised);
			requestRaiseData.Put ("player", player.ToCobraObject());
			cgManager.SendRoomMessage(requestRaiseData, true);
		}
		
		private IEnumerator AutoSendRaise(bool raised, CobraPlayer raisee, float delay) {
			// Mastership can change during the wait, so it is checked again before the request is
			// sent.
			yield return new WaitForSeconds(delay);
			if (cgManager.IsMaster) {
				SendRequestRaise(raised, raisee);
			}
		}

		/// <summary>
		/// After the delay, declines the raise for each human opponent of the dealer; AI opponents
		/// get their own AutoSendRaise from their activation.
		/// </summary>
		private IEnumerator AutoRaiseForRealOpponents(float delay) {

			yield return new WaitForSeconds(delay);

			var opponents = cgManager.GetOpponents(cgManager.Dealer);

			foreach (CobraPlayer opp in opponents) {
				if (!opp.IsAI()) {
					SendRequestRaise(false, opp);
				}
			}
		}

		/// <summary>
		/// Same as above for the dealer's own team, dealer included, in the raise-again step.
		/// </summary>
		private IEnumerator AutoRaiseForRealTeamMates(float delay) {
			
			yield return new WaitForSeconds(delay);

			var memberList = cgManager.GetTeamByPlayer(cgManager.Dealer).MemberList;

			foreach (TeamMember member in memberList) {
				if (!member.Player.IsAI()) {
					SendRequestRaise(false, member.Player);
				}
			}
		}

		private IEnumerator AutoChooseTrumpForDealer(float delay) {
			yield return new WaitForSeconds(delay);
			List<IRegionObject> cards = cgManager.GetRegion(cgManager.Dealer, REGION_NAME_HAND).GetRegionObjectList();
			// The AI picks a trump from the dealer's hand, and the choice goes through the same
			// master check as a human choice.
			JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT chosenTrumpSuit = aiContainer.ChooseTrumps(cgManager.Dealer, cards);
			SendRequestSetTrump(chosenTrumpSuit, cgManager.Dealer);
		}

		private IEnumerator AutoThrowCardForPlayer(float delay) {
			yield return new WaitForSeconds(delay);
			// The active player is read after the delay, so the card is played for whoever is
			// active at that moment.
			AutoThrowCard(cgManager.ActivePlayer);
		}
		
		private void AutoThrowCard(CobraPlayer player) {
			IRegion tableRegion = CGManager.GetRegion(REGION_ID_TABLE);
			IRegionObject selectedCard = aiContainer.GetCardToPlay(player, tableRegion);
			PlayCardToRegion(selectedCard, tableRegion);
		}

		private void HandleRequestSetTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump, CobraPlayer player) {
			if (cgManager.IsMaster) {
				// Accepted only once per round and only from the active player, who is the dealer
				// during the trump phase.
				if (!trumpChosen && cgManager.ActivePlayer == player) {
					CobraObject setTrumpData = new CobraObject();
					setTrumpData.Put (COMMAND, "SetTrump");
					setTrumpData.Put ("suit", (int) trump);
					cgManager.SendRoomMessage(setTrumpData, true);
				} else {
					DebugConsole.Log("invalid request: set trump");
				}
			}
		}
		
		/// <summary>
		/// Applied on every client when SetTrump arrives. It records the bid, updates the AI, shows
		/// the icon and quick chat, and stops the dealer's auto-pick coroutine.
		/// </summary>
		private void HandleSetTrump(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trump) {
			this.trump = trump;
			trumpChosen = true;
			
			// Log this bid for analytics
			this.gameStateUtil.AddNode("bid", null, "choose-trump", cgManager.Dealer, new string[]{"suit", JalvaNor.Cobra.Game.Model.RegionObject.Classic.SuitHelper.NameFromSuit(trump)});
			ShowIcon(cgManager.Dealer, trump);
			
			this.aiContainer.SetTrumpSuit(trump);
			
			if (trump != JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE) {
				QuickChat.Instance.Send(cgManager.Dealer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, JalvaNor.Cobra.Game.Model.RegionObject.Classic.SuitHelper.NameFromSuit(trump));
			} else {
				QuickChat.Instance.Send(cgManager.Dealer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.manillen.quickchat.notrumps");
			}

			// Reset or remove preview of trump
			InitTrumpForGameLayout();
			
			DisableAllAvatars();
			StopPlayerCoroutines(cgManager.Dealer);
			
			if (trump != JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE) {
				
				// Send request raise by "Child" who is not dealing partner
				if (cgManager.IsMaster) {
					// Only the master changes activations. Both opponents of the dealer are asked
					// to raise at the same time.
					cgManager.DeactivatePlayer(cgManager.ActivePlayer);
					
					foreach (Team team in cgManager.TeamList) {
						foreach (TeamMember member in team.MemberList) {
							if (cgManager.AreTeamMates(member.Player, cgManager.Dealer) == false) {
								cgManager.ActivatePlayer(member.Player, PLAYER_ACTION_RAISE, DELAY_BEFORE_AUTO_PICK, false);
							}
						}
					}
				}
			} else {
				// In a no-trump round there is no raise; the screens close and play starts after 3
				// seconds.
				InitTrumpForGameLayout();
				
				// No need to raise if trump is no trump
				trumpScreen.ShowNoTrump();
				StartCoroutine (ShowGameWillCommenceScreen(3f));
			}
		}

		private void HandleRequestRaise(bool raised, CobraPlayer player) {
			if (cgManager.IsMaster) {
				// Opponents may answer only while neither of them has raised. The dealer's team
				// may answer only after an opponent raised, so an opponent's answer after a raise
				// is rejected.
				bool isOpponent = !cgManager.AreTeamMates(cgManager.Dealer, player);
				
				if ((isOpponent == true && this.raisedByOpponent == false) || (isOpponent == false && this.raisedByOpponent == true)) {
					CobraObject raiseData = new CobraObject();
					raiseData.Put (COMMAND, "Raise");
					raiseData.Put ("raised", raised);
					raiseData.Put ("player", player.ToCobraObject());
					cgManager.SendRoomMessage(raiseData, true);
				} else {
					DebugConsole.Log("invalid request: raise");
				}
			}
		}
		
		/// <summary>
		/// Applied on every client. It counts answers per side and sets the raise flags that
		/// CalculateScores and InitRaiseForGameLayout read.
		/// </summary>
		private void HandleRaise(bool raised, CobraPlayer player) {
			bool isOpponent = !cgManager.AreTeamMates(cgManager.Dealer, player);
			
			if (isOpponent == true) {
				
				
				numTimesRaisedByOpponent++;

				// Log this raise for analytics
				if (raised == true) {
					this.gameStateUtil.AddNode("bid", null, PLAYER_ACTION_RAISE, player);
				}

				// Only the first raise from an opponent counts. The master then clears all
				// activations and asks the dealer's team to raise again.
				if (raised == true && this.raisedByOpponent == false) {
					this.raisedByOpponent = true;
				
					QuickChat.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.manillen.quickchat.goalong");
					
					// Send request raise by "Grown-up" (the opponent teammate of the designated child)
					if (cgManager.IsMaster) {
						cgManager.DeactivateAllPlayers();
						
						foreach (Team team in cgManager.TeamList) {
							foreach (TeamMember member in team.MemberList) {
								if (cgManager.AreTeamMates(member.Player, cgManager.Dealer) == true) {
									cgManager.ActivatePlayer(member.Player, PLAYER_ACTION_RAISE_AGAIN, DELAY_BEFORE_AUTO_PICK, false);
								}
							}
						}

						
					}
				}
				
				// Two declines from the opponents end the raise phase straight away, with no extra
				// delay.
				if (this.raisedByOpponent == false && numTimesRaisedByOpponent == 2) {
					StartCoroutine (ShowGameWillCommenceScreen(0f));
				}
			} else {
				
				
				numTimesRaisedByTeam++;

				// Log this raise for analytics
				if (raised == true) {
					this.gameStateUtil.AddNode("bid", null, "raise-again", player);
				}

				// A raise from the dealer's team shows the result screen, which starts play after
				// 3 seconds; two declines show the same screen without the raise.
				if (raised == true && this.raisedByTeam == false) {
					this.raisedByTeam = true;
					ShowTeamRaisedScreen(true, player);
				
					QuickChat.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.manillen.quickchat.counter");
				}
				
				if (this.raisedByTeam == false && numTimesRaisedByTeam == 2) {
					ShowTeamRaisedScreen(false, player);
				}
			}
			
			// The master stops the pending auto-decisions of every side that has finished.
			// Example: one opponent raises on the first answer, so both opponents' timers stop
			// while the dealer's team is activated.
			if (cgManager.IsMaster) {
				foreach (Team team in cgManager.TeamList) {
					foreach (TeamMember member in team.MemberList) {
						if ((cgManager.AreTeamMates(member.Player, cgManager.Dealer) == true && 
						     (numTimesRaisedByTeam == 2 || this.raisedByTeam == true)) ||
						    (cgManager.AreTeamMates(member.Player, cgManager.Dealer) == false && 
						     (numTimesRaisedByOpponent == 2 || this.raisedByOpponent == true))) {
							
							StopPlayerCoroutines(member.Player);
						}
					}
				}
			}
		}
		
		private void OnPlayerMustThrowCard(CobraPlayer player) {
			// My hand is tidied and filtered to legal cards; for anyone else this client only
			// blocks dropping onto the table.
			if (player.IsMe()) {
				cgManager.CancelTouchOnHoldingCards();
				cgManager.StopAllMovement();
				
				cgManager.GetRegion(player, REGION_NAME_HAND).SortAndLayout();
				EnableUI(true);
		   	} else {
				EnableUI(false);
			}
		}

		/// <summary>
		/// Returns the leading run of cards whose InternalValue is at least the previous kept value
		/// minus 1. Example: 8, 7, 5 gives [8, 7], because 5 &lt; 6 breaks the run. The two
		/// conditions cover every case, so each card is either added or ends the loop; an empty
		/// list makes First() throw.
		/// </summary>
		private List<IRegionObject> GetFirstSequenceFromOrderedList(List<IRegionObject> cards)
		{
			IRegionObject lastCard = cards.First();
			List<IRegionObject> result = new List<IRegionObject>();
			foreach(IRegionObject card in cards) {
				if (((JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard)card.GetData()).InternalValue >= ((JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard)lastCard.GetData()).InternalValue - 1) {
					lastCard = card;
					result.Add(card);
				} else if (((JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard)card.GetData()).InternalValue < ((JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard)lastCard.GetData()).InternalValue - 1) {
					break;
				}
			}
			return result;
		}

		private void ShowChooseTrumpScreen() {

			QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");

			trumpScreen.ShowChooseTrump();
		}

		private void ShowTrumpBeingChosenScreen() {

			trumpScreen.ShowTrumpBeingChosen();
		}

		private void ShowRaiseScreen() {
			// The raise screen and my-turn chat appear only when a trump suit was chosen.
			if (trump != JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE) {
				
				trumpScreen.ShowGoAlongOrRaise(trump);
				
				QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
			}
		}

		private void ShowBeingRaisedScreen() {
			if (trump != JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE) {
				
				trumpScreen.ShowBeingRaised();
			}
		}

		/// <summary>
		/// Disables avatars, switches the trump screen to the opponent-raised view, and sends
		/// my-turn chat.
		/// </summary>
		private void ShowOpponentRaisedScreen(CobraPlayer player) {
			DisableAllAvatars();

			trumpScreen.ShowOpponentRaised();
				
			QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
		}

		private void ShowBeingRaisedAgainScreen() {

			trumpScreen.ShowBeingRaisedAgain();
		}

		/// <summary>
		/// Shown for both outcomes of the raise-again step; it adds the raise icon and always
		/// starts play after 3 seconds.
		/// </summary>
		private void ShowTeamRaisedScreen(bool raised, CobraPlayer player) {
			DisableAllAvatars();
			
			InitRaiseForGameLayout();
			
			trumpScreen.ShowTeamRaised(player, raised);	
			
			StartCoroutine(ShowGameWillCommenceScreen(3f));
		}

		/// <summary>
		/// Every client removes the screens, but only the master activates the player after the
		/// dealer to lead the first trick.
		/// </summary>
		private IEnumerator ShowGameWillCommenceScreen(float delay) {
			yield return new WaitForSeconds(delay);
			trumpScreen.RemoveScreens();

			CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams(cgManager.Dealer);
			if (cgManager.IsMaster) {
				cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
			}
		}

		/// <summary>
		/// Shows a copy of the chosen suit's button as a small unclickable icon, using the no-trump
		/// button when no suit is set. The copy is created only once, and later calls only move and
		/// fade it.
		/// </summary>
		private void InitTrumpForGameLayout() {
			BaseGameButton trumpButton = trumpScreen.NoneButton;
			
			if (trump != JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE) {
				if (trump == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.SPADES) {
					trumpButton = trumpScreen.SpadesButton;
				}
				else if (trump == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.CLUBS) {
					trumpButton = trumpScreen.ClubsButton;
				}
				else if (trump == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.HEARTS) {
					trumpButton = trumpScreen.HeartsButton;
				}
				else if (trump == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.DIAMONDS) {
					trumpButton = trumpScreen.DiamondsButton;
				}
			}

			// Only instantiate if not previously instantiated, was being instantiated multiple times before
			if (chosenTrumpIcon == null) {
				chosenTrumpIcon = Instantiate(trumpButton);
			}
			chosenTrumpIcon.Button.GetComponent<Collider>().enabled = false;
			chosenTrumpIcon.transform.parent = chosenTrumpIconPlaceHolder.transform.parent;
			chosenTrumpIcon.transform.position = chosenTrumpIconPlaceHolder.transform.position;
			chosenTrumpIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			chosenTrumpIcon.gameObject.SetActive(true);
			chosenTrumpIcon.Text.gameObject.SetActive(false);
			FadeIn(chosenTrumpIcon, 0.3f);
		}

		private void InitRaiseForGameLayout() {

			// A new raise icon is created on each call.
			BaseGameButton raiseButton = Instantiate(trumpScreen.RaiseButton);
			raiseButton.transform.parent = raisedIconPlaceHolder.transform.parent;
			raiseButton.transform.position = raisedIconPlaceHolder.transform.position;
			raiseButton.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			raiseButton.gameObject.SetActive(true);
			raiseButton.Text.gameObject.SetActive(false);
			
			// Moves the trump icon aside to a fixed local position next to the raise icon; this
			// depends on chosenTrumpIcon already existing from HandleSetTrump.
			MoveTo(chosenTrumpIcon.gameObject, new Vector3(-0.312f, 0.239f, -0.3f), 0, 0.3f, true);	// Fixed values from Editor
			
			FadeIn(raiseButton, 0.3f);
			
			GameObject raisedIconText = raisedIconPlaceHolder.transform.Find("ScoreMultiplierText").gameObject;
			TMPro.TextMeshPro scoreMultiplierLabelTMP = raisedIconText.GetComponent<TMPro.TextMeshPro>();
			
			// The label matches the scoring multiplier. The dealer's team is only asked after an
			// opponent raised, so two declines from it show "2x", and a counter-raise shows "4x".
			if (this.raisedByOpponent && !this.raisedByTeam) {
				scoreMultiplierLabelTMP.text = "2x";
			} else if (this.raisedByOpponent && this.raisedByTeam) {
				scoreMultiplierLabelTMP.text = "4x";
			} else { 
				scoreMultiplierLabelTMP.text = string.Empty;
			}
		}

		private void MoveTo (GameObject button, Vector3 pos, float delay, float duration, bool isLocal) {
			iTween.MoveTo(button, iTween.Hash("easeType", "easeOutExpo",
			                                  "time", duration,
			                                  "position", pos,
			                                  "islocal", isLocal,
			                                  "delay", delay));
		}

		private void IgnoreClicksForBackgroundLayers() {
		}

		/// <summary>
		/// Raw card points held by the player's team, before the 30-point deduction; this drives
		/// the in-round labels.
		/// </summary>
		private int GetPoints(CobraPlayer player) {
			Team team = (!cgManager.PlayerIsPartOfTeam(player, cgManager.TeamList[0])) ? cgManager.TeamList[1] : cgManager.TeamList[0];
			
			int points = 0;
			
			List<IRegionObject> discards = cgManager.GetRegion(team, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
			foreach (IRegionObject card in discards) {
				points += ((JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard)card.GetData()).Value;
			}

			return points;
		}

		private void EnableUI(bool enable) {
			// When enabling, only the legal cards stay active. When disabling, all of my cards are
			// re-enabled and play is blocked only by setting CanDropCards to false on the table.
			if (enable) {
				AdjustPossibleCardsToPlay();
			} else {
				IRegion region = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND);
				if (region != null) {
					List<IRegionObject> objs = region.GetRegionObjectList();
					foreach (IRegionObject obj in objs) {
						EnableCard(obj);
					}
				}
			}
			
			cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = enable;
		}
		
		/// <summary>
		/// Slides each card by the given offsets, one per discard delay, then waits 1.1 seconds
		/// before stacking them back onto the deck.
		/// </summary>
		private IEnumerator HideCards(List<IRegionObject> cards, float delay, float deltaX, float deltaY) {
			yield return new WaitForSeconds(delay);
			
			foreach (IRegionObject card in cards) {

				Vector3 pos = card.GetPos();
				pos.x += deltaX;

				pos.y += deltaY;

				card.Place(pos, card.GetRot());
				
				yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
			}
			
			yield return new WaitForSeconds(1.1f);
			
			IRegion deck = cgManager.GetRegion(startRegion);
			
			Vector3 deckPos = deck.Position;

			// Put above deck, so it will drop from above on the deck width the animation
			// Otherwise it will appear to drop from the last position of the discard pile, which we don't want
			deckPos.y += 0.5f;
			
			foreach (IRegionObject card in cards) {
				card.SetPos(deckPos);
			}
			
			// Cards are assigned to the deck in reverse before the deck is sorted and laid out
			// again.
			for (int i = cards.Count - 1; i >= 0; i--) {
				cards[i].SetCurrentRegion(deck);
			}
			deck.SortAndLayout();
		}

		/// <summary>
		/// Compares owners by Id to tell whether the player already has a card on the table.
		/// </summary>
		private Boolean HasThrownCard(CobraPlayer player) {
			List<IRegionObject> cards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			foreach (IRegionObject card in cards) {
				if (card.GetOwner().Id() == player.Id()) {
					return true;
				}
			}

			return false;
		}

		public bool QuickPlay() {
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
		}

		/// <summary>
		/// Show the current move that the AI would do in this situation. Only possible action if the player hasn't played a card yet.
		/// </summary>
		public void RequestHint() {
			string hint = "Currently nothing to do.";
			
			CobraPlayer me = CGManager.Me;
			if (CGManager.ActivePlayers.Contains(me)) {
				// Uses the same phase test as DetermineAIHandling. During the raise step the hint
				// is always a decline, because AI players never raise.
				if (trumpScreen.gameObject.activeSelf || trumpChosen == false) {
					if (trumpChosen == false) {
						// Choose trump while dealing
						List<IRegionObject> cards = cgManager.GetRegion(me, REGION_NAME_HAND).GetRegionObjectList();
						JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT chosenTrumpSuit = aiContainer.ChooseTrumps(me, cards);
						hint = string.Format("I would play {0} trump.", JalvaNor.Cobra.Game.Model.RegionObject.Classic.SuitHelper.NameFromSuit(chosenTrumpSuit));
					} else {
						// AI won't gamble much.
						hint = "I would not raise.";
					}
				} else {
					IRegion tableRegion = CGManager.GetRegion(REGION_ID_TABLE);
					// The hint is the card the AI would play from my hand against the current
					// table.
					IRegionObject ro = aiContainer.GetCardToPlay(me, tableRegion);
					JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard card = ro.GetData() as JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard;
					hint = string.Format("I would play the {0} of {1}.", card.Rank, JalvaNor.Cobra.Game.Model.RegionObject.Classic.SuitHelper.NameFromSuit(card.Suit));
				}
			}

			QuickChat.Instance.Send(CGManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE, hint);
		}
	}
}
