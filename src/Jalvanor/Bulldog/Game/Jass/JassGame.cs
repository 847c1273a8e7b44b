/*
 * Runs a four-player, two-team Jass round on top of the shared classic card game: the room master
 * deals, the holder of the seven of hearts chooses trump (or passes once), players vote melds,
 * then cards are thrown trick by trick until the hands are empty and scores are computed. Player
 * actions are sent as Request* room messages that only the master checks. The master then
 * broadcasts a confirming message that every client applies in its matching Handle* method. Phase
 * and turn state lives in shared fields such as _mode, _trumpPassed, _playerIdThatCanThrowCard,
 * _playerIdThatCanVoteMeld and _highestMeldOfPlayer. Computer and quick-play seats act through
 * delayed coroutines that ActivateAIHandling starts.
 */
using System;
using UnityEngine;
using TMPro;
using JalvaNor.Cobra.Core.Service;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Jass.Screens;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Bulldog.Game.Jass.Model;
using System.Collections;
using JalvaNor.Cobra.Game.AI;
using SUIT = JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT;
using CardView = JalvaNor.Cobra.Game.View.RegionObject.CardView;

namespace JalvaNor.Bulldog.Game.Jass
{
	public class JassGame : ClassicGame
	{

		/// <summary>
		/// Builds the end-of-round score screen: one entry per team, each showing its last-round
		/// total with the trick points and meld split out, and its running total split the same
		/// way.
		/// </summary>
		public class ScoreScreenInfoGeneraterJass : IScoreScreenInfoGenerater
		{
			public GameScore.ScreenInfo Generate(BaseGame game)
			{
				// The headline number is this player's last-round total minus that of the player
				// GetNextPlayerByTeams returns; see GetGameEntryDataValue2.
				int scoreOfGame = game.GetGameEntryDataValue2(game.CGManager.Me);

				GameScore.ScreenInfo info = new GameScore.ScreenInfo(scoreOfGame);
				info.showTotal = true;

				foreach (Team team in game.CGManager.TeamList)
				{
					bool isOurTeam = team.Contains(game.CGManager.Me);
					GameScore.TeamInfo teamInfo = new GameScore.TeamInfo
					{
						sharedTotal = true,
						title = (isOurTeam ? "game.scorescreen.us" : "game.scorescreen.them")
					};

					// SplitPointsAndMeld fills both values by reference from one stored merged
					// number. Only the first member is read because CalculateScores gives every
					// member of a team the same value.
					int points = 0;
					int meld = 0;

					// We show total points of last round. Total of team should be equal.
					JassUtil.SplitPointsAndMeld(GameManager.Singleton.PointManager.GetPointsLastRound(team.MemberList[0].Player), ref points, ref meld);
					int total = points + meld;
					teamInfo.line1 = total.ToString();
					teamInfo.line2 = points.ToString() + " + " + meld.ToString();

					// We show accumulated points over all rounds for total.
					JassUtil.SplitPointsAndMeld(GameManager.Singleton.PointManager.GetPoints(team.MemberList[0].Player), ref points, ref meld);
					total = points + meld;
					teamInfo.total1 = total.ToString();
					teamInfo.total2 = points.ToString() + " + " + meld.ToString();

					// Every member gets a MemberInfo carrying only the player; per-member scores
					// are not filled.
					foreach (TeamMember member in team.MemberList)
					{
						GameScore.MemberInfo mInfo = new GameScore.MemberInfo();
						mInfo.player = member.Player;
						teamInfo.members.Add(mInfo);
					}

					// Put our team always first.
					if (isOurTeam)
					{
						info.teams.Insert(0, teamInfo);
					}
					else
					{
						info.teams.Add(teamInfo);
					}
				}

				return info;
			}
		}

		public TrumpScreen trumpScreen;
		public VoteScreen voteScreen;
		public GameObject trumpIconPlaceHolder;
		public GameObject scoreBoard;
		public TextMeshPro ourScoreText;
		public TextMeshPro theirScoreText;

		/// <summary>
		/// Score-table icon for the current trump; HandleSetTrump destroys it and makes a new one
		/// each time trump is set.
		/// </summary>
		private BaseGameButton _chosenTrumpIcon;
		/// <summary>
		/// default(TRUMPMODE) means no trump has been chosen yet. The AI, DetermineAIHandling and
		/// HandleRequestSetTrump all test for that value.
		/// </summary>
		private TRUMPMODE _mode;
		/// <summary>
		/// Team that took the last trick, set by the SetTeamLastWinningMove message;
		/// CalculateScores uses it to pick which team's CalculatePoints call gets a true flag.
		/// </summary>
		private Team _teamLastWinningMove = null;

		/// <summary>
		/// Id of the only player allowed to drop a card on the table; -1 means nobody. It is set
		/// when a throw-card activation arrives and cleared as soon as a card lands on the table.
		/// </summary>
		private int _playerIdThatCanThrowCard = -1;
		/// <summary>
		/// Id of the player whose meld vote is awaited; -1 means none. It is set on a vote-meld
		/// activation and cleared in HandleSetMeld, so a late automatic vote is ignored.
		/// </summary>
		private int _playerIdThatCanVoteMeld = -1;

		/// <summary>
		/// True while voting runs round the table for the first time. It turns false when a player
		/// beats a previous leader and that leader is asked to answer, and true again once that
		/// answer is a pass.
		/// </summary>
		private bool _isFirstVoteMeld = true;

		/// <summary>
		/// When set, the next GotActivated skips the base handling once. HandleSetTrump sets it
		/// before re-activating the local trump chooser for meld voting.
		/// </summary>
		private bool _ShouldSilentSwitchPlayer;

		private const string REGION_NAME_DISCARD_PILE_TEAM_1 = "discard-pile-team-1";
		private const string REGION_NAME_DISCARD_PILE_TEAM_2 = "discard-pile-team-2";

		private const string PLAYER_ACTION_CHOOSE_TRUMP = "choose_trump";
		private const string PLAYER_ACTION_VOTE_MELD = "vote_meld";

		/// <summary>
		/// Last deactivated player, used as a fallback wherever ActivePlayer is null, such as in
		/// the gap between a deactivation and the next activation.
		/// </summary>
		private CobraPlayer _lastPlayer = null;
		/// <summary>
		/// Holder of the seven of hearts. This player is offered trump first and opens the first
		/// trick after meld voting.
		/// </summary>
		private CobraPlayer _firstPlayer = null;
		/// <summary>
		/// Set once the first chooser passes. The next chooser then gets no pass option, and
		/// HandleRequestPassTrump rejects any further pass.
		/// </summary>
		private bool _trumpPassed;

		/// <summary>
		/// True while RemoveVoteScreen runs, so that DetermineAIHandling does not end the voting a
		/// second time.
		/// </summary>
		private bool _removingVoteScreen = false;

		/// <summary>
		/// Last meld each player voted, keyed by player id. A Count of 4 means every player has
		/// voted at least once.
		/// </summary>
		private Dictionary<int, MeldInfo> _highestMeldOfPlayer = new Dictionary<int, MeldInfo>();
		private CobraPlayer _highestMeldPlayer = null;

		/// <summary>
		/// Player whose vote included a marriage; CalculateScores adds 20 to that player's team
		/// before applying the multiplier.
		/// </summary>
		private CobraPlayer _marriagePlayer = null;

