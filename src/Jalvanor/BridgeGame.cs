/*
 * Runs one contract-bridge deal on top of the classic card-game engine: it builds two
 * partnerships, shuffles and deals 13 cards to each seat, then runs an auction that ends in a
 * contract. After that it plays out tricks, scores the result and keeps the state needed for the
 * next deal. Every step is driven by room messages: a client broadcasts a command such as a bid, a
 * pass, the end of the auction or the trick winner, and HandleOnRoomMessage applies it on each
 * client. Only the master client activates players, starts AI coroutines and resolves tricks.
 * Shared fields (_chosenBid, _chosenList, _leader, _dummy and _isDummyPlay) carry the auction
 * result and the dummy's turn between these handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using TMPro;
using Facebook.Unity;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject.Classic;
using JalvaNor.Bulldog.Game.Bridge.View;

namespace JalvaNor
{
	namespace Bulldog
	{
		namespace Game.Bridge
		{
			public class BridgeGame : ClassicGame
			{
				/// <summary>
				/// Region name for the pack: StartGame shuffles it, and both the animated and the
				/// instant deal take cards from it.
				/// </summary>
				private static string START_REGION = "deck";
				/// <summary>
				/// Action strings passed to ActivatePlayer; ActivateAIHandling and
				/// HandleOnPlayerActivatedWithAction compare against them to decide whether a turn
				/// is a bid, a normal card play, or the leader playing the dummy's card.
				/// </summary>
				private static string PLAYER_ACTION_BID = "choose-bid";
				private static string LEADER_ACTION = "leader-playcard";

				public const string REGION_NAME_DISCARD_PILE_GENERAL = "discard-pile-general";

				/// <summary>
				/// Turn time, in seconds, handed to ActivatePlayer for most card and first-bid
				/// activations.
				/// </summary>
				public static float DELAY_BEFORE_AUTO_PICK = 5.0f;
				public static int DEFAULT_RANDOM_DELAY_MIN_NO_CARDS = 750;
				public static int DEFAULT_RANDOM_DELAY_MIN_ALL_CARDS = 2500;
				public static int DEFAULT_RANDOM_DELAY_MAX_NO_CARDS = 1000;
				public static int DEFAULT_RANDOM_DELAY_MAX_ALL_CARDS = 5000;

				/// <summary>
				/// Created in Awake and exposed through AIContainer. EndBidRound gives it the
				/// contract, leader and vulnerability, and every card reaching the table is
				/// reported to it.
				/// </summary>
				protected BridgeAIContainer aiContainer;

				public GameObject ScoreBoard;
				public GameObject BidBox;
				public BridgeCompassContainer CompassPlayField;
				public LocalizedTextMeshPro NorthSouthBidLabel;
				public LocalizedTextMeshPro EastWestBidLabel;
				public LocalizedTextMeshPro WaitingText;
				public GameObject LastTrickScreen;
				public GameObject LastTrickButton; // button that enables viewing of last trick
				public GameObject OverlayScreen;
				public BridgeDouble DoubleObject;
				public BridgeRedoubled RedoubledObject;

				public TextMeshPro NorthSouthScoreText;
				public TextMeshPro EastWestText;
				/// <summary>
				/// Tricks won by team index 0 and index 1. They are reset in ApplyPostLayout,
				/// raised by SetScoreBoardText and read by CalculateScores.
				/// </summary>
				public int NorthSouthTricks;
				public int EastWestTricks;
				/// <summary>
				/// Vulnerability code for this deal, in the range 0 to 3. It is read back from
				/// GameData in StartGame and advanced for the next deal in PrepareGameData.
				/// </summary>
				public int VulnerableStatus = 0;

				/// <summary>
				/// The highest BridgeBid by ButtonValue so far; after the auction it is the
				/// contract whose Suit decides legal cards and trick winners.
				/// </summary>
				private BridgeBid _chosenBid;
				/// <summary>
				/// Set once EndBidRound has run; HandleBid, HandlePass, HandleDoubled and
				/// HandleRedoubled ignore messages while it is true.
				/// </summary>
				private bool _bidHasBeenChosen = false;
				/// <summary>
				/// Declarer and partner, set from the end-of-bid message, swapped by
				/// CreateDummyPlayView and updated by the replacement messages.
				/// </summary>
				private CobraPlayer _leader;
				private CobraPlayer _dummy;
				/// <summary>
				/// Becomes true once CreateDummyView has turned the dummy's hand face up;
				/// ActivateAIHandling needs it before handing the dummy's turn to the leader.
				/// </summary>
				private bool _dummyActive = false;
				/// <summary>
				/// Id of the discard pile that last received a card from the table; ShowLastTrick
				/// deals the last trick from here.
				/// </summary>
				private string _lastDiscardPileRegionId = null;
				/// <summary>
				/// Copy of the pile id taken when the last trick is shown, so HideLastTrick returns
				/// the cards to that pile even if a newer trick has changed
				/// _lastDiscardPileRegionId.
				/// </summary>
				private string _lastTrickRegionId = null;
				/// <summary>
				/// True while the leader plays a card from the dummy's hand. Most paths that end or
				/// pass on the turn clear it, and OnPlayerMustThrowCard returns early while it is
				/// set.
				/// </summary>
				private bool _isDummyPlay = false;
				/// <summary>
				/// Winner of the previous trick as broadcast by SendRequestLastTrickWinner;
				/// DetermineAIHandling uses it to decide who leads to an empty table.
				/// </summary>
				private CobraPlayer _lastTrickWinner;
				private bool _isShowingLastTrick = false;
				private bool _isAnimatingLastTrick = false;
				private bool _canViewLastTrick = false;

				/// <summary>
				/// Every bid and pass in the order received; doubles and redoubles are not added.
				/// It feeds CheckEndBidRound, DetermineLeader and the AI bid choice.
				/// </summary>
				private List<IBridgeBid> _chosenList;

				public BridgeGame() : base()
				{
				}

				override public GameStateUtil GameStateUtil
				{
					get {
						// No game-state helper is supplied for bridge; callers of this property
						// get null.
						return null;
					}
				}

				override public IAIContainer AIContainer
				{
					get {
						return this.aiContainer;
					}
				}

				override public IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
					get {
						// A new generator is built on each read; it holds no state.
						return new ScoreScreenInfoGeneraterBridge ();
					}
				}

				public class ScoreScreenInfoGeneraterBridge : BaseGame.IScoreScreenInfoGenerater {
					public ScoreScreenInfoGeneraterBridge() {
					}

					/// <summary>
					/// Builds the score screen from the values CalculateScores left behind. Team
					/// index 0 is titled north-south and any other index east-west. line1 is the
					/// contract points stored under "teampoints" plus the team id. total1 is the
					/// first member's points for the last round; CalculateScores gives both
					/// partners the same IMP, so one member stands for the team.
					/// </summary>
					public GameScore.ScreenInfo Generate( BaseGame game ) {
						int friendStarPoints = game.GetGameEntryDataValue2( game.CGManager.Me );

						GameScore.ScreenInfo infoScreen = new GameScore.ScreenInfo ( friendStarPoints );
						infoScreen.showTotal = true;
						infoScreen.keyTotal = "game.bridge.score.screen.imp";

						for( int i = 0; i < game.CGManager.TeamList.Count; i++ ) {
							Team team = game.CGManager.TeamList[i];

							GameScore.TeamInfo teamInfo = new GameScore.TeamInfo ();
							teamInfo.sharedTotal = true;
							if ( i == 0 ) {
								teamInfo.title = "game.bridge.score.screen.northsouth";
							}
							else {
								teamInfo.title = "game.bridge.score.screen.eastwest";
							}
							teamInfo.line1 = GameManager.Singleton.GameData["teampoints" + team.Id].ToString();
							teamInfo.total1 = GameManager.Singleton.PointManager.GetPointsLastRound( team.MemberList[0].Player ).ToString();

							foreach( TeamMember member in team.MemberList ) {
								GameScore.MemberInfo m = new GameScore.MemberInfo ();
								m.player = member.Player;
								teamInfo.members.Add( m );
							}

							infoScreen.teams.Add ( teamInfo );
						}

						return infoScreen;
					}
				}

				override protected void Awake()
				{
					base.Awake();

					// Set after base.Awake returns; the AI container is built here because it
					// takes this game instance.
					gameDataPath = "GameConfig/Layout/bridge";
					deckDataPath = "GameConfig/DeckData/bridge_data";
					aiContainer = new BridgeAIContainer(this);
				}

				override protected void ApplyPreLayout() 
				{
					base.ApplyPreLayout();

					// Sort to determine sorting on dealing the cards
					CCGManager.SuitSortIndex = new List<SUIT>() {
						SUIT.CLUBS,
						SUIT.DIAMONDS,
						SUIT.HEARTS,
						SUIT.SPADES
					};
					// Ranks sort with 1 first, then 13 down to 2, so a dealt hand shows rank 1
					// above 13; suits are ordered clubs, diamonds, hearts, spades.
					CCGManager.RankSortIndex = new List<int>() {
						1,
						13,
						12,
						11,
						10,
						9,
						8,
						7,
						6,
						5,
						4,
						3,
						2
					};
				}

				//This function gets called after the layout when the game started.
				override protected void ApplyPostLayout()
				{
					// After layout the trick counters restart at zero and the bid overlay is
					// shown.
					base.ApplyPostLayout();

					NorthSouthTricks = 0;
					EastWestTricks = 0;
					OverlayScreen.SetActive(true);

					// Colliders are switched off on every region except those named as a discard
					// pile, so clicks on other regions are not caught by their colliders; each
					// region here is cast to RegionView to reach its collider.
					List<IRegion> regions = cgManager.GetRegions();
					foreach (IRegion region in regions)
					{
						if (region.GetData().Name != REGION_NAME_DISCARD_PILE)
						{
							RegionView rv = region as RegionView;
							rv.GetComponent<Collider>().enabled = false;
						}
					}
				}

				/// <summary>
				/// Has no body, so the base assignment is skipped and the call from
				/// OnTeamRegistered does nothing.
				/// </summary>
				override protected void AssignPlayersToRegions()
				{
				}

				override protected void SubscribeToEventHandlers() {
					base.SubscribeToEventHandlers ();
					// Registering the teams in StartGame raises this event, and OnTeamRegistered
					// then wires avatars and AI to the seats.
					cgManager.OnTeamRegistered += OnTeamRegistered;
				}

				override protected void UnsubscribeToEventHandlers() {
					base.UnsubscribeToEventHandlers ();
					cgManager.OnTeamRegistered -= OnTeamRegistered;
				}

				override protected void AssignPlayersToAvatars()
				{
					// This method also runs before any team is registered; with no teams there is
					// nothing to map, so it returns.
					if ((cgManager.TeamList == null) || (cgManager.TeamList.Count == 0))
					{
						return;
					}
					int counterTeam = 0;
					foreach (Team t in cgManager.TeamList) {
						int counterTeamMember = 0;
						foreach( TeamMember tm in t.MemberList ) {
							CobraPlayer player = tm.Player;
							IRegion region = cgManager.GetRegion( player, REGION_NAME_HAND );
							// The hand region's PlayerId is used as the index into avatars, so
							// each avatar sits by the hand of the player it shows.
							int playerId = region.GetData().PlayerId;
							avatars[playerId].avatarView.ShowLabel = false;
							avatars[playerId].SetPlayer( region.GetPlayer() );
							// The compass seat comes from the team's list position and the
							// member's position within that team, not from player ids.
							CompassPlayField.AssignPlayerToCompassObject( player, playerId, GetWindDirectionForTeamMember(counterTeam,counterTeamMember) );
							counterTeamMember++;
						}
						counterTeam++;
					}
					ShowAllAvaters();
				}

				//This function determines the compass based upon the direction to the table.
				private string GetWindDirectionForTeamMember(int teamId, int memberId) {
					// Maps a team position and member position to a compass point. Outside single
					// player, team 0 is north then south and team 1 is east then west. In single
					// player every seat is mirrored: team 0 is south then north and team 1 is west
					// then east. Any teamId other than 0 is treated as the second team.
					if ( teamId == 0 ) {
						if ( memberId == 0 ) {
							if (SinglePlayer())
							{
								return BridgeUtil.SOUTH;
							}
							else
							{
								return BridgeUtil.NORTH;
							}
						}
						else {
							if (SinglePlayer())
							{
								return BridgeUtil.NORTH;
							}
							else
							{
								return BridgeUtil.SOUTH;
							}
						}
					}
					else {
						if ( memberId == 0 ) {
							if (SinglePlayer())
							{
								return BridgeUtil.WEST;
							}
							else
							{
								return BridgeUtil.EAST;
							}
						}
						else {
							if (SinglePlayer())
							{
								return BridgeUtil.EAST;
							}
							else
							{
								return BridgeUtil.WEST;
							}
						}
					}
				}

				override protected void AssignAIToPlayers()
				{
					if ((cgManager.TeamList == null) || (cgManager.TeamList.Count == 0))
					{
						return;
					}
					base.AssignAIToPlayers();
				}

				override protected void StartGame()
				{
					List<Team> teamList = new List<Team>();
					// When GameData holds the current theme key, the team list, vulnerability and
					// dealer written by PrepareGameData in the previous deal are reused.
					if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
					{
						teamList = (List<Team>)GameManager.Singleton.GameData["teamList"];
						teamList.ForEach(t => DebugConsole.Log("BridgeGame :: StartGame : Team : " + t.Name));
					}
					else
					{
						// First deal: room seats 0 and 2 form one partnership and 1 and 3 the
						// other, so partners sit opposite each other; this needs at least four
						// players in the room.
						Team team1 = new Team(0, "Noord-Zuid");
						team1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[0], 0));
						team1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[2], 2));

						Team team2 = new Team(1, "Oost-west");
						team2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[1], 1));
						team2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[3], 3));

						teamList.Add(team1);
						teamList.Add(team2);
					}

					// Raises OnTeamRegistered, which assigns avatars and AI before the deck is
					// shuffled.
					cgManager.RegisterTeams(teamList);

					if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
					{
						VulnerableStatus = (int)GameManager.Singleton.GameData["vulnerability"];
					}
					else
					{
						VulnerableStatus = 0;
					}

					if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
					{
						cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData["dealer"];
					}
					else
					{
						// Passing null takes the first player in the manager's order as the first
						// dealer.
						cgManager.Dealer = cgManager.GetNextPlayer(null);
					}

					// The deck is moved to the dealer before shuffling so that the deal animation
					// starts from the dealer's side.
					RepositionDeck(cgManager.Dealer);
					cgManager.ShuffleCards(START_REGION, ShuffleType.FULL);
				}

				override protected void StartDealingCards() {
					ShowDealerIcon ();

					// Hand regions are listed by team starting from the dealer; 13 packets of one
					// card to each of four hands use all 52 cards.
					List<string> destRegions = cgManager.GetDealRegionsByTeam(cgManager.Dealer, REGION_NAME_HAND);
					cgManager.Deal(START_REGION, 13, new int[] { 1 }, destRegions.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
				}

				override protected void CompleteDealIfNeeded()
				{
					// Reached when a bid message arrives before this client has finished the
					// animated deal; it finishes the deal at once so that bids can be applied to
					// real hands. dealIsFinished stops it from running twice.
					if (!dealIsFinished)
					{
						dealIsFinished = true;
						BidBox.SetActive( true );
						_chosenList = new List<IBridgeBid>();
						//In case game comes from score screen, the last trick is still shown although score screen activation awaits.
						ReturnAllCardsToDeck();
						List<string> destRegions = cgManager.GetDealRegionsByTeam(cgManager.Dealer, REGION_NAME_HAND);
						// Cards are first sent back to the deck, so the instant deal starts from a
						// full pack and the table has no cards left over from the last trick.
						cgManager.InstantDeal(START_REGION, 13, new int[] { 1 }, destRegions.ToArray());

						CGManager.GetRegion( CGManager.Me, REGION_NAME_HAND ).SetSort("suit_rank");
					}
				}

				override protected void HandleOnDealFinished(IRegion fromRegion)
				{
					base.HandleOnDealFinished(fromRegion);

					// Showing and hiding the last trick also ends in a deal, from a discard pile
					// or from the last-trick region; those deals only clear the animation lock and
					// must not reopen the auction.
					if (fromRegion.GetData().Name == REGION_NAME_DISCARD_PILE || fromRegion.GetData().Id == REGION_NAME_LAST_TRICK)
					{
						_isAnimatingLastTrick = false;
						return;
					}
					else
					{
						BidBox.SetActive( true );
						OverlayScreen.SetActive( true );
						_chosenList = new List<IBridgeBid>();
						if (cgManager.IsMaster)
						{
							// Random.Range with int bounds excludes the maximum, so each index is
							// 0 or 1 and any of the four players can open the auction, not the
							// dealer.
							int teamId = UnityEngine.Random.Range(0, 2);
							int playerInTeamId = UnityEngine.Random.Range(0, 2);
							CobraPlayer player = cgManager.TeamList[teamId].MemberList[playerInTeamId].Player; // take a random player instead of the dealer.
							cgManager.ActivatePlayer(player, PLAYER_ACTION_BID, DELAY_BEFORE_AUTO_PICK, true);
						}
					}

					// Non-returning paths sort this client's own hand by suit and rank once the
					// deal has finished.
					CGManager.GetRegion( CGManager.Me, REGION_NAME_HAND ).SetSort("suit_rank");
				}

				override protected void DetermineAIHandling()
				{
					// Master-only recovery after the turn state may have been lost. It checks, in
					// this order: an open auction, a full table, a trick caught halfway into a
					// discard pile, and finally who should be active for the next card.
					int regionCount = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count;
					if (cgManager.IsMaster)
					{
						// Bidding is still open: the AI bid for the active player is restarted,
						// timed by the dealer's avatar clock.
						if ( BidBox.gameObject.activeSelf ) {
							if ( ! _bidHasBeenChosen ) {
								// Start the AI for picking a bid...
								float delay = GetAvatar( cgManager.Dealer ).GetRemainingTime();
								ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_BID, delay);
							}
						}
						else if (regionCount == 4) {
							// Four cards on the table means the trick was never resolved, so it is
							// resolved now.
							HandleCardOnTable(); // repair for if the reply with "EnterRegion" gets late!!!
						}
						else {
							int discardPileCount = cgManager.GetRegion("discard-pile-team-0").GetRegionObjectList().Count;
							int discardPileTeam2Count = cgManager.GetRegion("discard-pile-team-1").GetRegionObjectList().Count;
							// Piles fill four cards at a time, so a total that is not a multiple
							// of 4 means a trick was moved only part of the way. Example: team-0
							// pile 6 and team-1 pile 4 gives 10, and 10 % 4 = 2.
							if ((discardPileCount + discardPileTeam2Count) % 4 != 0) {
								DebugConsole.Log("The master was discarding cards... isDummyPlay?? " + _isDummyPlay);
								// the table cards are not yet processed => process the table
								int dumpLessCount = (discardPileCount % 4);
								// The trick is rebuilt from the pile whose count has a remainder,
								// the team-0 pile first. In the example, 6 % 4 = 2 picks the top
								// two cards of the team-0 pile (indices 5 and 4), and with the two
								// cards still on the table that makes four for DetermineScore.
								string dumpLess = "discard-pile-team-0";
								if (dumpLessCount == 0) {
									dumpLessCount = (discardPileTeam2Count % 4);
									dumpLess = "discard-pile-team-1";
								}

								List<IRegionObject> cardsOnTable = cgManager.GetRegion( REGION_ID_TABLE ).GetRegionObjectList();
								List<IRegionObject> cardsInDumpRegion = cgManager.GetRegion(dumpLess).GetRegionObjectList();
								List<IRegionObject> cards = new List<IRegionObject>();
								for (int i = cardsInDumpRegion.Count - 1; i >= cardsInDumpRegion.Count - dumpLessCount; i--) {
									cards.Add(cardsInDumpRegion[i]);
								}
								cards.AddRange(cardsOnTable);
								DetermineScore(cards);
							}
							else {
								// The active player's card is already on the table outside dummy
								// play, so the turn passes to the next player in team order.
								if (HasThrownCard(cgManager.ActivePlayer) && (_isDummyPlay == false)) {
									CobraPlayer player = cgManager.GetNextPlayerByTeams();
									_isDummyPlay = false;
									cgManager.ActivatePlayer( player, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true );
								}
								else if (_isDummyPlay && HasThrownCard(_dummy) && cgManager.ActivePlayer.Id() == _leader.Id()) {
									StopPlayerCoroutines(_leader);
									CobraPlayer player = cgManager.GetNextPlayerByTeams(_dummy);
									_isDummyPlay = false;
									cgManager.ActivatePlayer( player, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true );
								}
								else if (regionCount == 0) {
									if ( AllPlayersHaveNumberOfCardsInHand( 0 ) ) {
										// All players have 0 cards left... send the round finished message:
										SendRoundFinishedMessage();
									}
									else {
										// Thirteen cards in every hand, no active player, no trick
										// winner yet and a known leader: play has not started, so
										// the player after the leader makes the opening lead.
										if (cgManager.ActivePlayer == null && _lastTrickWinner == null && AllPlayersHaveNumberOfCardsInHand(13) && _leader != null) {
											// the game just started, activate the player after the leader...
											CobraPlayer player = cgManager.GetNextPlayerByTeams(_leader);
											cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
										}
										else {
											// The winner is looked up by id to get the manager's
											// current player object; if there is no winner, the
											// active player leads.
											CobraPlayer lastWinningPlayer = (_lastTrickWinner != null) ? cgManager.GetPlayerById( _lastTrickWinner.Id() ) : null;
											if (lastWinningPlayer == null) {
												lastWinningPlayer = cgManager.ActivePlayer;
											}
											_isDummyPlay = false;
											DebugConsole.Log( "BridgeGame :: DetermineAIHandling : Activate Last trick winner! " + lastWinningPlayer + "<= player refs?? Should he do the trick");
											cgManager.ActivatePlayer( lastWinningPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true );
										}
									}
								}
								else if (_isDummyPlay) {
									// During dummy play the AI turn belongs to the leader and uses
									// the leader action, while the time comes from the active
									// player's avatar.
									float delay = GetAvatar( cgManager.ActivePlayer ).GetRemainingTime();
									ActivateAIHandling(_leader, LEADER_ACTION, delay);
								}
								else {
									float delay = GetAvatar( cgManager.ActivePlayer ).GetRemainingTime();
									ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, delay);
								}
							}
						}
					}
				}

				override protected void ActivateAIHandling(CobraPlayer player, string action, float time)
				{
					// Only the master runs AI and auto-play; other clients ignore the call.
					if( !cgManager.IsMaster )
						return;

					// Make the AI think at least a little bit...
					time = GetPlayerTime(player, time, 13);

					// The first two branches fire when the dummy is to play: instead of the dummy,
					// the leader is asked to play from the dummy's hand by a broadcast. This
					// happens when the leader is human, or in multiplayer when the dummy is human
					// and the leader is AI. The coroutines already running for the dummy are
					// stopped first.
					if (action.Equals(PLAYER_ACTION_THROW_CARD)) {
						if ( _dummyActive && player.Id() == _dummy.Id() && !_leader.IsAI() && !_isDummyPlay ) {
							if ( cgManager.IsMaster) {
								StopPlayerCoroutines( _dummy );
							}
							SendRequestDummyPlayAsLeader();
						}
						else if (_dummyActive && player.Id() == _dummy.Id() && (! _dummy.IsAI()) && _leader.IsAI() && (! _isDummyPlay) && (!SinglePlayer())) {
							if ( cgManager.IsMaster) {
								StopPlayerCoroutines( _dummy );
							}
							SendRequestDummyPlayAsLeader();
						}
						else if (player.IsAI() || QuickPlay()) {
							// Use the search algorithm to search for the "best" card to play...
							int cardCount = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
							// The delay scales with cards left: t = (cardCount-1)/7, and
							// Mathf.Lerp clamps t to 0..1. With 4 cards t is about 0.43; with 8 or
							// more it uses the ALL_CARDS delays; with 1 or 0 the NO_CARDS delays.
							// A random value between min and max is then capped at the turn time.
							float delayMin = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (float)(cardCount-1) / 7);
							float delayMax = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (float)(cardCount-1) / 7);
							StartPlayerCoroutine(player, AutoThrowCard(player, Mathf.Min(UnityEngine.Random.Range(delayMin, delayMax), time)));
						}
					}
					else if (action.Equals(PLAYER_ACTION_BID)) {
						if ( player.IsAI() || QuickPlay()) {
							// The bid coroutine reads the active player when it fires, so player
							// here only owns the coroutine.
							StartPlayerCoroutine(player, AutoChooseBid(time));
						}
					}
					else if (action.Equals(LEADER_ACTION)) {
						if ( _leader.IsAI() || QuickPlay()) {
							// The coroutine runs under the leader's name so that stopping the
							// leader's coroutines cancels it, but the card is chosen from the
							// dummy's hand.
							StartPlayerCoroutine( player, AutoThrowCard( _dummy, time ) );
						}
					} else {
						DebugConsole.Log("BridgeGame :: ActivateAIHandling : Impossible to come here : 1 => " + action + " isDummyPlay?? " + _isDummyPlay);
					}
				}

				override protected void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
				{
					base.HandleOnPlayerActivatedWithAction(player, action, time);

					if (action.Equals(PLAYER_ACTION_THROW_CARD))
					{
						if (player.IsMe())
						{
							// A card turn only changes this client's UI when this client is the
							// player.
							OnPlayerMustThrowCard(player);
						}
					}
					else if (action.Equals(PLAYER_ACTION_BID)) {
						if (player.IsMe()) {
							// Both branches do the same: move the bid box and waiting text for
							// whose turn it is, and set the double and redouble buttons.
							HandleOverlayScreen(player);

							HandleDoubledOrRedoubleActive(player);
						} else {
							HandleOverlayScreen(player);

							HandleDoubledOrRedoubleActive(player);
						}
					}
					else if (action.Equals(LEADER_ACTION)) {
						// When this client is the leader but not the dummy, its own hand is locked
						// and the dummy's hand is opened so a dummy card can be dragged to the
						// table.
						if (player.IsMe() && (!_dummy.IsMe())) {
							cgManager.GetRegion(_dummy, REGION_NAME_HAND).GetData().CanTakeCards = true;
							cgManager.GetRegion(_leader, REGION_NAME_HAND).GetData().CanTakeCards = false;
							EnableUI(true, true);
						}
					}
					else {
						DebugConsole.Log("BridgeGame : HandleOnPlayerActivatedWithAction else :  " + action + " isDummyPlay?? " + _isDummyPlay);
					}
				}

				override protected void GotActivated(CobraPlayer player, string action, float time) {
					DebugConsole.Log("BridgeGame :: GotActivated player :  " + player.Id() + " action " + action + " isDummyPlay?? " + _isDummyPlay);
					// While bidding, the table is kept closed to drops so no card can be played
					// during the auction.
					if (action.Equals(PLAYER_ACTION_BID)) {
						HandleOverlayScreen( player );
						HandleDoubledOrRedoubleActive(player);
						cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
					}
					else {
						base.GotActivated(player, action, time);
					}
				}

				override protected void GotDeactivated() {
					base.GotDeactivated ();
					cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
				}

				override protected void HandleOnPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer) 
				{
					// When the leader or dummy leaves, all clients are told to point their
					// reference at the replacing player.
					if ((_dummy != null) && (_leader != null)) {
						if (oldPlayer.Id() == _dummy.Id()) {
							this.SendRequestDummyReplaced(newPlayer);
						}
						if (oldPlayer.Id() == _leader.Id()) {
							this.SendRequestLeaderReplaced(newPlayer);
						}
					}
					//Handle the switch of an avatar within compassobject during bid
					if (!_bidHasBeenChosen && BidBox.activeSelf) {
						this.SendRequestCompassObjectChangeOwner(oldPlayer, newPlayer);
					}

					base.HandleOnPlayerReplaced(services, room, newPlayer, oldPlayer);
				}

				override protected void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
				{
					base.HandleOnRoomMessage(services, room, sender, data);

					// Each command maps to one handler. Any exception is logged and not rethrown,
					// so the rest of that message is dropped.
					try {
						if (data.ContainsKey(COMMAND))
						{
							string command = data.GetString(COMMAND);
							if (command == "SendRequestBid"){
								// A bid can arrive before this client's deal animation ends, so
								// the deal is completed first.
								CompleteDealIfNeeded();
								BridgeBid bridgeBid = new BridgeBid(data.GetObject("bid"), services);
								CobraPlayer pl = GetPlayerRefFromCobraObject(data.GetObject("bid"), "player");
								// The received value is mapped back to this client's own bid box
								// button with the same ButtonValue, so that button can be hidden
								// and tracked.
								this.HandleBid(GetBidItemFromButtonValue(bridgeBid.ButtonValue), pl);
							}
							else if (command == "SendRequestPass"){
								BridgePass bridgePass = new BridgePass(data.GetObject("pass"), services);
								this.HandlePass(bridgePass, bridgePass.Player);
							}
							else if (command == "SendRequestDoubled") {
								CobraPlayer pl = GetPlayerRefFromCobraObject(data, "player");
								this.HandleDoubled(pl);
							}
							else if (command == "SendRequestRedoubled") {
								CobraPlayer pl = GetPlayerRefFromCobraObject(data, "player");
								this.HandleRedoubled(pl);
							}
							else if (command == "SendRequestEndBid") {
								// The end-of-bid message carries the final bid owner, leader and
								// dummy, so every client takes the sender's view over its own.
								if (cgManager.IsMaster) {
									cgManager.DeactivateAllPlayers();
								}
								if (data.ContainsKey("bid") && _chosenBid != null) {
									_chosenBid.Player = GetPlayerRefFromCobraObject( data.GetObject("bid"), "player" );
								}
								if (data.ContainsKey("leader")) {
									_leader = GetPlayerRefFromCobraObject (data, "leader");
								}
								if (data.ContainsKey("dummy")) {
									_dummy = GetPlayerRefFromCobraObject (data, "dummy");
								}
								this.EndBidRound();
							}
							else if ( command == "SendRequestStartRound" ) {
								// The dummy's region is set in the table layout before the first
								// card is played; the player in the message is the leader and the
								// lead goes to the next player.
								this.AddDummyRegionToLayout();
								CobraPlayer pl = cgManager.GetNextPlayerByTeams( GetPlayerRefFromCobraObject( data, "player" ) );
								this.HandleStartRound( pl );
							}
							else if ( command == "SendRequestDummyPlayAsLeader") {
								HandleDummyCardsAsLeader();
							}
							else if ( command == "SendRequestDummyPlayFinished" ) {
								HandleDummyPlayFinished();
							}
							else if ( command == "HideLastTrick" ) {
								HideLastTrickBecauseOfTableFull();
							}
							else if ( command == "SendRequestDummyView" ) {
								CreateDummyView();
							}
							else if ( command == "SendRequestScoreBoard" ) {
								Team team = cgManager.GetTeamById( data.GetInt("team") );
								this.SetScoreBoardText( team );
							}
							else if ( command == "SendRequestCompassObjectChangeOwner") {
								DebugConsole.Log("BridgeGame :: SendRequestCompassObjectChangeOwner :: oldp? " + data.ContainsKey("oldp") + " newp? " + data.ContainsKey("newp"));
								// The old seat is sent as an id only, because that player may
								// already have left the room.
								int oldId = data.GetInt( "oldpId" );
								CobraPlayer newP = GetPlayerRefFromCobraObject( data, "newp" );
								this.HandleCompassObjectNewOwner( oldId, newP);
							}
							else if ( command == "SendRequestDummyReplaced") {
								CobraPlayer player = GetPlayerRefFromCobraObject( data, "player");
								this.HandleDummyReplaced(player);
							}
							else if (command == "SendRequestLeaderReplaced") {
								CobraPlayer newPlayer = GetPlayerRefFromCobraObject( data, "player");
								this.HandleLeaderReplaced(newPlayer);
							}
							else if (command == "SendRequestLastTrickWinner") {
								CobraPlayer winner = GetPlayerRefFromCobraObject( data, "player" );
								this.HandleLastTrickWinnerChanged( winner );
							}
						}
					}
					catch (Exception e) {
						DebugConsole.LogException (e);
					}
				}

				override public List<IRegionObject> GetPossibleCardsToPlay( CobraPlayer player, IRegion region )
				{
					// The result is a new list with the same cards, so changes by the caller do
					// not touch the list BridgeUtil returned.
					List<IRegionObject> originalSet = BridgeUtil.GetPossibleCardsToPlay( CCGManager, _chosenBid.Suit, player, region.GetRegionObjectList() );
					List<IRegionObject> result = new List<IRegionObject>( originalSet.Count );
					foreach (IRegionObject ro in originalSet) {
						result.Add ( ro );
					}
					return result;
				}

				override protected bool HandleOnRequestCardMoveToRegion( CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot )
				{
					// A card can move only when its player is active and the target is the table;
					// all other drags are refused.
					if ((player == cgManager.ActivePlayer) && (region.GetData().Id == REGION_ID_TABLE))
					{
						return true;
					}
					return false;
				}

				override protected void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
				{
					base.HandleOnCardEnterRegion(region, card);

					string name = region.GetData().Name;
					string id = region.GetData().Id;

					// A table card reaching a discard pile records that pile for the last-trick
					// view. At a count that is a multiple of 4 a whole trick has landed, and
					// viewing is allowed only while the active player still holds cards.
					if ((name == REGION_NAME_DISCARD_PILE) && (card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE))
					{
						_lastDiscardPileRegionId = id;
						if (((region.GetRegionObjectList().Count % 4) == 0) && cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count != 0)
						{
							_canViewLastTrick = true;
						}

						if ((region.GetRegionObjectList().Count % 4) == 0)
						{
							LastTrickButton.SetActive(true);
						}
					}

					if (name == REGION_NAME_HAND)
					{
						if (cgManager.ActivePlayer != null) {
							// A card coming into a hand while it is this client's turn after the
							// deal makes the UI reflect the new hand.
							if (cgManager.ActivePlayer.IsMe() && dealIsFinished) {
								EnableUI(true, false);
							}
						}
						// Ownership follows the hand, so a card moved into the dummy's or a
						// swapped hand counts as that hand's player's card.
						card.SetOwner(region.GetPlayer());
					}
					else if (id == REGION_ID_TABLE)
					{
						EnableCard(card);
						// The AI container is told about every played card so its later choices
						// can take it into account.
						aiContainer.CardThrownByPlayer(card, card.GetOwner(), region);
						if ((cgManager.ActivePlayer.IsMe()) || (_isDummyPlay))
						{
							EnableUI(false, false);
						}
						DisableAllAvatars();
						// The fourth card completes the trick; the last-trick view is closed after
						// a delay and stays locked until the trick reaches a pile.
						if (region.GetRegionObjectList().Count == 4) {
							_canViewLastTrick = false; //prevent viewing last trick while showing this trick
							HideLastTrickBecauseOfTableFull();
						}

						if (cgManager.IsMaster)
						{
							DebugConsole.Log( "BridgeGame :: HandleOnCardEnterRegion : " + region + " activePlayer " + cgManager.ActivePlayer);
							// The active player's pending auto-play is stopped so a card is not
							// played a second time before the next activation.
							StopPlayerCoroutines( cgManager.ActivePlayer );
							HandleCardOnTable();
						}
					}
				}

				private IEnumerator AutoThrowCard( CobraPlayer player, float delay )
				{
					// The card is chosen after the wait, from the table as it then stands; in
					// dummy play with a player other than the dummy, the card comes from the
					// dummy's hand.
					yield return new WaitForSeconds(delay);
					IRegionObject card = null;
					IRegion reg = CGManager.GetRegion(REGION_ID_TABLE);

					if (_isDummyPlay && player.Id() != _dummy.Id()) {
						card = aiContainer.GetCardToPlay( _dummy, reg);
					} else {
						card = aiContainer.GetCardToPlay( player, reg );
					}
					PlayCardToRegion( card, reg, null );
				}

				private void HandleCardEnterTable() {
					// Nothing to do, if we are no master.
					if (!(cgManager.IsMaster)) return;

					// Let's see if all players already put their cards in the table...
					List<IRegionObject> table = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

					if (table.Count == 4) {
						_isDummyPlay = false;
						HandleCardOnTable ();
						int playerHandCount = 0;
						foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
							playerHandCount += cgManager.GetRegion( player, REGION_NAME_HAND ).GetRegionObjectList().Count;
						}

						if (playerHandCount > 0) {
							_isDummyPlay = false;
							if (cgManager.IsMaster) {
								DebugConsole.Log( "BridgeGame :: HandleCardEnterTable : count == 4 && cardsleft > 0" );
							}
						}
						else if (playerHandCount == 0) {
							SendRoundFinishedMessage();
						}
					} else {
						_isDummyPlay = false;
						// Activate the next player for throwing a card...
						CobraPlayer player = cgManager.GetNextPlayerByTeams();
						cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
					}
				}

				private IEnumerator Discard( List<IRegionObject> cardList, string toRegion ) {
					yield return new WaitForSeconds( 2.0f );

					cgManager.CancelTouchOnHoldingCards();
					cgManager.StopAllMovement();

					IRegion reg = CGManager.GetRegion( toRegion );
					for (int i = 0; i < cardList.Count; i++) {
						cgManager.MoveCardToRegion( cardList[i], reg );
					}
					yield return null;
				}

				private void HandleDummyCardsAsLeader() {
					// Runs on every client so all agree it is dummy play; only the master
					// activates the leader with the leader action.
					_isDummyPlay = true;
					if (cgManager.IsMaster) {
						cgManager.ActivatePlayer(_leader, LEADER_ACTION, DELAY_BEFORE_AUTO_PICK, true);
					}
				}

				private void SendRequestIBridgeBid( IBridgeBid bid ) {
					if (bid.GetType().Equals ( typeof(BridgeBid) )) {
						this.SendRequestBid( (BridgeBid)bid );
					} else {
						this.SendRequestPass( (BridgePass)bid );
					}
				}

				/// <summary>
				/// The broadcast makes every client, the sender included, update _dummy through
				/// HandleDummyReplaced.
				/// </summary>
				private void SendRequestDummyReplaced( CobraPlayer newPlayer ) {
					CobraObject msgC = new CobraObject ();
					msgC.Put ( COMMAND, "SendRequestDummyReplaced" );
					msgC.Put ( "player", newPlayer.ToCobraObject() );
					cgManager.SendRoomMessage( msgC, true );
				}

				private void SendRequestLeaderReplaced( CobraPlayer newPlayer ) {
					CobraObject msgC = new CobraObject ();
					msgC.Put ( COMMAND, "SendRequestLeaderReplaced" );
					msgC.Put ( "player", newPlayer.ToCobraObject() );
					cgManager.SendRoomMessage( msgC, true );
				}

				/*
				 * This Function will send a message to all players for the purpose of changing a compassobject with a new player.
				 */
				private void SendRequestCompassObjectChangeOwner( CobraPlayer oldP, CobraPlayer newP ) {
					CobraObject msgC = new CobraObject();
					msgC.Put(COMMAND, "SendRequestCompassObjectChangeOwner");
					msgC.Put("oldpId", oldP.Id() );
					msgC.Put("newp", newP.ToCobraObject() );
					foreach (CobraPlayer p in cgManager.Room.Players) {
						DebugConsole.Log ( "BridgeGame :: SendRequestCompassObjectChangeOwner :: players : " + p.Id() );
					}
					cgManager.SendRoomMessage( msgC, true );
				}

				/// <summary>
				/// Carries the whole bid object; receivers read its ButtonValue and its player.
				/// </summary>
				private void SendRequestBid( BridgeBid bid ) {
					CobraObject msgC = new CobraObject();
					msgC.Put(COMMAND, "SendRequestBid");
					msgC.Put("bid", bid.ToCobraObject());
					cgManager.SendRoomMessage(msgC, true);
				}

				private void SendRequestPass( BridgePass pass ) {
					CobraObject msgC = new CobraObject ();
					msgC.Put ( COMMAND, "SendRequestPass" );
					msgC.Put( "pass", pass.ToCobraObject() );
					cgManager.SendRoomMessage( msgC, true );
				}

				private void SendRequestDummyView() {
					CobraObject msgC = new CobraObject();
					msgC.Put(COMMAND, "SendRequestDummyView");
					cgManager.SendRoomMessage(msgC, true);
				}

				private void SendRequestDouble( CobraPlayer player ) {
					CobraObject msgC = new CobraObject();
					msgC.Put( COMMAND, "SendRequestDoubled" );
					msgC.Put( "player", player.ToCobraObject() );
					cgManager.SendRoomMessage(msgC, true);
				}

				private void SendRequestRedouble(CobraPlayer player) {
					CobraObject msgC = new CobraObject();
					msgC.Put( COMMAND, "SendRequestRedoubled" );
					msgC.Put( "player", player.ToCobraObject() );
					cgManager.SendRoomMessage(msgC, true);
				}

				private void SendRequestEndBid() {
					// The leader is derived from the bid history and the final contract; the dummy
					// is the leader's first team mate from the manager.
					_leader = BridgeBidUtil.DetermineLeader (_chosenList, _chosenBid, CCGManager);
					_dummy = cgManager.GetTeamMatesByPlayer (_leader).FirstOrDefault().Player;

					CobraObject msgC = new CobraObject();
					msgC.Put( COMMAND, "SendRequestEndBid" );
					if (_chosenBid != null) {
						msgC.Put ("bid", _chosenBid.ToCobraObject ());
					}
					if (_leader != null) {
						msgC.Put ("leader", _leader.ToCobraObject ());
					}
					if (_dummy != null) {
						msgC.Put ("dummy", _dummy.ToCobraObject ());
					}
					cgManager.SendRoomMessage(msgC, true);
				}

				/// <summary>
				/// The player sent is the leader; the receiver activates the next player in team
				/// order.
				/// </summary>
				private void SendRequestStartRound( CobraPlayer leader ) {
					// Send a message so that the master will ACTIVATE the next player to throw a card
					CobraObject msgC = new CobraObject();
					msgC.Put( COMMAND, "SendRequestStartRound" );
					msgC.Put( "player", leader.ToCobraObject() );
					cgManager.SendRoomMessage(msgC, true);
				}

				private void SendRequestLastTrickWinner( CobraPlayer player ) {
					DebugConsole.Log( "BridgeGame :: SendRequestLastTrickWinner : " + player); 
					CobraObject msgC = new CobraObject ();
					msgC.Put ( COMMAND, "SendRequestLastTrickWinner" );
					msgC.Put ( "player", player.ToCobraObject() );
					cgManager.SendRoomMessage( msgC, true );
				}

				private void SendRequestScoreBoard ( Team winningTeam ) {
					CobraObject msgC = new CobraObject();
					msgC.Put( COMMAND, "SendRequestScoreBoard" );
					msgC.Put( "team", winningTeam.Id );
					cgManager.SendRoomMessage(msgC, true);
				}

				private void SendRequestDummyPlayFinished() {
					CobraObject msgC = new CobraObject();
					msgC.Put( COMMAND, "SendRequestDummyPlayFinished" );
					cgManager.SendRoomMessage(msgC, true);
				}

				private void SendRequestDummyPlayAsLeader() {
					CobraObject msgC = new CobraObject();
					msgC.Put( COMMAND, "SendRequestDummyPlayAsLeader");
					cgManager.SendRoomMessage(msgC, true);
				}

				private void HandleDummyReplaced( CobraPlayer player ) {
					// The id is looked up in the manager so _dummy points to its own player
					// object, not to the one built from the message.
					_dummy = cgManager.GetPlayerById ( player.Id() );
				}

				private void HandleLeaderReplaced( CobraPlayer player ) {
					// The AI container also needs the new leader, because it plans the dummy's
					// play around the leader.
					_leader = player;
					aiContainer.SetLeader( _leader );
				}

				private void HandleLastTrickWinnerChanged( CobraPlayer player ) {
					_lastTrickWinner = player;
				}

				private void HandleCompassObjectNewOwner( int oldPId, CobraPlayer newP ) {
					CompassPlayField.ReplacePlayer( oldPId, newP);
				}

				/// <summary>
				/// Only the master activates; DEFAULT_ACTION_TIME is used here, not the shorter
				/// auto-pick delay.
				/// </summary>
				private void HandleStartRound( CobraPlayer next ) {
					// Now, activate the next player (the one on the left from the winner of the bid...)
					if (cgManager.IsMaster) {
						cgManager.ActivatePlayer( next, PLAYER_ACTION_THROW_CARD, BaseGame.DEFAULT_ACTION_TIME, true );
					}
				}

				private void HandleTeamMemberSwitched( int idOld, CobraPlayer newP ) {
					DebugConsole.Log("BridgeGame :: HandleTeamMemberSwitched : noldId : " + idOld + " new : " + newP);

					foreach (Team t in cgManager.TeamList) {
						foreach (TeamMember m in t.MemberList) {
							DebugConsole.Log("BridgeGame :: HandleTeamMemberSwitched : team : " + t.Id + " member : " + m.PlayerId);
							if (m.Player.Id() == idOld) {
								m.Player = newP;
							}
						}
					}
				}

				private void HandleBid( BridgeBid bid, CobraPlayer player ) {
					// Auction messages that arrive after the contract is fixed are dropped here.
					if (_bidHasBeenChosen == false) {
						ChooseBid(bid, player);
					}
				}

				private void HandlePass( BridgePass pass, CobraPlayer player ) {
					if (_bidHasBeenChosen == false) {
						ChoosePass(player, pass);
					}
				}

				private void HandleDoubled( CobraPlayer player ) {
					if (_bidHasBeenChosen == false) {
						ChooseDouble(DoubleObject, player );
					}
				}

				private void HandleRedoubled( CobraPlayer player ) {
					if (_bidHasBeenChosen == false) {
						ChooseRedoubler(RedoubledObject, player );
					}
				}

				private void HandleDummyPlayFinished()
				{
					// The dummy's hand is closed again and the active player's own hand is opened
					// for later turns.
					cgManager.GetRegion(_dummy, REGION_NAME_HAND).GetData().CanDropCards = false;
					cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetData().CanTakeCards = true;
					// Determine next player...
					_isDummyPlay = false;
					// Both coroutine sets are stopped, since an AI card could be pending under
					// either the leader or the dummy; the turn passes to the player after the
					// dummy.
					if (cgManager.IsMaster) {
						StopPlayerCoroutines( cgManager.ActivePlayer );
						StopPlayerCoroutines( _dummy );
						CobraPlayer player = cgManager.GetNextPlayerByTeams( _dummy );
						cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
					}
				}

				/// <summary>
				/// Scoring is zero-sum between the teams. The team holding the leader is the
				/// declaring side: its points come from its own trick count and the contract, and
				/// the other team gets the negative. Example: if the declarer scores 420, the
				/// defenders get -420. IMPs work the same way and also use the HCP count stored in
				/// EndBidRound.
				/// </summary>
				override protected void CalculateScores() {
					Team team1 = cgManager.GetTeamById ( 0 );
					Team team2 = cgManager.GetTeamById ( 1 );

					int indexTeam1 = 0;
					int indexTeam2 = 0;

					int nsIMP = 0;
					int ewIMP = 0;

					int hcp = (int)GameManager.Singleton.GameData["hcp"];

					if( isBidWinningTeam( team1 ) ) {
						indexTeam1 = BridgeScoreUtil.CalculatePoints( CCGManager, VulnerableStatus, NorthSouthTricks, _chosenBid, team1 );
						indexTeam2 = - indexTeam1;

						nsIMP = BridgeScoreUtil.CalculateIMP( CCGManager, indexTeam1, hcp, VulnerableStatus, team1 );
						ewIMP = -nsIMP;

						// The declaring team, the points, the contract key and its arguments are
						// stored in GameData for the score screen.
						GameManager.Singleton.GameData["bidwinningteam"] = team1;
					}
					else {
						indexTeam2 = BridgeScoreUtil.CalculatePoints( CCGManager, VulnerableStatus, EastWestTricks, _chosenBid, team2 );
						indexTeam1 = - indexTeam2;

						ewIMP = BridgeScoreUtil.CalculateIMP( CCGManager, indexTeam2, hcp, VulnerableStatus, team2 );
						nsIMP = - ewIMP;

						GameManager.Singleton.GameData["bidwinningteam"] = team2;
					}

					GameManager.Singleton.GameData["teampoints"+team1.Id] = indexTeam1;
					GameManager.Singleton.GameData["teampoints"+team2.Id] = indexTeam2;
					GameManager.Singleton.GameData["bidkey"] = _chosenBid.ButtonTextKey;
					GameManager.Singleton.GameData["bidargs"] = _chosenBid.ButtonArgs;

					// Every member of a team gets the same IMP total, so the score screen can read
					// it from one member.
					team1.MemberList.ForEach( tm => GameManager.Singleton.PointManager.AddPoints( tm.Player, nsIMP ) );
					team2.MemberList.ForEach( tm => GameManager.Singleton.PointManager.AddPoints( tm.Player, ewIMP ) );
				}

				override protected void CalculatePlayerWinnings()
				{
					// This client wins the game only when its own points for the round are
					// positive; a result of zero or less gains nothing.
					if (GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.Me) > 0)
					{
						GameManager.Singleton.GainCurrentGame();
					}
				}

				override protected void PrepareGameData()
				{
					base.PrepareGameData ();
					// The dealer moves to the next player in team order for the next deal;
					// StartGame reads these three values back.
					GameManager.Singleton.GameData["dealer"] = cgManager.GetNextPlayerByTeams( cgManager.Dealer ); //the dealer changes for each round
					GameManager.Singleton.GameData["teamList"] = cgManager.TeamList;
					GameManager.Singleton.GameData["vulnerability"] = getVulnerabilityStatusForNextRound();
				}

				private int getVulnerabilityStatusForNextRound()
				{
					// The status cycles 0, 1, 2, 3, 0. The pre-increment also writes the field:
					// from 2 it becomes 3 and returns 3.
					if (3 == VulnerableStatus)
					{
						return 0;
					}
					else
					{
						return ++VulnerableStatus;
					}
				}

				private bool AllPlayersHaveNumberOfCardsInHand(int numberOfCards) {
					// add up all the cards remaining for all players
					int n = 0;
					// The total over every room player is compared with four times the value; with
					// 13 that is 52 and with 0 it means every hand is empty.
					foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
						n += cgManager.GetRegion( player, REGION_NAME_HAND).GetRegionObjectList().Count;
					}
					return n == (4*numberOfCards);
				}

				/**
				 * the user can toggle the viewing of the last trick, with button BridgeGame.ToggleViewLastTrick
				 */
				public void ToggleViewLastTrick()
				{
					// Viewing is ignored while a view animation is running, before any trick has
					// reached a pile, or while the table holds a full trick.
					if ( _canViewLastTrick && !_isAnimatingLastTrick && (_lastDiscardPileRegionId != null))
					{
						if (!_isShowingLastTrick )
						{
							ShowLastTrick();
						}
						else
						{
							HideLastTrick();
						}
					}
				}

				private void ShowLastTrick()
				{
					if ( !_isShowingLastTrick ) {
						// Other players see a chat message saying this player opened the last
						// trick.
						MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.bridge.quickchat.openlasttrick");
						LastTrickScreen.SetActive(true);
						_isAnimatingLastTrick = true;
						_isShowingLastTrick = true;
						_lastTrickRegionId = _lastDiscardPileRegionId;
						// The four cards are dealt from the pile into the last-trick region; the
						// finished deal clears _isAnimatingLastTrick through HandleOnDealFinished.
						cgManager.Deal( _lastTrickRegionId, 4, new int[] { 1 }, new string[] { REGION_NAME_LAST_TRICK }, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
						// Automatically hide this panel after a while...
						Invoke ("AutoHideLastTrick", BaseGame.DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);
						AnalyticsUtil.TrackEvent( "Game", GameManager.Singleton.CurrentGame.GameScene, "Show last trick" );
					}
				}

				private void AutoHideLastTrick()
				{
					// Called by name through Invoke from ShowLastTrick.
					HideLastTrick();
				}

				private void HideLastTrick()
				{
					if (_isShowingLastTrick)
					{
						LastTrickScreen.SetActive(false);
						// The animation lock is set again, since the four cards are dealt back to
						// the pile they came from.
						_isAnimatingLastTrick = true;
						_isShowingLastTrick = false;
						cgManager.Deal( REGION_NAME_LAST_TRICK, 4, new int[] { 1 }, new string[] { _lastTrickRegionId }, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
					}
					// Cancelled even when nothing is shown, so a pending auto-hide cannot fire
					// later.
					CancelInvoke ("AutoHideLastTrick");
				}

				private void HideLastTrickBecauseOfTableFull() {
					// Called when the fourth card reaches the table; the wait lets the last-trick
					// view stay open before it is closed by name through Invoke.
					Invoke ("HideLastTrickBecauseOfTableFull_part2", BaseGame.DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
				}

				private void HideLastTrickBecauseOfTableFull_part2() {
					HideLastTrick ();
				}

				private void AdjustPossibleCardsToPlay( bool leaderPlay ) {
					Debug.Log( "BridgeGame :: AdjustPossibleCardsToPlay : isDummyPlay : " + _isDummyPlay + "\nCan take cards " + cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetData().CanTakeCards );
					List<IRegionObject> cardsInFocusNow = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

					List<IRegionObject> playerHand = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();
					// In the normal case the active hand can take cards and the dummy's cards are
					// disabled. When this client is the active leader playing the dummy, its own
					// hand is disabled and the dummy's hand is worked on instead.
					if (false == ( leaderPlay && cgManager.ActivePlayer.IsMe() )) {
						cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetData().CanTakeCards = true;
						DisableCardRegion( cgManager.GetRegion( _dummy, REGION_NAME_HAND).GetRegionObjectList() );
					}
					else {
						DisableCardRegion( playerHand );
						playerHand = cgManager.GetRegion( _dummy, REGION_NAME_HAND ).GetRegionObjectList();
					}
					// Every card in the chosen hand is disabled first, then the cards returned by
					// BridgeUtil for that player and the current table are enabled, so only those
					// can be picked.
					DisableCardRegion( playerHand );
					int mycardenable = 0;
					List<IRegionObject> possible = BridgeUtil.GetPossibleCardsToPlay( CCGManager, _chosenBid.Suit, cgManager.ActivePlayer, cardsInFocusNow );
					if ( leaderPlay && cgManager.ActivePlayer.IsMe() ) {
						possible = BridgeUtil.GetPossibleCardsToPlay( CCGManager, _chosenBid.Suit, _dummy, cardsInFocusNow );
					}
					foreach ( IRegionObject ro in possible) {
						mycardenable++;
						EnableCard( ro );
					}
				}

				private void DisableCardRegion( List<IRegionObject> hand ) {
					int ccd = 0;
					foreach (IRegionObject ro in hand) {
						ccd++;
						DisableCard(ro);
					}
				}

				private void HandleCardOnTable() {
					// This runs after each card reaches the table. A full table resolves the
					// trick; otherwise the dummy is revealed after the first card, dummy play is
					// closed, or the master moves the turn on.
					List<IRegionObject> cardList = cgManager.GetRegion( REGION_ID_TABLE ).GetRegionObjectList();
					if (cardList.Count == 4) {
						DebugConsole.Log( "BridgeGame :: HandleCardOnTable : in CardList" );
						// All manager coroutines are stopped before scoring, so no pending move
						// changes the table while the trick is resolved.
						cgManager.StopAllCoroutines();
						DetermineScore( cardList);
					} else {
						// The first card on the table is the opening lead, and the dummy's hand is
						// shown to everyone only after it.
						if (cardList.Count == 1 && !_dummyActive) {
							SendRequestDummyView();
						}
						if (_isDummyPlay) {
							DebugConsole.Log( "BridgeGame :: HandleCardOnTable :  isDummyPlay : " + _isDummyPlay + " == true" );
							EnableUI(false, false);
							SendRequestDummyPlayFinished();
						} else if (cgManager.IsMaster) {
							CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams();
							cgManager.ActivatePlayer( nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true );
						}
					}
				}

				private void DetermineScore( List<IRegionObject> cardList) {
					// The winning card is chosen using the contract suit, and its owner is
					// broadcast as the trick winner.
					IRegionObject winner = BridgeUtil.CalculateWinningCard( cardList, _chosenBid.Suit );
					CobraPlayer cp = winner.GetOwner ();
					SendRequestLastTrickWinner( cp );

					Team team = cgManager.GetTeamByPlayer( cp );
					_isDummyPlay = false;
					IRegion discardToRegion = cgManager.GetRegion( team, REGION_NAME_DISCARD_PILE);
					// The cards go to the winning team's discard pile; the coroutine runs under
					// the winner, and the winner leads next.
					StartPlayerCoroutine(cp, DiscardCardsAndActivatePlayer( cardList, discardToRegion, cp, team ) );
				}

				private IEnumerator DiscardCardsAndActivatePlayer( List<IRegionObject> cardList, IRegion toRegion, CobraPlayer player, Team winningTeam ) {
					// The wait covers both the normal discard delay and the delayed hide of the
					// last-trick view, so the view is closed before the cards move.
					yield return new WaitForSeconds(
						BaseGame.DELAY_BEFORE_DISCARDING + BaseGame.DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL
					);

					cgManager.CancelTouchOnHoldingCards();
					cgManager.StopAllMovement();

					foreach ( IRegionObject ro in cardList ) {
						ro.Disable (); // prevent double taps from starting another round
					}

					// First collect all cards on table and then activate next player
					for (int i = cardList.Count - 1; i >= 0; i--) {
						// Cards move one at a time with a short gap, starting with the last card
						// played.
						yield return new WaitForSeconds( BaseGame.DELAY_BETWEEN_EACH_CARD_DISCARD );
						cgManager.MoveCardToRegion( cardList[i], toRegion );
					}
					// Each client adds one trick to the winning team's counter when this broadcast
					// arrives.
					SendRequestScoreBoard( winningTeam );
					if (cgManager.IsMaster) {
						// An empty hand for the active player after the trick means all 13 tricks
						// are done and the round ends.
						if (cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0) {
							SendRoundFinishedMessage();
						} else {
							DebugConsole.Log( "BridgeGame :: ActivatePlayer: DiscardCardsAndActivatePlayer : " + player + " is this the right one????");
							cgManager.ActivatePlayer( player, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true ); // the trick winner becomes the next active player
						}

						HandleOnCardHandlingSound(CardHandlingSoundType.DISCARD_CARDS, 4);
					}
				}

				private void OnTeamRegistered(List<Team> teamList)
				{
					// Assign players based upon the teams...
					AssignPlayersToRegions();

					// Assign the avatar to the player on the hand...
					AssignPlayersToAvatars();

					// Assign the AI container to the AI-players...
					AssignAIToPlayers();

					// Runs when StartGame registers the teams; the order is regions, then avatars,
					// then AI, so avatars exist before AI is assigned.
					if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
					{
						Team t1 = cgManager.TeamList[0];
						if (cgManager.AreTeamMates(cgManager.Me, t1.MemberList[0].Player))
						{
							t1 = cgManager.TeamList[1];
						}
					}
				}

				public void OnClick(tk2dUIItem item)
				{
					// Clicks on bid buttons do nothing unless it is this client's turn to bid.
					if (cgManager.ActivePlayer.IsMe())
					{
						PickBid(item.GetComponent<IBridgeBid>(), cgManager.ActivePlayer, false);
					}
				}

				public void AiPickBid( IBridgeBid bid, CobraPlayer player ) {
					this.PickBid (bid, player, autoPick : true);
				}

				// This function acts according to the chosen bid:
				public void PickBid( IBridgeBid bid, CobraPlayer player, bool autoPick ) {
					// The bid is tagged with its player, a chat message is posted, and the
					// matching room message is sent. The effect is applied when the message comes
					// back through HandleOnRoomMessage, not here.
					bid.Player = player;
					if (bid.GetType().Equals ( typeof(BridgePass) )) {
						MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.bridge.message.pass");
						this.SendRequestPass ( (BridgePass)bid );
					} else if (bid.GetType().Equals ( typeof(BridgeDouble) )) {
						MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.bridge.message.double");
						if ( cgManager.AreTeamMates( _chosenBid.Player, player ) ) {
						}
						this.SendRequestDouble( player );
					} else if (bid.GetType().Equals( typeof(BridgeRedoubled) ) ) {
						MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.bridge.message.redouble");
						if (!_chosenBid.IsDoubled && cgManager.AreTeamMates( _chosenBid.Player, player )) {
						}
						this.SendRequestRedouble( player );
					} else {
						MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.bridge.message.bid", ((BridgeBid)bid).ButtonArgs);
						this.SendRequestBid( (BridgeBid)bid );
					}
				}

				// This function is used internally:
				private void ChooseBid(IBridgeBid bid, CobraPlayer player)
				{
					// The bid is always recorded in the history, but it replaces _chosenBid only
					// with a strictly higher ButtonValue. Example: with 5 chosen, a bid of 8
					// becomes the contract and every button up to 8 is hidden.
					bid.Player = player;

					if (_chosenList == null)
					{
						_chosenList = new List<IBridgeBid>();
					}
					_chosenList.Add(bid);

					if (_chosenBid != null)
					{
						if (((BridgeBid)(bid)).ButtonValue > _chosenBid.ButtonValue)
						{
							_chosenBid = ((BridgeBid)(bid));
						}
					}
					else
					{
						_chosenBid = ((BridgeBid)(bid));
					}

					int disabledCount = DisableInvalidBids( (BridgeBid)bid );
					// More than five hidden buttons is passed to the compass display as the stop
					// signal.
					CompassPlayField.PlaceBidSelectionToSelectionBoxForPlayer(player, _chosenBid, BidBox, CheckForStopBid( disabledCount ) );

					// The auction ends when BridgeBidUtil finds the history complete; otherwise
					// the master moves the bid to the next player in team order.
					if (BridgeBidUtil.CheckEndBidRound(_chosenList)) {
						StopPlayerCoroutines( player );
						SendRequestEndBid();
					}
					else {
						StopPlayerCoroutines( player );
						if ( cgManager.IsMaster ) { 
							CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams(player);
							cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_BID, DEFAULT_ACTION_TIME, true);
						}
					}
				}

				private bool CheckForStopBid( int disabledCount ) {
					// True only for six or more hidden bid buttons.
					if (disabledCount > 5) {
						return true;
					}
					return false;
				}

				private BridgeBid GetBidItemFromButtonValue( int buttonValue ) {
					// Searches the bid box children for a real bid with that value; if none is
					// found the result is null, which HandleBid passes on to ChooseBid.
					BridgeBid b = null;
					foreach (IBridgeBid i in BidBox.GetComponentsInChildren<IBridgeBid>()) {
						if (i.GetType().Equals( typeof( BridgeBid ) ) && ( (BridgeBid)i).ButtonValue == buttonValue) {
							b = ( (BridgeBid)i);
						}
					}

					return b;
				}

				// This function disables all bids that are lower than or equal to the given bid:
				public int DisableInvalidBids( BridgeBid bid )
				{
					// Only components of the exact type BridgeBid are checked, so pass, double and
					// redouble buttons stay visible. Each bid with a ButtonValue at or below the
					// given one is hidden, and the count is returned.
					int disabled = 0;
					if (BidBox.GetComponentsInChildren<IBridgeBid>() == null) {
					}
					else {
						foreach (IBridgeBid anotherBid in BidBox.GetComponentsInChildren<IBridgeBid>())
						{
							if ((anotherBid.GetType().Equals ( typeof (BridgeBid))) && ((BridgeBid)anotherBid).ButtonValue <= bid.ButtonValue)
							{
								anotherBid.enabled = false;
								anotherBid.gameObject.SetActive(false);
								disabled ++;
							}
						}
					}
					return disabled;
				}

				public void ChoosePass( CobraPlayer player, IBridgeBid bid ) {
					if ( _chosenList == null ) {
						_chosenList = new List<IBridgeBid>();
					}
					// Passes go into the same history as bids, since the end of the auction
					// depends on the sequence of passes.
					_chosenList.Add ( bid );

					CompassPlayField.PlaceBidSelectionToSelectionBoxForPlayer( player, bid, BidBox, false );

					if (BridgeBidUtil.CheckEndBidRound(_chosenList)) {
						StopPlayerCoroutines( player );
						SendRequestEndBid();
					}
					else {
						if ( cgManager.IsMaster ) { 
							StopPlayerCoroutines( player );
							cgManager.ActivatePlayer( cgManager.GetNextPlayerByTeams(player), PLAYER_ACTION_BID, DEFAULT_ACTION_TIME, true );
						}
					}
				}

				public void ChooseDouble( IBridgeBid doubled, CobraPlayer player ){
					// Doubling needs a contract; before any bid it does nothing.
					if (_chosenBid == null)
					{
						return;
					}
					// The double is stored on the contract itself and not in the history.
					_chosenBid.Doubled();
					CompassPlayField.PlaceBidSelectionToSelectionBoxForPlayer( player, doubled, BidBox, false );

					// Kill all coroutines for this player...
					StopPlayerCoroutines(_chosenBid.Player);

					if (cgManager.IsMaster)
					{
						// With no argument, the next player is taken from the manager's current
						// turn, not from the doubling player.
						cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(), PLAYER_ACTION_BID, DEFAULT_ACTION_TIME, true);
					}
				}

				public void ChooseRedoubler( IBridgeBid redoubled, CobraPlayer player ) {
					if (_chosenBid == null)
					{
						return;
					}
					if (_chosenBid.Player != null) {
						// Only the bidder or the bidder's team mate can redouble; anyone else is
						// ignored with no display change.
						if ((cgManager.AreTeamMates( _chosenBid.Player.Id(), player.Id() ) == false) && (_chosenBid.Player.Id() != player.Id())) {
							return;
						}

						CompassPlayField.PlaceBidSelectionToSelectionBoxForPlayer( player, redoubled, BidBox, false );

						_chosenBid.ReDoubled();

						if ( cgManager.IsMaster ) {
							cgManager.ActivatePlayer( cgManager.GetNextPlayerByTeams(), PLAYER_ACTION_BID, DEFAULT_ACTION_TIME, true );
						}
					}
				}

				public void EndBidRound() {
					// Closes the auction for good: the bid box and overlay are hidden and later
					// bid messages are dropped.
					BidBox.SetActive(false);

					_bidHasBeenChosen = true;
					OverlayScreen.SetActive( false );
					WaitingText.gameObject.SetActive( false );

					// High-card points of the declaring team are stored now, while the hands are
					// whole, for the IMP count in CalculateScores.
					int hcp = BridgeScoreUtil.CalculateHCPByTeam( CCGManager, cgManager.GetTeamByPlayer( _leader ) );
					GameManager.Singleton.GameData["hcp"] = hcp;

					ScoreBoard.SetActive(true);

					CompassPlayField.EmptyBidSelectionContainers();

					aiContainer.SetBridgeBid(_chosenBid);
					aiContainer.SetLeader(_leader);
					aiContainer.SetVulnerableStatus(VulnerableStatus);

					SetTrickLabelNorthSouth( cgManager.TeamList[0], NorthSouthTricks );
					SetTrickLabelEastWest( cgManager.TeamList[1], EastWestTricks );

					// Suit order switches to the dummy order with the trump suit last.
					CCGManager.SuitSortIndex = SortSuitForTheDummy();

					// In single player with a human dummy and an AI leader, the seats are swapped
					// after an alert so the human plays the contract. Otherwise the contract icon
					// is shown at the leader and the opening lead is started.
					if( _dummy.IsMe() && _leader.IsAI() && SinglePlayer()) {
						DummyPlayUIAlertView();
					} else {
						ShowIcon(_leader, _chosenBid.Suit);
						this.SendRequestStartRound(_leader);
					}
				}

				private void AddDummyRegionToLayout() {
					if ( _dummy != null ) {
						// In single player with this client as dummy, the leader's region is used,
						// because CreateDummyPlayView swaps the hands.
						IRegion dr = cgManager.GetRegion( _dummy, REGION_NAME_HAND );
						if (_dummy.IsMe() && SinglePlayer() ){
							dr = cgManager.GetRegion( _leader, REGION_NAME_HAND );
						}
						CrossLayout lb = (CrossLayout)cgManager.GetRegion( REGION_ID_TABLE ).LayoutBehavior;
						lb.DummyRegion = dr;
					}
				}

				// Put trumps at the last place of the suit order when determining the dummy view.
				private List<SUIT> SortSuitForTheDummy() {
					// Default order is spades, hearts, clubs, diamonds. A trump suit is moved to
					// the end: hearts trump gives spades, clubs, diamonds, hearts. With no
					// contract or no-trump the default order is kept.
					List<SUIT> dummySuitSortIndex;
					List<SUIT> defSortIndex = new List<SUIT>() {
						SUIT.SPADES,
						SUIT.HEARTS,
						SUIT.CLUBS,
						SUIT.DIAMONDS
					};
					dummySuitSortIndex = defSortIndex;
					if (_chosenBid == null) return dummySuitSortIndex;
					if (_chosenBid.Suit.Equals( SUIT.NONE )) {
						return dummySuitSortIndex;
					}
					List<SUIT> newSort = new List<SUIT> ();
					defSortIndex.Remove( _chosenBid.Suit );
					newSort.AddRange( defSortIndex );
					newSort.Insert ( 3, _chosenBid.Suit );
					return newSort;
				}

				private bool isBidWinningTeam( Team team ) {
					return team.Equals( cgManager.GetTeamByPlayer( _leader ) );
				}

				private Team getBidWinningTeam() {
					return cgManager.GetTeamByPlayer( _leader );
				}

				// Phase 2: The players throw the cards
				private void OnPlayerMustThrowCard(CobraPlayer player)
				{
					// Nothing is done during dummy play, because the leader's card play then goes
					// through the leader action instead.
					DebugConsole.Log("BridgeGAme :: OnPlayerMustThrowCard :: " + player.Id() + " isDummy " + _isDummyPlay + " time :" + DateTime.Now.TimeOfDay );
					if (_isDummyPlay) {
						return;
					}
					if ( player.IsMe() ) {
						// Held cards and moves are cancelled and the hand laid out again before
						// the legal cards are enabled.
						cgManager.CancelTouchOnHoldingCards();
						cgManager.StopAllMovement();
						cgManager.GetRegion(player, REGION_NAME_HAND).SortAndLayout();
						MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
						DebugConsole.Log("BridgeGAme :: OnPlayerMustThrowCard :: It's me Mario! " + player.Id() + " isDummy " + _isDummyPlay);
						EnableUI(true, false);
					} else {
						EnableUI(false, false);
					}
				}

				private void EnableUI( bool enable, bool leaderPlay ) {
					// The dummy's cards are enabled when this is not leader play and either this
					// client is not the dummy or the leader is active.
					if (( !leaderPlay && !_dummy.IsMe() ) || ( !leaderPlay && cgManager.ActivePlayer.Id() == _leader.Id() )) {
						EnableCardRegionForPlayer( _dummy );
					}
					// A non-dummy client whose turn it is gets only legal cards; in every other
					// case this client's whole hand is enabled.
					if (enable && (_dummy.IsMe() == false)) {
						AdjustPossibleCardsToPlay(leaderPlay);
					} else {
						EnableCardRegionForPlayer( cgManager.Me );
					}

					// The table accepts drops only when enable is true.
					cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = enable;
				}

				private void EnableCardRegionForPlayer( CobraPlayer player ) {
					IRegion dumm = cgManager.GetRegion( player, REGION_NAME_HAND );
					if (dumm != null)
					{
						List<IRegionObject> dummRO = dumm.GetRegionObjectList();
						foreach (IRegionObject ro in dummRO)
						{
							EnableCard(ro);
						}
					}
				}

				private IEnumerator AutoChooseBid( float delay )
				{
					yield return new WaitForSeconds(delay);

					// The active player is read when the delay ends, and the AI sees the current
					// contract, the hand, every bid button and the history.
					CobraPlayer player = cgManager.ActivePlayer;
					List<IRegionObject> playerHand = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
					List<IBridgeBid> bidList = BidBox.GetComponentsInChildren<IBridgeBid>().ToList();
					IBridgeBid bid = aiContainer.GetBidSelection(_chosenBid, player, playerHand, bidList, _chosenList);
					DebugConsole.Log("BridgeGame :: AutoChooseBid : Bid :" + ((bid == null) ? " Bid is null" : " " + bid.name) + " " + (((object)bid == null) ? null : bid.GetType()) );
					// If the AI returns no bid, nothing is sent.
					if (bid != null)
					{
						AiPickBid(bid, player);
					}
				}

				private void HandleOverlayScreen(CobraPlayer player)
				{
					if (player.IsMe())
					{
						// The bid box z is set to -7 on this client's turn and 7 on other turns,
						// and the waiting text is shown only in the second case.
						BidBox.gameObject.transform.position = new Vector3(BidBox.gameObject.transform.position.x, BidBox.gameObject.transform.position.y, -7);
						this.WaitingText.gameObject.SetActive( false );
					}
					else
					{
						BidBox.gameObject.transform.position = new Vector3(BidBox.gameObject.transform.position.x, BidBox.gameObject.transform.position.y, 7);
						this.WaitingText.gameObject.SetActive( true );
					}
				}

				// This is for the dummy-view to change left with right...
				private void SwitchAvatars() {
					// Each team's two avatars exchange players, which mirrors the seats after
					// CreateDummyPlayView swaps the hands.
					foreach (Team t in cgManager.TeamList) {
						Avatar mainTeamMate = GetAvatar( t.MemberList[0].Player );
						Avatar otherTeam = GetAvatar( t.MemberList[1].Player );
						if ( mainTeamMate != null && otherTeam != null ) {
							mainTeamMate.SetPlayer( t.MemberList[1].Player );
							otherTeam.SetPlayer( t.MemberList[0].Player );
						}
					}
				}

				private bool HasThrownCard( CobraPlayer player ) {
					DebugConsole.Log("BridgeGame :: HasThrownCard : player : " + player);
					List<IRegionObject> table = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
					foreach (IRegionObject ro in table) {
						// Cards are matched by their owner's id, so this reports whether the
						// player already has a card in the current trick.
						if (ro.GetOwner().Id() == player.Id() ) {
							return true;
						}
					}
					return false;
				}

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

				override public void QuitGame()
				{
					// The bid box is hidden behind the quit dialog; choosing no restores it only
					// if no leader is set yet, which means the auction is still open.
					BidBox.SetActive(false);
					UIAlertView.Singleton.Clear();
					UIAlertView.Singleton.SetTitle("general.quit");
					UIAlertView.Singleton.SetText("game.confirmquit");
					UIAlertView.Singleton.SetPrimaryButton("general.popup.yes", () => {
						ConfirmQuitGame();
					});
					UIAlertView.Singleton.SetSecondaryButton("general.popup.no", () => {
						if ( _leader == null ) {
							BidBox.SetActive(true);
						}
					});
					UIAlertView.Singleton.Show();
				}

				private void DummyPlayUIAlertView() {
					UIAlertView.Singleton.Clear();
					UIAlertView.Singleton.SetTitle("game.bridge.alert.title");
					UIAlertView.Singleton.SetText("game.bridge.alert.message");
					UIAlertView.Singleton.SetPrimaryButton("game.bridge.alert.ok", () => {
						CreateDummyPlayView();
					});
					UIAlertView.Singleton.Show();
				}

				private void CreateDummyView()
				{
					// When leader or dummy is not known yet, the dummy hand is not shown.
					if ( _leader == null || _dummy == null ) {
						// we are too late for the show...
						return;
					}

					List<IRegionObject> dummyHand = cgManager.GetRegion(_dummy, REGION_NAME_HAND).GetRegionObjectList();
					foreach (IRegionObject ro in dummyHand)
					{
						// Every dummy card is turned and shown face up for all clients.
						ro.Rotate();
						ro.FaceUp();
					}

					// Show the dummy's hand grouped by suit
					IRegion hand = cgManager.GetRegion(_dummy, REGION_NAME_HAND);
					// The dummy's hand is laid out in suit groups, in the order set by
					// SortSuitForTheDummy.
					hand.SetLayout("groupedhand");
					GroupHandLayout behavior = (GroupHandLayout)(hand.LayoutBehavior);
					behavior.GroupedSort = new GroupBySuit();
					hand.SortAndLayout();

					// In quick play a client that is the dummy cannot take cards from its own
					// hand.
					if ((_dummy.IsMe()) && QuickPlay())
					{
						cgManager.GetRegion(_dummy, REGION_NAME_HAND).GetData().CanTakeCards = false;
						EnableUI(false, false);
					}

					_dummyActive = true;
				}

				private void CreateDummyPlayView()
				{
					// Single player with a human dummy: the compass turns and the dummy's and
					// leader's cards are exchanged, along with the two opponents' hands when there
					// are two. The avatars are swapped to match, so the human now holds the
					// declarer's cards at its own seat.
					CompassPlayField.RotateCompassField();
					cgManager.SwitchCards( cgManager.GetRegion(_dummy, REGION_NAME_HAND), cgManager.GetRegion(_leader, REGION_NAME_HAND) );

					List<CobraPlayer> leadersOpponents = cgManager.GetOpponents( _leader );
					if ( leadersOpponents.Count == 2) {
						cgManager.SwitchCards(
							cgManager.GetRegion( leadersOpponents.ElementAt(0), REGION_NAME_HAND ),
							cgManager.GetRegion( leadersOpponents.ElementAt( 1 ), REGION_NAME_HAND )
						);
					}

					// Also we need to switch the two avatars as well
					SwitchAvatars();

					// Switch the player refs
					CobraPlayer t = _dummy;
					// The references are swapped too, so _leader is now the human's player and
					// _dummy the former leader.
					_dummy = _leader;
					_leader = t;
					this.AddDummyRegionToLayout();

					List<IRegionObject> leaderHand = cgManager.GetRegion(_leader, REGION_NAME_HAND).GetRegionObjectList();

					// Show the cards for the new player (the leader) front...
					leaderHand.ForEach ( ccv => ccv.FaceUp () );

					// Hide the cards for the dummy...
					cgManager.GetRegion(_dummy, REGION_NAME_HAND).GetRegionObjectList().ForEach( ccv => ccv.FaceDown() );

					// The new leader's face-up hand is sorted by suit and rank; the dummy's hand
					// is turned face down on this client.
					cgManager.GetRegion(_leader, REGION_NAME_HAND).SetSort("suit_rank");

					ShowIcon(_dummy, _chosenBid.Suit);
					HideIcon(_leader);

					// Activate the next player to throw a card...
					if (cgManager.IsMaster) {
						// The opening lead goes to the player after the new leader.
						CobraPlayer nextPlayer = cgManager.GetNextPlayerByTeams( _leader );
						cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
					}
				}

				private void HandleDoubledOrRedoubleActive( CobraPlayer player ) {
					// Only this client's own buttons are set; on other turns both stay off.
					if (_chosenBid != null && player.IsMe()) {
						// Double is offered when the contract is neither doubled nor redoubled and
						// this player is not on the bidder's team; redouble is offered when it is
						// doubled but not redoubled and this player is on the bidder's team.
						if ( ( !_chosenBid.IsDoubled && !_chosenBid.IsRedoubled ) && !cgManager.AreTeamMates( _chosenBid.Player.Id(), player.Id() )){
							DoubleObject.MakeButtonActive( true );
							RedoubledObject.MakeButtonActive( false );
						}
						else if ( ( _chosenBid.IsDoubled && !_chosenBid.IsRedoubled ) && cgManager.AreTeamMates( _chosenBid.Player.Id(), player.Id() ) ) {
							DoubleObject.MakeButtonActive( false );
							RedoubledObject.MakeButtonActive( true );
						} else {
							DoubleObject.MakeButtonActive( false );
							RedoubledObject.MakeButtonActive( false );
						}
					} else {
						DoubleObject.MakeButtonActive( false );
						RedoubledObject.MakeButtonActive( false );
					}
				}

				private void SetScoreBoardText(Team team)
				{
					// Count how many tricks each team has won...
					if (team.Equals(cgManager.TeamList[0]))
					{
						// Team index 0 counts as north-south and every other team as east-west,
						// one trick per call.
						NorthSouthTricks++;
						SetTrickLabelNorthSouth(team, NorthSouthTricks);
					}
					else
					{
						EastWestTricks++;
						SetTrickLabelEastWest(team, EastWestTricks);
					}
				}

				private void SetTrickLabelNorthSouth( Team team, int score ) {
					// The declaring team sees won/needed, where needed is Trick + 6: a four-level
					// contract shows for example 7/10. The contract label gets "x" when doubled
					// and "xx" when redoubled. Defenders see the count only, and their label is
					// hidden.
					if (isBidWinningTeam(team)) {
						string doubleLabel = String.Empty;
						if (_chosenBid.IsDoubled ) {
							doubleLabel = "x";
						}
						if (_chosenBid.IsRedoubled) {
							doubleLabel = "xx";
						}
						NorthSouthScoreText.text = string.Format("{0}/{1}", new string[] { score.ToString(), (_chosenBid.Trick + 6).ToString() });
						this.NorthSouthBidLabel.SetKey("game.bridge.score.contract", new string[] {
							_chosenBid.ButtonArgs[0],
							_chosenBid.ButtonArgs[1],
							doubleLabel
						});
					}
					else {
						NorthSouthScoreText.text = string.Format("{0}", new string[] { score.ToString() });
						this.NorthSouthBidLabel.gameObject.SetActive( false );
					}
				}

				private void SetTrickLabelEastWest( Team team, int score ) {
					// Same as SetTrickLabelNorthSouth but for the east-west texts; this is the
					// declaring side when the leader is on this team.
					if (isBidWinningTeam(team)) {
						string doubleLabel = String.Empty;
						if (_chosenBid.IsDoubled ) {
							doubleLabel = "x";
						}
						if (_chosenBid.IsRedoubled) {
							doubleLabel = "xx";
						}
						EastWestText.text = string.Format("{0}/{1}", new string[] { score.ToString(), (_chosenBid.Trick + 6).ToString() });
						this.EastWestBidLabel.SetKey("game.bridge.score.contract", new string[] {
							_chosenBid.ButtonArgs[0],
							_chosenBid.ButtonArgs[1],
							doubleLabel
						});
					}
					else {
						EastWestText.text = string.Format("{0}", new string[] { score.ToString() });
						this.EastWestBidLabel.gameObject.SetActive( false );
					}
				}
			}
		}
	}
}
