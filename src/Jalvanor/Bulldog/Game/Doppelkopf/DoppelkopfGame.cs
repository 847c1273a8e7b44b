/*
 * Runs a four-player Doppelkopf round on the card framework. It deals, collects one bid per
 * player, forms the two teams, lets players make and counter in-game announcements, plays and
 * scores the tricks, and can replay the last trick. Control moves through action strings. The
 * master activates a player with ActivatePlayer. Every client then reacts in
 * HandleOnPlayerActivatedWithAction, while ActivateAIHandling runs coroutines for AI or quick-play
 * turns. Player choices go out as room messages, and HandleOnRoomMessage applies them on every
 * client. The handlers share gametype, highestBidPlayer, maxBidTeam, the per-player announcement
 * dictionaries and mariageTrickCount. MakeTeam seeds maxBidTeam, which the announcement checks and
 * CalculateScores read afterwards.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Model;
using System.Runtime.Remoting;
using Assets.Games.Doppelkopf.Scripts;
using Jalvanor.Thylacine.Commons.View;

namespace JalvaNor.Bulldog.Game.Doppelkopf
{
	/// <summary>
	/// Game controller built on ClassicGame, which it extends by overriding its layout, deal,
	/// activation, message and scoring hooks.
	/// </summary>
	public class DoppelkopfGame : ClassicGame
	{
		/// <summary>
		/// Records bids, thrown cards, tricks and the final result. Awake creates it and marks the
		/// game as started.
		/// </summary>
		protected GameStateUtil gameStateUtil;

		/// <summary>
		/// Decides bids, cards to throw, poverty cards and partner answers for AI-driven turns.
		/// </summary>
		protected DoppelkopfAIContainer aiContainer;

		/// <summary>
		/// Instruction text for the poverty card-passing steps. It may be unassigned, which
		/// CardPassingMessage checks for.
		/// </summary>
		public LocalizedTextMeshPro _passingText;

		/// <summary>
		/// Confirmation button for the poverty exchange. HandleCardsToDismissButton shows it only
		/// while exactly three cards lie on the poverty table.
		/// </summary>
		public GameObject DiscardYourCards;

		/// <summary>
		/// Local player's announcement button. Its label and visibility are set by
		/// SetInGameBidButtonStateAndKey.
		/// </summary>
		public GameObject InGameBidButton;

		/// <summary>
		/// Local player's counter-announcement button, shown by CheckCounterBidButton.
		/// </summary>
		public GameObject CounterBidButton;

		/// <summary>
		/// Bid values are compared numerically in HandleSetBid, so their order is the bid ranking,
		/// and every value from SOLODIAMOND upward counts as a solo. For example, MARRIAGE (1) is
		/// outranked by POVERTY (2), and both are outranked by SOLOCLUBS (4).
		/// </summary>
		public enum BID {
			NORMAL = 0,
			MARRIAGE,
			POVERTY,
			SOLODIAMOND,
			SOLOCLUBS,
			SOLOHEARTS,
			SOLOSPADES,
			SOLOQUEEN,
			SOLOJACK,
			SOLOACE
		};

		/// <summary>
		/// Each Description string serves as a localization key through
		/// DoppelkopfEnumHelper.DescriptionAttr. The integer values also index
		/// InGameBidsRestrictions, so the order must not change. NONE (6) has no key and means no
		/// announcement yet.
		/// </summary>
		public enum InGameBids{
			[Description("game.doppelkopf.re")]
			Re = 0,

			[Description("game.doppelkopf.kontra")]
			Kontra,

			[Description("game.doppelkopf.no90")]
			No90,

			[Description("game.doppelkopf.no60")]
			No60,

			[Description("game.doppelkopf.no30")]
			No30,

			[Description("game.doppelkopf.schwarz")]
			Schwarz,
			NONE,

		};

		/// <summary>
		/// Highest bid accepted so far. It stays NORMAL when every player bids normal.
		/// </summary>
		private BID gametype = BID.NORMAL; 

		/// <summary>
		/// Minimum value of hand cards plus mariageTrickCount for each announcement step, as used
		/// in CheckInGameBidButton. Index 0 gives 11 for Re or Kontra, index 2 gives 10 for No90,
		/// index 3 gives 9 for No60, index 4 gives 8 for No30 and index 5 gives 7 for Schwarz.
		/// Below 7, no announcement is offered.
		/// </summary>
		public static readonly int[] InGameBidsRestrictions = {11, 11, 10, 9, 8, 7}; 

		/// <summary>
		/// Dialog that shows bid choices, waiting messages and the poverty partner question.
		/// </summary>
		public DoppelkopfBidScreen doppelkopfBidScreen;

		public GameObject lastTrickScreen;

		public GameObject lastTrickButton;

		/// <summary>
		/// Per player, the announcement that player's button would make next. SpecialBidAction
		/// executes the stored action.
		/// </summary>
		private Dictionary<CobraPlayer, SpecialAction> inGameBidButtonStates = new Dictionary<CobraPlayer, SpecialAction>(); 

		/// <summary>
		/// Player whose special bid won: the soloist, the marriage holder or the poverty player. It
		/// stays null when no non-normal bid is taken.
		/// </summary>
		private CobraPlayer highestBidPlayer = null;

		/// <summary>
		/// Latest announcement per team, so both teammates share one entry. MakeTeam resets it to
		/// OnNullButton, and CalculateScores reads it.
		/// </summary>
		private Dictionary<Team, SpecialAction> maxBidTeam = new Dictionary<Team, SpecialAction>();

		/// <summary>
		/// Per player, the counter-announcement currently on offer, filled from
		/// DictionaryChangeCounterBidState messages.
		/// </summary>
		private Dictionary<CobraPlayer, SpecialAction> countersBidsState = new Dictionary<CobraPlayer, SpecialAction>();

		/// <summary>
		/// Opponent announcements that team1 has already countered. CheckCounterBidButton stops
		/// offering a counter once an announcement is listed here.
		/// </summary>
		private List<SpecialAction> team1CounterActions = new List<SpecialAction>();
		/// <summary>
		/// Same as team1CounterActions, for team2.
		/// </summary>
		private List<SpecialAction> team2CounterActions = new List<SpecialAction>();

		/// <summary>
		/// True while the last trick is laid out in the last-trick region. It switches the toggle
		/// between showing and hiding.
		/// </summary>
		private bool isShowingLastTrick = false;

		/// <summary>
		/// Set while last-trick cards are moving. HandleOnDealFinished clears it when those moves
		/// end, and ToggleViewLastTrick ignores taps meanwhile.
		/// </summary>
		private bool isAnimatingLastTrick = false;
		/// <summary>
		/// Allowed only after a completed trick reaches a discard pile while the active player
		/// still holds cards. It is cleared as soon as the table fills again.
		/// </summary>
		private bool canViewLastTrick = false;
		/// <summary>
		/// Discard pile that the shown trick was taken from, so HideLastTrick deals the cards back
		/// to that same pile.
		/// </summary>
		private string lastTrickRegionId;
		/// <summary>
		/// Discard pile that most recently received a trick from the table.
		/// </summary>
		private string lastDiscardPileRegionId;
		private CobraPlayer winnerLastTrick;

		public DoppelkopfGame ()
		{
		}

		/// <summary>
		/// Action strings passed to ActivatePlayer. They are matched in both
		/// HandleOnPlayerActivatedWithAction and ActivateAIHandling, so changing one needs both
		/// switches updated.
		/// </summary>
		private const string PLAYER_ACTION_CHOOSE_BID = "choose_bid";
		private const string PLAYER_ACTION_CHOOSE_POVERTYCARDS = "choose_povertycards";
		/// <summary>
		/// Region id of the shared table area where poverty cards are laid down and exchanged.
		/// </summary>
		private const string REGION_TABLE_POVERTY = "deck2";
		private const string PLAYER_ACTION_LOOKING_FOR_TEAMMATE = "wannebe_teammate";

		//Poverty
		private const string PLAYER_ACTION_CHOOSE_POVERTYCARDS_FOR_TEAMMATE = "choose_cards_for_mate";

		/// <summary>
		/// Stays 0 until a marriage resolves, then holds trick number plus one. It is added to the
		/// hand size in every announcement threshold. For example, a partner found on trick number
		/// 1 gives 2, so 8 hand cards count as 10.
		/// </summary>
		private int mariageTrickCount = 0;

		/// <summary>
		/// Calls base.Awake first and then hides both buttons. It sets the layout and deck paths
		/// and creates the state recorder with the first room player as the starting player. Last,
		/// it wires the AI container and bid screen back to this game.
		/// </summary>
		protected override void Awake ()
		{
			
			base.Awake ();
			DiscardYourCards.SetActive(false);
			InGameBidButton.SetActive(false);



			gameDataPath = "GameConfig/Layout/doppelkopf";
			deckDataPath = "GameConfig/DeckData/doppelkopf_default";
			gameStateUtil = new GameStateUtil("doppelkopf", "1.0");
			gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);  

			aiContainer = new DoppelkopfAIContainer(this);
			doppelkopfBidScreen.Game = this;
		}

		protected override void ApplyPreLayout ()
		{
			base.ApplyPreLayout ();

			// Sort orders for hand layout: suits follow NONE, SPADES, HEARTS, CLUBS, DIAMONDS, and
			// ranks run from 13 down to 1.
			CCGManager.SuitSortIndex = new List<SUIT> { 
				SUIT.NONE,
				SUIT.SPADES,
				SUIT.HEARTS,
				SUIT.CLUBS,
				SUIT.DIAMONDS
			};
			CCGManager.RankSortIndex = new List<int> { 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };
			doppelkopfBidScreen.gameObject.SetActive(false);
			lastTrickScreen.SetActive(false);
		}

		/// <summary>
		/// Turns off the collider of every region except the discard piles, so only those regions
		/// still react to touches. Each region is cast to RegionView here.
		/// </summary>
		protected override void ApplyPostLayout ()
		{
			base.ApplyPostLayout ();
			List<IRegion> regionList = cgManager.GetRegions ();
			foreach (IRegion region in regionList) {
				if (region.GetData ().Name != REGION_NAME_DISCARD_PILE) {			
					RegionView regionView = region as RegionView;
					regionView.GetComponent<Collider>().enabled = false;
				}
			}

		}

		/// <summary>
		/// Rotates seating so the local player lands in layout slot 0. For example, with 4 players
		/// and the local player at index 2, player 2 gets slot 0, player 3 slot 1, player 0 slot 2
		/// (-2+4) and player 1 slot 3. Each player's announcement state starts as OnNullButton.
		/// </summary>
		protected override void AssignPlayersToRegions ()
		{
			List<CobraPlayer> Players = CGManager.Room.Players;
			int myindex = Players.FindIndex(
				delegate(CobraPlayer plyr) {
					return plyr.IsMe();
				});

			for (int i = 0; i < CGManager.Room.Players.Count; i++) {

				int locationIndex = i - myindex;

				if (locationIndex < 0) {
					locationIndex += CGManager.Room.Players.Count;
				}

				List<IRegion> regions = CGManager.GetRegionsByPlayerId (locationIndex);
				foreach (IRegion region in regions) {
					region.SetPlayer (CGManager.Room.Players [i]);
				}
				DictionarySetIngameBidButtonState(CGManager.Room.Players[i], new OnNullButton());
			}

		}

		/// <summary>
		/// Does not write the dictionary itself. It broadcasts a DictionaryChange message only when
		/// the new action's bid differs from the stored one, and the message handler stores the
		/// change on every client. Comparing GetBidBack values keeps repeated re-checks from
		/// flooding the room with identical messages.
		/// </summary>
		private void DictionarySetWithRoomMessage(CobraPlayer cobraPlayer, SpecialAction p){
			SpecialAction curr;
			inGameBidButtonStates.TryGetValue(cobraPlayer, out curr);
			if(curr.GetBidBack() != p.GetBidBack()){
				CobraObject data = new CobraObject();
				data.Put(COMMAND, "DictionaryChange");
				data.Put("player", cobraPlayer.ToCobraObject());
				data.Put("action", p.GetType().FullName);
				CGManager.SendRoomMessage(data, true);
			}

		}
		private void DictionarySetIngameBidButtonState(CobraPlayer cobraPlayer, SpecialAction p){
			inGameBidButtonStates[cobraPlayer] = p;
		}

		/// <summary>
		/// Keyed by the player's team, so an announcement by either teammate replaces the team's
		/// single entry.
		/// </summary>
		private void DictionarySetmaxBidTeam(CobraPlayer cobraPlayer, SpecialAction p){
			Team cobraPlayerTeam = CGManager.GetTeamByPlayer(cobraPlayer);
			maxBidTeam[cobraPlayerTeam] = p;
		}
		private void DictionarySetCounterBidState(CobraPlayer cobraPlayer, SpecialAction p){
			countersBidsState[cobraPlayer] = p;
		}


		/// <summary>
		/// Picks each avatar by its hand region's PlayerId, which is the rotated slot from
		/// AssignPlayersToRegions, and resets its point label to 0.
		/// </summary>
		protected override void AssignPlayersToAvatars ()
		{
			if(!cgManager.Room.Players.Any()){
				return;
			}

			foreach (CobraPlayer player in cgManager.Room.Players) {
				IRegion handRegion = cgManager.GetRegion (player, REGION_NAME_HAND);
				int avatarIndex = handRegion.GetData().PlayerId;
				avatars[avatarIndex].avatarView.ShowLabel = true;
				avatars[avatarIndex].SetPlayer(handRegion.GetPlayer());
				SetLabelPoints(player, 0);
			}
			ShowAllAvaters();
		}

		protected override void AssignAIToPlayers ()
		{
			if(!cgManager.Room.Players.Any()){
				return;
			}
			base.AssignAIToPlayers ();
		}

		/// <summary>
		/// After a redeal, RestartGame stores a flag under the theme key and the dealer under
		/// "dealer", so that dealer is reused. Otherwise a random dealer is picked only when none
		/// is set yet. The start region is then fully shuffled.
		/// </summary>
		protected override void StartGame ()
		{

			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
				cgManager.Dealer = (CobraPlayer) GameManager.Singleton.GameData["dealer"];
			else if (cgManager.Dealer == null)
			{
				cgManager.Dealer = cgManager.Room.Players[UnityEngine.Random.Range(0, GameManager.Singleton.CurrentRoom.Players.Count)];
			}
			cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
		}

		public override GameStateUtil GameStateUtil {
			get {
				return gameStateUtil; 
			}
		}

		public override IAIContainer AIContainer {
			get {
				return aiContainer; 
			}
		}

		public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
			get {
				// Returns a new team score generator on every access.
				return new ScoreScreenInfoGeneraterTeamsSimple(false, false);
			}
		}

		protected override void StartDealingCards ()
		{
			ShowDealerIcon ();

			List<IRegion> dealRegions = cgManager.GetDealRegions(cgManager.Dealer, REGION_NAME_HAND);
			// Deals from the start region into the hand regions in the order given by
			// GetDealRegions for the dealer, with the {3, 3, 3, 3} packet pattern and the
			// configured animation delays.
			cgManager.Deal(cgManager.GetRegion (startRegion), 1, new int[]{3, 3, 3, 3}, dealRegions.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD);

		}

		/// <summary>
		/// Runs when the animated deal must be finished at once. It returns all cards to the deck,
		/// deals instantly and then does the same deck-data reload and hand re-sort as
		/// HandleOnDealFinished. dealIsFinished keeps this from running twice.
		/// </summary>
		protected override void CompleteDealIfNeeded ()
		{
			if (!dealIsFinished)
			{
				dealIsFinished = true;
				ReturnAllCardsToDeck();
				List<IRegion> dealRegions = cgManager.GetDealRegions (cgManager.Dealer, REGION_NAME_HAND);
				cgManager.InstantDeal (CGManager.GetRegion (startRegion), 1, new int[]{3}, dealRegions.ToArray ());
				deckDataPath = "GameConfig/DeckData/doppelkopf_normal";
				ReloadDeckData ();
				CGManager.GetRegion (CGManager.Me, REGION_NAME_HAND).SetSort ("suit_rank");
			}
		}

		protected override void HandleOnDealFinished (IRegion fromRegion)
		{
			// This hook also fires when last-trick cards finish moving between a discard pile and
			// the last-trick region. Those moves only end the animation lock and must not start
			// bidding.
			if (fromRegion.GetData ().Name == REGION_NAME_DISCARD_PILE || fromRegion.GetData ().Name == REGION_NAME_LAST_TRICK) {
				DebugConsole.Log ("HandleOnDealFinished from last trick");
				isAnimatingLastTrick = false;
				return;
			}
			DebugConsole.Log ("HandleOnDealFinished");

			base.HandleOnDealFinished (fromRegion);

			aiContainer.CheckOwnHands();
			gameStateUtil.SetPlayerInfo (cgManager, true);
			// Only the master starts bidding, with the player after the dealer. The dealer
			// therefore bids last, which HandleSetBid uses to know the bidding is over.
			if (cgManager.IsMaster)
				cgManager.ActivatePlayer (cgManager.GetNextPlayer (cgManager.Dealer), PLAYER_ACTION_CHOOSE_BID, DEFAULT_ACTION_TIME, true);

			// Switches from the deck data loaded in Awake to the normal-game deck data, then
			// re-sorts the local hand with the new card data.
			deckDataPath = "GameConfig/DeckData/doppelkopf_normal";
			ReloadDeckData ();
			CGManager.GetRegion (CGManager.Me, REGION_NAME_HAND).SetSort ("suit_rank");
		}


		/// <summary>
		/// Runs on every client for each activation. The activated local player gets the
		/// interactive screen, and everyone else gets the matching waiting screen.
		/// </summary>
		protected override void HandleOnPlayerActivatedWithAction (CobraPlayer player, string action, float time)
		{
			base.HandleOnPlayerActivatedWithAction (player, action, time);

			switch (action) {

			case PLAYER_ACTION_CHOOSE_BID: {
				if (player.IsMe ())
					ShowChooseBidScreen ();
				else
					ShowBidBeingChosenScreen ();
					break;
			}
			case PLAYER_ACTION_CHOOSE_POVERTYCARDS: {
				if (player.IsMe ())
					RemovePovertyCardsFromHand (player);
				else
					ShowPovertyCardsAreBeingDiscard ();
				break;
			}
				
			case PLAYER_ACTION_LOOKING_FOR_TEAMMATE: {
				if (player.IsMe ())
					ShowAskingForTeamMate();
				else
					ShowTeamBeingMade();
					break;
			}

			case PLAYER_ACTION_CHOOSE_POVERTYCARDS_FOR_TEAMMATE: {
				if (player.IsMe ())
					ShowAskingForThrowingCardsForMate (player);
				else
					ShowIsDiscardingCards (player);
				break;
			}
			case PLAYER_ACTION_THROW_CARD: {
				OnPlayerMustThrowCard (player);
			}
				break;
			}
		}

		/// <summary>
		/// On the local player's turn it refreshes the announcement button and cancels drags and
		/// movement. It then re-lays the hand and enables only legal cards. On other players' turns
		/// it calls EnableUI(false), which keeps the table closed to drops.
		/// </summary>
		private void OnPlayerMustThrowCard (CobraPlayer player)
		{
			if (player.IsMe ())
			{
				CheckInGameBidButton(player);
				cgManager.CancelTouchOnHoldingCards ();
				cgManager.StopAllMovement ();
				cgManager.GetRegion (player, REGION_NAME_HAND).SortAndLayout ();
				MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
				EnableUI (true);
			}
			else
				EnableUI (false);
		}

		/// <summary>
		/// Offers a counter to the opponents' latest announcement. The local button is hidden
		/// first, then the method returns early when teams are not set, there are no opponents, the
		/// opponents have no entry or their announcement is already countered. Only No60, No30 and
		/// Schwarz (bid values 3 to 5) can be countered.
		/// </summary>
		private void CheckCounterBidButton(CobraPlayer player){
			if (cgManager.Me == player) {
				CounterBidButton.SetActive (false);
			}

			if (maxBidTeam.Count == 0) {
				return;
			}

			List<CobraPlayer> opps = CGManager.GetOpponents(player);
			Team oppsTeam = null;
			if (opps.Count != 0) {
				oppsTeam = CGManager.GetTeamByPlayer (opps[0]); 
			}
			else
				return;

			string team = CGManager.GetTeamByPlayer(player).Name;
			SpecialAction oppsLastBid = null;
			if (maxBidTeam.ContainsKey (oppsTeam)) {
				oppsLastBid = maxBidTeam[oppsTeam];
				if (team == "team1") {
					if (team1CounterActions.Contains(oppsLastBid)) {
						return;
					}
				}
				else
					if (team2CounterActions.Contains(oppsLastBid)) {
					return;
					}
			}
			else
				return;
			int bidBack = (int) oppsLastBid.GetBidBack ();
			//dependiendo del bid hay restricciones en numero de cartas para contrabidear
			if (bidBack > 2 && bidBack != 6) {
				List<IRegionObject> regionObjectList = CGManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList();
				// Threshold is the restriction at bidBack - 2, minus one. For example, opponents
				// announcing No30 (4) read index 2, which is 10, so the counter stays on offer
				// while hand cards plus mariageTrickCount is 9 or more.
				if(regionObjectList.Count + mariageTrickCount >= InGameBidsRestrictions[bidBack - 2] - 1){
					if (team == "team1") {
						if (cgManager.Me == player) {
							CounterBidButton.SetActive(true);
							CounterBidButton.GetComponentsInChildren<LocalizedTextMeshPro>(true)[0].SetKey("game.doppelkopf.Kontrabid", DoppelkopfEnumHelper.DescriptionAttr(oppsLastBid.GetBidBack()));
						}
						DictionaryCounterBidStateWithRoomMessage (player, new OnKontraClickAction());
					}
					else {
						if (cgManager.Me == player) {
							CounterBidButton.SetActive(true);
							CounterBidButton.GetComponentsInChildren<LocalizedTextMeshPro>(true)[0].SetKey("game.doppelkopf.reabid", DoppelkopfEnumHelper.DescriptionAttr(oppsLastBid.GetBidBack()));
						}
						DictionaryCounterBidStateWithRoomMessage (player, new OnReClickAction());
					}
				}
				else{
					DictionaryCounterBidStateWithRoomMessage (player, new OnNullButton());
				}
			}
		}

		/// <summary>
		/// Broadcasts the counter option. The DictionaryChangeCounterBidState handler then stores
		/// it in countersBidsState on every client.
		/// </summary>
		private void DictionaryCounterBidStateWithRoomMessage(CobraPlayer cobraPlayer, SpecialAction p){
			SpecialAction curr;
			countersBidsState.TryGetValue (cobraPlayer, out curr);
			if (curr != p) {
				CobraObject data = new CobraObject ();
				data.Put (COMMAND, "DictionaryChangeCounterBidState");
				data.Put ("player", cobraPlayer.ToCobraObject ());
				data.Put ("action", p.GetType ().FullName);
				CGManager.SendRoomMessage (data, true);
			}
		}

		/// <summary>
		/// Decides which announcement the player may make next from the team's latest announcement
		/// and hand size plus mariageTrickCount. For example, with 11 or more cards and no
		/// announcement yet, team2 is offered Re and team1 Kontra. After Re or Kontra with 10 or
		/// more cards, No90 is offered. After No90 with 9, No60 follows, then No30 at 8 and Schwarz
		/// at 7.
		/// </summary>
		private void CheckInGameBidButton(CobraPlayer player){
			

			Team playerTeam = CGManager.GetTeamByPlayer (player);
			SpecialAction currentPlayerBid = null;
			if (maxBidTeam.ContainsKey (playerTeam)) {
				currentPlayerBid = maxBidTeam[playerTeam];
			}
			//The case when they didnt find a match for marriage
			//so we shouldnt be asked special question until their first "attempt" to gather tricks
			if (gametype == BID.MARRIAGE && mariageTrickCount == 0) {
				DictionarySetWithRoomMessage(player, new OnNullButton());
				SetInGameBidButtonStateAndKey(player,false, null);
				CheckCounterBidButton (player);
				return;
			}

			List<IRegionObject> regionObjectList = CGManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList();
			// Below the last threshold (7) no announcement is possible any more, so the button is
			// cleared.
			if(regionObjectList.Count + mariageTrickCount < InGameBidsRestrictions[InGameBidsRestrictions.Length-1]){
				DictionarySetWithRoomMessage(player, new OnNullButton());
				SetInGameBidButtonStateAndKey(player,false, null);
			}
			else if (regionObjectList.Count + mariageTrickCount >= InGameBidsRestrictions [0] && currentPlayerBid.GetBidBack() == InGameBids.NONE) {
				if (CGManager.TeamList != null) {
					// team2 is the Re side (the clubs queens, the soloist), as counters and scores take it.
					if (CGManager.TeamList [1].Contains (player)) {
						SetInGameBidButtonStateAndKey (player, true, DoppelkopfEnumHelper.DescriptionAttr(InGameBids.Re));
						DictionarySetWithRoomMessage (player, new OnReClickAction ());
					}
					else {
						SetInGameBidButtonStateAndKey (player, true, DoppelkopfEnumHelper.DescriptionAttr(InGameBids.Kontra));
						DictionarySetWithRoomMessage (player, new OnKontraClickAction ());
					}
				}
				else
					DebugConsole.Log ("we shouldn't get here because we should had evry time we start playing teams");
			}
			else {
				// Team has not announced and the hand is already under 11 cards, so the first
				// announcement window has passed. This path returns without checking counters.
				if (currentPlayerBid.GetBidBack() == InGameBids.NONE) {
					if(player == CGManager.Me)
					InGameBidButton.SetActive(false);
					return;
				}
				if (regionObjectList.Count + mariageTrickCount >= InGameBidsRestrictions [2]) {
					if ((int) currentPlayerBid.GetBidBack () == 0 || currentPlayerBid.GetBidBack() == InGameBids.Kontra) {
						SetInGameBidButtonStateAndKey (player, true, DoppelkopfEnumHelper.DescriptionAttr(InGameBids.No90));
						DictionarySetWithRoomMessage (player, new No90Action ());
						CheckCounterBidButton (player);
						return; //Previne la opció de no90 i de no 60 alhora, depenet el numero de cartes podrien sortir les dues
						//no tenen perque sortir les dues
					}
				}
				// Each step is offered only right after the previous one, so announcements climb
				// one level at a time.
				if (regionObjectList.Count + mariageTrickCount >= InGameBidsRestrictions [3] && currentPlayerBid.GetBidBack() == InGameBids.No90) {
					SetInGameBidButtonStateAndKey (player, true, DoppelkopfEnumHelper.DescriptionAttr(InGameBids.No60));
					DictionarySetWithRoomMessage (player, new No60Action ());
				} else if (regionObjectList.Count + mariageTrickCount >= InGameBidsRestrictions [4] && currentPlayerBid.GetBidBack() == InGameBids.No60) {
					SetInGameBidButtonStateAndKey (player, true, DoppelkopfEnumHelper.DescriptionAttr(InGameBids.No30));
					DictionarySetWithRoomMessage (player, new No30Action ());
				} else if (regionObjectList.Count + mariageTrickCount >= InGameBidsRestrictions [5] && currentPlayerBid.GetBidBack() == InGameBids.No30) {
					SetInGameBidButtonStateAndKey (player, true, DoppelkopfEnumHelper.DescriptionAttr(InGameBids.Schwarz));
					DictionarySetWithRoomMessage (player, new OnSchwarzAction ());
				} else if(player == CGManager.Me)
					InGameBidButton.SetActive(false);
			}

			CheckCounterBidButton (player);
		}

		/// <summary>
		/// Changes only the local UI, and only when p is the local player. The key is null when the
		/// button is being hidden.
		/// </summary>
		private void SetInGameBidButtonStateAndKey (CobraPlayer p, bool v, string key) {
			if (CGManager.Me == p) {
				InGameBidButton.SetActive (v);
				InGameBidButton.GetComponentsInChildren<LocalizedTextMeshPro> (true)[0].SetKey (key);
			}
		}

		/// <summary>
		/// Posts a chat line naming the announcement, then runs the stored action against this game
		/// for the player.
		/// </summary>
		private void SpecialBidAction(CobraPlayer player){
			SpecialAction playerBid;
			inGameBidButtonStates.TryGetValue(player, out playerBid);
			if (playerBid != null) {
				MonoSingleton<QuickChat>.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.doppelkopf.madeabid", DoppelkopfEnumHelper.DescriptionAttr(playerBid.GetBidBack()));
				playerBid.DoAction (this, player);
			}
		}

		private void OnSpecialButtonClicked() {
			SpecialBidAction (CGManager.Me);
		}

		private void OnCounterButtonClicked() {
			CounterBidAction (CGManager.Me);
		}

		/// <summary>
		/// Sends the opponents' current announcement type. Receivers add it to this team's
		/// countered list, so CheckCounterBidButton stops offering it. This relies on the
		/// opponents' team having a maxBidTeam entry.
		/// </summary>
		private void CounterBidAction(CobraPlayer player){
			List<CobraPlayer> opps = CGManager.GetOpponents(player);
			Team oppsTeam = CGManager.GetTeamByPlayer (opps[0]); 
			SpecialAction oppsLastBid = maxBidTeam [oppsTeam];


			CobraObject data = new CobraObject();
			data.Put(COMMAND, "counterBidMade");
			data.Put("player", player.ToCobraObject());
			data.Put("action", oppsLastBid.GetType().FullName);
			CGManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// With true, only legal cards are enabled. With false, every card in the local hand is
		/// enabled, and in both cases the trick table accepts drops only when enable is true.
		/// </summary>
		private void EnableUI (bool enable)
		{
			if (enable)
				DeterminePlayableCards ();
			else {
				IRegion player = cgManager.GetRegion (cgManager.Me, REGION_NAME_HAND);
				if (player != null) {
					List<IRegionObject> list = player.GetRegionObjectList ();
					foreach (IRegionObject card in list) {
						EnableCard (card);
					}
				}
			}

			cgManager.GetRegion (REGION_ID_TABLE).GetData ().CanDropCards = enable;
		}

		/// <summary>
		/// Disables every card in the active player's hand, then re-enables the ones DoppelkopfUtil
		/// allows against the cards already in the trick.
		/// </summary>
		public void DeterminePlayableCards ()
		{
			List<IRegionObject> trickCardList = cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ();

			List<IRegionObject> playerCards = cgManager.GetRegion (cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList ();

			foreach (IRegionObject card in playerCards) {
				DisableCard (card);
			}

			List<IRegionObject> playableCards = DoppelkopfUtil.GetPossibleCardsToPlay (CCGManager, cgManager.ActivePlayer, trickCardList);

			foreach (IRegionObject card in playableCards) {
				EnableCard (card);
			}
		}

		private void ShowTeamBeingMade()
		{
			doppelkopfBidScreen.ShowTeamBeingMade(highestBidPlayer);
		}

		private void ShowIsDiscardingCards(CobraPlayer player){
			doppelkopfBidScreen.ShowIsDiscardingCards (player);
		}

		private void ShowAskingForTeamMate(){
			doppelkopfBidScreen.AskForTeamMember (highestBidPlayer);
		}

		/// <summary>
		/// Poverty player's step: prompt, open the poverty table and enable the cards allowed for
		/// discarding.
		/// </summary>
		private void RemovePovertyCardsFromHand(CobraPlayer player)
		{
			CardPassingMessage ("game.doppelkopf.choose3cardstoremove", null);
			EnablePovertyTable (player);
			DeterminePovertyDiscardCards ();
			MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
		}

		/// <summary>
		/// Closes the trick table to drops and opens the poverty table and the player's hand in
		/// both directions. Cards put on the poverty table can therefore be taken back before
		/// confirming.
		/// </summary>
		private void EnablePovertyTable(CobraPlayer player){
			cgManager.GetRegion (REGION_ID_TABLE).GetData ().CanDropCards = false;
			cgManager.GetRegion (REGION_TABLE_POVERTY).GetData ().CanTakeCards = true;
			cgManager.GetRegion (REGION_TABLE_POVERTY).GetData ().CanDropCards = true;

			cgManager.GetRegion (player, REGION_NAME_HAND).GetData ().CanTakeCards = true;
			cgManager.GetRegion (player, REGION_NAME_HAND).GetData ().CanDropCards = true;
			cgManager.CancelTouchOnHoldingCards ();
			cgManager.StopAllMovement ();
		}
		private void ShowAskingForThrowingCardsForMate(CobraPlayer player){
			CardPassingMessage ("game.doppelkopf.choose3cardsforteammate", null);
			EnablePovertyTable(player);
			DeterminePossibleCardsForTeamMate (player);
			MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
		}

		/// <summary>
		/// Partner accepting the poverty may pass back any card, so the whole hand is enabled.
		/// </summary>
		private void DeterminePossibleCardsForTeamMate(CobraPlayer player){
			List<IRegionObject> playerCards = cgManager.GetRegion (cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList ();
			foreach (IRegionObject card in playerCards) {
				EnableCard (card);
			}

		}

		/// <summary>
		/// Uses SUIT.NONE when asking DoppelkopfUtil for the cards the poverty player may discard.
		/// </summary>
		private void DeterminePovertyDiscardCards(){
			List<IRegionObject> playerCards = cgManager.GetRegion (cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList ();
			foreach (IRegionObject card in playerCards) {
				DisableCard (card);
			}
			List<IRegionObject> playableCards = DoppelkopfUtil.GetPovertyValidCardsToDiscard (CCGManager, SUIT.NONE, cgManager.ActivePlayer);
			
			foreach (IRegionObject card in playableCards) {
				EnableCard (card);
			}
		}

		/// <summary>
		/// Restores the trick table, closes the poverty table and broadcasts OnDone for the active
		/// player. The master's handler then starts the partner search or returns the cards to the
		/// poverty player.
		/// </summary>
		private void OnDoneRemovingPovertyCards(){
			DiscardYourCards.SetActive(false);
			EnableUI (false);
			ClearCardPassingMessage ();
			cgManager.GetRegion (REGION_ID_TABLE).GetData ().CanDropCards = true;
			cgManager.GetRegion (REGION_TABLE_POVERTY).GetData ().CanTakeCards = false;
			cgManager.GetRegion (REGION_TABLE_POVERTY).GetData ().CanDropCards = false;
			cgManager.CancelTouchOnHoldingCards ();
			cgManager.StopAllMovement ();

			CobraObject data = new CobraObject ();
			data.Put (COMMAND, "OnDone");
			data.Put ("player", cgManager.ActivePlayer.ToCobraObject ());
			CGManager.SendRoomMessage (data, true);
		}

		private void OnNoToPoverTyTeamMate(){
			CobraObject data = new CobraObject ();
			data.Put (COMMAND, "OnNoTeamMate");
			CGManager.SendRoomMessage (data, true);
		}

		private void OnYesToPoverTyTeamMate(){
			CobraObject data = new CobraObject ();
			data.Put (COMMAND, "OnYesTeamMate");
			data.Put ("player", cgManager.ActivePlayer.ToCobraObject ());
			CGManager.SendRoomMessage (data, true);
		}

		protected void CardPassingMessage(string key, params string[] args)
		{
			if (_passingText != null)
			{
				_passingText.SetKey(key, args);
			}
		}

		protected void ClearCardPassingMessage()
		{
			// Passing an empty key clears the instruction text.
			CardPassingMessage(string.Empty, null);
		}

		private void ShowChooseBidScreen() {
			MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
			doppelkopfBidScreen.ShowChooseBid ();
		}

		private void ShowBidBeingChosenScreen() {
			doppelkopfBidScreen.ShowBidBeingChosenScreen (cgManager.ActivePlayer);
		}

		private void ShowPovertyCardsAreBeingDiscard(){
			doppelkopfBidScreen.ShowPovertyCardsAreBeingDiscard (cgManager.ActivePlayer);
		}

		public void ClickSpecials() {
			doppelkopfBidScreen.ToggleSpecials ();
		}

		public void ChooseHealthy() {
			ChooseBid (BID.NORMAL);
		}

		public void ChooseBid(BID bid) {
			ChooseBid(bid, false);
		}

		/// <summary>
		/// autoPick true only skips the click sound. The request goes through SendRequestSetBid for
		/// the active player.
		/// </summary>
		private void ChooseBid(BID bid, bool autoPick) {
			if (!autoPick)
				MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play ("Sounds/game/suit_click");
			
			SendRequestSetBid (bid, cgManager.ActivePlayer);
		}

		/// <summary>
		/// Validates a requested card move and returns true to allow it.
		/// </summary>
		protected override bool HandleOnRequestCardMoveToRegion (CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
		{
			//Trick
			if (region.GetData().Id == REGION_ID_TABLE) {
				// Counts the card owner's cards already in the current trick, since each player
				// may put only one card into it.
				int curr_trick_player_cards = region.GetRegionObjectList().Where(value => value.GetOwner().Id() == card.GetOwner().Id()).Count();

				if (curr_trick_player_cards > 0) {
					DebugConsole.LogWarning("HandleOnRequestCardMoveToRegion: player already has card on table");
					return false;
				}

				// Move is valid only when exactly one card in the legal list has this card's id.
				bool valid = GetPossibleCardsToPlay(player, region).Where(value => value.GetData().Id == card.GetData().Id).Count() == 1;

				if (!valid) {
					DebugConsole.LogWarning("Invalid card move request to table, card: " + card.GetData().Id);
				}

				return valid;
			}
			if (region.GetData().Id == REGION_TABLE_POVERTY) {
				int discardsize = cgManager.GetRegion(REGION_TABLE_POVERTY).GetRegionObjectList().Count;
				// Poverty table takes at most 3 cards, so a 4th drop is refused.
				if(discardsize < 3){
					return true;
				}
				return false;
			}
			// && binds tighter than ||, so a hand move is allowed when the owner still has time
			// left, or in any case outside quick play.
			if (region.GetData().Name == REGION_NAME_HAND)
				if (card.GetOwner() == player && GetAvatar(player).GetRemainingTime() > 0 || !QuickPlay())
					return true;

			return false;
		}


		/// <summary>
		/// Only the active player's bid is sent. It is broadcast, and every client applies it in
		/// HandleSetBid.
		/// </summary>
		private void SendRequestSetBid (BID bid, CobraPlayer player)
		{
			if (cgManager.ActivePlayer == player) {
				CobraObject data = new CobraObject ();
				data.Put (COMMAND, "RequestSetBid");
				data.Put ("bid", (int)bid);
				CGManager.SendRoomMessage (data, true);
			} else {
				DebugConsole.Log ("invalid request: set bid");
			}
		}

		/// <summary>
		/// Accepts a higher bid only while no solo is held yet. For example, MARRIAGE then
		/// SOLOCLUBS ends on SOLOCLUBS, and a later SOLOACE is ignored because 4 is not below
		/// SOLODIAMOND (3).
		/// </summary>
		private void HandleSetBid (BID b)
		{
			if (b != BID.NORMAL && b > gametype && (int)gametype < (int)b) {
				if((int) gametype < (int) BID.SOLODIAMOND){
					gametype = b;
					highestBidPlayer = cgManager.ActivePlayer;
				}
				//sino, no cambiamos el maxim
			}

			// Dealer bids last, so the dealer's bid ends the round, and only the master then
			// resolves the game type. Otherwise the master asks the next player to bid.
			if (cgManager.Dealer == cgManager.ActivePlayer && cgManager.IsMaster) {
				doppelkopfBidScreen.RemoveScreens();
				gameStateUtil.AddNode ("gameType", null, "choosen-Highest-bid", highestBidPlayer, "gameType", gametype.ToString () );

				if((int) gametype >= (int) BID.SOLODIAMOND){
					ResetDeckData();
					MakeSoloTeams();
				}
				else if(gametype == BID.POVERTY){
					cgManager.ActivatePlayer (highestBidPlayer, PLAYER_ACTION_CHOOSE_POVERTYCARDS, DEFAULT_ACTION_TIME, true);
				}
				else if(gametype == BID.MARRIAGE){
					MarriageFirstTeamInit();
				}
				else if (gametype == BID.NORMAL)
				{
					MakeNormalTeam();
					cgManager.ActivatePlayer (cgManager.GetNextPlayer (cgManager.Dealer), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
				}
			} else if(cgManager.IsMaster){
				cgManager.ActivatePlayer (cgManager.GetNextPlayer (cgManager.ActivePlayer), PLAYER_ACTION_CHOOSE_BID, DEFAULT_ACTION_TIME, true);
			}
		}

		/// <summary>
		/// Players holding a card whose InternalValue is 50 make up team2. If not exactly two
		/// players qualify, null is appended, so for example one player holding both such cards
		/// makes team2 that player alone.
		/// </summary>
		private void MakeNormalTeam(){
			List<CobraPlayer> finalTeam = new List<CobraPlayer>();
			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
			List<IRegionObject> regionObjects = cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList();
				if (regionObjects.Find (v => ((ClassicCard)v.GetData()).InternalValue == 50) != null) {
					finalTeam.Add (player);
				}
			}
			if (finalTeam.Count != 2)
				finalTeam.Add (null);
			MakeTeam (finalTeam[0], finalTeam [1]);
		}

		private void NewTeamMarriageFoundPartner(CobraPlayer player){
			MakeTeam (player, highestBidPlayer);
		}

		private void MarriageFirstTeamInit(){
			MakeSoloTeams ();
		}

		/// <summary>
		/// Puts highestBidPlayer alone in team2. The master then activates the player after the
		/// active player, who is the dealer at this point, to lead the first trick.
		/// </summary>
		private void MakeSoloTeams(){
			MakeTeam (highestBidPlayer, null);
			if (cgManager.IsMaster) {
				cgManager.ActivatePlayer (cgManager.GetNextPlayer (cgManager.ActivePlayer), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
			}

		}


		/// <summary>
		/// Team1 gets every other player, and team2 gets player1 plus player2 when it is not null.
		/// Each member's index is its hand region's PlayerId.
		/// </summary>
		private void MakeTeam(CobraPlayer player1, CobraPlayer player2){
			List<Team> teamList = new List<Team> ();
			Team team1 = new Team (0, "team1");
			int index = 0;
			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
				if (player == player1 || player == player2) {
					continue; //tiro pal de baix, no li llego
				}
				index = CGManager.GetRegion (player, REGION_NAME_HAND).GetData ().PlayerId;
				team1.AddMember (new TeamMember (player, index));
			}

			Team team2 = new Team (1, "team2");
			index = CGManager.GetRegion (player1, REGION_NAME_HAND).GetData ().PlayerId;
			team2.AddMember (new TeamMember (player1, index));
			if (player2 != null) {
				index = CGManager.GetRegion (player2, REGION_NAME_HAND).GetData ().PlayerId;
				team2.AddMember (new TeamMember (player2, index));
			}

			teamList.Add (team1);
			teamList.Add (team2);

			CGManager.RegisterTeams (teamList);

			// Both teammates write the same OnNullButton entry to their team key, so each team
			// ends with exactly one OnNullButton.
			maxBidTeam.Clear(); //this should help to always accept the first broadcastet bid
			for (int i = 0; i < CGManager.Room.Players.Count; i++) {
				DictionarySetmaxBidTeam(CGManager.Room.Players[i], new OnNullButton());
			}

		}

		/// <summary>
		/// Only SOLODIAMOND has no case of its own, so it keeps the deck data that is already
		/// loaded.
		/// </summary>
		private void ResetDeckData(){
			switch (gametype) {
				case BID.SOLOACE: {
					deckDataPath = "GameConfig/DeckData/doppelkopf_soloace";
					break;
				}
				case BID.SOLOCLUBS: {
					deckDataPath = "GameConfig/DeckData/doppelkopf_soloclubs";
					break;
				}
				case BID.SOLOHEARTS: {
					deckDataPath = "GameConfig/DeckData/doppelkopf_solohearts";
					break;
				}
				case BID.SOLOJACK: {
					deckDataPath = "GameConfig/DeckData/doppelkopf_solojack";
					break;
				}
				case BID.SOLOQUEEN: {
					deckDataPath = "GameConfig/DeckData/doppelkopf_soloqueen";
					break;
				}
				case BID.SOLOSPADES: {
					deckDataPath = "GameConfig/DeckData/doppelkopf_solospades";
					break;
				}
			}
			ReloadDeckData ();
			CGManager.GetRegion (CGManager.Me, REGION_NAME_HAND).SetSort ("suit_rank");
		}

		/// <summary>
		/// Runs on every client. Each command carries its own "player" entry where needed, and any
		/// exception, such as an unknown action type, is logged and skips the rest of the message.
		/// </summary>
		protected override void HandleOnRoomMessage (Services services, CobraRoom room, CobraPlayer player, CobraObject data)
		{
			base.HandleOnRoomMessage (services, room, player, data);

			try
			{
				if(data.ContainsKey(COMMAND)) {				
					string command = data.GetString(COMMAND);

					if (command == "RequestSetBid") {
						doppelkopfBidScreen.RemoveScreens();
						int b = data.GetInt ("bid");
						HandleSetBid ((BID)b);
					}
					else if (command == "OnDone"){
						doppelkopfBidScreen.RemoveScreens();
						CobraPlayer player1 = GetPlayerRefFromCobraObject(data, "player");
						// OnDone from the poverty player starts the partner search. OnDone from
						// the accepting partner makes the master return the passed cards to the
						// poverty player.
						if (player1 == highestBidPlayer && cgManager.IsMaster) {
							lookingForTeamMate ();
						}
						else if (cgManager.IsMaster) {
							//mou recursivament
							StartPlayerCoroutine (highestBidPlayer, MoveCardsToHandPoverty ());
						}
					}
					else if (command == "OnNoTeamMate"){
						if (cgManager.IsMaster) {
							// When the next player to ask would be the poverty player again,
							// everyone has declined and the hand is redealt.
							if (cgManager.GetNextPlayer (cgManager.ActivePlayer) == highestBidPlayer) {
								CobraObject data1 = new CobraObject ();
								data1.Put (COMMAND, "redeal");
								CGManager.SendRoomMessage (data1, true);
								return;
							}
							else {
								cgManager.ActivatePlayer (cgManager.GetNextPlayer (cgManager.ActivePlayer), PLAYER_ACTION_LOOKING_FOR_TEAMMATE, DEFAULT_ACTION_TIME, true);
							}
						}
					}
					else if (command == "OnYesTeamMate"){
						if (cgManager.IsMaster) {
							// Accepting player becomes the poverty player's partner and receives
							// the cards lying on the poverty table.
							CobraPlayer teammate = GetPlayerRefFromCobraObject (data, "player");
							MakeTeam (teammate, highestBidPlayer);
							StartPlayerCoroutine (cgManager.ActivePlayer, HandlePovertyCardsToHand ());
						}
					}
					else if (command == "redeal"){
						doppelkopfBidScreen.RedealNoTeammateFound (highestBidPlayer);
						StartCoroutine(RestartGame(0.5F, 2.5F));
					}
					else if (command == "DictionaryChange"){
						CobraPlayer player1 = GetPlayerRefFromCobraObject(data, "player");
						string action = data.GetString("action");
						SpecialAction specialBidAction = CreateSpecialAction(action);
						DictionarySetIngameBidButtonState (player1, specialBidAction);
						// Once a state change lands, the master re-checks every player, which can
						// trigger further DictionaryChange messages for other players.
						if (cgManager.IsMaster) {
							foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players) {
								CheckInGameBidButton(p);
							}
						}
					}
					else if (command == "ingameBidMade"){
						CobraPlayer player1 = GetPlayerRefFromCobraObject(data, "player");
						string action = data.GetString("action");
						SpecialAction specialBidAction = CreateSpecialAction(action);
						// Announcement becomes the sender's team's latest entry in maxBidTeam. The
						// re-check uses the message sender passed to this handler.
						DictionarySetmaxBidTeam(player1, specialBidAction);
						CheckInGameBidButton(player);
					}

					else if (command == "DictionaryChangeCounterBidState"){
						CobraPlayer player1 = GetPlayerRefFromCobraObject(data, "player");
						string action = data.GetString("action");
						SpecialAction specialBidAction = CreateSpecialAction(action);
						DictionarySetCounterBidState(player1, specialBidAction);
					}

					else if (command == "counterBidMade"){
						CobraPlayer player1 = GetPlayerRefFromCobraObject(data, "player");
						string action = data.GetString("action");
						SpecialAction specialBidAction = CreateSpecialAction(action);
						SetCounterBid(player1, specialBidAction);
						CheckInGameBidButton(player);
					}
				}
			}
			catch (Exception e)
			{
				DebugConsole.LogException(e);
			}
		}

		/// <summary>
		/// Resolves a full type name received in a message within this assembly. The lookup throws
		/// if the type does not exist, abstract and non-SpecialAction types return null, and the
		/// type needs a public parameterless constructor.
		/// </summary>
		private static SpecialAction CreateSpecialAction(string typeName)
		{
			Type type = typeof(DoppelkopfGame).Assembly.GetType(typeName, true);
			if (type.IsAbstract || !typeof(SpecialAction).IsAssignableFrom(type))
				return null;
			return Activator.CreateInstance(type) as SpecialAction;
		}

		private void SetCounterBid(CobraPlayer plyr, SpecialAction action){
			Team playerTeam = CGManager.GetTeamByPlayer (plyr);
			if (playerTeam.Name == "team1") {
				team1CounterActions.Add (action);
			}
			else
				team2CounterActions.Add (action);
		}

		/// <summary>
		/// Moves every poverty-table card, last first, into the active player's hand, who has just
		/// accepted. It then asks that player to choose cards to give back.
		/// </summary>
		IEnumerator HandlePovertyCardsToHand(){
			IRegion toRegion = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND);
			List<IRegionObject> povertyCards = CGManager.GetRegion(REGION_TABLE_POVERTY).GetRegionObjectList();
			for (int i = povertyCards.Count - 1; i >= 0; --i)
			{
				yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
				cgManager.MoveCardToRegion(povertyCards[i], toRegion);
			}
			cgManager.ActivatePlayer(cgManager.ActivePlayer, PLAYER_ACTION_CHOOSE_POVERTYCARDS_FOR_TEAMMATE, DEFAULT_ACTION_TIME, true);
		}

		/// <summary>
		/// After the partner has given cards back, this moves them to the poverty player and starts
		/// play with the player after the dealer.
		/// </summary>
		IEnumerator MoveCardsToHandPoverty()
		{
			//mou les cartes del centre al highestbidder
			yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);
			IRegion toRegion = cgManager.GetRegion(highestBidPlayer, REGION_NAME_HAND);
			List<IRegionObject> povertyCards = CGManager.GetRegion(REGION_TABLE_POVERTY).GetRegionObjectList();
			for (int i = povertyCards.Count - 1; i >= 0; --i)
			{
				yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
				cgManager.MoveCardToRegion(povertyCards[i], toRegion);
			}
			cgManager.ActivatePlayer(cgManager.GetNextPlayer(cgManager.Dealer), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
		}

		private void lookingForTeamMate(){
			if(cgManager.IsMaster)
				cgManager.ActivatePlayer (cgManager.GetNextPlayer (cgManager.ActivePlayer), PLAYER_ACTION_LOOKING_FOR_TEAMMATE, DEFAULT_ACTION_TIME, true);
		}

		/// <summary>
		/// Uses the active player's hand and ignores the player parameter.
		/// </summary>
		public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
		{
			return DoppelkopfUtil.GetPossibleCardsToPlay(CCGManager, cgManager.ActivePlayer, region.GetRegionObjectList());
		}
		protected override void DetermineAIHandling ()
		{
			// A new master resumes the active player's last action, or finishes a full trick.
			if (!cgManager.IsMaster || cgManager.IsDealing || cgManager.ActivePlayer == null)
				return;

			// Full table means the trick is complete, so the trick end is run instead of resuming
			// an action.
			if (cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ().Count == GameManager.Singleton.CurrentRoom.Players.Count) {
				HandleCardOnTable ();
				return;
			}
			float remainingTime = GetAvatar (cgManager.ActivePlayer).GetRemainingTime ();
			ActivateAIHandling (cgManager.ActivePlayer, GetPlayerLastAction (cgManager.ActivePlayer), remainingTime);
		}

		protected override void ActivateAIHandling (CobraPlayer player, string action, float time)
		{
			if (!cgManager.IsMaster)
				return;
			
			// Delay comes from GetPlayerTime with the time left and the hand size.
			float delay = GetPlayerTime(player, time, CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count);

			// Runs only for AI players or in quick play. In quick play, human turns are automated
			// too.
			if (cgManager.ActivePlayer.IsAI () || QuickPlay ()) {
				switch (action) {

					
				case PLAYER_ACTION_CHOOSE_BID:
					{
						StartPlayerCoroutine (player, AutoChooseBid (delay, player));
						break;
					}

				case PLAYER_ACTION_LOOKING_FOR_TEAMMATE:
					{
						StartPlayerCoroutine (player, AutoChooseIfWantToBeTeamMate (delay, player));
						break;
					}

				case PLAYER_ACTION_THROW_CARD:
					{
						StartPlayerCoroutine (player, AutoThrowCardForPlayer (delay, player));
						break;
					}
				
				case PLAYER_ACTION_CHOOSE_POVERTYCARDS:
					{
						if (player.IsAI()){
							delay = 1.0f;
						}
						StartPlayerCoroutine (player, AutoChoosePovertyCards (player, delay));
						break;
					}
				case PLAYER_ACTION_CHOOSE_POVERTYCARDS_FOR_TEAMMATE:
				{
						if (player.IsAI()){
						delay = 1.0f;
						}
						StartPlayerCoroutine (player, AutoChoosePovertyCardsForNewTeammate (player, delay));
						break;
					}

				default:
					{
						break;
					}
				}	
			}
		}
		/// <summary>
		/// After the delay, the AI picks cards to give back. When the avatar has no timer (-1),
		/// DEFAULT_ACTION_TIME minus the delay is used. Four random pauses, each below a quarter of
		/// that time, space the moves, and any cards still on the poverty table go to the poverty
		/// player first.
		/// </summary>
		IEnumerator AutoChoosePovertyCardsForNewTeammate(CobraPlayer player, float time){
			yield return new WaitForSeconds (time);
			List<IRegionObject> handCards = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
			List<IRegionObject> discardCards = aiContainer.ChoosePovertyCardsForTeammate(player, handCards);
			float remainingTime = GetAvatar (cgManager.ActivePlayer).GetRemainingTime();
			if(remainingTime == -1) remainingTime = DEFAULT_ACTION_TIME - time;
			List<float> remainingTimes = new List<float>();
			for (int i = 0; i <= 3; ++i)
				remainingTimes.Add(UnityEngine.Random.Range(0, remainingTime / 4));
			//mou les cartes del centre al highestbidder

			List<IRegionObject> povertyCards = CGManager.GetRegion(REGION_TABLE_POVERTY).GetRegionObjectList();
			if(povertyCards.Count != 0){
				IRegion toRegion = cgManager.GetRegion(highestBidPlayer, REGION_NAME_HAND);
				for (int i = povertyCards.Count - 1; i >= 0; --i)
				{
					yield return new WaitForSeconds(0f);
					cgManager.MoveCardToRegion(povertyCards[i], toRegion);
				}
			}
			for (int i = 0; i < discardCards.Count; ++i) {
				cgManager.MoveCardToRegion(discardCards[i], CGManager.GetRegion(REGION_TABLE_POVERTY));
				if (remainingTimes [i] > 0f)
					yield return new WaitForSeconds(remainingTimes[i]);
			}

			OnDoneRemovingPovertyCards();
		}

		/// <summary>
		/// Same flow for the poverty player's own discards, with one pause slot per card plus one.
		/// For example, 3 cards and 20 seconds left give pauses drawn from 0 to 5 seconds.
		/// </summary>
		IEnumerator AutoChoosePovertyCards(CobraPlayer player, float time){
			yield return new WaitForSeconds (time);
			List<IRegionObject> handCards = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
			List<IRegionObject> discardCards = aiContainer.ChoosePovertyCards(player, handCards);
			float remainingTime = GetAvatar (cgManager.ActivePlayer).GetRemainingTime();
			if(remainingTime == -1) remainingTime = DEFAULT_ACTION_TIME - time;
			List<float> remainingTimes = new List<float>();
			for (int i = 0; i <= discardCards.Count; ++i)
				remainingTimes.Add(UnityEngine.Random.Range(0, remainingTime / (discardCards.Count + 1)));
			//mou les cartes del centre al highestbidder

			List<IRegionObject> povertyCards = CGManager.GetRegion(REGION_TABLE_POVERTY).GetRegionObjectList();
			if(povertyCards.Count != 0){
				IRegion toRegion = cgManager.GetRegion(highestBidPlayer, REGION_NAME_HAND);
				for (int i = povertyCards.Count - 1; i >= 0; --i)
				{
					yield return new WaitForSeconds(0f);
					cgManager.MoveCardToRegion(povertyCards[i], toRegion);
				}
			}
			for (int i = 0; i < discardCards.Count; ++i) {
				cgManager.MoveCardToRegion(discardCards[i], CGManager.GetRegion(REGION_TABLE_POVERTY));
				if (remainingTimes [i] > 0f)
					yield return new WaitForSeconds(remainingTimes[i]);
			}

			OnDoneRemovingPovertyCards();
		}

		IEnumerator AutoChooseIfWantToBeTeamMate(float delay, CobraPlayer player){
			yield return new WaitForSeconds (delay);
			if (aiContainer.ChooseIfWantToBeTeammate(player, CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList())) 
			{
				OnYesToPoverTyTeamMate();
			}
			else
			{
				OnNoToPoverTyTeamMate();
			}
		}

		IEnumerator AutoThrowCardForPlayer(float delay, CobraPlayer player)
		{
			yield return new WaitForSeconds(delay);
			// Announcement state is refreshed before the AI picks and plays its card.
			CheckInGameBidButton(player);
			IRegion reg = CGManager.GetRegion(REGION_ID_TABLE);
			IRegionObject card = aiContainer.GetCardToPlay(player, reg);
			PlayCardToRegion(card, reg);
		}

		IEnumerator AutoChooseBid (float delay, CobraPlayer player) {
			yield return new WaitForSeconds (delay);
			BID chosenBid = aiContainer.ChooseBid (player, cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ());
			ChooseBid (chosenBid);
		}

		public bool QuickPlay ()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
		}

		/// <summary>
		/// Counts the game as won for the local player when their points for the last round are
		/// positive.
		/// </summary>
		protected override void CalculatePlayerWinnings ()
		{
			if (GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) > 0)
			{
				GameManager.Singleton.GainCurrentGame();
			}
		}

		/// <summary>
		/// Card points total 240, and the points of team2, read through its first member because
		/// team discards are pooled, decide which side's announcement is tested. Only one of
		/// myscore and opscore is set, then made zero-sum across team sizes. For example, a score
		/// of 3 against a lone soloist gives team1 members -3 each and the soloist 9.
		/// </summary>
		protected override void CalculateScores ()
		{
			Team oppposite_team = cgManager.TeamList [1];
			Team my_team = cgManager.TeamList [0];//nosaltres
			int myscore = 0;
			int opscore = 0;

			int points_of_opposite = GetPoints(oppposite_team.MemberList[0].Player);

			if (points_of_opposite < 120) {

				if(DoppelkopfUtil.CheckIfWeSucceedTheBidding(240 - points_of_opposite, maxBidTeam[my_team])){ //nosaltres ho hem complert
					opscore = DoppelkopfUtil.CalCulateScore(my_team, oppposite_team, 240 - points_of_opposite, maxBidTeam);
				}
				else {
					myscore = DoppelkopfUtil.CalCulateScore(oppposite_team, my_team, points_of_opposite, maxBidTeam);
				}
			} else {
				if(DoppelkopfUtil.CheckIfWeSucceedTheBidding(points_of_opposite, maxBidTeam[oppposite_team])){
					myscore = DoppelkopfUtil.CalCulateScore(oppposite_team, my_team, points_of_opposite, maxBidTeam);
				}
				else {
					opscore = DoppelkopfUtil.CalCulateScore(my_team, oppposite_team, 240 - points_of_opposite, maxBidTeam);
				}
			}

			//here adjust the opposite scores sinque we don't know how many players are in the oposite_team we need to oadjust it
			if (opscore == 0) {
				opscore = -myscore;
				myscore = myscore * my_team.MemberList.Count / oppposite_team.MemberList.Count;
			} else {
				myscore = -opscore;
				opscore = opscore * oppposite_team.MemberList.Count / my_team.MemberList.Count;
			}

			foreach (TeamMember p in my_team.MemberList) {
				GameManager.Singleton.PointManager.SetPoints (p.Player, opscore);
			}

			foreach (TeamMember p in oppposite_team.MemberList) {
				GameManager.Singleton.PointManager.SetPoints (p.Player, myscore);
			}
			//--------------crow result message---------------
			Dictionary<CobraPlayer,string> result = new Dictionary<CobraPlayer, string>();
			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players){
				result.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound (player) + string.Empty);
			}
			gameStateUtil.GameEnded (result);
			UnityEngine.Debug.Log (gameStateUtil.ToString());

		}

		/// <summary>
		/// Handles cards landing on the trick table, the poverty table and discard piles.
		/// </summary>
		protected override void HandleOnCardEnterRegion (IRegion region, IRegionObject card)
		{
			base.HandleOnCardEnterRegion (region, card);
			string id = region.GetData ().Id;
			if (id == REGION_ID_TABLE) {
				int trick_number = gameStateUtil.GetNumTricks();
				Dictionary<string, object> attrs = new Dictionary<string, object>();
				attrs.Add("card", gameStateUtil.CreateCardNode(card));
				// Logs the throw under the current trick number before any trick node for this
				// trick is added.
				gameStateUtil.AddDataToNode(gameStateUtil.AddNode("trick", trick_number+string.Empty, "throw-card", card.GetOwner()), attrs);
				aiContainer.CardThrownByPlayer(card, card.GetOwner(), region);

				CheckInGameBidButton (card.GetOwner ());

				if (region.GetRegionObjectList ().Count == GameManager.Singleton.CurrentRoom.Players.Count) {
					canViewLastTrick = false;
					HideLastTrickBecauseOfTableFull();
					int score = 0;
					// Trick score is the sum of the card Values lying on the table.
					for (int i = 0; i < region.GetRegionObjectList().Count; ++i)
						score += ((ClassicCard)region.GetRegionObjectList()[i].GetData()).Value;
					IRegionObject winningCard = DoppelkopfUtil.CalculateWinningCard(region.GetRegionObjectList());
					CobraPlayer winner = winningCard.GetOwner();
					Dictionary<string, object> attrs1 = new Dictionary<string, object>();
					attrs1.Add("score", score);
					gameStateUtil.AddDataToNode(gameStateUtil.AddTrickNode(winner), attrs1);
					// In a marriage, the first non-bidder who wins one of tricks 0 to 2, while the
					// bidder has no teammate, becomes the partner. Trick number plus one is
					// stored, which reopens announcements.
					if (cgManager.IsMaster && trick_number <= 2 && gametype == BID.MARRIAGE && winner != highestBidPlayer
					    && cgManager.GetTeamMatesByPlayer(highestBidPlayer).Count == 0) {
						mariageTrickCount = trick_number+1; //for the rest of the game player will be asked if in game
						NewTeamMarriageFoundPartner (winner);
					}
					else if (trick_number == 2 && mariageTrickCount == 0 && gametype == BID.MARRIAGE) {
						mariageTrickCount = trick_number+1;
					}
				}

				if (cgManager.IsMaster)
					StopPlayerCoroutines (cgManager.ActivePlayer);
								
				HandleCardOnTable ();

			}else if (id == REGION_TABLE_POVERTY && cgManager.ActivePlayer == highestBidPlayer && cgManager.Me == highestBidPlayer) {
				card.Enable ();
				card.FaceUp ();
				DeterminePovertyDiscardCards ();
				HandleCardsToDismissButton ();
			} else if (id == REGION_TABLE_POVERTY && cgManager.GetTeamMatesByPlayer(highestBidPlayer).Count > 0 && cgManager.ActivePlayer == cgManager.GetTeamMatesByPlayer(highestBidPlayer).First ().Player && cgManager.Me == cgManager
				.GetTeamMatesByPlayer (highestBidPlayer).First ().Player) {
				card.Enable ();
				card.FaceUp ();
				HandleCardsToDismissButton ();
			} else if (cgManager.Me == highestBidPlayer && region.GetData ().Id == "player-1") {
					if (cgManager.GetRegion (REGION_TABLE_POVERTY).GetData ().CanTakeCards.Equals (true)) {
						DeterminePovertyDiscardCards ();
						HandleCardsToDismissButton ();
					}
			} else if (region.GetData ().Id == "player-1") {
					if (cgManager.GetRegion (REGION_TABLE_POVERTY).GetData ().CanTakeCards.Equals (true) && cgManager.Me == CCGManager.GetTeamMatesByPlayer (highestBidPlayer).First ().Player) {
						HandleCardsToDismissButton ();
					}
			}

			if (region.GetData().Name == REGION_NAME_DISCARD_PILE && card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE) {
				lastDiscardPileRegionId = id;

				// Pile size divisible by the player count means a whole trick has arrived from the
				// table.
				if (region.GetRegionObjectList().Count % GameManager.Singleton.CurrentRoom.Players.Count == 0) {
					// Cannot recall cards on hand, since player MUST choose a card after discarding a trick
					if(cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count != 0)
						canViewLastTrick = true;
				}

				if(region.GetRegionObjectList().Count % GameManager.Singleton.CurrentRoom.Players.Count == 0){
					lastTrickButton.SetActive(true);
					winnerLastTrick = region.GetPlayer ();
				}
					
			}

			if (region.GetData ().Name == REGION_NAME_DISCARD_PILE) {
				foreach (CobraPlayer p in cgManager.Room.Players) {
					SetLabelPoints(p, GetPoints(p));
				}
			}
		}



		/// <summary>
		/// Before teams exist, counts only the player's own discard pile. Afterwards it counts the
		/// pooled discards of the player's team and sums the card Values.
		/// </summary>
		private int GetPoints (CobraPlayer player)
		{
			int points = 0;

			List<IRegionObject> cardList;

			if (cgManager.TeamList == null) {
				cardList = cgManager.GetRegion (player, REGION_NAME_DISCARD_PILE).GetRegionObjectList ();
			} else {
				Team playerTeam = cgManager.PlayerIsPartOfTeam (player, cgManager.TeamList [0]) ? cgManager.TeamList [0] : cgManager.TeamList [1];
				cardList = DoppelkopfUtil.getDiscardRegionObjectListFromTeam(playerTeam.MemberList, CCGManager);

			}

			foreach (IRegionObject card in cardList) {
				points += ((ClassicCard)card.GetData ()).Value;
			}

			return points;
		}

		private void HandleCardOnTable ()
		{
			List<IRegionObject> cardList = cgManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ();

			// Every client ends a full trick. Otherwise only the master activates the next player.
			if (cardList.Count == GameManager.Singleton.CurrentRoom.Players.Count) {
				FullTrickEndHandling (cardList);
			} else if (cgManager.IsMaster) {
				CobraPlayer nextPlayer = cgManager.GetNextPlayer (cgManager.ActivePlayer);
				cgManager.ActivatePlayer (nextPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
			}

		}

		private void FullTrickEndHandling (List<IRegionObject> cardList)
		{
			IRegionObject winningCard = DoppelkopfUtil.CalculateWinningCard (cardList);

			winnerLastTrick = winningCard.GetOwner ();   
			IRegion fromRegion = cgManager.GetRegion (winnerLastTrick, REGION_NAME_DISCARD_PILE);
			// Coroutine runs under the local player, and the winner's discard pile is where the
			// trick goes.
			StartPlayerCoroutine (cgManager.Me, DiscardCardsAndActivatePlayer (cardList, fromRegion, winnerLastTrick));
		}


		IEnumerator DiscardCardsAndActivatePlayer (List<IRegionObject> cardList, IRegion toRegion, CobraPlayer winningPlayer)
		{
			// Wait covers the last-trick hide delay, so a shown last trick is dealt back before
			// the new one leaves the table.
			yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING + DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
			cgManager.CancelTouchOnHoldingCards ();
			cgManager.StopAllMovement ();
			foreach (IRegionObject card in cardList) {
				card.Disable ();
			}

			for (int i = cardList.Count - 1; i >= 0; --i)
			{
				yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
				cgManager.MoveCardToRegion(cardList[i], toRegion);
			}

			// Only the master continues. An empty active hand ends the round, and otherwise the
			// trick winner leads.
			if (cgManager.IsMaster) {
				if (cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0)
					SendRoundFinishedMessage();
				else
					cgManager.ActivatePlayer (winningPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
						
				HandleOnCardHandlingSound(CardHandlingSoundType.DISCARD_CARDS, GameManager.Singleton.CurrentRoom.Players.Count);
			}
		}

		public void ToggleViewLastTrick ()
		{
			// Ignored while cards are moving or before any trick has been discarded.
			if (canViewLastTrick && !isAnimatingLastTrick && lastDiscardPileRegionId != null) {
				if (!isShowingLastTrick) {
					ShowLastTrick();
				} else {
					HideLastTrick();
				}
			}
		}

		private void HideLastTrickBecauseOfTableFull ()
		{
			// Invoke looks the method up by name, so renaming the target breaks the call without
			// any compile error.
			Invoke("HideLastTrickBecauseOfTableFull_part2", DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
		}

		private void HideLastTrickBecauseOfTableFull_part2 ()
		{
			HideLastTrick();
		}

		private void ShowLastTrick() {
			if (!isShowingLastTrick) {
				MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.botifarra.quickchat.openlasttrick");
				lastTrickScreen.SetActive (true);
				isAnimatingLastTrick = true;
				isShowingLastTrick = true;
				lastTrickRegionId = lastDiscardPileRegionId;
				// Deals one card per player from the last discard pile into the last-trick region.
				// A timer hides it again automatically.
				cgManager.Deal(lastTrickRegionId, GameManager.Singleton.CurrentRoom.Players.Count, new int[]{1}, new string[]{REGION_NAME_LAST_TRICK}, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD);
				Invoke("AutoHideLastTrick", DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);
					
				AnalyticsUtil.TrackEvent ("Game", GameManager.Singleton.CurrentGame.GameScene, "Show last trick");
			}
		}

		private void AutoHideLastTrick() {
			HideLastTrick ();
		}

		/// <summary>
		/// Deals the cards back to the pile remembered in lastTrickRegionId. The pending auto-hide
		/// is cancelled even when nothing is shown.
		/// </summary>
		private void HideLastTrick() {
			if (isShowingLastTrick) {
				lastTrickScreen.SetActive (false);
				isAnimatingLastTrick = true;
				isShowingLastTrick = false;
				cgManager.Deal(REGION_NAME_LAST_TRICK, GameManager.Singleton.CurrentRoom.Players.Count, new int[]{1}, new string[]{lastTrickRegionId}, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD);
			}

			CancelInvoke ("AutoHideLastTrick");
		}

		private void HandleCardsToDismissButton () {
			int cards_in_poverty = cgManager.GetRegion (REGION_TABLE_POVERTY).GetRegionObjectList ().Count;
			if (cards_in_poverty == 3) {
				DiscardYourCards.SetActive (true);
			}
			else {
				DiscardYourCards.SetActive (false);
			}
		}

		/// <summary>
		/// After the first delay, cards return to the deck and the deal is marked unfinished. After
		/// the second delay, the redeal flag and the current dealer are stored so StartGame keeps
		/// that dealer, and the master restarts the hand.
		/// </summary>
		IEnumerator RestartGame (float d1, float d2)
		{
			yield return new WaitForSeconds(d1);
			ReturnAllCardsToDeck();
			this.dealIsFinished = false;
			yield return new WaitForSeconds(d2);
			GameManager.Singleton.GameData[GameManager.Singleton.CurrentGame.Theme.Key] = true;
			GameManager.Singleton.GameData[GameManager.Singleton.CurrentGame.Theme.Key] = true;
			GameManager.Singleton.GameData["dealer"] = cgManager.Dealer;
			doppelkopfBidScreen.RemoveScreens ();
			if (CGManager.IsMaster) {
				cgManager.DeactivateAllPlayers ();
				GameManager.Singleton.GameData["dealer"] = cgManager.Dealer;
				StartGame ();
			}
		}

		/// <summary>
		/// Next round's dealer is the player after the current dealer, picked up by StartGame
		/// through the "dealer" entry.
		/// </summary>
		protected override void PrepareGameData() {
			base.PrepareGameData();
			GameManager.Singleton.GameData["dealer"] = cgManager.GetNextPlayer(cgManager.Dealer);
		}
	}



}