		/// <summary>
		/// Cards the local player has picked for a meld vote; picked cards are tinted white and the
		/// rest gray.
		/// </summary>
		private List<IRegionObject> _currentVoteCards = new List<IRegionObject>();

		protected GameStateUtil _gameStateUtil;
		protected JassAIContainer _aiContainer;

		public override GameStateUtil GameStateUtil
		{
			get
			{
				return _gameStateUtil;
			}
		}
		public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
		{
			get
			{
				// A new generator is returned on each access; it holds no state, so nothing is
				// shared between calls.
				return new ScoreScreenInfoGeneraterJass();
			}
		}
		public override IAIContainer AIContainer
		{
			get
			{
				return _aiContainer;
			}
		}

		/// <summary>
		/// Points the base game at the Jass layout and deck data, makes the deck the start region,
		/// and creates the game-state record and AI container, which later steps use without null
		/// checks.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			this.gameDataPath = "GameConfig/Layout/jass";
			this.deckDataPath = "GameConfig/DeckData/jass_data";
			startRegion = REGION_ID_DECK;

			this._gameStateUtil = new GameStateUtil("jass", "1.0");
			this._gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

			this._aiContainer = new JassAIContainer(this);
		}

		protected override void ApplyPreLayout()
		{
			base.ApplyPreLayout();

			this.trumpScreen.gameObject.SetActive(false);
		}

		/// <summary>
		/// Empty override, so players get no regions at the base's step; OnTeamRegistered calls it
		/// once teams exist.
		/// </summary>
		protected override void AssignPlayersToRegions()
		{
			return;
		}

		protected override void SubscribeToEventHandlers()
		{
			base.SubscribeToEventHandlers();

			this.cgManager.OnTeamRegistered += new CardGameManager.TeamRegistered(this.OnTeamRegistered);
			this.cgManager.OnCardClicked += new CardGameManager.CardClicked(this.HandleOnCardClicked);
		}

		protected override void UnsubscribeToEventHandlers()
		{
			base.UnsubscribeToEventHandlers();

			// Removal works with a fresh delegate because delegate equality compares target and
			// method.
			this.cgManager.OnTeamRegistered -= new CardGameManager.TeamRegistered(this.OnTeamRegistered);
			this.cgManager.OnCardClicked -= new CardGameManager.CardClicked(this.HandleOnCardClicked);
		}

		/// <summary>
		/// Does nothing until teams are registered. The avatar slot for each player is the PlayerId
		/// stored in that player's hand region, not the room order.
		/// </summary>
		protected override void AssignPlayersToAvatars()
		{
			if (cgManager.TeamList == null || cgManager.TeamList.Count == 0)
				return;

			foreach (CobraPlayer player in cgManager.Room.Players)
			{
				IRegion region = cgManager.GetRegion(player, REGION_NAME_HAND);
				int playerId = region.GetData().PlayerId;
				avatars[playerId].SetPlayer(region.GetPlayer());
			}

			this.ShowAllAvaters();
		}

		protected override void AssignAIToPlayers()
		{
			if (cgManager.TeamList == null || cgManager.TeamList.Count == 0)
				return;

			base.AssignAIToPlayers();
		}

