/*
 * Runs one two-player Gin Rummy round on top of ClassicGame. Awake sets up data paths, the
 * game-state recorder and the AI container. StartGame picks a dealer and shuffles. Dealing gives
 * each hand 10 cards, moves the rest of the deck to the stock pile, turns up one card and offers
 * it to the non-dealer. The master client then drives turns through ActivatePlayer action strings.
 * Pass, knock and continue travel as request/confirm room-message pairs that only the master
 * confirms. A knock starts a coroutine chain: discard, lay melds, lay off, deadwood labels and
 * round end. Private flags track which phase has been reached and gate the card and AI handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using System;
using JalvaNor.Bulldog.Game.GinRummy.View;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.AI;
using UnityEngine.UI;
using TMPro;

namespace JalvaNor.Bulldog.Game.GinRummy
{
	public class GinRummyGame : ClassicGame
	{
		/// <summary>
		/// Records the round as game-flow nodes: pickups, discards, player info and final scores.
		/// It is exposed through the GameStateUtil property.
		/// </summary>
		protected GameStateUtil gameStateUtil;

		/// <summary>
		/// Makes the draw, discard and knock decisions for automated turns. IsAbleToKnock and
		/// LayMeldsOnTable also use its hand analysis for human players.
		/// </summary>
		protected GinRummyAIContainer aiContainer;

		/// <summary>
		/// Holds the last value passed to EnableUI, so the discard pile's drop permission is
		/// written only when the value flips.
		/// </summary>
		private bool ui = false;

		public GameObject PassButton;
		public GameObject KnockButton;
		public GameObject ContinueButton;

		public GameObject ScoreBoard;
		public TextMeshPro MyScoreText;
		public TextMeshPro OtherPlayerScoreText;

		private const String REGION_ID_MAIN_PLAYER = "player-0";
		private const String REGION_ID_OTHER_PLAYER = "player-1";
		private const String REGION_ID_STOCK_PILE = "stock-pile";
		private const String REGION_ID_DISCARD_PILE = "discard-pile";
		/// <summary>
		/// Prefixes that take a suffix of 0, 1 or 2; each player has three knock piles, which hold
		/// the melds laid down after a knock.
		/// </summary>
		private const String REGION_ID_PARTIAL_MAIN_PLAYER_KNOCK_PILE = "player-0-knock-pile-";
		private const String REGION_ID_PARTIAL_OTHER_PLAYER_KNOCK_PILE = "player-1-knock-pile-";
		private const String REGION_ID_MAIN_PLAYER_DEADWOOD_PILE = "player-0-deadwood-pile";
		private const String REGION_ID_OTHER_PLAYER_DEADWOOD_PILE = "player-1-deadwood-pile";
		/// <summary>
		/// Names looked up per player through GetRegion(player, name); the default case of
		/// HandleOnCardEnterRegion matches knock piles by this prefix.
		/// </summary>
		private const string REGION_NAME_PARTIAL_KNOCK_PILE = "knock-pile-";
		private const string REGION_NAME_DEADWOOD_PILE = "deadwood-pile";

		/// <summary>
		/// Action strings passed to ActivatePlayer and switched on in ActivateAIHandling,
		/// HandleOnPlayerActivatedWithAction and GotActivated.
		/// </summary>
		private const string PLAYER_ACTION_DRAW_OR_PASS = "draw_or_pass";
		private const string PLAYER_ACTION_AUTO_DRAW_FROM_STOCK = "auto_draw_from_stock";
		private const string PLAYER_ACTION_DRAW_CARD = "draw_card";
		private const string PLAYER_ACTION_DISCARD_CARD_OR_KNOCK = "discard_card_or_knock";
		private const string PLAYER_ACTION_END = "knock";

		/// <summary>
		/// Room commands. Any client may send a Request* command, but only the master acts on it,
		/// and it answers every client with the matching confirm command.
		/// </summary>
		public const String RoomCmdCompleteDealIfNeeded = "CompleteDealIfNeeded";

		public const String RoomCmdRequestPass = "RequestPass";
		public const String RoomCmdPass = "Pass";

		public const String RoomCmdRequestKnock = "RequestKnock";
		public const String RoomCmdKnock = "Knock";
		public const String RoomCmdKnockPhaseStarted = "KnockPhaseStarted";
		public const String RoomCmdUpdateUIOnKnock = "UpdateUIOnKnock";

		public const String RoomCmdRequestContinue = "RequestContinue";
		public const String RoomCmdContinue = "Continue";

		/// <summary>
		/// Deal and turn-up progress. _secondDealFinished is set once the deck-to-stock move has
		/// started, _upturnMoved once the first stock card is sent to the discard pile, and
		/// _hasCreatedDiscardPile once that card has arrived.
		/// </summary>
		private bool _secondDealFinished = false;
		private bool _hasCreatedDiscardPile = false;
		private bool _upturnMoved = false;

		/// <summary>
		/// Knock progress. _knockPhase suppresses normal turn advance on discards,
		/// avatarsRepositioned makes RepositionAvatars run once, and _knockPhaseFinished allows
		/// continue requests.
		/// </summary>
		private bool _knockPhase = false;
		private bool avatarsRepositioned = false;
		private bool _knockPhaseFinished = false;

		/// <summary>
		/// Set by RoomCmdContinue, or for an AI opponent by LayOffCardsOnKnockerMelds. The master
		/// finishes the round once its own player has continued and the other has too or is AI.
		/// </summary>
		private bool _mePlayerContinue = false;
		private bool _otherPlayerContinue = false;
		/// <summary>
		/// Delay in seconds before an automatic draw from stock or an automatic knock discard.
		/// </summary>
		private static float AUTOMATED_ACTION_TIME = 2.5f;

		/// <summary>
		/// Seconds after lay-off before the round is finished anyway if nobody presses continue.
		/// </summary>
		private static float AUTOMATIC_ROUND_FINISHED_TIME = 20.0f;

		public GinRummyGame() : base()
		{

		}

		public override GameStateUtil GameStateUtil 
		{
			get {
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

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                return new ScoreScreenInfoGeneraterSortedNoTeams(true);
            }
        }

        /// <summary>
        /// Points the base layout and deck loaders at the Gin Rummy config and makes the deck the
        /// region that dealing starts from.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            gameDataPath = "GameConfig/Layout/GinRummy";
			deckDataPath = "GameConfig/DeckData/GinRummy_data";
			startRegion = REGION_ID_DECK;

			gameStateUtil = new GameStateUtil("ginrummy", "1.0");
			// The state recorder is told the game started, passing the room's first player.
			gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

			aiContainer = new GinRummyAIContainer (this);
        }

        protected override void ApplyPreLayout()
        {
			base.ApplyPreLayout ();

			// Configure sorting order of cards
			CCGManager.SuitSortIndex = new List<SUIT>(new SUIT[] {
				SUIT.SPADES,
				SUIT.HEARTS,
				SUIT.CLUBS,
				SUIT.DIAMONDS,
			});
			// Ace is placed first, so hands sort ace-low, as in Gin Rummy runs.
			CCGManager.RankSortIndex = new List<int>(new int[] {
				(int)RANK.Ace,
				(int)RANK.Two,
				(int)RANK.Three,
				(int)RANK.Four,
				(int)RANK.Five,
				(int)RANK.Six,
				(int)RANK.Seven,
				(int)RANK.Eight,
				(int)RANK.Nine,
				(int)RANK.Ten,
				(int)RANK.Jack,
				(int)RANK.Queen,
				(int)RANK.King,
			});
		}

        protected override void ApplyPostLayout()
        {
			base.ApplyPostLayout ();

			// Shows each side's points from the PointManager on the scoreboard, which stays hidden
			// until dealing starts.
			MyScoreText.text = GameManager.Singleton.PointManager.GetPoints(CCGManager.Me).ToString();
			OtherPlayerScoreText.text = GameManager.Singleton.PointManager.GetPoints(GetNotMePlayer()).ToString();

			// Knock and deadwood piles sort by suit, then rank, so laid-down runs appear in order.
			for (int i = 0; i < 3; i++) {
				CGManager.GetRegion(REGION_ID_PARTIAL_MAIN_PLAYER_KNOCK_PILE + i).SetSort("suit_rank");
				CGManager.GetRegion(REGION_ID_PARTIAL_OTHER_PLAYER_KNOCK_PILE + i).SetSort("suit_rank");
			}

			CGManager.GetRegion(REGION_ID_MAIN_PLAYER_DEADWOOD_PILE).SetSort("suit_rank");
			CGManager.GetRegion(REGION_ID_OTHER_PLAYER_DEADWOOD_PILE).SetSort("suit_rank");
		}

		/// <summary>
		/// Binds the local player to the player-0 regions and the opponent to the player-1 regions.
		/// "Main player" therefore means the local viewer, not room index 0, on every client.
		/// </summary>
		protected override void AssignPlayersToRegions()
		{
			cgManager.GetRegion(REGION_ID_MAIN_PLAYER).SetPlayer(cgManager.Me);
			cgManager.GetRegion(REGION_ID_OTHER_PLAYER).SetPlayer(GetNotMePlayer());

			for (int i = 0; i < 3; i++)
			{
				cgManager.GetRegion(REGION_ID_PARTIAL_MAIN_PLAYER_KNOCK_PILE + i).SetPlayer(cgManager.Me);
				cgManager.GetRegion(REGION_ID_PARTIAL_OTHER_PLAYER_KNOCK_PILE + i).SetPlayer(GetNotMePlayer());
			}

			cgManager.GetRegion(REGION_ID_MAIN_PLAYER_DEADWOOD_PILE).SetPlayer(cgManager.Me);
			cgManager.GetRegion(REGION_ID_OTHER_PLAYER_DEADWOOD_PILE).SetPlayer(GetNotMePlayer());
		}

        protected override void AssignPlayersToAvatars()
        {
			// Rotates room indices so the local player gets avatar slot 0. Example with two
			// players and me at index 1: i=0 gives (0+2-1)%2=1, and i=1 gives 0.
			int indexMe = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);

			for(int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
			{
				int index = (i + GameManager.Singleton.CurrentRoom.Players.Count - indexMe) % GameManager.Singleton.CurrentRoom.Players.Count;
				if (avatars.ContainsKey(index))
				{
					avatars[index].SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
				}
			}
		}

        protected override void StartGame()
        {
			CobraPlayer player1 = GameManager.Singleton.CurrentRoom.Players[0];
			CobraPlayer player2 = GameManager.Singleton.CurrentRoom.Players[1];

			// The player with fewer last-round points deals, so the other player, as non-dealer,
			// is offered the turned-up card first.
			if (GameManager.Singleton.PointManager.GetPointsLastRound(player1) < GameManager.Singleton.PointManager.GetPointsLastRound(player2))
			{
				CGManager.Dealer = player1;
			}
			else if (GameManager.Singleton.PointManager.GetPointsLastRound(player1) > GameManager.Singleton.PointManager.GetPointsLastRound(player2))
			{
				CGManager.Dealer =player2;
			}
			else
			{
				// On a tie, for example both at 0 in the first round, each player has an even
				// chance of being dealer.
				float random = UnityEngine.Random.Range(0.0f, 100.0f);
				if(random < 50.0f)
				{
					CGManager.Dealer = player1;
				}
				else
				{
					CGManager.Dealer = player2;
				}
			}

			//Start game
			CGManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        /// <summary>
        /// Shows the dealer icon and scoreboard, then deals the first phase; when it ends,
        /// HandleOnDealFinished moves the remaining deck to the stock pile.
        /// </summary>
        protected override void StartDealingCards()
        {
			Log ("Dealer::" + CCGManager.Dealer.ToString());
			Log ("Master::" + CCGManager.Master.ToString());
			ShowDealerIcon();
			ScoreBoard.SetActive(true);
			// Initial deal: 1 card for each player one at a time until we deal 10 cards each - 1 - 2 - 1 - 2 etc

			Log("Start dealing cards");
			List<string> toRegions = new List<string>();
			foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players)
			{
				// Hand regions are collected in room player order, so dealing alternates between
				// the two hands in that order.
				toRegions.Add(cgManager.GetRegion(p, REGION_NAME_HAND).GetData().Id);
			}

			// Ten rounds of one card to each hand region, animated with the base class delays.
			CCGManager.Deal(startRegion, 
				10, 
				new int[]{ 1 }, 
				toRegions.ToArray(),
				DELAY_BETWEEN_EACH_DEALT_REGION, 
				DELAY_BETWEEN_EACH_DEALT_CARD,
				true, // Spread the cards over the most commonly used behavior of the "to" regions
				false,
				false);
		}

        /// <summary>
        /// Skips any deal still animating. It returns every card to the deck, then instantly gives
        /// 10 cards to each hand and 32 to the stock pile. It runs from the master's room message
        /// and from the first drop on the discard pile. Both flags are set first, so a second call
        /// does nothing.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
			Log("Complete Deal If Needed");
			// If the deal was still going on, immediately dump the remaining cards;
			if (!dealIsFinished || !_secondDealFinished)
			{
				Log("CompleteDealIfNeeded::Is needed indeed");
				dealIsFinished = true;

				_secondDealFinished = true;
				ReturnAllCardsToDeck();

				List<string> toRegions = new List<string>();
				foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players) {
					toRegions.Add (cgManager.GetRegion (p, REGION_NAME_HAND).GetData ().Id);
				}
				CCGManager.InstantDeal(REGION_ID_DECK, 10, new int[]{ 1 }, toRegions.ToArray());
				CCGManager.InstantDeal (REGION_ID_DECK, 1, new int[] { 32 }, new string[] { REGION_ID_STOCK_PILE });
				// Layout waits half a second so the instant deal can settle before both hands are
				// re-sorted.
				StartCoroutine(DelayedSortAndLayout());
			}
		}

        /// <summary>
        /// Runs twice. The first call, after the hands are dealt, sets _secondDealFinished and
        /// moves the rest of the deck to stock. MoveCardsFinished then calls this method again, and
        /// that call takes the else branch.
        /// </summary>
        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
			base.HandleOnDealFinished (fromRegion);
			Log("HandleOnDealFinished");
			// Secong deal
			if(!_secondDealFinished)
			{
				_secondDealFinished = true;
				cgManager.MoveCards(cgManager.GetRegion(REGION_ID_DECK), cgManager.GetRegion(REGION_ID_STOCK_PILE), new Action(MoveCardsFinished));
				Log("Second deal started");
			}
			// Second deal finished 
			else
			{
				// Only the master turns up the first card and activates a player; every client
				// records player info and installs the grouped hand sort.
				gameStateUtil.SetPlayerInfo(CCGManager, true);
				EnableUI(true);

				// Move first card to discard pile to select first player to select first card from
				// Only for master
				if (CCGManager.IsMaster)
				{
					Log("Non dealer activated");

					CobraObject data = new CobraObject();
					// Sent to all clients so any client still animating the deal jumps to the
					// finished state; clients already done see both flags set and do nothing.
					data.Put(COMMAND, RoomCmdCompleteDealIfNeeded);
					CCGManager.SendRoomMessage(data, true);

					List<IRegionObject> stockPile = CGManager.GetRegion(REGION_ID_STOCK_PILE).GetRegionObjectList();
					IRegion discardPile = CGManager.GetRegion(REGION_ID_DISCARD_PILE);
					// Set before the move, so DetermineAIHandling's own turn-up branch cannot move
					// a second card.
					_upturnMoved = true;
					// The last element of a region's list is its top card.
					cgManager.MoveCardToRegion(stockPile.Last<IRegionObject>(), discardPile);

					// Make the non dealer the active player and ask him to make the first move
					CCGManager.ActivatePlayer(GetNonDealer(), PLAYER_ACTION_DRAW_OR_PASS, DEFAULT_ACTION_TIME, false);
				}

				//Initialize grouping
				((GroupHandLayout)this.cgManager.GetRegion(REGION_ID_MAIN_PLAYER).LayoutBehavior).GroupedSort = new GinRummySort();
				// GinRummySort groups the local hand's cards, assuming its layout is a
				// GroupHandLayout.
				this.cgManager.GetRegion(REGION_ID_MAIN_PLAYER).SortAndLayout();
			}
		}

		private void MoveCardsFinished()
		{
			this.HandleOnDealFinished(cgManager.GetRegion(REGION_ID_DECK));
		}

		private IEnumerator DelayedSortAndLayout()
		{
			yield return new WaitForSeconds(0.5f);

			this.cgManager.GetRegion(REGION_ID_MAIN_PLAYER).SortAndLayout();
			this.cgManager.GetRegion(REGION_ID_OTHER_PLAYER).SortAndLayout();
		}

        /// <summary>
        /// Only the active player may move cards. A hand accepts a card while it holds fewer than
        /// 11, so a 10-card hand can draw exactly one. The discard pile always accepts, and any
        /// other region refuses.
        /// </summary>
        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            this.Log("Handle request card enter region with id " + region.GetData().Id + " and name " + region.GetData().Name);
			if (player != CCGManager.ActivePlayer)
            {
				return false;
			}

			switch (region.GetData ().Id) {
			case REGION_ID_MAIN_PLAYER:
				if (CCGManager.GetRegion(REGION_ID_MAIN_PLAYER).GetRegionObjectList().Count < 11) {
					return true;
				} else {
					return false;
				}
			case REGION_ID_OTHER_PLAYER:
				if (CCGManager.GetRegion(REGION_ID_OTHER_PLAYER).GetRegionObjectList().Count < 11) {
					return true;
				} else {
					return false;
				}
			case REGION_ID_DISCARD_PILE:
				EnableUI (true);
				// A drop on the discard pile before its first card has arrived forces the deal to
				// finish.
				if(!_hasCreatedDiscardPile)
				{
					CompleteDealIfNeeded();
				}
				return true;
			default:
				return false;
			}
		}

        /// <summary>
        /// Reacts to every card arrival outside dealing: records pickups and discards, advances the
        /// turn after a discard and spots the start of meld display. Under the master, a draw
        /// re-activates the drawing player for the discard-or-knock step.
        /// </summary>
        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
        {
			base.HandleOnCardEnterRegion(region, obj);
            if (CCGManager.IsDealing)
            {
                return;
            }

			switch (region.GetData().Id)
			{
				case REGION_ID_MAIN_PLAYER:
						//gamestate
						Dictionary<string, object> cardStateDataMePickupCard = new Dictionary<string, object>();
						cardStateDataMePickupCard.Add ("card", gameStateUtil.CreateCardNode (obj));

						gameStateUtil.AddDataToNode (gameStateUtil.AddNode ("gameflow", null, "pickup-card", obj.GetOwner()), cardStateDataMePickupCard);

						// Check for 11 cards in hand - show discard button
						if (CCGManager.ActivePlayer != null && CCGManager.ActivePlayer.IsMe () && CCGManager.GetRegion(CCGManager.Me, REGION_NAME_HAND).GetRegionObjectList().Count >= 11) {
							if (IsAbleToKnock (CCGManager.Me)) {
								KnockButton.SetActive (true);
							}

							if (CCGManager.IsMaster) {
								CCGManager.ActivatePlayer (CCGManager.ActivePlayer, PLAYER_ACTION_DISCARD_CARD_OR_KNOCK, DEFAULT_ACTION_TIME, true);
							}
						}
				break;

				case REGION_ID_OTHER_PLAYER:
					Dictionary<string, object> cardStateDataOtherPlayerPickupCard = new Dictionary<string, object>();
					cardStateDataOtherPlayerPickupCard.Add ("card", gameStateUtil.CreateCardNode (obj));
					gameStateUtil.AddDataToNode (gameStateUtil.AddNode ("gameflow", null, "pickup-card", obj.GetOwner()), cardStateDataOtherPlayerPickupCard);

					// Check for 11 cards in hand - show discard button
					if (CCGManager.ActivePlayer != null && !CCGManager.ActivePlayer.IsMe() && CCGManager.IsMaster) {
						CCGManager.ActivatePlayer(CCGManager.ActivePlayer, PLAYER_ACTION_DISCARD_CARD_OR_KNOCK, DEFAULT_ACTION_TIME, true);
					}
				break;
				case REGION_ID_DISCARD_PILE:
					Log ("Card entered region REGION_ID_DISCARD_PILE");
					// Only the top discard stays enabled, so only it can be drawn.
					DisableAllCardsExceptTopOne(REGION_ID_DISCARD_PILE);

					//gamestate
					Dictionary<string, object> cardStateDataDiscardCard = new Dictionary<string, object>();
					cardStateDataDiscardCard.Add ("card", gameStateUtil.CreateCardNode (obj));
					gameStateUtil.AddDataToNode (gameStateUtil.AddNode ("gameflow", null, "throw-card", obj.GetOwner()), cardStateDataDiscardCard);

					// The first card to arrive is the turned-up card; it only marks the pile as
					// created and does not advance the turn.
					if(!_hasCreatedDiscardPile)
					{
						_hasCreatedDiscardPile = true;
						Log("_hasCreatedDiscardPile = true;");
					}
					else // Round start, second discard
					{
						EnableCard(obj);
						// Re-enables the discarder's hand, including any card DisableCard left off
						// when it was taken from the discard pile.
						EnableCards(CCGManager.GetRegion(CCGManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList());
						if (!_knockPhase && CCGManager.IsMaster)
						{
							// If no more cards in the stock pile
							if(CCGManager.GetRegion(REGION_ID_STOCK_PILE).GetRegionObjectList().Count <= 2)
							{
								SendRoundFinishedMessage();
							}
							else
							{
								//Provide last discarded card to AI
								Log("Activate next player");
								// The AI container is told the discarded card before the opponent
								// is activated to draw.
								aiContainer.CardDiscardedByPlayer (obj, obj.GetOwner ());

								CCGManager.ActivatePlayer(GetNextPlayer(), PLAYER_ACTION_DRAW_CARD, DEFAULT_ACTION_TIME, true);
							}
						} else if (_knockPhase)
						{
							// I need to do this after the cards are enabled, to be able to show up facedown, but still be disabled
							obj.FaceDown ();
						}
					}
					break;
				default:
					String regionName = region.GetData().Name;
					// The first card to land in any knock pile, after dealing, moves both avatars
					// once. The length check requires a suffix after the prefix.
					if (_hasCreatedDiscardPile && regionName.Length > REGION_NAME_PARTIAL_KNOCK_PILE.Length && regionName.Contains(REGION_NAME_PARTIAL_KNOCK_PILE) && !avatarsRepositioned) {
						avatarsRepositioned = true;
						RepositionAvatars ();
					}
					break;
			}
		}

		/// <summary>
		/// Outside dealing and the turn-up, a draw from stock or discard re-enables the new top
		/// card and tells the AI container who drew what.
		/// </summary>
		protected override void HandleOnCardExitRegion(IRegion region, IRegionObject obj)
		{
			base.HandleOnCardExitRegion(region, obj);
			if (CCGManager.IsDealing|| !_hasCreatedDiscardPile)
			{
				return;
			}

			switch (region.GetData().Id)
			{
				case REGION_ID_STOCK_PILE:
					DisableAllCardsExceptTopOne(REGION_ID_STOCK_PILE);
					aiContainer.CardDrawnFromStockPile(obj, CCGManager.ActivePlayer);
				break;
				case REGION_ID_DISCARD_PILE:
					if(!_knockPhase)
					{
						DisableAllCardsExceptTopOne(REGION_ID_DISCARD_PILE);
						aiContainer.CardDrawnFromDiscardPile(obj, CCGManager.ActivePlayer);
						// The taken card stays disabled until the next card enters the discard
						// pile and re-enables the active player's hand.
						DisableCard(obj);
					}
				break;
				default:
				break;
			}
		}

		/// <summary>
		/// Enables only the last card, the top of the pile, and disables the rest; an empty region
		/// is left unchanged.
		/// </summary>
		private void DisableAllCardsExceptTopOne(string regionId)
		{
			List<IRegionObject> cards = CCGManager.GetRegion(regionId).GetRegionObjectList();
			for(int x = 0; x < cards.Count; x++)
			{
				if(x == cards.Count - 1)
				{
					cards[x].Enable();
				}
				else
				{
					cards[x].Disable();
				}
			}
		}

        /// <summary>
        /// Master only. It works out from the flags and hand sizes what the active player has to
        /// do, then resumes or starts that automated step.
        /// </summary>
        protected override void DetermineAIHandling()
        {
			if (!CCGManager.IsMaster)
			{
				return;
			}

			Log("DetermineAIHandling");
		
			if (CCGManager.IsDealing || !_secondDealFinished || !_hasCreatedDiscardPile) // ignore this even on second deal
			{
				Log("DetermineAIHandling::CCGManager.IsDealing  || !_secondDealFinished");
				// Fallback turn-up for when HandleOnDealFinished's master branch has not run. It
				// is guarded by _upturnMoved so the card is moved only once.
				if (!_hasCreatedDiscardPile && !_upturnMoved && !CCGManager.IsDealing && _secondDealFinished
					&& CGManager.GetRegion(REGION_ID_STOCK_PILE).GetRegionObjectList().Count > 0)
				{
					// only for AI
					IRegion discardPile = CGManager.GetRegion(REGION_ID_DISCARD_PILE);
					_upturnMoved = true;
					cgManager.MoveCardToRegion(cgManager.GetRegion(REGION_ID_STOCK_PILE).GetRegionObjectList().Last<IRegionObject>(), discardPile);

					// Make the non dealer the active player and ask him to make the first move
					CCGManager.ActivatePlayer(GetNonDealer(), PLAYER_ACTION_DRAW_OR_PASS, DEFAULT_ACTION_TIME, false);
				}
			} else if (_knockPhase) {
				// In the knock phase, an 11-card hand means the knocker has not discarded yet. Two
				// non-empty hands mean melds are not laid, and two empty hands mean only the
				// lay-off is left.
				if (CCGManager.GetRegion (REGION_ID_MAIN_PLAYER).GetRegionObjectList().Count != 0 && CCGManager.GetRegion (REGION_ID_OTHER_PLAYER).GetRegionObjectList ().Count != 0
					) {
					if (CCGManager.GetRegion (REGION_ID_MAIN_PLAYER).GetRegionObjectList ().Count == 11 || CCGManager.GetRegion (REGION_ID_OTHER_PLAYER).GetRegionObjectList ().Count == 11) {
						// 1. Select a card to discard
						// 2. Show cards
						StartCoroutine (AutoShowCardsOnKnock (CCGManager.ActivePlayer, AUTOMATED_ACTION_TIME));
					} else {
						StartCoroutine (LayMeldsOnTable (CCGManager.ActivePlayer));
					}
				} else if (CCGManager.GetRegion (REGION_ID_MAIN_PLAYER).GetRegionObjectList().Count == 0 && CCGManager.GetRegion (REGION_ID_OTHER_PLAYER).GetRegionObjectList ().Count == 0 
				) {
					// Lay off cards onto knocker's melds
					StartCoroutine (LayOffCardsOnKnockerMelds(CCGManager.ActivePlayer));
				} // Else, wait for the knocking player to discard his card and lay his melds down
			} else if (CCGManager.ActivePlayer != null && GetPlayerLastAction(CCGManager.ActivePlayer) == PLAYER_ACTION_DRAW_OR_PASS)
			{
				// The draw-or-pass decision resumes with whatever time the active avatar has left.
				float time = GetAvatar(CCGManager.ActivePlayer).GetRemainingTime();

				ActivateAIHandling(CCGManager.ActivePlayer, PLAYER_ACTION_DRAW_OR_PASS, time);
			} else if (CCGManager.ActivePlayer != null) {
				int meCount = CCGManager.GetRegion(REGION_ID_MAIN_PLAYER).GetRegionObjectList().Count;
				int otherCount = CCGManager.GetRegion(REGION_ID_OTHER_PLAYER).GetRegionObjectList().Count;
				// Two 10-card hands mean the active player must draw, and an 11-card hand
				// identifies who must discard or knock. Any other count is reported as an error.
				if (meCount == 10 && otherCount == 10) {
					float time = GetAvatar (CCGManager.ActivePlayer).GetRemainingTime ();
					ActivateAIHandling (CCGManager.ActivePlayer, PLAYER_ACTION_DRAW_CARD, time);
				} else if (meCount == 11) {
					float time = GetAvatar(CCGManager.Me).GetRemainingTime();

					ActivateAIHandling (CCGManager.Me, PLAYER_ACTION_DISCARD_CARD_OR_KNOCK, time);
				} else if (otherCount == 11) {
					float time = GetAvatar(GetNotMePlayer()).GetRemainingTime();
					ActivateAIHandling (GetNotMePlayer(), PLAYER_ACTION_DISCARD_CARD_OR_KNOCK, time);
				} else {
					LogError("DetermineAI error! There are either less than 10 cards or more than 11 in one of the hand regions!");
				}
			}
		}

		/// <summary>
		/// Any card in the hand is a legal discard.
		/// </summary>
		public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
		{
			// Any card of the hand may be discarded.
			return cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ();
		}

		protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
		{
			if (!CCGManager.IsMaster)
			{
				return;
			}

			Log("ActivateAIHandling:: player " + player.Name() + " activated with action: " + action);

			float displayTime = time;
			// An AI player acts after a random 1.5 to 6 second delay instead of the given time.
			if (player.IsAI()) {
				displayTime = UnityEngine.Random.Range (1.5f, 6.0f);
			}

			String playerRegion = cgManager.GetRegion (player, REGION_NAME_HAND).GetData ().Id;

			switch (action) {
			case PLAYER_ACTION_DRAW_OR_PASS:
				// Draw-or-pass, draw and discard are automated only for AI players or in quick
				// play; the forced draw from stock is automated for everyone.
				if (player.IsAI () || QuickPlay ()) {
					StartPlayerCoroutine(player, AutoDrawOrPassCard (playerRegion, displayTime));
				}
				break;
			case PLAYER_ACTION_AUTO_DRAW_FROM_STOCK:
				StartPlayerCoroutine(player, AutoDrawCardFromStock (playerRegion, AUTOMATED_ACTION_TIME));
				break;
			case PLAYER_ACTION_DRAW_CARD:
				if (player.IsAI () || QuickPlay ()) {
					List<IRegionObject> discardCards = cgManager.GetRegion (REGION_ID_DISCARD_PILE).GetRegionObjectList ();
					// Needs at least one card in the discard pile, which the turn-up guarantees
					// during normal play.
					IRegionObject topDiscardCard = discardCards [discardCards.Count - 1];

					// The AI takes the top discard if the container wants it; otherwise it takes
					// the top stock card.
					if (aiContainer.DrawCardFromDiscardPile (CGManager.ActivePlayer, topDiscardCard, CCGManager.GetRegion (playerRegion).GetRegionObjectList ())) {
						StartPlayerCoroutine (player, AutoDrawOrDiscardCard (discardCards [discardCards.Count - 1], playerRegion, displayTime));
					} else {
						//AI takes a card from the stock
						StartPlayerCoroutine (player, AutoDrawOrDiscardCard (
							CCGManager.GetRegion (REGION_ID_STOCK_PILE).GetRegionObjectList ().Last<IRegionObject> (), playerRegion, displayTime)); 
					}
				}

				break;
			case PLAYER_ACTION_DISCARD_CARD_OR_KNOCK:
				if (player.IsAI () || QuickPlay()) {
					// An AI that can knock does so at once; otherwise the container picks the
					// discard.
					if (IsAbleToKnock(player))
					{
						StartPlayerCoroutine(player, AutoShowCardsOnKnock(player, displayTime));
					}
					else
					{
						List<IRegionObject> cards = CCGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
						IRegionObject cardToDiscard = aiContainer.GetCardToDiscard(CCGManager.ActivePlayer, cards);
						StartPlayerCoroutine (player, AutoDrawOrDiscardCard(cardToDiscard, REGION_ID_DISCARD_PILE, displayTime));
					}
				}
				break;
			}
		}

        /// <summary>
        /// Sets which piles the local player may take from or drop on for each action, and shows or
        /// hides the Pass and Knock buttons.
        /// </summary>
        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
			base.HandleOnPlayerActivatedWithAction (player, action, time);

			Log(player.Name() + "->HandleOnPlayerActivatedWithAction::" + action);
			RegionBase stockPile = cgManager.GetRegion(REGION_ID_STOCK_PILE).GetData();
			RegionBase discardPile = cgManager.GetRegion(REGION_ID_DISCARD_PILE).GetData();

			switch (action)
			{
				case PLAYER_ACTION_DRAW_OR_PASS:
				{
					if (player.IsMe())
					{
						PassButton.SetActive(true);

						// On draw-or-pass only the turned-up card can be taken, and it may be
						// dropped into the hand.
						stockPile.CanTakeCards = false;
						discardPile.CanTakeCards = true;
						discardPile.CanDropCards = false;
						cgManager.GetRegion(player, REGION_NAME_HAND).GetData().CanDropCards = true;
					}
				}
				break;
				case PLAYER_ACTION_AUTO_DRAW_FROM_STOCK:
				{
					if (player.IsMe())
					{
						stockPile.CanTakeCards = false;
						discardPile.CanTakeCards = false;
						discardPile.CanDropCards = false;
						PassButton.SetActive(false);
					}
				}
				break;
				case PLAYER_ACTION_DRAW_CARD:
				{
					// Every client hides Knock once a new draw turn begins.
					KnockButton.SetActive(false);
					if (player.IsMe())
					{
						stockPile.CanTakeCards = true;
						discardPile.CanTakeCards = true;
						discardPile.CanDropCards = false;
					}
				}
				break;
				case PLAYER_ACTION_DISCARD_CARD_OR_KNOCK:
				{
					PassButton.SetActive(false);

					if (player.IsMe())
					{
						stockPile.CanTakeCards = false;
						discardPile.CanTakeCards = false;
						discardPile.CanDropCards = true;
					}
				}
				break;
				case PLAYER_ACTION_END:
				{
					GetAvatar(player).SetSelected(false);
				}
				break;
			}
		}

        /// <summary>
        /// Discard-or-knock, the end action and an empty action are not passed to the base
        /// activation handling.
        /// </summary>
        protected override void GotActivated(CobraPlayer player, string action, float time)
        {
			//Players need to discard or knock
			if (!PLAYER_ACTION_DISCARD_CARD_OR_KNOCK.Equals (action) && !PLAYER_ACTION_END.Equals (action) && action.IsNotNullOrEmpty ()) {
				base.GotActivated (player, action, time);
			}
		}

        /// <summary>
        /// Handles this game's commands and passes every other command to the base handler.
        /// </summary>
        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {
			String command = data.GetString(COMMAND);
			switch (command)
			{
				case RoomCmdCompleteDealIfNeeded:
					CompleteDealIfNeeded();
					return;
				case RoomCmdRequestPass:
					if (CCGManager.IsMaster)
					{
						CobraPlayer refPlayer = GetPlayerRefFromCobraObject(data, "player");
						HandleRequestPass(refPlayer);
					}
					return;
				case RoomCmdPass:
				{
					CobraPlayer refPlayer = GetPlayerRefFromCobraObject(data, "player");
					HandlePass(refPlayer);
					return;
				}
				case RoomCmdRequestKnock:
					if(CCGManager.IsMaster)
					{
						CobraPlayer refPlayer = GetPlayerRefFromCobraObject(data, "player");
						HandleRequestKnock(refPlayer);
					}
					return;
				case RoomCmdKnock:
				{
					CobraPlayer refPlayer = GetPlayerRefFromCobraObject(data, "player");
					HandleKnock(refPlayer);
					return;
				}
				case RoomCmdKnockPhaseStarted:
				{
					// Every client enters the knock phase, so later discards are turned face down
					// and do not pass the turn.
					_knockPhase = true;
					KnockButton.SetActive(false);
					ScoreBoard.SetActive(false);

					CobraPlayer refPlayer = GetPlayerRefFromCobraObject(data, "player");
					KnockMessage(refPlayer);
					return;
				}
				case RoomCmdUpdateUIOnKnock :
					UpdateUIOnKnock();
					return;
				case RoomCmdRequestContinue:
					if(CCGManager.IsMaster)
					{
						CobraPlayer refPlayer = GetPlayerRefFromCobraObject(data, "player");
						HandleRequestContinue(refPlayer);
					}
				return;
				case RoomCmdContinue:
					CobraPlayer tPlayer = GetPlayerRefFromCobraObject(data, "player");
					if (tPlayer.IsMe())
					{
						_mePlayerContinue = true;
					} else
					{
						_otherPlayerContinue = true;
						Log("HandleOnRoomMessage::_otherPlayerContinue=true");
					}

					HandleContinue(tPlayer);
					// Only the master finishes the round, and only after its own player continued
					// and the other player continued or is AI.
					if(CCGManager.IsMaster && _mePlayerContinue)
					{
						if(_otherPlayerContinue || GetOtherPlayer(CCGManager.Me).IsAI())
						{
							SendRoundFinishedMessage();
						}
					}
					return;
			}

			base.HandleOnRoomMessage(services, room, player, data);
		}

        /// <summary>
        /// With every knock pile empty no knock happened, for example when the stock ran low, so no
        /// points are awarded.
        /// </summary>
        protected override void CalculateScores()
        {
			if (CCGManager.GetRegion("player-0-knock-pile-0").GetRegionObjectList().Count == 0 &&
				CCGManager.GetRegion("player-0-knock-pile-1").GetRegionObjectList().Count == 0 &&
				CCGManager.GetRegion("player-0-knock-pile-2").GetRegionObjectList().Count == 0 &&
				CCGManager.GetRegion("player-1-knock-pile-0").GetRegionObjectList().Count == 0 &&
				CCGManager.GetRegion("player-1-knock-pile-1").GetRegionObjectList().Count == 0 &&
				CCGManager.GetRegion("player-1-knock-pile-2").GetRegionObjectList().Count == 0)
		    {
				return;
			}

			int deadwoodValueMainPlayer = GinRummyUtil.GetDeadwoodValue(CCGManager.GetRegion(REGION_ID_MAIN_PLAYER_DEADWOOD_PILE).GetRegionObjectList());
			int deadwoodValueOtherPlayer = GinRummyUtil.GetDeadwoodValue(CCGManager.GetRegion(REGION_ID_OTHER_PLAYER_DEADWOOD_PILE).GetRegionObjectList());


			// The active player is taken to be the knocker, and the player-0 piles are the local
			// player's.
			int knockerDeadwood = deadwoodValueOtherPlayer;
			int defenderDeadwood = deadwoodValueMainPlayer;
			if (CCGManager.ActivePlayer.IsMe())
			{
				knockerDeadwood = deadwoodValueMainPlayer;
				defenderDeadwood = deadwoodValueOtherPlayer;
			}

			// Worked cases with deadwood counted after lay-off. Knocker 0, defender 12: knocker
			// gets 37. Knocker 8, defender 20: knocker gets 12. Knocker 8, defender 5: the
			// defender gets 28. On a tie, 7 against 7, the defender gets 25.
			if (knockerDeadwood == 0)
			{
				GameManager.Singleton.PointManager.AddPoints(CCGManager.ActivePlayer, defenderDeadwood + 25);
			}
			else if (knockerDeadwood < defenderDeadwood)
			{
				GameManager.Singleton.PointManager.AddPoints (CCGManager.ActivePlayer, defenderDeadwood - knockerDeadwood);
			}
			else
			{
				GameManager.Singleton.PointManager.AddPoints (GetNextPlayer(), knockerDeadwood - defenderDeadwood + 25);
			}

			Dictionary<CobraPlayer, string> finalScores = new Dictionary<CobraPlayer, string> ();

			// The state recorder ends the game with each player's last-round points as text.
			foreach (var player in GameManager.Singleton.CurrentRoom.Players) {
				finalScores.Add (player, GameManager.Singleton.PointManager.GetPointsLastRound(player) + string.Empty); 
			}

			gameStateUtil.GameEnded (finalScores);
			Debug.Log(gameStateUtil.ToString());
		}

        public override int GetGameEntryDataValue1(CobraPlayer player)
        {
			return GameManager.Singleton.PointManager.GetPointsLastRound(player);
		}

        /// <summary>
        /// Returns the player's own last-round points if they are nonzero, otherwise the opponent's
        /// points negated. A loser on 0 facing a winner on 28 gets -28.
        /// </summary>
        public override int GetGameEntryDataValue2(CobraPlayer player)
        {
			if (GameManager.Singleton.PointManager.GetPointsLastRound(player) != 0) {
				return GameManager.Singleton.PointManager.GetPointsLastRound (player);
			} else {
				return -GameManager.Singleton.PointManager.GetPointsLastRound (GetOtherPlayer (player));
			}
		}

        protected override void CalculatePlayerWinnings()
        {
			// The local player is credited with the game when they scored in the last round.
			if(GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) > 0)
            {
				GameManager.Singleton.GainCurrentGame();
			}
		}

		/// <summary>
		/// Gates dropping on the discard pile, writing the flag only when it changes.
		/// </summary>
		private void EnableUI(bool enable)
		{
			if (ui != enable) {
				ui = enable;
				CGManager.GetRegion(REGION_ID_DISCARD_PILE).GetData().CanDropCards = enable;
				Debug.Log("<color=green>" + ui + "</color>");
			}
		}

		//Test AI
		private IEnumerator AutoDrawOrPassCard(String toRegion, float delay)
		{
			yield return new WaitForSeconds(delay);

			Log("Draw or pass coroutine");

			CCGManager.CancelTouchOnHoldingCards();
			CCGManager.StopAllMovement();
			//First discard pile
			IRegionObject discardPileCard = CCGManager.GetRegion(REGION_ID_DISCARD_PILE).GetRegionObjectList().Last<IRegionObject>();

			if (aiContainer.DrawCardFromDiscardPile (CGManager.ActivePlayer, discardPileCard, CCGManager.GetRegion(toRegion).GetRegionObjectList ())) 
			{
				IRegion dealingRegion = cgManager.GetRegion(toRegion);
				cgManager.MoveCardToRegion(discardPileCard, dealingRegion);
			} else
			{
				SendRequestPass (CCGManager.ActivePlayer);
			}
		}

		/// <summary>
		/// Forced draw after both players passed on the turned-up card; it takes the top stock
		/// card.
		/// </summary>
		private IEnumerator AutoDrawCardFromStock(String toRegion, float delay)
		{
			yield return new WaitForSeconds(delay);

			Log("Auto draw card coroutine");

			CCGManager.CancelTouchOnHoldingCards();
			CCGManager.StopAllMovement();
			//From stock
			List<IRegionObject> stockPileCards = cgManager.GetRegion(REGION_ID_STOCK_PILE).GetRegionObjectList();

			IRegion reg = CGManager.GetRegion(toRegion);
			cgManager.MoveCardToRegion (stockPileCards [stockPileCards.Count-1], reg);
		}

		/// <summary>
		/// Moves any given card to any region after the delay; it serves both AI draws and AI
		/// discards.
		/// </summary>
		private IEnumerator AutoDrawOrDiscardCard(IRegionObject card, String toRegion, float delay)
		{
			yield return new WaitForSeconds(delay);

			Log("Draw or discard coroutine");

			CCGManager.CancelTouchOnHoldingCards();
			CCGManager.StopAllMovement();

			IRegion reg = CGManager.GetRegion(toRegion);
			cgManager.MoveCardToRegion(card, reg);
		}

		/// <summary>
		/// Announces the knock to all clients, sets the knock flags locally and lets the AI
		/// container pick the card to discard. The 3-second wait lets that discard finish before
		/// the melds are laid.
		/// </summary>
		private IEnumerator AutoShowCardsOnKnock(CobraPlayer knockingPlayer, float delay)
		{
			yield return new WaitForSeconds(delay);

			//Get rid of one card
			CobraObject data = new CobraObject();
			data = new CobraObject();
			data.Put(COMMAND, RoomCmdKnockPhaseStarted);
			data.Put("player", knockingPlayer.ToCobraObject());
			CCGManager.SendRoomMessage(data, true);

			Log("ShowCardsOnKnock coroutine");

			EnableCards(CCGManager.GetRegion(CCGManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList());

			_knockPhase = true;
			KnockButton.SetActive(false);
			ScoreBoard.SetActive(false);
			CCGManager.CancelTouchOnHoldingCards();
			CCGManager.StopAllMovement();
			List<IRegionObject> playerCards = CCGManager.GetRegion(knockingPlayer, REGION_NAME_HAND).GetRegionObjectList();
			IRegionObject card = aiContainer.GetCardToDiscardOnKnock (CCGManager.ActivePlayer, playerCards); 

			Log("Card to discard on knock " + CombinationUtil.CardToString(card));
			IRegion reg = CGManager.GetRegion(REGION_ID_DISCARD_PILE);
			cgManager.MoveCardToRegion (card, reg);

			yield return new WaitForSeconds(3);

			StartCoroutine (LayMeldsOnTable(knockingPlayer));
		}

		/// <summary>
		/// Lays the knocker's melds first, then the other player's. Runs and then sets fill knock
		/// piles 0, 1, 2 in turn, so 2 runs and 1 set use piles 0, 1 and 2. Deadwood goes to the
		/// deadwood pile, and each meld is followed by a one-second pause.
		/// </summary>
		private IEnumerator LayMeldsOnTable(CobraPlayer knockingPlayer)
		{
			for (int playerLoopIndex = 0; playerLoopIndex < 2; playerLoopIndex++)
			{
				CobraPlayer player;
				if (playerLoopIndex == 0)
				{
					player = knockingPlayer;
				}
				else
				{
					player = GetOtherPlayer(knockingPlayer);
				}

				List<IRegionObject> playerCards = CCGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
				GinRummyHand hand = aiContainer.GetPlayerHand(player, playerCards);
				
				int knockpileIndex = 0;
				foreach (List<IRegionObject> run in hand.Runs)
				{
					foreach (IRegionObject card in run)
					{
						IRegion reg = cgManager.GetRegion(player, REGION_NAME_PARTIAL_KNOCK_PILE + knockpileIndex);
						cgManager.MoveCardToRegion(card, reg);
					}

					knockpileIndex++;

					RepositionKnockPiles(player);

					yield return new WaitForSeconds(1);
				}

				foreach (List<IRegionObject> set in hand.Sets)
				{
					foreach (IRegionObject card in set)
					{
						IRegion reg = cgManager.GetRegion(player, REGION_NAME_PARTIAL_KNOCK_PILE + knockpileIndex);
						cgManager.MoveCardToRegion(card, reg);
					}

					knockpileIndex++;

					RepositionKnockPiles(player);

					yield return new WaitForSeconds(1);
				}

				foreach (IRegionObject card in hand.DeadwoodCards)
				{
					IRegion reg = cgManager.GetRegion(player, REGION_NAME_DEADWOOD_PILE);
					cgManager.MoveCardToRegion(card, reg);
				}

				RepositionKnockPiles(player);

				yield return new WaitForSeconds(1);
			}

			StartCoroutine (LayOffCardsOnKnockerMelds(knockingPlayer));
		}

		/// <summary>
		/// Moves the defender's deadwood onto the knocker's melds, then shows labels and starts the
		/// round end. An empty knocker deadwood pile, a gin, skips lay-off entirely.
		/// </summary>
		private IEnumerator LayOffCardsOnKnockerMelds(CobraPlayer knockingPlayer)
		{
			CobraPlayer notKnockingPlayer = GetOtherPlayer(knockingPlayer);

			// Copied, because moving cards changes the region's own list.
			List<IRegionObject> cards = new List<IRegionObject>(CCGManager.GetRegion(notKnockingPlayer, REGION_NAME_DEADWOOD_PILE).GetRegionObjectList());

			int index = 0;
			while (index < cards.Count && CCGManager.GetRegion(knockingPlayer, REGION_NAME_DEADWOOD_PILE).GetRegionObjectList().Count != 0)
			{
				IRegion toRegion = null;

				for (int i = 0; i < 3; i++)
				{
					IRegion meldPile = cgManager.GetRegion(knockingPlayer, REGION_NAME_PARTIAL_KNOCK_PILE + i);

					List<IRegionObject> meldCards = new List<IRegionObject>();
					if (meldPile != null && meldPile.GetRegionObjectList() != null)
					{
						meldCards.AddRange(meldPile.GetRegionObjectList());
					}
					meldCards.Add(cards[index]);

					// Only piles with three or more cards are melds that can take a card. A run
					// fit is preferred, and a later pile's run fit replaces an earlier one.
					if (meldPile.GetRegionObjectList().Count >= 3)
					{
						if (CombinationUtil.AreAllOfSameSuit(meldCards) && CombinationUtil.AreAllSequentialCards(meldCards))
						{
							toRegion = meldPile;
						}
						else if (toRegion == null && CombinationUtil.IsFourOfAKind(meldCards))
						{
							toRegion = meldPile;
						}
					}
				}

				if (toRegion != null)
				{
					yield return new WaitForSeconds(1);
					cgManager.MoveCardToRegion(cards[index], toRegion);
					cards.Remove(cards[index]);

					// Restarts from the first card, because a laid-off card can extend a run. For
					// example, with run 5-6-7 of hearts and deadwood 3, then 4 of hearts, the 3
					// fails, the 4 fits, and on restart the 3 fits.
					index = 0;

					RepositionKnockPiles(knockingPlayer);
				}
				else
				{
					index++;
				}
			}

			CobraObject data = new CobraObject();
			data.Put(COMMAND, RoomCmdUpdateUIOnKnock);
			CCGManager.SendRoomMessage(data, true);

			// The long time keeps the knocker activated while players read the result.
			CCGManager.ActivatePlayer(knockingPlayer, PLAYER_ACTION_END, 1000.0f, true);

			// The round finishes after the fallback delay even if nobody continues;
			// _knockPhaseFinished now lets continue requests through.
			StartCoroutine (DelayedRoundFinishedMessage (AUTOMATIC_ROUND_FINISHED_TIME));
			_knockPhaseFinished = true;

			yield return new WaitForSeconds (2.5f);

			foreach(CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
			{
				if (player.IsAI())
				{
					Avatar avatar = GetAvatar(player);

					float defaultTime = avatar.DefaultDisplayTime;
					// The display time is shortened only for this chat line and then restored.
					avatar.DefaultDisplayTime = 2.0f;

					if(!_otherPlayerContinue)
					{
						QuickChat.Instance.Say(player, false, "game.ginrummy.ready.1", null);
					}
					else
					{
						QuickChat.Instance.Say(player, false, "game.ginrummy.ready.2", null);
					}

					avatar.DefaultDisplayTime = defaultTime;

					// An AI opponent counts as having pressed continue.
					if(!player.IsMe())
					{
						_otherPlayerContinue = true;
						Log("LayOffCardsOnKnockerMelds::_otherPlayerContinue=true");
					}
				}
			}
		}

		private IEnumerator DelayedRoundFinishedMessage(float delay)
		{
			yield return new WaitForSeconds(delay);
			SendRoundFinishedMessage();
		}

		/// <summary>
		/// Assumes two players. Dealer at index 1 gives index (1+1)%2=0.
		/// </summary>
		public CobraPlayer GetNonDealer()
		{
			int indexDealer = GameManager.Singleton.CurrentRoom.Players.IndexOf(CCGManager.Dealer);
			return GameManager.Singleton.CurrentRoom.Players[(indexDealer + 1) % 2];
		}

		/// <summary>
		/// The opponent of the active player in a two-player room.
		/// </summary>
		protected CobraPlayer GetNextPlayer()
		{
			return GameManager.Singleton.CurrentRoom.Players[(GameManager.Singleton.CurrentRoom.Players.IndexOf(CCGManager.ActivePlayer) + 1) % 2];
		}

		private CobraPlayer GetNotMePlayer()
		{
			return GameManager.Singleton.CurrentRoom.Players[(GameManager.Singleton.CurrentRoom.Players.IndexOf(CCGManager.Me) + 1) % 2];
		}

		private CobraPlayer GetOtherPlayer(CobraPlayer thisPlayer)
		{
			return GameManager.Singleton.CurrentRoom.Players[(GameManager.Singleton.CurrentRoom.Players.IndexOf(thisPlayer) + 1) % 2];
		}

		protected virtual void SetLabelDeadwood(CobraPlayer player, int deadwood)
		{
			String key = "game.ginrummy.deadwoodlabel";
			SetLabelKey(player, key, new string[] { "<b>" + deadwood + "</b>" });
		}

		private bool QuickPlay()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
		}

		/// <summary>
		/// A hand with at most one deadwood card can always knock, discarding that card. Otherwise
		/// the chosen discard's value is subtracted from the deadwood total, and 10 or less allows
		/// a knock: deadwood 19 with a discard worth 9 leaves 10, which passes. A null analysed
		/// hand cannot knock.
		/// </summary>
		private bool IsAbleToKnock(CobraPlayer knocker)
		{
			List<IRegionObject> cards = CCGManager.GetRegion(knocker, REGION_NAME_HAND).GetRegionObjectList();
			GinRummyHand hand = aiContainer.GetPlayerHand(knocker, cards);

			if (hand.Hand != null)
			{
				if (hand.DeadwoodCards.Count <= 1)
				{
					Log("IsAbleToKnock::1 or no deadwood card, you are able to gin");
					return true;
				}
				IRegionObject cardToDiscard = aiContainer.GetCardToDiscardOnKnock(knocker, cards); 
				int deadwoodValue = GinRummyUtil.GetDeadwoodValue(hand.DeadwoodCards) - cardToDiscard.GetData().Value;
				Log("IsAbleToKnock::Deadwood value: " + deadwoodValue);
				if (deadwoodValue <= 10)
				{
					return true;
				}

			}

			return false;
		}

		private void EnableCards(List<IRegionObject> cards)
		{
			foreach(IRegionObject card in cards)
			{
				EnableCard(card);
			}
		}

		private void LogError(string msg, object context = null)
		{
			DebugConsole.LogError(msg, context);
		}

		private void Log(string msg)
		{
			DebugConsole.Log(msg + "\n");
		}

		private void LogException(Exception e, object o)
		{
			DebugConsole.LogException(e, o);
		}

		/// <summary>
		/// Hides the button and asks the master to confirm the pass.
		/// </summary>
		private void OnPass()
		{
			Log ("Pass button clicked");

			PassButton.gameObject.SetActive(false);

			SendRequestPass(CCGManager.Me);
		}

		private void OnKnock()
		{
			Log("Knock button clicked");

			KnockButton.SetActive(false);

			SendRequestKnock(CCGManager.Me);
		}

		private void OnContinue()
		{
			ContinueButton.SetActive(false);

			SendRequestContinue(CCGManager.Me);
		}

		private void SendRequestPass(CobraPlayer player)
		{
			CobraObject data = new CobraObject();
			data.Put(COMMAND, RoomCmdRequestPass);
			data.Put("player", player.ToCobraObject());
			CCGManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// The master confirms only if the requester is still active; stale or duplicate requests
		/// are dropped.
		/// </summary>
		private void HandleRequestPass(CobraPlayer player)
		{
			if (player == CCGManager.ActivePlayer)
			{
				CobraObject data = new CobraObject();
				data.Put(COMMAND, RoomCmdPass);
				data.Put("player", player.ToCobraObject());
				CCGManager.SendRoomMessage(data, true);
			}
		}

		/// <summary>
		/// Runs on every client for the chat line. The non-dealer is offered the turned-up card
		/// first; if they pass, the dealer gets draw-or-pass, and if the dealer also passes the
		/// non-dealer must draw from stock.
		/// </summary>
		private void HandlePass(CobraPlayer player)
		{
			Log(CCGManager.ActivePlayer.Name() + " is passing.");
			Avatar avatar = GetAvatar(player);
			float defaultTime = avatar.DefaultDisplayTime;
			avatar.DefaultDisplayTime = 2.0f;
			QuickChat.Instance.Say(player, false, "game.ginrummy.pass", null);
			avatar.DefaultDisplayTime = defaultTime;

			if (CCGManager.IsMaster)
			{
				if (CCGManager.ActivePlayer == CCGManager.Dealer) {
					CCGManager.ActivatePlayer (GetNextPlayer(), PLAYER_ACTION_AUTO_DRAW_FROM_STOCK, DEFAULT_ACTION_TIME, true);
				} else {
					CCGManager.ActivatePlayer (GetNextPlayer(), PLAYER_ACTION_DRAW_OR_PASS, DEFAULT_ACTION_TIME, true);
				}
			}
		}

		private void SendRequestKnock(CobraPlayer player)
		{
			CobraObject data = new CobraObject();
			data.Put(COMMAND, RoomCmdRequestKnock);
			data.Put("player", player.ToCobraObject());
			CCGManager.SendRoomMessage(data, true);
		}

		private void HandleRequestKnock(CobraPlayer player)
		{
			if (player == CCGManager.ActivePlayer)
			{
				CobraObject data = new CobraObject();
				data.Put(COMMAND, RoomCmdKnock);
				data.Put("player", player.ToCobraObject());
				CCGManager.SendRoomMessage(data, true);
			}
		}

		private void KnockMessage(CobraPlayer player)
		{
			Log (CCGManager.ActivePlayer.Name() + " is knocking.");
			Avatar avatar = GetAvatar(player);
			float defaultTime = avatar.DefaultDisplayTime;
			avatar.DefaultDisplayTime = 2.0f;
			QuickChat.Instance.Say(player, false, "game.ginrummy.knock", null);
			avatar.DefaultDisplayTime = defaultTime;
		}

		/// <summary>
		/// The master stops the knocker's pending automated actions before starting the knock
		/// sequence, so a queued draw or discard cannot run during it.
		/// </summary>
		private void HandleKnock(CobraPlayer player)
		{
			KnockButton.SetActive(false);

			if (CCGManager.IsMaster)
			{
				//Stop all player coroutines
				StopPlayerCoroutines(player);

				StartPlayerCoroutine(player, AutoShowCardsOnKnock(player, AUTOMATED_ACTION_TIME));
			}
		}

		private void SendRequestContinue(CobraPlayer player)
		{
			CobraObject data = new CobraObject();
			data.Put(COMMAND, RoomCmdRequestContinue);
			data.Put("player", player.ToCobraObject());
			CCGManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// Continue is accepted only after lay-off has finished.
		/// </summary>
		private void HandleRequestContinue(CobraPlayer player)
		{
			if(_knockPhaseFinished)
			{
				CobraObject data = new CobraObject();
				data.Put(COMMAND, RoomCmdContinue);
				data.Put("player", player.ToCobraObject());
				CCGManager.SendRoomMessage(data, true);
			}
		}

		/// <summary>
		/// Called after the continue flags are updated. Chat key .1 means exactly one player is
		/// ready, and .2 means both are.
		/// </summary>
		private void HandleContinue(CobraPlayer player)
		{
			Avatar avatar = GetAvatar(player);
			float defaultTime = avatar.DefaultDisplayTime;
			avatar.DefaultDisplayTime = 2.0f;

			if ((_mePlayerContinue && !_otherPlayerContinue) || (_otherPlayerContinue && !_mePlayerContinue))
			{
				QuickChat.Instance.Say(player, false, "game.ginrummy.ready.1", null);
			}
			else
			{
				QuickChat.Instance.Say(player, false, "game.ginrummy.ready.2", null);
			}

			avatar.DefaultDisplayTime = defaultTime;
		}

		/// <summary>
		/// Divides the width between the two bounds among the player's three knock piles by
		/// weighted card count and centres each pile in its slot. Counts 3, 3, 4 give weights 6, 6,
		/// 7, total 19, scale W/19, and centres at 3, 9 and 15.5 scale units from the left edge.
		/// </summary>
		private void RepositionKnockPiles(CobraPlayer player)
		{
			float leftX = CCGManager.TransformTopLeftPosition(0, 50, 0, 0).x;
			float rightX = CCGManager.TransformBottomRightPosition(0, 300, 0, 0).x;

			IRegion knockPile1 = cgManager.GetRegion(player, "knock-pile-0");
			int knockPile1Size = (CCGManager.GetRegion(knockPile1.GetData().Id).GetRegionObjectList().Count) + 3; //3 count for spread offset
			IRegion knockPile2 = cgManager.GetRegion(player, "knock-pile-1");
			int knockPile2Size = (CCGManager.GetRegion(knockPile2.GetData().Id).GetRegionObjectList().Count) + 3; //3 count for spread offset
			IRegion knockPile3 = cgManager.GetRegion(player, "knock-pile-2");
			int knockPile3Size = (CCGManager.GetRegion(knockPile3.GetData().Id).GetRegionObjectList().Count) + 3; //3 count for spread offset

			// A first or second pile with 4 or more cards widens two of the slots by 2 more units.
			if (knockPile1Size >= 7)
			{
				knockPile2Size += 2;
				knockPile3Size += 2;
			}

			if (knockPile2Size >= 7)
			{
				knockPile1Size += 2;
				knockPile2Size += 2;
			}

			int total = knockPile1Size + knockPile2Size + knockPile3Size;

			float totalSpace = Mathf.Abs(rightX - leftX);
			float scale = totalSpace / total;

			Vector3 pos1 = knockPile1.Position;
			pos1.x = leftX + scale * knockPile1Size / 2;
			knockPile1.Position = pos1;

			Vector3 pos2 = knockPile2.Position;
			pos2.x = leftX + (scale * knockPile1Size) + scale * knockPile2Size / 2;
			knockPile2.Position = pos2;

			Vector3 pos3 = knockPile3.Position;
			pos3.x = leftX + (scale * knockPile1Size + scale * knockPile2Size) + scale * knockPile3Size / 2;
			knockPile3.Position = pos3;

			knockPile1.SortAndLayout();
			knockPile2.SortAndLayout();
			knockPile3.SortAndLayout();
		}

		private void RepositionAvatars()
		{
			Avatar meAvatar = GetAvatar(CCGManager.Me);
			// Keeps each avatar's x and zeroes y and z.
			meAvatar.transform.localPosition = new Vector3(meAvatar.transform.localPosition.x, 0, 0);

			Avatar otherAvatar = GetAvatar(GetNotMePlayer());
			otherAvatar.transform.localPosition = new Vector3(otherAvatar.transform.localPosition.x, 0, 0);
		}

		/// <summary>
		/// Runs on every client. Deadwood is counted after lay-off, then shown as avatar labels
		/// together with the Continue button.
		/// </summary>
		private void UpdateUIOnKnock()
		{
			int deadwoodValueMainPlayer = GinRummyUtil.GetDeadwoodValue(CCGManager.GetRegion(REGION_ID_MAIN_PLAYER_DEADWOOD_PILE).GetRegionObjectList());
			int deadwoodValueOtherPlayer = GinRummyUtil.GetDeadwoodValue(CCGManager.GetRegion(REGION_ID_OTHER_PLAYER_DEADWOOD_PILE).GetRegionObjectList());
			
			Avatar avatarMe = GetAvatar(CCGManager.Me);
			
			SetLabelDeadwood(CCGManager.Me, deadwoodValueMainPlayer);
			avatarMe.avatarView.ShowLabel = true;

			Avatar OtherAvatarose = GetAvatar(GetNotMePlayer());
			SetLabelDeadwood(GetNotMePlayer(), deadwoodValueOtherPlayer);
			OtherAvatarose.avatarView.ShowLabel = true;

			ContinueButton.SetActive(true);
		}
	}
}
