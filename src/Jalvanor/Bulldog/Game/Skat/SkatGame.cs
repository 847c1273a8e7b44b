/*
 * Runs a three-seat Skat round on top of ClassicGame: it deals ten cards to each hand with two to
 * the skat, runs bidding and following, lets the declarer take or decline the skat, collects the
 * trump choice, plays tricks and settles points. Every client applies the room messages in
 * HandleOnRoomMessage. Only the master client calls ActivatePlayer to choose who acts next, and
 * only it runs the bot timers in ActivateAIHandling. Local UI buttons and bot coroutines reach the
 * game only by sending room messages, so each client changes state from the same message stream.
 * Each received message and each activation is appended to _actions, and DetermineAIHandling reads
 * that list when this client becomes master, to finish half-done card moves or activate the next
 * player again. _skatUtil holds the bidding and play state, and _gameStateUtil keeps a log of each
 * step.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class SkatGame : ClassicGame
	{
		/// <summary>
		/// History of received room messages and player activations in arrival order.
		/// DetermineAIHandling reads only the last entry. An empty list means no step of this round
		/// has been recorded yet, which CompleteDealIfNeeded and DetermineAIHandling test.
		/// </summary>
		private List<CobraObject> _actions = new List<CobraObject> ();

		protected SkatStateUtil _gameStateUtil;
		/// <summary>
		/// Holds the bots: the master asks it for bot decisions, and every client reports thrown
		/// cards and hand changes to it.
		/// </summary>
		protected SkatAIContainer _aiContainer;

		public SkatTrumpScreen TrumpScreen;
		public SkatBidScreen BidScreen;
		public SkatFollowScreen FollowScreen;
		public SkatTakeSkatScreen TakeSkatScreen;
		public SkatTakeSkatButton TakeSkatButton;
		/// <summary>
		/// lastTrickScreen and LastTrickButton are switched by the last-trick view and by
		/// HandleTrickEnding.
		/// </summary>
		public GameObject lastTrickScreen;
		public GameObject LastTrickButton;
		public ScoreBoard ScoreBoard;

		/// <summary>
		/// While the local bid screen is open this is the value shown on it. After a bid message it
		/// is the bid just placed, and bot answers are compared against it.
		/// </summary>
		private int _bidValue;
		/// <summary>
		/// Trick label written into the state log nodes for thrown cards.
		/// </summary>
		private int _trickCount = 1;

		private PointManager _pointManager;

		private const string SKAT_REGION_ID = "skat";
		private SkatUtil _skatUtil;
		/// <summary>
		/// isAnimatingLastTrick blocks ToggleViewLastTrick while last-trick cards are moving.
		/// isShowingLastTrick tells whether those cards currently sit in the last-trick region.
		/// </summary>
		private bool isAnimatingLastTrick = false;
		private bool isShowingLastTrick = false;

		/// <summary>
		/// Action names passed to ActivatePlayer; HandleOnPlayerActivatedWithAction and
		/// ActivateAIHandling branch on them.
		/// </summary>
		private const string ACTION_BID_OR_PASS = "ActionBidOrPass";
		private const string ACTION_FOLLOW_OR_PASS = "ActionFollowOrPass";
		private const string ACTION_CHOOSE_TRUMP = "ActionChooseTrump";
		private const string ACTION_CHOOSE_SKAT = "ActionChooseSkat";
		private const string ACTION_TAKE_SKAT = "ActionTakeSkat";

		/// <summary>
		/// Commands carried in room messages; HandleOnRoomMessage and DetermineAIHandling branch on
		/// them.
		/// </summary>
		private const string COMMAND_REQUEST_BID = "CommandRequestBid";
		private const string COMMAND_REQUEST_PASS_BID = "CommandRequestPassBid";
		private const string COMMAND_REQUEST_PASS_FOLLOW = "CommandRequestPassFollow";
		private const string COMMAND_REQUEST_FOLLOW = "CommandRequestFollow";
		private const string COMMAND_REQUEST_TAKE_SKAT = "CommandRequestTakeSkat";
		private const string COMMAND_REQUEST_DONT_TAKE_SKAT = "CommandRequestDontTakeSkat";
		private const string COMMAND_REQUEST_CONTINUE_AFTER_TAKING_SKAT = "CommandRequestContinueAfterTakingSkat";
		private const string COMMAND_REQUEST_CHOOSE_TRUMP = "CommandRequestChooseTrump";

		/// <summary>
		/// Markers put into _actions when a step with master-driven card moves begins, so that a
		/// new master can complete those moves in DetermineAIHandling.
		/// </summary>
		private const string MASTER_MOVE_SKAT_TO_TABLE = "MasterMoveSkatToTable";
		private const string MASTER_MOVE_SKAT_TO_SKAT = "MasterMoveSkatToSkat";
		private const string MASTER_DISCARD_TRICK = "MasterDiscardTrick";

		/// <summary>
		/// Seat of the current dealer in the room's player list; every deal starts at the seat
		/// after it.
		/// </summary>
		private int _indexOfDealer;
		/// <summary>
		/// Trump choice and announced specials, collected from the trump screen before
		/// RequestChooseTrump sends them.
		/// </summary>
		private string _suit;
		private bool _schwarz;
		private bool _schneider;
		private bool _open;

		public override GameStateUtil GameStateUtil {
			get {
				return _gameStateUtil;
			}
		}

		public override IAIContainer AIContainer {
			get {
				return _aiContainer;
			}
		}

		/// <summary>
		/// Builds a new generator on each read.
		/// </summary>
		public override BaseGame.IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
			get {
				return new BaseGame.ScoreScreenInfoGeneraterTeamsSimple (false, false);
			}
		}

		public SkatUtil Util {
			get {
				return _skatUtil;
			}
		}

		protected override void Awake ()
		{
			base.Awake ();
			_pointManager = GameManager.Singleton.PointManager;

			// Skat layout and deck data are loaded from these resource paths, and 20 seconds
			// becomes the default action time. The state log is started with the room's first
			// player.
			gameDataPath = "GameConfig/Layout/Skat";
			deckDataPath = "GameConfig/DeckData/Skat_data";

			DEFAULT_ACTION_TIME = 20f;

			_gameStateUtil = new SkatStateUtil ("1.0");
			_gameStateUtil.GameStarted (GameManager.Singleton.CurrentRoom.Players [0]);

			_aiContainer = new SkatAIContainer (this);
		}

		protected override void ApplyPreLayout ()
		{
			base.ApplyPreLayout ();
			// SkatSort is registered by name here, so that HandleOnDealFinished and
			// HandleChooseTrump can later switch the local hand to it.
			cgManager.AddSort ("SkatSort", typeof(SkatSort));
			_skatUtil = new SkatUtil (CCGManager, DEFAULT_ACTION_TIME);
		}

		protected override void ApplyPostLayout ()
		{
			base.ApplyPostLayout ();

			// Turns off the collider of every region except the discard pile. Each region returned
			// here is expected to be a RegionView.
			List<IRegion> regions = cgManager.GetRegions ();
			foreach (IRegion region in regions) {
				if (region.GetData ().Name != REGION_NAME_DISCARD_PILE) {
					RegionView rv = region as RegionView;
					rv.GetComponent<Collider> ().enabled = false;
				}
			}
		}

		protected override void AssignPlayersToRegions ()
		{
			// Rotates the seats so that the local player lands on region player id 0. With three
			// players and me at index 1, player 0 gets position 2, player 1 gets position 0 and
			// player 2 gets position 1.
			int indexOfMe = GameManager.Singleton.CurrentRoom.Players.IndexOf (GameManager.Singleton.Me);

			for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++) {
				int position = (i + GameManager.Singleton.CurrentRoom.Players.Count - indexOfMe) % GameManager.Singleton.CurrentRoom.Players.Count;
				foreach (IRegion reg in cgManager.GetRegionsByPlayerId(position)) {
					reg.SetPlayer (GameManager.Singleton.CurrentRoom.Players [i]);
				}
			}
		}

		protected override void AssignPlayersToAvatars ()
		{
			// Each avatar slot is picked by the player id of that player's hand region, so the
			// avatars follow the rotation from AssignPlayersToRegions. Every trick label starts at
			// zero.
			foreach (CobraPlayer player in cgManager.Room.Players) {
				IRegion region = cgManager.GetRegion (player, REGION_NAME_HAND);
				int pos = region.GetData ().PlayerId;
				avatars [pos].avatarView.ShowLabel = true;
				avatars [pos].SetPlayer (region.GetPlayer ());
				SetLabelPoints (player, 0);
			}
			ShowAllAvaters ();
		}

		protected override void StartGame ()
		{
			// A fresh action list marks that nothing of the new round has happened yet.
			_actions = new List<CobraObject> ();
			
			// The previous dealer is read from shared game data, and any exception falls back to a
			// random seat. A stored dealer that is not in the room gives index -1, which the step
			// below turns into seat 0.
			try {
				Log ("Previous dealer was: " + GameManager.Singleton.GameData ["dealer"]);
				_indexOfDealer = GameManager.Singleton.CurrentRoom.Players.IndexOf ((CobraPlayer)GameManager.Singleton.GameData ["dealer"]);
			} catch {
				Log ("There was no previous dealer");
				_indexOfDealer = UnityEngine.Random.Range (0, GameManager.Singleton.CurrentRoom.Players.Count);
			}

			// The deal passes one seat on: with three players and the previous dealer at index 2,
			// the new dealer is index 0.
			_indexOfDealer = (_indexOfDealer + 1) % GameManager.Singleton.CurrentRoom.Players.Count;

			cgManager.Dealer = GameManager.Singleton.CurrentRoom.Players [_indexOfDealer];
			cgManager.ShuffleCards (startRegion, ShuffleType.FULL);
		}

		protected override void HandleOnDealerChanged (CobraPlayer dealer)
		{
			base.HandleOnDealerChanged (dealer);

			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
				HideIcon (player);
			}
		
			// The index is read back from the manager, because RestartGame also sets the dealer.
			_indexOfDealer = GameManager.Singleton.CurrentRoom.Players.IndexOf (cgManager.Dealer);
			ShowDealerIcon ();

			_skatUtil.ChangeDealer (cgManager.Dealer);
		}

		protected override void StartDealingCards ()
		{
			// First deal: one packet of three cards to each hand, starting with the seat after the
			// dealer. HandleOnDealFinished then fills the skat and triggers NextDeal.
			List<string> hands = new List<string> ();

			for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++) {
				hands.Add (cgManager.GetRegion (GameManager.Singleton.CurrentRoom.Players [(_indexOfDealer + i + 1) % GameManager.Singleton.CurrentRoom.Players.Count], REGION_NAME_HAND).GetData ().Id);
			}

			cgManager.Deal (startRegion, 1, new int[] { 3 }, hands.ToArray (), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
		}

		protected override void CompleteDealIfNeeded ()
		{
			// Runs only when the deal was cut off before any action was recorded. The cards go
			// back to the deck and the master redeals the three-card packets instantly, here in
			// plain room order instead of starting after the dealer.
			if (!dealIsFinished && _actions.Count == 0) {
				ReturnAllCardsToDeck ();

				List<string> hands = new List<string> ();

				foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
					hands.Add (cgManager.GetRegion (player, REGION_NAME_HAND).GetData ().Id);
				}

				if (cgManager.IsMaster) {
					Log ("InstantDeal");
					cgManager.InstantDeal (REGION_ID_DECK, 1, new int[] { 3 }, hands.ToArray ());
				}
			}
		}

		/// <summary>
		/// Second deal, sent once the skat holds its two cards. The packet sizes 4 and 3, added to
		/// the first three cards, give the ten-card hands that HandleOnCardEnterRegion checks for.
		/// Like the first deal, it starts at the seat after the dealer.
		/// </summary>
		private void NextDeal ()
		{
			Log ("Next deal");
			List<string> hands = new List<string> ();

			for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++) {
				hands.Add (cgManager.GetRegion (GameManager.Singleton.CurrentRoom.Players [(_indexOfDealer + i + 1) % GameManager.Singleton.CurrentRoom.Players.Count], REGION_NAME_HAND).GetData ().Id);
			}

			Log ("NextDeal starting to deal");
			cgManager.Deal (startRegion, 1, new int[] { 4, 3 }, hands.ToArray (), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
		}

		protected override void HandleOnDealFinished (IRegion fromRegion)
		{
			base.HandleOnDealFinished (fromRegion);

			Log ("HandleOnDealFinished");

			// The sort indexes are copied from SkatUtil each time a deal finishes.
			CCGManager.SuitSortIndex = _skatUtil.SuitSortIndex;
			CCGManager.RankSortIndex = _skatUtil.RankSortIndex;

			// Once play has begun, the only deals are the last-trick view moving cards, so the
			// only work here is to release the animation lock.
			if (_skatUtil.PlayHasBegun) {
				if (isAnimatingLastTrick) {
					isAnimatingLastTrick = false;
				}
				return;
			} else if (cgManager.GetRegion (cgManager.Me, REGION_NAME_HAND).GetRegionObjectList ().Count == 3) {
				if (cgManager.IsMaster) {
					List<IRegionObject> deck = cgManager.GetRegion (REGION_ID_DECK).GetRegionObjectList ();
					IRegion skat = CGManager.GetRegion (SKAT_REGION_ID);
					cgManager.MoveCardToRegion (deck.Last (), skat);
					cgManager.MoveCardToRegion (deck.Last (), skat);

					CobraObject data = new CobraObject ();
					data.Put (COMMAND, "NextDeal");
					cgManager.SendRoomMessage (data, true);
				}
			} else {
				Log ("DealFinished");

				_gameStateUtil.SetPlayerInfo (cgManager, true);
				_aiContainer.CheckOwnHands ();

				CGManager.GetRegion (CGManager.Me, REGION_NAME_HAND).SetSort ("SkatSort");

				_skatUtil.StartBidding ();

				if (cgManager.IsMaster) {
					Log (("handleOnDealFinished:" + _skatUtil.GetNextPlayer ().Name () + ":" + _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ())));
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_BID_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), false);
				}
			}
		}

		protected override void HandleOnPlayerActivatedWithAction (CobraPlayer player, string action, float time)
		{
			// ensure nothing can be dropped briefly for e.g. AIs showing a Trick card drag to the table through the air before the master acknowledges that they have activated the player.
			cgManager.GetRegion (REGION_ID_TABLE).GetData ().CanDropCards = false;

			base.HandleOnPlayerActivatedWithAction (player, action, time);
			Log ("Activated " + player + " with " + action);

			// Each activation is stored like a message, so DetermineAIHandling can find the step
			// that was in progress.
			CobraObject data = new CobraObject ();
			data.Put (COMMAND, action);
			data.Put ("player", player.ToCobraObject ());
			_actions.Add (data);

			if (action == ACTION_BID_OR_PASS) {
				Log ("_skatUtil.BidValue = " + _skatUtil.BidValue);
				// The proposed bid is the next value above SkatUtil's current one. Only the active
				// local player gets the bid screen; the other clients see who is bidding and the
				// current value.
				_bidValue = _skatUtil.NextBidValue (_skatUtil.BidValue);
				Log ("_bidvalue = " + _bidValue);
				
				if (player.IsMe ()) {
					BidScreen.ShowScreen (_bidValue);
				} else {
					BidScreen.ShowBidInProgress (player, _skatUtil.BidValue);
				}

			} else if (action == ACTION_FOLLOW_OR_PASS) {
				if (player.IsMe ()) {
					Log ("bidValue: " + _skatUtil.BidValue);
					FollowScreen.ShowFollow (_skatUtil.BidValue);
				} else {
					FollowScreen.ShowFollowInProgress (_skatUtil.BidValue, player);
				}

			} else if (action == ACTION_CHOOSE_TRUMP) {
				if (player.IsMe ()) {
					TrumpScreen.ShowChooseTrump (_skatUtil.IsSkatGame);
				} else {
					TrumpScreen.ShowTrumpBeingChosen ();
				}

			} else if (action == ACTION_CHOOSE_SKAT) {
				// Teams are registered as soon as the skat choice starts, because bidding has
				// produced a declarer by then.
				AssignPlayersToTeam ();
				if (player.IsMe ()) {
					TakeSkatScreen.ShowTakeSkat ();
				} else {
					TakeSkatScreen.ShowSkatBeingTaken (player);
				}
			} else if (action == ACTION_TAKE_SKAT) {
				if (player.IsMe ()) {
					// Dropping on the table is turned on again only for the local declarer putting
					// cards back from the skat, and for the local player when throwing.
					cgManager.GetRegion (REGION_ID_TABLE).GetData ().CanDropCards = true;
					TakeSkatButton.ShowButton ();
				} else {
					Log ("TakeSkatButton.ShowBeingTaken");
					TakeSkatButton.ShowBeingTaken (player);
				}
			} else if (action == PLAYER_ACTION_THROW_CARD && player.IsMe ()) {
				cgManager.GetRegion (REGION_ID_TABLE).GetData ().CanDropCards = true;

				cgManager.CancelTouchOnHoldingCards ();
				cgManager.StopAllMovement ();

				// Any held or moving card is released first, then every card in the local hand
				// that SkatUtil doesn't allow is disabled.
				DeterminePlayableCards ();
			}
		}

		/// <summary>
		/// Only the master runs bots. Players flagged as AI act after a random delay between a
		/// quarter and a half of the action time, for example 5 to 10 seconds out of 20. Human
		/// players get a bot only in quick play, and there it acts after their whole given time.
		/// </summary>
		protected override void ActivateAIHandling (CobraPlayer player, string action, float time)
		{
			if (cgManager.IsMaster) {
				SkatAI bot = _aiContainer.GetAI (player);

				if (bot != null) {
					if (player.IsAI ()) {

						float minDelay = time / 4;
						float maxDelay = time / 2;

						switch (action) {
						case ACTION_BID_OR_PASS:
							int bidvalue = bot.GetBidValue (player, _bidValue);

							// A bot answer equal to the current bid, or 0, counts as a pass.
							if (bidvalue == _bidValue || bidvalue == 0) {
                                StartPlayerCoroutine (player, SendPassRequestBid(player, Mathf.Min(UnityEngine.Random.Range (minDelay, maxDelay))));
							} else {
                                StartPlayerCoroutine (player, SendBidRequest(player, bidvalue, Mathf.Min(UnityEngine.Random.Range (minDelay, maxDelay))));
                            }

                            break;
						case ACTION_FOLLOW_OR_PASS:
							if (!bot.Follow (player, _bidValue)) {
                                StartPlayerCoroutine (player, SendPassRequestFollow(player, Mathf.Min(UnityEngine.Random.Range (minDelay, maxDelay))));
							} else {
                                StartPlayerCoroutine (player, SendFollowRequest(player, Mathf.Min(UnityEngine.Random.Range (minDelay, maxDelay))));
							}

							break;
						case ACTION_CHOOSE_SKAT:
                            // The bot's ChooseTrump result under the hand key tells whether to
                            // play from hand; true declines the skat.
                            if ((bool)bot.ChooseTrump(player)[REGION_NAME_HAND])
                            {
                                StartPlayerCoroutine(player,
                                    RequestDontTakeSkat(player, Mathf.Min(UnityEngine.Random.Range(minDelay, maxDelay))));
                            }
                            else
                            {
                                StartPlayerCoroutine(player,
                                    RequestTakeSkat(player, Mathf.Min(UnityEngine.Random.Range(minDelay, maxDelay))));
                            }
                            break;
						case ACTION_TAKE_SKAT:
							Dictionary<string, List<IRegionObject>> cardDictionary = bot.TakeSkat (player);
							StartPlayerCoroutine (player, RequestContinueAfterTakingSkat (player, cardDictionary, Mathf.Min (UnityEngine.Random.Range (minDelay, maxDelay))));
							break;
						case ACTION_CHOOSE_TRUMP:
							Dictionary<string, System.Object> chosenGame = bot.ChooseTrump (player);
                            StartPlayerCoroutine(player, RequestChooseTrump(player, (string)chosenGame["suit"], (bool)chosenGame["schneider"], (bool)chosenGame["schwarz"], (bool)chosenGame["open"], Mathf.Min(UnityEngine.Random.Range(minDelay, maxDelay))));
							break;
						case PLAYER_ACTION_THROW_CARD:
							isAnimatingLastTrick = false;
							Log ("ActivateAIHandling() : Starting AI");

							int amountOfCards = cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ().Count;
							// The throw delay scales with the cards left, using t = (cards − 1) /
							// 7, which Mathf.Lerp clamps to 0..1. One card uses the no-cards
							// bounds, and eight or more cards use the all-cards bounds. The
							// shorter of the two random delays is used.
							float minAIDelay = Mathf.Lerp (DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (amountOfCards - 1) / 7f);
							float maxAIDelay = Mathf.Lerp (DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (amountOfCards - 1) / 7f);

							float[] delays = new float[2];
							delays [0] = UnityEngine.Random.Range (minDelay, maxDelay);
							delays [1] = UnityEngine.Random.Range (minAIDelay, maxAIDelay);

							StartPlayerCoroutine (player, AutoThrowCard (player, Mathf.Min (delays)));
							break;
						default:
							break;
						}

					} else {
						// A human player's turn is handed to the bot only in quick play, once the
						// remaining time passed in has run out.
						if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
							switch (action) {
                                case ACTION_BID_OR_PASS:
                                    int bidvalue = bot.GetBidValue(player, _bidValue);

                                    if(bidvalue == _bidValue || bidvalue == 0)
                                    {
                                        StartPlayerCoroutine(player, SendPassRequestBid(player, time));
                                    }
                                    else
                                    {
                                        StartPlayerCoroutine(player, SendBidRequest(player, bidvalue, time));
                                    }
                                    break;
							case ACTION_FOLLOW_OR_PASS:
								AssignPlayersToTeam ();
								if (!bot.Follow (player, _bidValue)) {
									StartPlayerCoroutine (player, SendPassRequestFollow (player, time));
								} else {
									StartPlayerCoroutine (player, SendFollowRequest (player, time));
								}
								break;
							case ACTION_CHOOSE_SKAT:
								if ((bool)bot.ChooseTrump (player) [REGION_NAME_HAND]) {
									StartPlayerCoroutine (player, RequestDontTakeSkat (player, time));
								} else {
									StartPlayerCoroutine (player, RequestTakeSkat (player, time));
								}
								break;
							case ACTION_TAKE_SKAT:
								Dictionary<string, List<IRegionObject>> cardDictionary = bot.TakeSkat (player);
								StartPlayerCoroutine (player, RequestContinueAfterTakingSkat (player, cardDictionary, time));
								break;
							case ACTION_CHOOSE_TRUMP:
								Dictionary<string, System.Object> chosenGame = bot.ChooseTrump (player);
								StartPlayerCoroutine (player, RequestChooseTrump (player, (string)chosenGame ["suit"], (bool)chosenGame ["schneider"], (bool)chosenGame ["schwarz"], (bool)chosenGame ["open"], time));
								break;
							case PLAYER_ACTION_THROW_CARD:
								isAnimatingLastTrick = false;
								Log ("ActivateAIHandling() : Starting AI");
								StartPlayerCoroutine (player, AutoThrowCard (player, time));
								break;
							default:
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Waits, drops any held card, stops movement, then asks the AI container for a card for
		/// the table and plays it.
		/// </summary>
		private IEnumerator AutoThrowCard (CobraPlayer player, float delay)
		{
			yield return new WaitForSeconds (delay);
			cgManager.CancelTouchOnHoldingCards ();
			cgManager.StopAllMovement ();
			IRegion reg = CGManager.GetRegion (REGION_ID_TABLE);
			IRegionObject card = _aiContainer.GetCardToPlay (player, reg);
            Log("Throwing card: " + CombinationUtil.CardToString(card));
            PlayCardToRegion (card, reg);
		}

		protected override void HandleOnPlayerReplaced (Cobra.Core.Service.Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
		{
			base.HandleOnPlayerReplaced (services, room, newPlayer, oldPlayer);

			Log ("<color=\"red\">HandleOnPlayerReplaced</color>");
			// SkatUtil keeps its own player references, so the replacement is passed on to it.
			_skatUtil.ReplacePlayer (oldPlayer, newPlayer);
		}

		/// <summary>
		/// The game value comes from the declarer's won cards plus the skat. The declarer gets
		/// twice the value and each other player minus the value: a value of 24 gives +48, −24 and
		/// −24, so three players sum to zero, and a negative value reverses the signs.
		/// </summary>
		protected override void CalculateScores ()
		{
			List<IRegionObject> cards = cgManager.GetRegion (_skatUtil.Declarer, REGION_NAME_DISCARD_PILE).GetRegionObjectList ();
			int result = _skatUtil.CalculateGameValue (cards, cgManager.GetRegion (SKAT_REGION_ID).GetRegionObjectList ());

			Log("_skatUtil.Declarer: "+ _skatUtil.Declarer);

			result *= 2;
			_pointManager.AddPoints (_skatUtil.Declarer, result);
			result /= -2;

			foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players) {
				if (!_skatUtil.IsDeclarer (p)) {
					_pointManager.AddPoints (p, result);
				}
			}
		}

		protected override void CalculatePlayerWinnings ()
		{
			// The local game counts as won when this player's points for the round are positive.
			// Every player's round points go into the state log as strings.
			if (_pointManager.GetPointsLastRound (cgManager.Me) > 0) {
				GameManager.Singleton.GainCurrentGame ();
			}
			Dictionary<CobraPlayer, string> stateInfo = new Dictionary<CobraPlayer, string> ();
			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
				stateInfo.Add (player, GameManager.Singleton.PointManager.GetPointsLastRound (player) + string.Empty);
			}
			_gameStateUtil.GameEnded (stateInfo);
			Debug.Log (_gameStateUtil.ToString ());
		}

		public override List<IRegionObject> GetPossibleCardsToPlay (CobraPlayer player, IRegion region)
		{
			List<IRegionObject> hand = cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ();
			return _skatUtil.GetPlayableCards (region.GetRegionObjectList (), hand);
		}

		protected override bool HandleOnRequestCardMoveToRegion (CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
		{
			// Moves are refused for any player who isn't active. During play only cards SkatUtil
			// allows are accepted; while the skat is being taken any move is accepted; at every
			// other stage moves are refused.
			if (cgManager.ActivePlayer != player) {
				return false;
			}

			if (_skatUtil.PlayHasBegun) {
				List<IRegionObject> cardsOnTable = cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ();
				List<IRegionObject> cardsInHand = cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ();

				List<IRegionObject> playableCards = _skatUtil.GetPlayableCards (cardsOnTable, cardsInHand);

				return (playableCards.Contains (card));
			} else if (_skatUtil.SkatBeingTaken) {
				return true;
			}
			return false;
		}

		protected override void HandleOnCardEnterRegion (IRegion region, IRegionObject card)
		{
			base.HandleOnCardEnterRegion (region, card);

			// Each arrival re-enables the local hand and table dropping;
			// HandleOnPlayerActivatedWithAction turns dropping off again at the next activation.
			EnableUI (true);

			Log(card + "moved to " + region.GetData ().Name);
			// While the local declarer is taking the skat, continuing is possible only when the
			// declarer's hand is back to exactly ten cards, that is, after two cards have been put
			// on the table.
			if (_skatUtil.SkatBeingTaken && cgManager.ActivePlayer == cgManager.Me) {
				if (cgManager.GetRegion (cgManager.GetRegion (_skatUtil.Declarer, REGION_NAME_HAND).GetData ().Id).GetRegionObjectList ().Count == 10) {
					TakeSkatButton.EnableButton ();
				} else {
					TakeSkatButton.DisableButton ();
				}
			}

			// A card landing on the table during play is reported to the AI and logged. The first
			// two cards of a trick pass the turn on, and the third ends the trick.
			if (region.GetData ().Id == REGION_ID_TABLE && _skatUtil.PlayHasBegun) {
				List<IRegionObject> cardsOnTable = cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ();
				_aiContainer.CardThrownByPlayer (card, card.GetOwner (), region);

				Dictionary<string, System.Object> extra = new Dictionary<string, System.Object> ();
				extra.Add ("card", _gameStateUtil.CreateCardNode (card));
				_gameStateUtil.AddDataToNode (_gameStateUtil.AddNode ("trick", _trickCount + string.Empty, "throw-card", card.GetOwner ()), extra);

				if (cardsOnTable.Count < 3) {
					if (cgManager.IsMaster) {
						// Pending bot coroutines are stopped before the next activation, so a
						// delayed action from the previous turn cannot still fire.
						StopAllCoroutines ();
						cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
					}
				} else {
					// The trick ending runs on every client, but only the master moves the cards.
					StopAllCoroutines ();
					StartCoroutine (HandleTrickEnding (cardsOnTable));
				}
			}
		}

		private void DeterminePlayableCards ()
		{
			List<IRegionObject> hand = cgManager.GetRegion (cgManager.Me, REGION_NAME_HAND).GetRegionObjectList ();
			List<IRegionObject> playableCards = _skatUtil.GetPlayableCards (cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList (), hand);

			foreach (IRegionObject card in hand) {
				if (!playableCards.Contains (card)) {
					DisableCard (card);
				} else {
					EnableCard (card);
				}
			}
		}

		/// <summary>
		/// Opens the last-trick button, closes any open view, and holds the animation lock for one
		/// frame before the winner is fixed.
		/// </summary>
		IEnumerator HandleTrickEnding (List<IRegionObject> tableCards)
		{
			yield return null;
			LastTrickButton.SetActive (true);
			HideLastTrick ();

			isAnimatingLastTrick = true;

			yield return null;

			isAnimatingLastTrick = false;
			_skatUtil.GetTrickWinningPlayer (tableCards);

			// The label counts won tricks. The winner's pile is read before this trick's cards
			// move in, so 6 cards there (two tricks) shows 3.
			SetLabelPoints (_skatUtil.LastTrickWinningPlayer, (cgManager.GetRegion (_skatUtil.LastTrickWinningPlayer, REGION_NAME_DISCARD_PILE).GetRegionObjectList ().Count / 3) + 1);

			Dictionary<string, System.Object> extra = new Dictionary<string, System.Object> ();
			_gameStateUtil.AddDataToNode (_gameStateUtil.AddTrickNode (_skatUtil.LastTrickWinningPlayer), extra);

			// The discard marker lets a new master clear the table if this client stops partway
			// through the trick.
			CobraObject data = new CobraObject ();
			data.Put (COMMAND, MASTER_DISCARD_TRICK);
			_actions.Add (data);

			if (cgManager.IsMaster) {
				IRegion destPile = cgManager.GetRegion (_skatUtil.LastTrickWinningPlayer, REGION_NAME_DISCARD_PILE);

				yield return new WaitForSeconds (DELAY_BEFORE_DISCARDING);

				// The loop relies on each move taking the card out of tableCards, which is the
				// table region's own list.
				while (tableCards.Count > 0) {
					IRegionObject card = tableCards [0];
					cgManager.MoveCardToRegion (card, destPile);

					yield return new WaitForSeconds (DELAY_BETWEEN_EACH_CARD_DISCARD);
				}

				// In a game with a trump or GRAND, play goes on while the winner still holds
				// cards. When schwarz was announced, a trick won by an opponent ends the round at
				// once.
				if (_skatUtil.Suit != SUIT.NONE.ToString ()) {
					if (cgManager.GetRegion (_skatUtil.LastTrickWinningPlayer, REGION_NAME_HAND).GetRegionObjectList ().Count > 0) {
						if (!_skatUtil.IsSchwarz || _skatUtil.IsDeclarer (_skatUtil.LastTrickWinningPlayer)) {
							cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
						} else {
							SendRoundFinishedMessage ();
						}
					} else {
						SendRoundFinishedMessage ();
					}

				} else if (cgManager.GetRegion (_skatUtil.LastTrickWinningPlayer, REGION_NAME_HAND).GetRegionObjectList ().Count > 0 && !_skatUtil.IsDeclarer (_skatUtil.LastTrickWinningPlayer)) {
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
				} else {
					SendRoundFinishedMessage ();
				}
			}
		}

		/// <summary>
		/// Called when control passes to this client, and only a master acts. It looks at the last
		/// recorded step: the first switch completes card moves a master had started, and the
		/// second moves on after a player's command or restarts the active player's bot.
		/// </summary>
		protected override void DetermineAIHandling ()
		{
			if(!cgManager.IsMaster)
			{
				return;
			}
            
            Log("I'm the master now and i'm taking over control");

			if (_actions.Count == 0) {
				// If nothing was recorded and the first deal has finished, the skat is topped up
				// to two cards from the deck and NextDeal is sent. With one card already in the
				// skat, only one more is moved.
				if (dealIsFinished) {
					IRegion skat = CGManager.GetRegion (SKAT_REGION_ID);
					int currentSkatCount = skat.GetRegionObjectList ().Count;

					List<IRegionObject> deck = cgManager.GetRegion (REGION_ID_DECK).GetRegionObjectList ();

					for (int i = 0; i < 2 - currentSkatCount; i++) {
						cgManager.MoveCardToRegion (deck.Last (), skat);
					}

					CobraObject data = new CobraObject ();
					data.Put (COMMAND, "NextDeal");
					cgManager.SendRoomMessage (data);
				}

				return;
			}

			CobraObject lastAction = _actions.LastOrDefault ();
            Log("Last action received: " + lastAction.GetString(COMMAND));

			switch (lastAction.GetString(COMMAND)) {
			case MASTER_DISCARD_TRICK:
				List<IRegionObject> tableCards = cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ();
				while (tableCards.Count > 0) {
					cgManager.MoveCardToRegion (tableCards [0], cgManager.GetRegion (_skatUtil.LastTrickWinningPlayer, REGION_NAME_DISCARD_PILE));
				}

				// Same end rules as HandleTrickEnding: the round ends on schwarz with an opponent
				// winning the trick, or on suit NONE with the declarer winning it.
				if (cgManager.GetRegion (_skatUtil.LastTrickWinningPlayer, REGION_NAME_HAND).GetRegionObjectList ().Count > 0) {
					if (_skatUtil.IsSchwarz && !_skatUtil.IsDeclarer (_skatUtil.LastTrickWinningPlayer) || _skatUtil.Suit == SUIT.NONE.ToString () && _skatUtil.IsDeclarer (_skatUtil.LastTrickWinningPlayer)) {
						SendRoundFinishedMessage ();
					} else {
						cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
					}
				} else {
					SendRoundFinishedMessage ();
				}
				break;
			case MASTER_MOVE_SKAT_TO_SKAT:
				IRegion skat = CGManager.GetRegion (SKAT_REGION_ID);
				IRegion tableRegion = CGManager.GetRegion (REGION_ID_TABLE);
				List<IRegionObject> cards = tableRegion.GetRegionObjectList ();
				while (cards.Count > 0) {
					cgManager.MoveCardToRegion (cards [0], skat);

				}
				cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
				break;
			case MASTER_MOVE_SKAT_TO_TABLE:
				IRegion skatRegion = CGManager.GetRegion (SKAT_REGION_ID);
				IRegion playerRegion = CGManager.GetRegion (REGION_ID_TABLE);
				List<IRegionObject> skatCards = skatRegion.GetRegionObjectList ();
				while (skatCards.Count > 0) {
					cgManager.MoveCardToRegion (skatCards [0], playerRegion);
				}

				cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_TAKE_SKAT, DEFAULT_ACTION_TIME, true);
				break;
			default:
				break;
			}

			switch (lastAction.GetString(COMMAND)) {
			// After a bid the next player is asked to follow, and after a follow to bid. Once the
			// bidding round is won, the declarer is asked instead to choose about the skat.
			case COMMAND_REQUEST_BID:
				if (!_skatUtil.BidroundWon ()) {
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_FOLLOW_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
				} else {
					cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_SKAT, DEFAULT_ACTION_TIME, true);
				}
				break;
			case COMMAND_REQUEST_FOLLOW:
				if (!_skatUtil.BidroundWon ()) {
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_BID_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
				} else {
					cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_SKAT, DEFAULT_ACTION_TIME, true);
				}
				break;
			// After a pass nothing happens here when everyone has passed, because HandlePassBid or
			// HandlePassFollow has already started the restart.
			case COMMAND_REQUEST_PASS_BID:
				if (!_skatUtil.AllPlayerPassed ()) {
					if (!_skatUtil.BidroundWon ()) {
						cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_BID_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
					} else {
						cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_SKAT, DEFAULT_ACTION_TIME, true);
					}
				}
				break;
			case COMMAND_REQUEST_PASS_FOLLOW:
				if (!_skatUtil.AllPlayerPassed ()) {
					if (!_skatUtil.BidroundWon ()) {
						cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_FOLLOW_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
					} else {
						cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_SKAT, DEFAULT_ACTION_TIME, true);
					}
				}
				break;
			case COMMAND_REQUEST_CHOOSE_TRUMP:
				// When SkatUtil reports that the game wasn't set, the declarer is asked for it
				// again.
				if (_skatUtil.SetGameSucceeded) {
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
				} else {
					cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
				}
				break;
			case COMMAND_REQUEST_CONTINUE_AFTER_TAKING_SKAT:
				// Re-broadcasts the skat marker, then moves any cards left on the table into the
				// skat before asking for trump.
				CobraObject data = new CobraObject ();
				data.Put (COMMAND, MASTER_MOVE_SKAT_TO_SKAT);
				cgManager.SendRoomMessage (data);
				IRegion skatRegion = CGManager.GetRegion (SKAT_REGION_ID);
				IRegion playerRegion = CGManager.GetRegion (REGION_ID_TABLE);
				List<IRegionObject> cardsNotTaken = playerRegion.GetRegionObjectList ();
				while (cardsNotTaken.Count > 0) {
					cgManager.MoveCardToRegion (cardsNotTaken [0], skatRegion);
				}

				cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
				break;
			case COMMAND_REQUEST_DONT_TAKE_SKAT:
				cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
				break;
			case COMMAND_REQUEST_TAKE_SKAT:
				cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_TAKE_SKAT, DEFAULT_ACTION_TIME, true);
				break;
			case "NextDeal":
				Log ("DetermineAI() next deal : doing nothing");
				break;
			default:// is actual playerAction should resend active 
                Log ("Player should be active, just calling ActivateAIHandling");
				// Bot timers are restarted with the active player's remaining time taken from the
				// avatar.
				StopAllCoroutines ();
				ActivateAIHandling (cgManager.ActivePlayer, GetPlayerLastAction (cgManager.ActivePlayer), GetAvatar (cgManager.ActivePlayer).GetRemainingTime ());
				break;
			}
		}

		/// <summary>
		/// Steps the local bid screen one value up the bid ladder. It greys the higher button at
		/// the top and enables the lower button whenever a lower value exists.
		/// </summary>
		public void IncreaseBidValue ()
		{
			_bidValue = _skatUtil.NextBidValue (_bidValue);
			BidScreen.UpdateBidValue (_bidValue);

			if (!_skatUtil.HigherBidValuePossible (_bidValue)) {
				BidScreen.DeactivateHigherButton ();
			}
			if (_skatUtil.LowerBidValuePossible (_bidValue)) {
				BidScreen.ActivateLowerButton ();
			}
		}

		/// <summary>
		/// Mirror of IncreaseBidValue: one value down, greying the lower button at the bottom.
		/// </summary>
		public void DecreaseBidValue ()
		{
			_bidValue = _skatUtil.PreviousBidValue (_bidValue);
			BidScreen.UpdateBidValue (_bidValue);

			if (!_skatUtil.LowerBidValuePossible (_bidValue)) {
				BidScreen.DeactivateLowerButton ();
			}

			if (_skatUtil.HigherBidValuePossible (_bidValue)) {
				BidScreen.ActivateHigherButton ();
			}
		}

		/// <summary>
		/// Local bid button: cancels pending bot coroutines and broadcasts the value shown on the
		/// bid screen.
		/// </summary>
		public void SendBidRequest ()
		{
			StopAllCoroutines ();

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_BID);
			data.Put ("player", cgManager.Me.ToCobraObject ());
			data.Put ("bidValue", _bidValue);

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// Bot version: waits, deactivates all players, then sends the bot's chosen bid.
		/// </summary>
		IEnumerator SendBidRequest (CobraPlayer player, int bidValue, float time)
		{
			yield return new WaitForSeconds (time);

			cgManager.DeactivateAllPlayers ();
			Log("Bidding for " + player + " after " + time);

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_BID);
			data.Put ("player", player.ToCobraObject ());
			data.Put ("bidValue", bidValue);

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// Runs on every client. A failure in SkatUtil.Bid or in the chat announcement is only
		/// logged, and _bidValue still takes the new value. The master then asks the next player to
		/// follow, or the declarer to choose about the skat if bidding is won.
		/// </summary>
		private void HandleBid (CobraPlayer player, int bidValue)
		{
			BidScreen.HideScreen ();

			_gameStateUtil.AddBidNode (player, bidValue);
			try {
				Log ("Bid was: " + bidValue);
				_skatUtil.Bid (player, bidValue);
                string bidMessage = Jalvanor.Thylacine.Commons.Managers.LanguageManager.Singleton.GetValue("game.skat.announceBid", new object[] { bidValue });
                Jalvanor.Thylacine.Commons.Util.MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, bidMessage);
            } catch(Exception ex) {
				DebugConsole.LogException(ex);
			}

			_bidValue = bidValue;

			if (cgManager.IsMaster) {
				if (!_skatUtil.BidroundWon ()) {
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_FOLLOW_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
				} else {
					cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_SKAT, DEFAULT_ACTION_TIME, true);
				}
			}
		}

		public void SendFollowRequest ()
		{
			StopAllCoroutines ();
			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_FOLLOW);
			data.Put ("player", cgManager.Me.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		IEnumerator SendFollowRequest (CobraPlayer player, float time)
		{
			yield return new WaitForSeconds (time);

			cgManager.DeactivateAllPlayers ();
			Log("Following for " + player + " after " + time);

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_FOLLOW);
			data.Put ("player", player.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// Records the follow; the master then asks the next player to bid higher unless bidding is
		/// won.
		/// </summary>
		private void HandleFollow (CobraPlayer player)
		{
			FollowScreen.HideScreen ();

			_gameStateUtil.AddFollowNode (player);
			_skatUtil.Follow (player);

			if (cgManager.IsMaster) {
				if (!_skatUtil.BidroundWon ()) {
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_BID_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
				} else {
					cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_SKAT, DEFAULT_ACTION_TIME, true);
				}
			}
		}

		public void SendPassRequestBid ()
		{
			StopAllCoroutines ();

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_PASS_BID);
			Log("_ccgManager.Me= " + cgManager.Me);
			data.Put ("player", cgManager.Me.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		IEnumerator SendPassRequestBid (CobraPlayer player, float time)
		{
			yield return new WaitForSeconds (time);

			cgManager.DeactivateAllPlayers ();
			Log("Passing for " + player + " after " + time);

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_PASS_BID);
			data.Put ("player", player.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// If every player has passed, every client restarts the round, with the master
		/// deactivating everyone first. Otherwise, with no declarer yet the next player is asked to
		/// bid, and once someone holds a bid the next player is asked to follow.
		/// </summary>
		private void HandlePassBid (CobraPlayer player)
		{
			BidScreen.HideScreen ();
			FollowScreen.HideScreen ();

			_gameStateUtil.AddPassBidNode (player);
			_skatUtil.Pass (player);

			if (_skatUtil.AllPlayerPassed ()) {
				if (cgManager.IsMaster) {
					cgManager.DeactivateAllPlayers ();
				}
				StartCoroutine (RestartGame ());
			} else if (cgManager.IsMaster) {

				if (!_skatUtil.BidroundWon ()) {
					if (_skatUtil.Declarer != null) {
						cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_FOLLOW_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
					} else {
						cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_BID_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
					}

				} else {
					cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_SKAT, DEFAULT_ACTION_TIME, true);
				}
			}
		}

		public void SendPassRequestFollow ()
		{
			StopAllCoroutines ();

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_PASS_FOLLOW);
			data.Put ("player", cgManager.Me.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		IEnumerator SendPassRequestFollow (CobraPlayer player, float time)
		{
			yield return new WaitForSeconds (time);

			cgManager.DeactivateAllPlayers ();
			Log("Passing for " + player + " after " + time);

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_PASS_FOLLOW);
			data.Put ("player", player.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// A pass while following asks the next player to follow, unless everyone has passed
		/// (restart) or bidding is won (skat choice).
		/// </summary>
		private void HandlePassFollow (CobraPlayer player)
		{
			Log("Handling pass from " + player);
			BidScreen.HideScreen ();
			FollowScreen.HideScreen ();

			_gameStateUtil.AddPassFollowNode (player);
			_skatUtil.Pass (player);

			if (_skatUtil.AllPlayerPassed ()) {
                StartCoroutine(RestartGame());
            } else if (cgManager.IsMaster) {

				if (!_skatUtil.BidroundWon ()) {
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), ACTION_FOLLOW_OR_PASS, _skatUtil.GetTimeToBidForPlayer (_skatUtil.GetNextPlayer ()), true);
				} else {
					cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_SKAT,  DEFAULT_ACTION_TIME, true);
				}
			}
		}

		/// <summary>
		/// Registers team 0 with only the declarer and team 1 with everyone else; the declarer must
		/// already be set.
		/// </summary>
		private void AssignPlayersToTeam ()
		{
			List<Team> teamList = new List<Team> ();

			Team declarer = new Team (0, "declarer");
			declarer.AddMember (new TeamMember (_skatUtil.Declarer, _skatUtil.Declarer.Id ()));
			Team team = new Team (1, "team");
			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
				if (!_skatUtil.IsDeclarer (player)) {
					team.AddMember (new TeamMember (player, player.Id ()));
				}
			}
			teamList.Add (declarer);
			teamList.Add (team);

			CGManager.RegisterTeams (teamList, false);
			DebugConsole.Log (CGManager.TeamList [0].Name);
			DebugConsole.Log (CGManager.TeamList [1].Name);
		}

		/// <summary>
		/// Waits one frame. Then every client resets SkatUtil, unsorts the local hand and returns
		/// the cards. The master then waits, moves the deal one seat on (index 2 of 3 becomes 0)
		/// and reshuffles.
		/// </summary>
		private IEnumerator RestartGame()
			{
            yield return null;
            _skatUtil.Reset();
			CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(null);
			ReturnAllCardsToDeck();

            _gameStateUtil.AddRestartNode();

			if (cgManager.IsMaster) {
				dealIsFinished = false;
				yield return new WaitForSeconds (DELAY_BEFORE_DISCARDING);
				_indexOfDealer++;
				_indexOfDealer %= GameManager.Singleton.CurrentRoom.Players.Count;

				cgManager.Dealer = GameManager.Singleton.CurrentRoom.Players [_indexOfDealer];
				cgManager.ShuffleCards (startRegion, ShuffleType.FULL);
			}
		}

		/// <summary>
		/// The UI and bot versions of each request below send the same command; only the bot
		/// version waits first.
		/// </summary>
		public void RequestTakeSkat ()
		{
			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_TAKE_SKAT);
			data.Put ("player", cgManager.Me.ToCobraObject ());
			cgManager.SendRoomMessage (data, true);
		}

		IEnumerator RequestTakeSkat (CobraPlayer player, float time)
		{
			yield return new WaitForSeconds (time);

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_TAKE_SKAT);
			data.Put ("player", player.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// Marks the skat as moving to the table so a new master can finish the move. Cards
		/// entering the table show face up only on the declarer's own client, where they may also
		/// be taken. On the master, the skat is moved to the table and the declarer is activated to
		/// put two cards back.
		/// </summary>
		private void HandleTakeSkat (CobraPlayer player)
		{
			TakeSkatScreen.HideScreen ();

			_gameStateUtil.AddChooseSkatNode (player, true);
			_skatUtil.TakeSkat (player);

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, MASTER_MOVE_SKAT_TO_TABLE);
			_actions.Add (data);

			IRegion table = cgManager.GetRegion (REGION_ID_TABLE);
			if (player.IsMe ()) {
				table.GetData ().CanTakeCards = true;
				table.GetData ().AddBehaviour ("CARD_ENTER", "FACE_UP");
			} else {
				table.GetData ().AddBehaviour ("CARD_ENTER", "FACE_DOWN");
			}

			if (cgManager.IsMaster) {
				List<IRegionObject> cards = cgManager.GetRegion (SKAT_REGION_ID).GetRegionObjectList ();
				while (cards.Count > 0) {
					cgManager.MoveCardToRegion (cards [0], table);
				}

                StopAllCoroutines ();
                Jalvanor.Thylacine.Commons.Util.MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.skat.keepSkat");
                cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_TAKE_SKAT, DEFAULT_ACTION_TIME, true);
			}
		}

		public void RequestDontTakeSkat ()
		{
			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_DONT_TAKE_SKAT);
			data.Put ("player", cgManager.Me.ToCobraObject ());
			cgManager.SendRoomMessage (data, true);
		}

		IEnumerator RequestDontTakeSkat (CobraPlayer player, float time)
		{
			yield return new WaitForSeconds (time);

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_DONT_TAKE_SKAT);
			data.Put ("player", player.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// Declining goes straight to trump choice, and the master announces the choice in chat.
		/// </summary>
		private void HandleDontTakeSkat (CobraPlayer player)
		{
			TakeSkatScreen.HideScreen ();

			_skatUtil.DontTakeSkat (player);
			_gameStateUtil.AddChooseSkatNode (player, false);

			if (cgManager.IsMaster) {
                StopAllCoroutines ();
                Jalvanor.Thylacine.Commons.Util.MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.skat.declineSkat");
                cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
			}
		}

		public void RequestContinueAfterTakingSkat ()
		{
			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_CONTINUE_AFTER_TAKING_SKAT);
			data.Put ("player", cgManager.Me.ToCobraObject ());
			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// Bot version: before the command is sent, the cards under the skat key go to the table
		/// and those under the hand key go into the bot's hand, so the table holds the cards it
		/// puts away.
		/// </summary>
		IEnumerator RequestContinueAfterTakingSkat (CobraPlayer player, Dictionary<string, List<IRegionObject>> cardDictionary, float time)
		{
			yield return new WaitForSeconds (time);

			Debug.Log("<color=red>" +cardDictionary[SKAT_REGION_ID] +"</color>");
			Debug.Log("<color=red>" +cardDictionary[REGION_NAME_HAND] +"</color>");

			IRegion table = cgManager.GetRegion (REGION_ID_TABLE);
			foreach (IRegionObject card in cardDictionary[SKAT_REGION_ID]) {
				Debug.Log ("<color=red> SKAT" + card + "</color>");
				cgManager.MoveCardToRegion (card, table);
			} 
			IRegion playerHand = cgManager.GetRegion(player, REGION_NAME_HAND);
			foreach (IRegionObject card in cardDictionary[REGION_NAME_HAND])
			{
				Debug.Log ("<color=red> HAND" + card + "</color>");
				cgManager.MoveCardToRegion (card, playerHand);
			}

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_CONTINUE_AFTER_TAKING_SKAT);
			data.Put ("player", player.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// Only the declarer may continue. The table returns to face-up entry, the AI container
		/// removes the skat and rereads the hands, and the cards still on the table are logged. The
		/// master then moves them into the skat and asks the declarer for trump.
		/// </summary>
		private void HandleContinueAfterTakingSkat (CobraPlayer player)
		{
			if (!_skatUtil.IsDeclarer (player)) {
				throw new ArgumentException ("Only the declarer can take skat");
			}
			TakeSkatButton.HideScreen ();
			_skatUtil.StartPlaying ();

			IRegion table = cgManager.GetRegion (REGION_ID_TABLE);
			table.GetData ().RemoveBehaviour ("CARD_ENTER", "FACE_DOWN");
			table.GetData ().AddBehaviour ("CARD_ENTER", "FACE_UP");

			_aiContainer.RemoveSkat (player);
			_aiContainer.CheckOwnHands ();

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, MASTER_MOVE_SKAT_TO_SKAT);
			_actions.Add (data);

			List<IRegionObject> cardsTaken = cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ();
			_gameStateUtil.AddTakeSkatNode (player, cardsTaken);

			if (cgManager.IsMaster) {
				StopAllCoroutines ();

				IRegion skat = cgManager.GetRegion (SKAT_REGION_ID);
				while (cardsTaken.Count > 0) {
					cgManager.MoveCardToRegion (cardsTaken [0], skat);
				}

				cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
			}
		}

		public void ClickSpecials ()
		{
			TrumpScreen.ToggleSpecials ();
		}

		/// <summary>
		/// Copies the schneider, schwarz and open toggles from the trump screen.
		/// </summary>
		private void SetSpecials ()
		{
			_schneider = TrumpScreen.SchneiderToggle;
			_schwarz = TrumpScreen.SchwarzToggle;
			_open = TrumpScreen.OpenToggle;
		}

		/// <summary>
		/// Each suit button greys the others, enables the modifier toggles and the confirm button,
		/// and stores the suit name; Grand stores the literal "GRAND".
		/// </summary>
		public void ClickClubsTrump ()
		{
			TrumpScreen.GrayOthers ("Clubs");
			TrumpScreen.ActivateModifiers ();
			TrumpScreen.EnableConfirmButton ();
			_suit = SUIT.CLUBS.ToString ();
		}

		public void ClickHeartsTrump ()
		{
			TrumpScreen.GrayOthers ("Hearts");
			TrumpScreen.ActivateModifiers ();
			TrumpScreen.EnableConfirmButton ();
			_suit = SUIT.HEARTS.ToString ();
		}

		public void ClickDiamondsTrump ()
		{
			TrumpScreen.GrayOthers ("Diamonds");
			TrumpScreen.ActivateModifiers ();
			TrumpScreen.EnableConfirmButton ();
			_suit = SUIT.DIAMONDS.ToString ();
		}

		public void ClickSpadesTrump ()
		{
			TrumpScreen.GrayOthers ("Spades");
			TrumpScreen.ActivateModifiers ();
			TrumpScreen.EnableConfirmButton ();
			_suit = SUIT.SPADES.ToString ();
		}

		public void ClickGrandTrump ()
		{
			TrumpScreen.GrayOthers ("Grand");
			TrumpScreen.ActivateModifiers ();
			TrumpScreen.EnableConfirmButton ();
			_suit = "GRAND";
		}

		/// <summary>
		/// NONE disables the modifiers and copies their state right away.
		/// </summary>
		public void ClickNoneTrump ()
		{
			TrumpScreen.GrayOthers ("None");
			TrumpScreen.DisableModifiers ();
			SetSpecials ();
			TrumpScreen.EnableConfirmButton ();
			_suit = SUIT.NONE.ToString ();
		}

		/// <summary>
		/// The toggles are read again at confirm time, so the screen's last state is what gets
		/// sent.
		/// </summary>
		public void RequestChooseTrump ()
		{
			SetSpecials ();

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_CHOOSE_TRUMP);
			data.Put ("player", cgManager.Me.ToCobraObject ());
			data.Put ("suit", _suit);
			data.Put ("schneider", _schneider);
			data.Put ("schwarz", _schwarz);
			data.Put ("open", _open);

			cgManager.SendRoomMessage (data, true);
		}

		IEnumerator RequestChooseTrump (CobraPlayer player, string suit, bool schneider, bool schwarz, bool open, float time)
		{
			yield return new WaitForSeconds (time);

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, COMMAND_REQUEST_CHOOSE_TRUMP);
			data.Put ("player", player.ToCobraObject ());
			data.Put ("suit", suit);
			data.Put ("schneider", schneider);
			data.Put ("schwarz", schwarz);
			data.Put ("open", open);

			cgManager.SendRoomMessage (data, true);
		}

		/// <summary>
		/// A sender other than the declarer throws before the try, so that error isn't caught here.
		/// An ArgumentException from SetGame makes the master ask the declarer again; any other
		/// exception is logged and play starts with the next player anyway.
		/// </summary>
		private void HandleChooseTrump (CobraPlayer player, string suit, bool schneider, bool schwarz, bool open)
		{
			if (player.Id () != _skatUtil.Declarer.Id ()) {
				throw new ArgumentException ("only declarer can set the game");
			}

			try {
				TrumpScreen.HideScreen ();

				_skatUtil.SetGame (suit, open, schneider, schwarz);
				_skatUtil.StartPlaying ();

				ShowIcon (player, SuitHelper.SuitFromName (suit));

				// The hand is copied, so adding the skat below leaves the hand region's own list
				// unchanged.
				List<IRegionObject> hand = new List<IRegionObject> (cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ());

				// In an open game the declarer's cards are turned face up and the AI is told to
				// read that hand.
				if (open) {
					_aiContainer.CheckOwnHands (_skatUtil.Declarer);

					foreach (IRegionObject roc in hand) {
						roc.FaceUp ();
					}
					CGManager.GetRegion (CGManager.Me, REGION_NAME_HAND).SetSort ("SkatSort");
				}

				List<IRegionObject> skat = cgManager.GetRegion (SKAT_REGION_ID).GetRegionObjectList ();

				// Add skat to hand for matador counting purposes
				hand.AddRange (skat);

				_skatUtil.CountOfMatadors = _skatUtil.AmountOfMatadors (hand);
				CGManager.GetRegion (CGManager.Me, REGION_NAME_HAND).SetSort ("SkatSort");

				Dictionary<string, System.Object> extra = new Dictionary<string, System.Object> ();
				extra.Add ("suit", suit);
				extra.Add ("schneider", schneider);
				extra.Add ("schwarz", schwarz);
				extra.Add ("open", open);

				_gameStateUtil.AddChooseTrumpNode (player, extra);

				Log ("showChosenTrump");
				ScoreBoard.ShowChosenGame (suit, schneider, schwarz, open);

				if (cgManager.IsMaster) {
					StopAllCoroutines ();
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
				}
			} catch (ArgumentException e) {
				Log (e.ToString ());
				if (cgManager.IsMaster) {
					StopAllCoroutines ();
					cgManager.ActivatePlayer (_skatUtil.Declarer, ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
				}
			} catch (Exception e) {
				Log (e.ToString ());
				if (cgManager.IsMaster) {
					StopAllCoroutines ();
					cgManager.ActivatePlayer (_skatUtil.GetNextPlayer (), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
				}
			}
		}

		protected override void HandleOnRoomMessage (Cobra.Core.Service.Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
		{
			base.HandleOnRoomMessage (services, room, sender, data);
			string command = data.GetString (COMMAND);

			Log ("Got RoomMessage with command: " + command);

			// Every message is recorded before it is handled, so DetermineAIHandling sees the
			// latest step; commands without a case are only recorded.
			_actions.Add (data);

			switch (command) {
			case COMMAND_REQUEST_BID:
				{
					CobraPlayer player = GetPlayerRefFromCobraObject (data, "player");
					int bidValue = data.GetInt ("bidValue");
					HandleBid (player, bidValue);
					break;
				}
			case COMMAND_REQUEST_PASS_BID:
				{
					CobraPlayer player = GetPlayerRefFromCobraObject (data, "player");
					HandlePassBid (player);
					break;
				}
			case COMMAND_REQUEST_PASS_FOLLOW:
				{
					CobraPlayer player = GetPlayerRefFromCobraObject (data, "player");
					HandlePassFollow (player);
					break;
				}
			case COMMAND_REQUEST_FOLLOW:
				{
					CobraPlayer player = GetPlayerRefFromCobraObject (data, "player");
					HandleFollow (player);
					break;
				}
			case COMMAND_REQUEST_TAKE_SKAT:
				{
					CobraPlayer player = GetPlayerRefFromCobraObject (data, "player");
					HandleTakeSkat (player);
					break;
				}
			case COMMAND_REQUEST_DONT_TAKE_SKAT:
				{
					CobraPlayer player = GetPlayerRefFromCobraObject (data, "player");
					HandleDontTakeSkat (player);
					break;
				}
			case COMMAND_REQUEST_CONTINUE_AFTER_TAKING_SKAT:
				{
					CobraPlayer player = GetPlayerRefFromCobraObject (data, "player");
					HandleContinueAfterTakingSkat (player);
					break;
				}
			case COMMAND_REQUEST_CHOOSE_TRUMP:
				{
					CobraPlayer player = GetPlayerRefFromCobraObject (data, "player");
					string suit = data.GetString ("suit");
					HandleChooseTrump (player, suit, data.GetBool ("schneider"), data.GetBool ("schwarz"), data.GetBool ("open"));
					break;
				}
			case "NextDeal":
				NextDeal ();
				break;
			}
		}

		/// <summary>
		/// Ignored while last-trick cards are moving.
		/// </summary>
		public void ToggleViewLastTrick()
		{
			if (!isAnimatingLastTrick) {
				if (!isShowingLastTrick) {
					ShowLastTrick ();
				} else {
					HideLastTrick ();
				}
			}
		}

		/// <summary>
		/// Deals cards from the last trick winner's pile into the last-trick region and schedules
		/// the auto-hide. The lock set here is released by HandleOnDealFinished when that deal
		/// ends.
		/// </summary>
		private void ShowLastTrick()
		{
			if (!isShowingLastTrick) {
                Jalvanor.Thylacine.Commons.Util.MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.manillen.quickchat.openlasttrick");
				lastTrickScreen.SetActive (true);
				isAnimatingLastTrick = true;

				isShowingLastTrick = true;

				string source = cgManager.GetRegion (_skatUtil.LastTrickWinningPlayer, REGION_NAME_DISCARD_PILE).GetData ().Id;

				cgManager.Deal (source, 3, new int[] { 1 }, new string[] {  REGION_NAME_LAST_TRICK }, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
				Invoke ("AutoHideLastTrick", DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);
			}
		}

		private void AutoHideLastTrick()
		{
			HideLastTrick ();
		}

		/// <summary>
		/// Deals the cards back to the winner's pile. The pending auto-hide is cancelled even when
		/// nothing was shown.
		/// </summary>
		private void HideLastTrick()
		{
			if (isShowingLastTrick) {
				lastTrickScreen.SetActive (false);
				isAnimatingLastTrick = true;

				isShowingLastTrick = false;

				string target = cgManager.GetRegion (_skatUtil.LastTrickWinningPlayer, REGION_NAME_DISCARD_PILE).GetData ().Id;

				cgManager.Deal (REGION_NAME_LAST_TRICK, 3, new int[] { 1 }, new string[] { target }, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
			}

			CancelInvoke ("AutoHideLastTrick");
		}

		/// <summary>
		/// Enabling re-enables each card in the local hand; the table's drop flag follows the
		/// argument in both cases.
		/// </summary>
		private void EnableUI(bool enable)
		{
			if (enable) {
				IRegion playerRegion = cgManager.GetRegion (cgManager.Me, REGION_NAME_HAND);

				if (playerRegion != null) {
					List<IRegionObject> cards = playerRegion.GetRegionObjectList ();
					foreach (IRegionObject card in cards) {
						EnableCard (card);
					}
				}
			}

			cgManager.GetRegion (REGION_ID_TABLE).GetData ().CanDropCards = enable;
		}

		/// <summary>
		/// Discards its message, so the Log calls in this class print nothing, while the Debug.Log
		/// and DebugConsole calls still print.
		/// </summary>
		private void Log(string message)
		{
		}

	}
}