		/// <summary>
		/// Only the room master sets up teams and dealer. If GameData has an entry under the theme
		/// key, teams and dealer stored by PrepareGameData are reused. Otherwise seats 0 and 2 play
		/// against seats 1 and 3, and the dealer is a random seat, since Random.Range with ints
		/// excludes its upper bound.
		/// </summary>
		protected override void StartGame()
		{
			if (!GameManager.Singleton.CurrentRoom.Master.IsMe())
				return;

			List<Team> teamList = new List<Team>();
			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
			{
				teamList = (List<Team>)GameManager.Singleton.GameData["teamList"];
			}
			else
			{
				Team team_one = new Team(0, "wieder");
				team_one.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[0], 0));
				team_one.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[2], 2));
				Team team_two = new Team(1, "zieder");
				team_two.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[1], 1));
				team_two.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[3], 3));
				teamList.Add(team_one);
				teamList.Add(team_two);
			}

			cgManager.RegisterTeams(teamList);

			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
				cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData["dealer"];
			else
				cgManager.Dealer = GameManager.Singleton.CurrentRoom.Players[UnityEngine.Random.Range(0, GameManager.Singleton.CurrentRoom.Players.Count)];

			// The deck is moved next to the dealer before the shuffle starts the deal.
			RepositionDeck(cgManager.Dealer);

			cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
		}

		protected override void CreateCardGameManager()
		{
			this.cgManager = JassGameManager.InitJassGame();
		}

		protected override void StartDealingCards()
		{
			this.ShowDealerIcon();

			// Hand region ids are collected in room player order and passed to Deal as its
			// targets.
			List<string> regionIds = new List<string>();
			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
			{
				regionIds.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
			}

			cgManager.Deal(startRegion,
						   1,
							new int[] { 3, 3, 3 },
							regionIds.ToArray(),
							DELAY_BETWEEN_EACH_DEALT_REGION,
							DELAY_BETWEEN_EACH_DEALT_CARD,
							true,
							false,
							false);

		}

		/// <summary>
		/// Used when a trump request arrives before the animated deal has ended. It puts every card
		/// back and deals instantly with the same layout, then sorts the hand and starts the AI as
		/// HandleOnDealFinished does. Setting dealIsFinished makes this happen only once.
		/// </summary>
		protected override void CompleteDealIfNeeded()
		{
			if (!dealIsFinished)
			{
				this.ReturnAllCardsToDeck();

				List<string> regionIds = new List<string>();
				foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
				{
					regionIds.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
				}
				cgManager.InstantDeal(REGION_ID_DECK,
								1,
								 new int[] { 3, 3, 3 },
								 regionIds.ToArray());
								 
								 
				CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(JassGameManager.JASSSORT);

				dealIsFinished = true;

				_aiContainer.Init();
			}
		}

		/// <summary>
		/// Every client sorts its hand, starts the AI and finds the seven-of-hearts holder. That
		/// holder is also cached as _lastPlayer, so recovery code has a player before anyone is
		/// activated. Only the master then broadcasts the trump activation.
		/// </summary>
		protected override void HandleOnDealFinished(IRegion fromRegion)
		{
			base.HandleOnDealFinished(fromRegion);

			CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(JassGameManager.JASSSORT);

			_aiContainer.Init();

			// A first player that is already set is kept and not looked up again.
			if (_firstPlayer == null)
			{
				_firstPlayer = JassUtil.getPlayerWithCard((JassGameManager)cgManager, SUIT.HEARTS, 7);
			}
			
			if (_firstPlayer == null)
			{
				DebugConsole.Log("FirstPlayer is null");
			}else{
				DebugConsole.Log("FirstPlayer is not null");
			}
			_lastPlayer = _firstPlayer;

			if (!cgManager.IsMaster)
				return;

			_gameStateUtil.SetPlayerInfo(cgManager, true);

			cgManager.ActivatePlayer(_firstPlayer, PLAYER_ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME);


		}

		/// <summary>
		/// While the local player is voting a meld, clicking a gray card adds it to the selection
		/// if JassUtil.isValidMeldMove accepts it with the cards already picked and the current
		/// trump. Clicking a white card does nothing; only ResetVoteMeld clears a pick.
		/// </summary>
		protected void HandleOnCardClicked(IRegionObject obj)
		{
			if (_playerIdThatCanVoteMeld == cgManager.Me.Id())
			{
				Debug.Log("Click");
				CardView card = (CardView)obj;
				if (card.Front().color == Color.gray)
				{
					if (JassUtil.isValidMeldMove(_currentVoteCards, obj, ((JassGameManager)cgManager).trump))
					{
						card.SetFrontColor(Color.white);
						_currentVoteCards.Add(obj);
					}
				}
			}
		}
	

		/// <summary>
		/// Legal cards are the player's hand filtered by JassUtil against the cards already lying
		/// in the target region.
		/// </summary>
		public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
		{
			List<IRegionObject> HandCards = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
			return JassUtil.GetPossibleMoves(HandCards, region.GetRegionObjectList(), ((JassGameManager)cgManager));
		}

		/// <summary>
		/// A drop is refused when it is not this player's turn or while the trump or vote overlay
		/// is open. Otherwise JassUtil.isValidMove decides.
		/// </summary>
		protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
		{
			if (_playerIdThatCanThrowCard != player.Id())
				return false;

			if (this.trumpScreen.gameObject.activeSelf)
				return false;

			if (this.voteScreen.gameObject.activeSelf)
				return false;

			return JassUtil.isValidMove((JassGameManager)cgManager, player, card, region);

		


		}


		/// <summary>
		/// A card reaching the table clears the allowed thrower, so no second drop gets through
		/// before the next activation. The master judges the table, and every client tells the AI
		/// and logs the throw under the current trick number.
		/// </summary>
		protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
		{
			base.HandleOnCardEnterRegion(region, obj);

			switch (region.GetData().Id)
			{
				case REGION_ID_TABLE:
					this._playerIdThatCanThrowCard = -1;
					if (cgManager.IsMaster)
						HandleCardEnterTable();
						
						
					_aiContainer.CardThrownByPlayer(obj, obj.GetOwner(), region);

					int tricks = _gameStateUtil.GetNumTricks();
					Dictionary<string, object> newProperties = new Dictionary<string, object>();
					newProperties.Add("card", _gameStateUtil.CreateCardNode(obj));
					_gameStateUtil.AddDataToNode(_gameStateUtil.AddNode("trick", tricks + string.Empty, "throw-card", obj.GetOwner()), newProperties);

					break;
			}

		}

		/// <summary>
		/// Master only. When the fourth card lands, the trick goes to a discard pile and the next
		/// trick is scheduled; otherwise the next player is activated after one second. Discard
		/// waits 2 s and StartNextRound waits 3 s (or 2 s at round end), so the table is cleared
		/// before the winner is activated.
		/// </summary>
		private void HandleCardEnterTable()
		{
			if (!cgManager.IsMaster)
				return;

			List<IRegionObject> cardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
			IRegionObject winningCard = JassUtil.GetWinningCard(cardList, ((JassGameManager)cgManager));

			if (cardList.Count == 4) // table is full
			{
				// Pile names are relative to the master's own team: "team 1" is the master's team,
				// not TeamList[0].
				if (cgManager.PlayerIsPartOfTeam(winningCard.GetOwner(), cgManager.GetTeamByPlayer(cgManager.Me)))
				{
					StartCoroutine(Discard(cardList, REGION_NAME_DISCARD_PILE_TEAM_1));
				}
				else
				{
					StartCoroutine(Discard(cardList, REGION_NAME_DISCARD_PILE_TEAM_2));
				}

				StartCoroutine(StartNextRound(winningCard));
			}
			else
			{
				StartCoroutine(ActivateNextPlayerToThrowCard(1));
			}


		}

		/// <summary>
		/// Ends meld voting. It deactivates whoever is active and shows the winning meld (or none).
		/// Halfway through the wait it announces any marriage, then it closes the screens, re-sorts
		/// the hand and activates the first player to throw.
		/// </summary>
		private IEnumerator RemoveVoteScreen(float timeToWait)
		{
			DebugConsole.Log("Start remove vote screen");

			_removingVoteScreen = true;
			CobraPlayer currentPlayer = cgManager.ActivePlayer;
			if (currentPlayer == null)
				currentPlayer = _lastPlayer;

			StopPlayerCoroutines(currentPlayer);
			cgManager.DeactivatePlayer(currentPlayer);

			if (_highestMeldPlayer == null)
				voteScreen.ShowVoteDone(null, ((JassGameManager)cgManager));
			else
				voteScreen.ShowVoteDone(_highestMeldOfPlayer[_highestMeldPlayer.Id()], ((JassGameManager)cgManager));

			// With timeToWait 3 the marriage icon appears after 1.5 s and the screens close after
			// 3 s.
			yield return new WaitForSeconds(timeToWait / 2);

			if (_marriagePlayer != null)
			{
				ShowIcon(_marriagePlayer, "marriage");
				MonoSingleton<QuickChat>.Instance.Send(_marriagePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.jass.sayMarriage");
			}

			yield return new WaitForSeconds(timeToWait / 2);

			voteScreen.RemoveScreens();
			CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(JassGameManager.JASSSORT);

			DebugConsole.Log("Remove vote screen: Activate first player (" + _firstPlayer + ")");
			cgManager.ActivatePlayer(_firstPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);

			_removingVoteScreen = false;

			DebugConsole.Log("End remove vote screen");

		}

		/// <summary>
		/// Deactivates the current player (or the last one if none is active), waits, then
		/// activates the next player in team order to throw.
		/// </summary>
		private IEnumerator ActivateNextPlayerToThrowCard(float timeToWait)
		{
			CobraPlayer currentPlayer = cgManager.ActivePlayer;
			if (currentPlayer == null)
				currentPlayer = _lastPlayer;

			StopPlayerCoroutines(currentPlayer);
			cgManager.DeactivatePlayer(currentPlayer);

			yield return new WaitForSeconds(timeToWait);

			cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(currentPlayer), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
		}

		/// <summary>
		/// The 2 s wait leaves the full trick visible. Drags and animations are stopped first so no
		/// card is mid-move when the cards are sent to the pile.
		/// </summary>
		private IEnumerator Discard(List<IRegionObject> cardList, string toRegion)
		{
			CobraPlayer currentPlayer = cgManager.ActivePlayer;
			if (currentPlayer != null)
			{
				StopPlayerCoroutines(currentPlayer);
				cgManager.DeactivatePlayer(currentPlayer);
			}

			yield return new WaitForSeconds(2);

			cgManager.CancelTouchOnHoldingCards();
			cgManager.StopAllMovement();
			IRegion reg = CGManager.GetRegion(toRegion);
			// The loop ends only as each move takes the card out of cardList, which is the table
			// region's object list.
			while (cardList.Count > 0)
				cgManager.MoveCardToRegion(cardList[0], reg);
			EnableValidCards();

			yield return null;
		}

		/// <summary>
		/// The count comes from the master's own hand, which equals every hand after a full trick.
		/// If cards remain, the trick winner leads after 3 s. If the hand is empty, the team of the
		/// last trick's winner is recorded and the round ends 2 s later.
		/// </summary>
		private IEnumerator StartNextRound(IRegionObject winningCard)
		{
			int cardsLeft = cgManager.GetRegion(GameManager.Singleton.Me, REGION_NAME_HAND).GetRegionObjectList().Count;
			
			if (cardsLeft > 0)
			{
				yield return new WaitForSeconds(3);

				cgManager.ActivatePlayer(winningCard.GetOwner(),
										PLAYER_ACTION_THROW_CARD,
										DEFAULT_ACTION_TIME
				);	
			}
			else if (cardsLeft == 0)
			{
				if (cgManager.PlayerIsPartOfTeam(winningCard.GetOwner(), cgManager.TeamList[0]))
					SendRequestSetTeamLastWinningMove(cgManager.TeamList[0], GameManager.Singleton.Me);
				else
					SendRequestSetTeamLastWinningMove(cgManager.TeamList[1], GameManager.Singleton.Me);

				yield return new WaitForSeconds(2);

				this.SendRoundFinishedMessage();
			}
		}

		/// <summary>
		/// Trick points come from each team's discard pile, and only one of the two calls gets the
		/// last-trick flag as true. Meld goes only to the team of the player with the highest meld.
		/// The marriage 20 goes to its holder's team whichever team leads the meld. Only the meld
		/// is multiplied. Example: we lead with 50, they hold the marriage, multiplier 2: our meld
		/// 100, theirs 40.
		/// </summary>
		protected override void CalculateScores()
		{
			Team ourTeam = cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0]) ? cgManager.TeamList[0] : cgManager.TeamList[1];
			Team otherTeam = cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0]) ? cgManager.TeamList[1] : cgManager.TeamList[0];
			bool weHaveLastWinningMove = cgManager.PlayerIsPartOfTeam(cgManager.Me, _teamLastWinningMove);

			int ourPoints = JassUtil.CalculatePoints(cgManager.GetRegion(ourTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList(),
																	(JassGameManager)cgManager,
																	weHaveLastWinningMove);

			int otherPoints = JassUtil.CalculatePoints(cgManager.GetRegion(otherTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList(),
																(JassGameManager)cgManager,
																!weHaveLastWinningMove);


			int ourMeld = 0;
			int otherMeld = 0;
			if (_highestMeldPlayer != null)
			{
				if (cgManager.PlayerIsPartOfTeam(_highestMeldPlayer, ourTeam))
					ourMeld = _highestMeldOfPlayer[_highestMeldPlayer.Id()].meld;
				else
					otherMeld = _highestMeldOfPlayer[_highestMeldPlayer.Id()].meld;
			}

			if (_marriagePlayer != null)
			{
				if (cgManager.PlayerIsPartOfTeam(_marriagePlayer, ourTeam))
					ourMeld += 20;
				else
					otherMeld += 20;
			}

			int multiplier = JassUtil.GetPointsMultiplier((JassGameManager)cgManager);
			ourMeld *= multiplier;
			otherMeld *= multiplier;

			// Trick points and meld are packed into one int so PointManager can hold both;
			// SplitPointsAndMeld unpacks them.
			int ourMergedPoints = JassUtil.MergePointsAndMeld(ourPoints, ourMeld);
			int otherMergedPoints = JassUtil.MergePointsAndMeld(otherPoints, otherMeld);

			// Set the same points for all team members, we do not support different points per player in a team.
			foreach (TeamMember tm in ourTeam.MemberList)
				GameManager.Singleton.PointManager.SetPoints(tm.Player, ourMergedPoints);

			foreach (TeamMember tm in otherTeam.MemberList)
				GameManager.Singleton.PointManager.SetPoints(tm.Player, otherMergedPoints);

			if (true)
			{
				// Create score data for record keeping.
				Dictionary<CobraPlayer, string> gameResultPerPlayer = new Dictionary<CobraPlayer, string>();

				// Each player's last-round merged value is stored as a string in the game-state
				// record.
				foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
				{
					gameResultPerPlayer.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound(player) + string.Empty);
				}

				this._gameStateUtil.GameEnded(gameResultPerPlayer);

				Debug.Log(_gameStateUtil.ToString());
			}
		}

		/// <summary>
		/// Unpacks the last-round value and returns trick points plus meld as one total.
		/// </summary>
		public override int GetGameEntryDataValue1(CobraPlayer player)
		{
			int lastPoints = GameManager.Singleton.PointManager.GetPointsLastRound(player);
			int points = 0;
			int meld = 0;
			JassUtil.SplitPointsAndMeld(lastPoints, ref points, ref meld);
			return points + meld;
		}

		/// <summary>
		/// Returns this player's last-round total minus the total of the player
		/// GetNextPlayerByTeams returns. Example: 120 (100 points + 20 meld) against 37 gives 83.
		/// </summary>
		public override int GetGameEntryDataValue2(CobraPlayer player)
		{
			int lastPoints = GameManager.Singleton.PointManager.GetPointsLastRound(player);
			int points = 0;
			int meld = 0;
			JassUtil.SplitPointsAndMeld(lastPoints, ref points, ref meld);
			int result = points + meld;
			lastPoints = GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.GetNextPlayerByTeams(player));
			JassUtil.SplitPointsAndMeld(lastPoints, ref points, ref meld);
			result -= points + meld;
			return result;
		}

		/// <summary>
		/// The current game counts as gained when the local player's merged last-round value is
		/// greater than that of an opposing team member.
		/// </summary>
		protected override void CalculatePlayerWinnings()
		{
			Team otherTeam = cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0]) ? cgManager.TeamList[1] : cgManager.TeamList[0];
			if (GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) >
				GameManager.Singleton.PointManager.GetPointsLastRound(otherTeam.MemberList[0].Player))
				GameManager.Singleton.GainCurrentGame();
		}

		/// <summary>
		/// The next round's dealer is the player after the current dealer in team order, and the
		/// teams are kept; StartGame reads both back.
		/// </summary>
		protected override void PrepareGameData()
		{
			base.PrepareGameData();
			GameManager.Singleton.GameData["dealer"] = cgManager.GetNextPlayerByTeams(cgManager.Dealer);
			GameManager.Singleton.GameData["teamList"] = cgManager.TeamList;
		}

		IEnumerator AutoThrowCard(CobraPlayer player, float delay)
		{
			yield return new WaitForSeconds(delay);

			IRegion reg = CGManager.GetRegion(REGION_ID_TABLE);
			IRegionObject card = _aiContainer.GetCardToPlay(player, reg);
			PlayCardToRegion(card, reg);
		}

		/// <summary>
		/// After the delay the AI acts only if trump is still unset. It is told whether passing is
		/// allowed, and a default mode in its answer means pass.
		/// </summary>
		IEnumerator AutoPickTrump(CobraPlayer player, float delay)
		{
			yield return new WaitForSeconds(delay);

			if (_mode == default(TRUMPMODE))
			{
				TrumpModeInfo trumpSetting = _aiContainer.GetTrumpMode(player, !_trumpPassed);
				if (trumpSetting.trumpMode == default(TRUMPMODE))
				{
					SendRequestPassTrump(player);
				}
				else
				{
					SendRequestSetTrump(trumpSetting.trumpMode, trumpSetting.trump, player);
				}

			}
		}

		/// <summary>
		/// Checks again after the delay that this player's vote is still awaited, so a vote already
		/// made is not sent twice.
		/// </summary>
		IEnumerator AutoVoteMeld(CobraPlayer player, float delay)
		{
			yield return new WaitForSeconds(delay);
			if (_playerIdThatCanVoteMeld == player.Id())
			{
				SendRequestSetMeld(player, _aiContainer.GetMeld(player));
			}
		}

		/// <summary>
		/// Master only. This works out the current phase from screen state and table contents and
		/// restarts whatever action is pending. The checks run in order: trump screen, vote screen,
		/// full table, card already thrown, cards in hand, and finally a table check.
		/// </summary>
		protected override void DetermineAIHandling()
		{
			if (!cgManager.IsMaster)
				return;

			Debug.Log("DetermineAIHandling: I'm master!");

			CobraPlayer curPlayer = cgManager.ActivePlayer;
			if (curPlayer == null)
			{
				curPlayer = _lastPlayer;

				if (_lastPlayer == null)
				{
					Debug.Log("There is no active and no last player, so wait till the deal is finished.");
					return;
				}

				Debug.Log("Recover active player");
			}

			Debug.Log("Active player: " + curPlayer);

			// An open trump screen with a mode already set means trump is chosen and meld voting
			// is about to begin.
			if (this.trumpScreen.gameObject.activeSelf)
			{
				if (_mode == default(TRUMPMODE))
				{
					Debug.Log("Choose trump");
					float remainingTime = GetAvatar(curPlayer).GetRemainingTime();
					ActivateAIHandling(curPlayer, PLAYER_ACTION_CHOOSE_TRUMP, remainingTime);
				}
				else
				{
					ActivateAIHandling(curPlayer, PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME);
				}

			}
			else if (this.voteScreen.gameObject.activeSelf)
			{
				// When all four have voted in the first pass, the leader's meld is applied again
				// through HandleSetMeld, which sees Count 4 and starts RemoveVoteScreen.
				if (_highestMeldOfPlayer.Count == 4 && _isFirstVoteMeld)
				{
					if (!_removingVoteScreen)
						HandleSetMeld(curPlayer, _highestMeldOfPlayer[_highestMeldPlayer.Id()]);
				}
				else
				{
					Debug.Log("Vote meld");
					float remainingTime = GetAvatar(curPlayer).GetRemainingTime();
					_playerIdThatCanVoteMeld = curPlayer.Id();
					ActivateAIHandling(curPlayer, PLAYER_ACTION_VOTE_MELD, remainingTime);
				}
			}
			else if (cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 4)
			{
				Debug.Log("Table full.");
				// If player already played card, but still didn't click ready
				HandleCardEnterTable();
			}
			else if (HasThrownCard(curPlayer))
			{
				Debug.Log("Player already threw card.");
				// Player has already thrown card, so let the next player act.
				cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(curPlayer), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);

			}
			else if (cgManager.GetRegion(curPlayer, REGION_NAME_HAND).GetRegionObjectList().Count > 0)
			{
				Debug.Log("Player has not yet thrown a card.");
				float remainingTime = GetAvatar(curPlayer).GetRemainingTime();
				// No card played yet, activate AI handling
				ActivateAIHandling(curPlayer, PLAYER_ACTION_THROW_CARD, remainingTime);

			}
			else
			{
				Debug.Log("I don't know, let the table check.");
				HandleCardEnterTable();
			}
		}

		/// <summary>
		/// Master only. Computer players act after a random delay between bounds that are
		/// interpolated by hand size with t = (cards - 1) / 7. With 8 cards t is 1, with 1 card it
		/// is 0, and with 9 cards Mathf.Lerp clamps t to 1. The delay never exceeds the remaining
		/// time. Human players are played automatically only in quick play, at the end of their
		/// time.
		/// </summary>
		protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
		{
			if (!cgManager.IsMaster)
				return;

			switch (action)
			{
				case PLAYER_ACTION_THROW_CARD:
					if (player.IsAI())
					{
						int numberOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
						float minValue = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (numberOfCards - 1) / 7.0f);
						float maxValue = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (numberOfCards - 1) / 7.0f);
						StartPlayerCoroutine(player, AutoThrowCard(player, Mathf.Min(UnityEngine.Random.Range(minValue, maxValue), time)));
					}
					else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
					{
						StartPlayerCoroutine(player, AutoThrowCard(player, time));
					}

					break;
				case PLAYER_ACTION_CHOOSE_TRUMP:
					if (player.IsAI())
					{
						int numberOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
						float minValue = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (numberOfCards - 1) / 7.0f);
						float maxValue = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (numberOfCards - 1) / 7.0f);
						StartPlayerCoroutine(player, AutoPickTrump(player, Mathf.Min(UnityEngine.Random.Range(minValue, maxValue), time)));
					}
					else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
					{
						StartPlayerCoroutine(player, AutoPickTrump(player, time));
					}

					break;
				case PLAYER_ACTION_VOTE_MELD:
					if (player.IsAI())
					{
						int numberOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
						float minValue = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (numberOfCards - 1) / 7.0f);
						float maxValue = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (numberOfCards - 1) / 7.0f);
						StartPlayerCoroutine(player, AutoVoteMeld(player, Mathf.Min(UnityEngine.Random.Range(minValue, maxValue), time)));
					}
					else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
					{
						StartPlayerCoroutine(player, AutoVoteMeld(player, time));
					}
					break;
			}
		}

		/// <summary>
		/// Runs on every client. It records who may throw or vote, opens the matching trump or vote
		/// screen, and tints the local hand for meld picking.
		/// </summary>
		protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
		{
			base.HandleOnPlayerActivatedWithAction(player, action, time);

			switch (action)
			{
				case PLAYER_ACTION_THROW_CARD:
					_playerIdThatCanThrowCard = player.Id();
					if (player.IsMe())
					{
						EnableValidCards();
					}
					else
					{
						// While another player throws, the local hand is fully enabled;
						// HandleOnRequestCardMoveToRegion still blocks any drop.
						EnableAllCards();
					}
					break;
				case PLAYER_ACTION_CHOOSE_TRUMP:
					if (player.IsMe())
					{
						if (_trumpPassed)
							trumpScreen.ShowChooseTrump();
						else
							trumpScreen.ShowChooseTrumpOrPass();
					}
					else
					{
						trumpScreen.ShowTrumpBeingChosen();
					}

					break;
				case PLAYER_ACTION_VOTE_MELD:
					_playerIdThatCanVoteMeld = player.Id();
					if (player.IsMe())
					{
						if (_highestMeldPlayer == null)
						{
							DebugConsole.Log("Vote");
							voteScreen.ShowVote();
						}
						else
						{
							DebugConsole.Log("Vote with meld, highest player id: " + _highestMeldPlayer.Id());
							voteScreen.ShowVote(_highestMeldOfPlayer[_highestMeldPlayer.Id()], ((JassGameManager)cgManager));
						}

						// White marks cards already picked for this vote and gray marks cards that
						// can still be picked, which is the state HandleOnCardClicked checks.
						List<IRegionObject> cards = cgManager.GetRegion(GameManager.Singleton.Me, REGION_NAME_HAND).GetRegionObjectList();

						foreach (IRegionObject card in cards)
						{
							if (_currentVoteCards.Contains(card))
							{
								card.SetFrontColor(Color.white);
							}
							else
							{
								card.SetFrontColor(Color.gray);
							}
						}

					}
					else
					{
						if (_highestMeldPlayer == null)
						{
							DebugConsole.Log("Being voted");
							voteScreen.ShowBeingVoted();
						}
						else
						{
							DebugConsole.Log("Being voted with meld, highest player id: " + _highestMeldPlayer.Id());
							voteScreen.ShowBeingVoted(_highestMeldOfPlayer[_highestMeldPlayer.Id()], ((JassGameManager)cgManager));
						}
					}

					break;
			}
		}

		/// <summary>
		/// Whether or not base handling runs, activation lets the table accept drops again, and
		/// GotDeactivated turns that off.
		/// </summary>
		protected override void GotActivated(CobraPlayer player, string action, float time)
		{
			if (_ShouldSilentSwitchPlayer)
			{
				_ShouldSilentSwitchPlayer = false;
			}
			else
			{
				base.GotActivated(player, action, time);
			}

			cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
		}

		protected override void HandleOnPlayerDeactivated(CobraPlayer player)
		{
			base.HandleOnPlayerDeactivated(player);

			// Remembered as the fallback player for code that finds no active player.
			_lastPlayer = player;
		}

		protected override void GotDeactivated()
		{
			base.GotDeactivated();

			cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
		}

		/// <summary>
		/// Players are assigned to regions, avatars and AI only once teams exist. The scoreboard
		/// then shows each team's running merged total, read from its first member.
		/// </summary>
		private void OnTeamRegistered(List<Team> teamList)
		{
			this.AssignPlayersToRegions();
			this.AssignPlayersToAvatars();
			this.AssignAIToPlayers();

			Team ourTeam = teamList[0];
			Team otherTeam = teamList[1];

			if (!cgManager.PlayerIsPartOfTeam(GameManager.Singleton.Me, teamList[0]))
			{
				ourTeam = teamList[1];
				otherTeam = teamList[0];
			}

			this.scoreBoard.SetActive(true);
			ourScoreText.text = JassUtil.MergedPointsToString(GameManager.Singleton.PointManager.GetPoints(ourTeam.MemberList[0].Player));
			theirScoreText.text = JassUtil.MergedPointsToString(GameManager.Singleton.PointManager.GetPoints(otherTeam.MemberList[0].Player));
		}

		public void ChooseTrumpSpades()
		{
			SendRequestSetTrump(TRUMPMODE.TRUMP, SUIT.SPADES, GameManager.Singleton.Me);
		}

		public void ChooseTrumpHearts()
		{
			SendRequestSetTrump(TRUMPMODE.TRUMP, SUIT.HEARTS, GameManager.Singleton.Me);
		}

		public void ChooseTrumpClubs()
		{
			SendRequestSetTrump(TRUMPMODE.TRUMP, SUIT.CLUBS, GameManager.Singleton.Me);
		}

		public void ChooseTrumpDiamonds()
		{
			SendRequestSetTrump(TRUMPMODE.TRUMP, SUIT.DIAMONDS, GameManager.Singleton.Me);
		}

		public void ChooseTrumpObenabe()
		{
			SendRequestSetTrump(TRUMPMODE.OBENABE, SUIT.NONE, GameManager.Singleton.Me);
		}

		public void ChooseTrumpUndenufe()
		{
			SendRequestSetTrump(TRUMPMODE.UNDENUFE, SUIT.NONE, GameManager.Singleton.Me);
		}

		public void ChoosePassTrump()
		{
			SendRequestPassTrump(GameManager.Singleton.Me);
		}

		/// <summary>
		/// Clears the meld selection and tints the cards gray again so they can be picked anew.
		/// </summary>
		public void ResetVoteMeld()
		{
			foreach (IRegionObject card in _currentVoteCards)
			{
				card.SetFrontColor(Color.gray);
			}
			_currentVoteCards.Clear();
		}

		/// <summary>
		/// Sends the best meld that JassUtil finds within the selected cards only, not the whole
		/// hand.
		/// </summary>
		public void SetVoteMeld()
		{
			SendRequestSetMeld(cgManager.Me, JassUtil.CalculateBestMeld(_currentVoteCards, ((JassGameManager)cgManager)));
		}

		/// <summary>
		/// A new MeldInfo is sent as a pass; HandleSetMeld treats any meld of 0 as not beating the
		/// leader.
		/// </summary>
		public void PassVoteMeld()
		{
			SendRequestSetMeld(cgManager.Me, new MeldInfo());
		}

		private void SendRequestSetTrump(TRUMPMODE mode, SUIT trump, CobraPlayer player)
		{
			CobraObject data = new CobraObject();

			data.Put(COMMAND, "RequestSetTrump");
			data.Put("mode", (int)mode);
			data.Put("suit", (int)trump);
			data.Put("player", player.ToCobraObject());

			cgManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// Master only. It accepts the request only from the active player while no trump is set,
		/// and only if TRUMP mode names a suit or the mode is OBENABE or UNDENUFE.
		/// </summary>
		private void HandleRequestSetTrump(TRUMPMODE mode, SUIT trump, CobraPlayer player)
		{
			if (cgManager.IsMaster)
			{
				if (IsActivePlayer(player) &&
					_mode == default(TRUMPMODE) &&
					(mode == TRUMPMODE.TRUMP && trump != default(SUIT) ||
					mode == TRUMPMODE.OBENABE ||
					mode == TRUMPMODE.UNDENUFE))
				{
					SendSetTrump(mode, trump);
				}
				else
				{
					DebugConsole.Log("invalid request: set trump");
				}
			}
		}

		private void SendSetTrump(TRUMPMODE mode, SUIT trump)
		{
			CobraObject data = new CobraObject();

			data.Put(COMMAND, "SetTrump");
			data.Put("mode", (int)mode);
			data.Put("suit", (int)trump);

			cgManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// Applied on every client. It stores the mode and suit in the AI and game manager, shows
		/// the chooser's icon and announcement, and re-sorts the hand. It then starts meld voting.
		/// </summary>
		private void HandleSetTrump(TRUMPMODE mode, SUIT trump)
		{
			this._mode = mode;

			_aiContainer.SetTrump(mode, trump);

			if (mode == TRUMPMODE.TRUMP)
			{
				DebugConsole.Log("Set trump icon");
				ShowIcon(cgManager.ActivePlayer, JassSuitHelper.toIcon(JassSuitHelper.fromSUIT(trump)), SkinnableItem.ColorType.NONE);
				MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, JassSuitHelper.NameFromSuit(JassSuitHelper.fromSUIT(trump)));
			}
			else if (mode == TRUMPMODE.OBENABE)
			{
				ShowIcon(cgManager.ActivePlayer, "obenabe");
				MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "Obenabe");
			}
			else if (mode == TRUMPMODE.UNDENUFE)
			{
				ShowIcon(cgManager.ActivePlayer, "undenufe");
				MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "Undenufe");
			}

			if (_chosenTrumpIcon != null)
				Destroy(_chosenTrumpIcon);

			_chosenTrumpIcon = ScreenUtil.ShowTrumpModeInScoreTable(trumpScreen, mode, trump, trumpIconPlaceHolder, this);

			((JassGameManager)cgManager).trump = trump;
			((JassGameManager)cgManager).trumpMode = mode;


			if (mode == TRUMPMODE.UNDENUFE)
			{
				// Only UNDENUFE keeps the Jass sort; every other mode sorts the hand by suit then
				// rank.
				CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(JassGameManager.JASSSORT);
			}
			else
			{
				CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
			}

			trumpScreen.RemoveScreens();

			// Only the chooser's own client, or the master for a computer chooser, sends the vote
			// activation, so it is sent once. After a pass, voting starts two steps on from the
			// chooser via GetNextPlayerByTeams. Otherwise the chooser votes first.
			if (cgManager.ActivePlayer.IsMe())
			{
				if (_trumpPassed)
				{
					CobraPlayer player = cgManager.GetNextPlayerByTeams(cgManager.ActivePlayer);
					cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(player), PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME, true);
				}
				else
				{
					// The chooser is re-activated without the base activation effects.
					_ShouldSilentSwitchPlayer = true;
					cgManager.ActivatePlayer(cgManager.ActivePlayer, PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME, true);
				}
			}
			else if (cgManager.IsMaster && cgManager.ActivePlayer.IsAI())
			{
				if (_trumpPassed)
				{
					CobraPlayer player = cgManager.GetNextPlayerByTeams(cgManager.ActivePlayer);
					cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(player), PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME, true);
				}
				else
				{
					cgManager.ActivatePlayer(cgManager.ActivePlayer, PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME, true);
				}
			}
		}

		private void SendRequestPassTrump(CobraPlayer player)
		{
			CobraObject data = new CobraObject();

			data.Put(COMMAND, "RequestPassTrump");
			data.Put("player", player.ToCobraObject());

			cgManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// Master only. A pass is accepted once per round and only from the active player.
		/// </summary>
		private void HandleRequestPassTrump(CobraPlayer player)
		{
			if (cgManager.IsMaster)
			{
				if (!_trumpPassed && IsActivePlayer(player))
				{
					SendPassTrump();
				}
				else
				{
					DebugConsole.Log("invalid request: pass trump");
				}
			}
		}

		private void SendPassTrump()
		{
			CobraObject data = new CobraObject();

			data.Put(COMMAND, "PassTrump");

			cgManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// Announces the pass and activates the player two steps on for a choice that may no longer
		/// be passed.
		/// </summary>
		private void HandlePassTrump()
		{
			MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.jass.pass");

			CobraPlayer player = cgManager.GetNextPlayerByTeams(cgManager.ActivePlayer);
			_trumpPassed = true;
			cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(player), PLAYER_ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
		}

		private void SendRequestSetMeld(CobraPlayer player, MeldInfo meld)
		{
			CobraObject data = new CobraObject();
			data.Put(COMMAND, "RequestSetMeld");
			data.Put("player", player.ToCobraObject());
			data.Put("meld", meld.ToString());
			cgManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// Master only. A vote is accepted only from the player whose vote is awaited.
		/// </summary>
		private void HandleRequestSetMeld(CobraPlayer player, MeldInfo meld)
		{
			if (cgManager.IsMaster)
			{
				// A meld of cards chosen from the hand is worth no more than the hand's best meld.
				MeldInfo handMeld = JassUtil.CalculateBestMeld(new List<IRegionObject>(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList()), (JassGameManager)cgManager);
				if (_playerIdThatCanVoteMeld == player.Id() && meld.meld <= handMeld.meld && (!meld.hasMarriage || handMeld.hasMarriage))
				{
					SendSetMeld(player, meld);
				}
				else
				{
					DebugConsole.Log("invalid request: set meld");
				}
			}
		}

		private void SendSetMeld(CobraPlayer player, MeldInfo meld)
		{
			CobraObject data = new CobraObject();
			data.Put(COMMAND, "SetMeld");
			data.Put("player", player.ToCobraObject());
			data.Put("meld", meld.ToString());
			cgManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// Applied on every client. It records the vote, notes a marriage and decides whether the
		/// vote takes the lead. A higher meld wins. On equal melds, more following cards win. With
		/// following cards equal and ranks different, the rank that comes first in the mode's rank
		/// order list wins.
		/// </summary>
		private void HandleSetMeld(CobraPlayer player, MeldInfo meldInfo)
		{
			_playerIdThatCanVoteMeld = -1;

			_highestMeldOfPlayer[player.Id()] = meldInfo;

			if (meldInfo.hasMarriage)
				_marriagePlayer = player;

			if (cgManager.Me.IsAI())
			{
				_aiContainer.SetVote(player, meldInfo);
			}

			bool isNewHighestMeld = false;
			if (meldInfo.meld != 0)
			{
				if (_highestMeldPlayer == null)
				{
					isNewHighestMeld = true;
				}
				else
				{
					if (_highestMeldOfPlayer[_highestMeldPlayer.Id()].meld < meldInfo.meld)
					{
						isNewHighestMeld = true;
					}
					else if (_highestMeldOfPlayer[_highestMeldPlayer.Id()].meld == meldInfo.meld)
					{
						if (_highestMeldOfPlayer[_highestMeldPlayer.Id()].followingCards < meldInfo.followingCards)
						{
							isNewHighestMeld = true;
						}
						else if (_highestMeldOfPlayer[_highestMeldPlayer.Id()].followingCards == meldInfo.followingCards)
						{
							if (_highestMeldOfPlayer[_highestMeldPlayer.Id()].bestCardRank == meldInfo.bestCardRank)
							{
								if (((JassGameManager)cgManager).trumpMode == TRUMPMODE.TRUMP && _highestMeldOfPlayer[_highestMeldPlayer.Id()].bestCardSuit == ((JassGameManager)cgManager).trump)
								{
									isNewHighestMeld = true;
								}
							}
							else
							{
								JassGameManager gm = ((JassGameManager)cgManager);
								if (gm.trumpMode == TRUMPMODE.UNDENUFE)
								{
									// FindIndex gives each rank's position in the order list. A
									// new rank with a lower index than the leader's replaces the
									// leader.
									if (gm.UndenufeRankSortIndex.FindIndex(x => x == _highestMeldOfPlayer[_highestMeldPlayer.Id()].bestCardRank) > gm.UndenufeRankSortIndex.FindIndex(x => x == meldInfo.bestCardRank))
									{
										isNewHighestMeld = true;
									}
								}
								else
								{
									if (gm.RankSortIndex.FindIndex(x => x == _highestMeldOfPlayer[_highestMeldPlayer.Id()].bestCardRank) > gm.RankSortIndex.FindIndex(x => x == meldInfo.bestCardRank))
									{
										isNewHighestMeld = true;
									}
								}

							}
						}
					}
					else
					{
						MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.jass.pass", meldInfo.meld + string.Empty);

					}
				}
			}

			// For a new lead: if nobody led before, voting moves to the next player unless all
			// four have voted. If someone led before, that player is asked to answer and
			// _isFirstVoteMeld turns false.
			if (isNewHighestMeld)
			{
				MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.jass.sayMeld", meldInfo.meld + string.Empty);
				CobraPlayer previousHighestPlayer = _highestMeldPlayer;
				_highestMeldPlayer = player;

				EnableAllCards();

				if (previousHighestPlayer == null)
				{
					if (_highestMeldOfPlayer.Count == 4)
					{

						StartCoroutine(RemoveVoteScreen(3));

					}
					else
					{
						cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(player), PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME, true);
					}
				}
				else
				{
					_isFirstVoteMeld = false;
					cgManager.ActivatePlayer(previousHighestPlayer, PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME, true);
				}
			}
			else
			{
				// For no new lead: once all four have voted, voting ends. Otherwise the round goes
				// on, or after a counter round it returns to the player after the leader and
				// _isFirstVoteMeld is reset.
				MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.jass.pass");
				EnableAllCards();

				if (_highestMeldOfPlayer.Count == 4)
				{
					StartCoroutine(RemoveVoteScreen(3));
				}
				else
				{
					if (_isFirstVoteMeld)
					{
						cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(player), PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME, true);
					}
					else
					{
						_isFirstVoteMeld = true;
						cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(_highestMeldPlayer), PLAYER_ACTION_VOTE_MELD, DEFAULT_ACTION_TIME, true);
					}
				}
			}
		}

		private void SendRequestSetTeamLastWinningMove(Team winningTeam, CobraPlayer player)
		{
			CobraObject data = new CobraObject();
			data.Put(COMMAND, "RequestSetTeamLastWinningMove");
			data.Put("player", player.ToCobraObject());
			data.Put("team", winningTeam.Id);
			cgManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// Master only. This is accepted only when the master sent the request itself, since only
		/// the master runs StartNextRound.
		/// </summary>
		private void HandleRequestSetTeamLastWinningMove(Team winningTeam, CobraPlayer player)
		{
			if (cgManager.IsMaster)
			{
				if (player.IsMe())
				{
					SendSetTeamLastWinningMove(winningTeam);
				}
				else
				{
					DebugConsole.Log("invalid request: set team last winning move");
				}
			}
		}

		private void SendSetTeamLastWinningMove(Team winningTeam)
		{
			CobraObject data = new CobraObject();
			data.Put(COMMAND, "SetTeamLastWinningMove");
			data.Put("team", winningTeam.Id);
			cgManager.SendRoomMessage(data, true);
		}

		private void HandleSetTeamLastWinningMove(Team winningTeam)
		{
			_teamLastWinningMove = winningTeam;
		}

		/// <summary>
		/// Request commands are handled only on the master, and only when the sender is the claimed
		/// player or the host. Confirming commands are applied only when the host sent them. Any
		/// exception is logged so that one message cannot break message handling.
		/// </summary>
		protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
		{
			base.HandleOnRoomMessage(services, room, player, data);

			try
			{
				if (data.ContainsKey(COMMAND))
				{
					string key = data.GetString(COMMAND);
					switch (key)
					{
						case "RequestSetTrump":
							// Every client finishes an unfinished deal first, so hands exist
							// before trump and sorting are applied.
							CompleteDealIfNeeded();
							if (cgManager.IsMaster)
							{
								TRUMPMODE mode = (TRUMPMODE)data.GetInt("mode");
								SUIT suit = (SUIT)data.GetInt("suit");
								CobraPlayer selectedPlayer = this.GetPlayerRefFromCobraObject(data, "player");

								if (IsSentByOrForPlayer(player, selectedPlayer))
									HandleRequestSetTrump(mode, suit, selectedPlayer);
								else
									DebugConsole.Log("invalid request: set trump");
							}
							break;
						case "SetTrump":
							if (!IsSentByHost(player))
								break;
							TRUMPMODE modeCast = (TRUMPMODE)data.GetInt("mode");
							SUIT suitCast = (SUIT)data.GetInt("suit");
							HandleSetTrump(modeCast, suitCast);
							break;
						case "RequestPassTrump":
							if (cgManager.IsMaster)
							{
								CobraPlayer selectedPlayer = this.GetPlayerRefFromCobraObject(data, "player");

								if (IsSentByOrForPlayer(player, selectedPlayer))
									HandleRequestPassTrump(selectedPlayer);
								else
									DebugConsole.Log("invalid request: pass trump");
							}
							break;
						case "PassTrump":
							if (!IsSentByHost(player))
								break;
							HandlePassTrump();
							break;
						case "RequestSetMeld":
							if (cgManager.IsMaster)
							{
								CobraPlayer selectedPlayer = this.GetPlayerRefFromCobraObject(data, "player");
								// The meld travels as a string made by MeldInfo.ToString and is
								// rebuilt with FromString.
								MeldInfo melt = MeldInfo.FromString(data.GetString("meld"));

								if (IsSentByOrForPlayer(player, selectedPlayer))
									HandleRequestSetMeld(selectedPlayer, melt);
								else
									DebugConsole.Log("invalid request: set meld");
							}
							break;
						case "SetMeld":
							if (!IsSentByHost(player))
								break;
							CobraPlayer selectedPlayerCast = this.GetPlayerRefFromCobraObject(data, "player");
							MeldInfo melToCast = MeldInfo.FromString(data.GetString("meld"));

							HandleSetMeld(selectedPlayerCast, melToCast);
							break;
						case "RequestSetTeamLastWinningMove":
							if (cgManager.IsMaster)
							{
								Team team = cgManager.GetTeamById(data.GetInt("team"));
								CobraPlayer selectedPlayer = this.GetPlayerRefFromCobraObject(data, "player");

								if (IsSentByOrForPlayer(player, selectedPlayer))
									HandleRequestSetTeamLastWinningMove(team, selectedPlayer);
								else
									DebugConsole.Log("invalid request: set team last winning move");
							}
							break;
						case "SetTeamLastWinningMove":
							if (!IsSentByHost(player))
								break;
							Team teamToCast = cgManager.GetTeamById(data.GetInt("team"));

							HandleSetTeamLastWinningMove(teamToCast);
							break;

					}
				}
			}
			catch (Exception e)
			{
				DebugConsole.LogException(e);
			}
		}

		protected virtual void ShowIcon(CobraPlayer player, string iconSpriteName, SkinnableItem.ColorType colorType = SkinnableItem.ColorType.BASE_1)
		{
			// Sets the icon sprite on the player's avatar and makes it visible.
			Avatar avatar = GetAvatar(player);
			avatar.avatarView.SetIcon(iconSpriteName);
			avatar.avatarView.ShowIcon = true;
		}

		/// <summary>
		/// Disables the whole local hand, then enables only the cards JassUtil allows against the
		/// current table.
		/// </summary>
		private void EnableValidCards()
		{
			List<IRegionObject> handList = cgManager.GetRegion(GameManager.Singleton.Me, REGION_NAME_HAND).GetRegionObjectList();
			List<IRegionObject> tableList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

			foreach (IRegionObject obj in handList)
			{
				this.DisableCard(obj);
			}

			List<IRegionObject> validMoveList = JassUtil.GetPossibleMoves(handList, tableList, ((JassGameManager)cgManager));

			foreach (IRegionObject obj in validMoveList)
			{
				this.EnableCard(obj);
			}

		}

		private void EnableAllCards()
		{
			List<IRegionObject> handList = cgManager.GetRegion(GameManager.Singleton.Me, REGION_NAME_HAND).GetRegionObjectList();
			foreach (IRegionObject obj in handList)
			{
				this.EnableCard(obj);
			}
		}

		private bool IsSentByOrForPlayer(CobraPlayer sender, CobraPlayer claimedPlayer)
		{
			// A missing sender or claimed player is always rejected.
			if (sender == null || claimedPlayer == null)
				return false;

			// The room host also sends requests for computer and timed-out players.
			return sender.Id() == claimedPlayer.Id() ||
				sender.Id() == GameManager.Singleton.CurrentRoom.Master.Id();
		}

		private bool IsSentByHost(CobraPlayer sender)
		{
			return sender != null && sender.Id() == GameManager.Singleton.CurrentRoom.Master.Id();
		}

		private bool IsActivePlayer(CobraPlayer player)
		{
			return player != null && cgManager.ActivePlayer != null && cgManager.ActivePlayer.Id() == player.Id();
		}

		/// <summary>
		/// Returns true if any card on the table belongs to this player, compared by id.
		/// </summary>
		private bool HasThrownCard(CobraPlayer player)
		{
			List<IRegionObject> tableList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

			foreach (IRegionObject obj in tableList)
			{
				if (obj.GetOwner().Id() == player.Id())
				{
					return true;
				}
			}

			return false;
		}

		private void LogError(string msg, object context = null)
		{
		}

		private void Log(string msg)
		{
			DebugConsole.Log(msg);
		}

		private void LogException(Exception e, object o)
		{
		}


	}
}
