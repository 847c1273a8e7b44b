/*
 * Runs a round of the Wizard card game on top of the classic card framework. It deals each hand as
 * many cards as the current round number, turns up the last deck card to fix the trump, collects
 * one bid per player, then plays tricks until the hands are empty and scores each bid against the
 * tricks taken. Multiplayer actions follow a request/confirm pattern: a client sends a "request"
 * room message, only the master validates it and broadcasts the confirming command, and every
 * client applies that command in HandleOnRoomMessage. The master also drives turn order and AI or
 * auto play, and DetermineAIHandling rebuilds where the round stood when the master takes over.
 * Round number and dealer carry over between rounds through GameManager's GameData.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Wizard
{
	public class WizardGame : ClassicGame 
	{
		/// <summary>
		/// Screen used for bidding and for choosing the trump; HandleBidTricks and the activation
		/// handler show and remove it.
		/// </summary>
		public WizardBidScreen BidScreen;
		[SerializeField] private WizardTrumpBoard trumpBoard;
		[SerializeField] private Transform trumpIconPlaceHolder;
		/// <summary>
		/// Current trump suit, assigned only in HandleSetTrump. It is SUIT.NONE when the turned-up
		/// card gives no trump, and it feeds both the legal-card check and the trick winner
		/// calculation.
		/// </summary>
		private SUIT trump;

		/// <summary>
		/// keySuit and keyRank name card properties, and keySuit is also the field that carries the
		/// suit as an int in trump messages.
		/// </summary>
		protected const string keySuit = "suit";
		protected const string keyRank = "rank";
		/// <summary>
		/// GameData keys written in PrepareGameData and read back in Awake and StartGame for the
		/// next round.
		/// </summary>
		private const string keyPrevDealer = "prevDealer";
		private const string keyPrevRoundNumber = "roundNumber";
		
		/// <summary>
		/// Ranges from 1 to maxRounds. It is both the number of cards dealt to each hand and the
		/// highest bid the master accepts.
		/// </summary>
		private int _roundNumber;

		private const string ACTION_BID = "ActionBid";
		private const float DELAY_BEFORE_AUTO_PICK = 2f;
		private const float DEFAULT_BID_TIME = 2f;

		private const string CMD_REQUEST_CHOOSE_TRICKS = "requestChooseTricks";
		private const string CMD_REQUEST_SET_TRUMP = "RequestSetTrump";
		private const string CMD_CHOOSE_TRICKS = "chooseTricks";
		private const string CMD_REQUEST_CHOOSE_SUIT = "requistChooseSuit";
		private const string CMD_CHOOSE_SUIT = "chooseSuit";
		private const string CMD_SET_TRUMP = "SetTrump";

		private const string PLAYER_ACTION_CHOOSE_TRUMP = "choose_trump";

		private const float TRUMP_HIDE_DELAY = 1f;
		private const float TRUMP_SHOW_DELAY = 1f;
		private const float TRUMP_DECK_MOVEOUT_DELAY = 1f;

		/// <summary>
		/// Mirrors the table's CanDropCards flag and changes only through EnableUI.
		/// HandleOnRequestCardMoveToRegion refuses every table drop while it is false.
		/// </summary>
		private bool ui = false;


		private CobraPlayer _winnerLastTrick;
		private Dictionary<int, int> pointsPerPlayer = null;

		public int _playerCount;

		protected GameStateUtil gameStateUtil;
		protected WizardAIContainer aiContainer = null;

		protected string gameName = "Wizard";
		/// <summary>
		/// Bids keyed by player id and cleared after each deal. A key being present means that
		/// player has bid, so a bid of 0 still counts. A count equal to _playerCount means every
		/// player has bid.
		/// </summary>
		public Dictionary<int, int> playerBids = new Dictionary<int, int>();
		protected int maxRounds = 10;
		protected int bidCorrectScore = 20;
		protected int trickScore = 10;

		public override GameStateUtil GameStateUtil { get { return this.gameStateUtil; } }
		public override IAIContainer AIContainer { get { return this.aiContainer; } }

		public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater { get { return new BaseGame.ScoreScreenInfoGeneraterSortedNoTeams (true); } }

		/// <summary>
		/// Checks whether a key exists rather than reading a value, so a bid of zero tricks still
		/// returns true.
		/// </summary>
		public bool PlayerMadeBid( CobraPlayer player )
		{
			return playerBids.ContainsKey( player.Id() );
		}

		/// <summary>
		/// The layout path depends on the player count: with 4 players it loads
		/// "GameConfig/Layout/Wizard_4". The round number comes from GameData when present and is 1
		/// otherwise; StartGame may then advance it.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			this._playerCount = GameManager.Singleton.CurrentRoom.Players.Count;
			this.deckDataPath = "GameConfig/DeckData/Wizard_data";
			this.gameDataPath = "GameConfig/Layout/Wizard_"+this._playerCount;
			if (GameManager.Singleton.GameData.ContainsKey(keyPrevRoundNumber)){
				this._roundNumber = (int)GameManager.Singleton.GameData[keyPrevRoundNumber];
			}else {
				this._roundNumber = 1;
			}
			

			this.gameStateUtil = new GameStateUtil(this.gameName, "1.0");
			// Game-state recording starts with the first player in the room.
			this.gameStateUtil.GameStarted (GameManager.Singleton.CurrentRoom.Players [0]);
				

			aiContainer = new WizardAIContainer(this);
			this.startRegion = REGION_ID_DECK;
			// Hands this instance to WizardUtil, whose GetValidCards, GetTableCards and
			// CalculateWinningCard are used below.
			WizardUtil.SetGame(this);
		}

		protected override void ApplyPreLayout()
		{
			base.ApplyPreLayout();
			// Sort order for the suit property puts wizards first and jesters last. The rank list
			// likewise puts rank 14 first and rank 0 last.
			CGManager.SetSortIndex(keySuit, new List<string>() {
				"wizard",
				"spades",
				"hearts",
				"clubs",
				"diamonds",
				"jester"
			});
			CCGManager.RankSortIndex = new List<int>() { 14, 1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 0 };
			// Cards of rank 14 and rank 0 get an explicit suit property so the suit sort index
			// above can place them.
			foreach (var cardObject in CGManager.Game.CardList) // -------------- go through the list of cards from the server
			{
				int rank = cardObject.GetPropertyAsInt(keyRank);
				switch (rank)
				{
					case 14:
						cardObject.SetProperty(keySuit, "wizard"); // sets the suits as it is not set and default value is returned otherwise
						break;
					case 0:
						cardObject.SetProperty(keySuit, "jester");
						break;
				}
			}
		}

		/// <summary>
		/// Turns off the Collider of every region except those named as the discard pile.
		/// </summary>
		protected override void ApplyPostLayout()
		{
			base.ApplyPostLayout();
            var regions = CGManager.GetRegions();
            foreach (var region in regions)
            {
                if(region.GetData().Name != BaseGame.REGION_NAME_DISCARD_PILE)
                {
                    Collider collider = ((RegionView)region).GetComponent<Collider>();
                    collider.enabled = false;
                }
            }
		}

		/// <summary>
		/// Rotates seats so that the local user is always layout position 0.
		/// </summary>
		protected override void AssignPlayersToRegions()
		{
			int userPos = GameManager.Singleton.CurrentRoom.Players.IndexOf(CGManager.Me);
			for( int i = 0; i < this._playerCount; i++ )
			{
				// Example with 4 players and the user at index 2: i=2 gives 0, i=3 gives 1, i=0
				// gives 2 and i=1 gives 3.
				int normalizedPos = (i + this._playerCount - userPos) % this._playerCount; // -------------------- calculating normalized position of a given player ( so that the relative position between regions stays correct )
				var regions = CGManager.GetRegionsByPlayerId(normalizedPos);
				foreach( var region in regions ) // -------------------- go through the every region of a given player to set a player to that region
				{
					region.SetPlayer(CGManager.Room.Players[i]);
				}
			}
		}

		/// <summary>
		/// Applies the same seat rotation as AssignPlayersToRegions to the avatars. Positions with
		/// no avatar in the dictionary are skipped.
		/// </summary>
		protected override void AssignPlayersToAvatars()
		{
			int userPos = CGManager.Room.Players.IndexOf(CGManager.Me);
			for( int i = 0; i < this._playerCount; i++ ) //-------- go through the avatar-container to define the avatar with the corresponding player.
			{
				int normalizedPos = ( i + this._playerCount - userPos ) % this._playerCount; //-------them normalized so that the right avatar will be wired to the correct and relativ position of the current player.
				if (this.avatars.ContainsKey(normalizedPos)){
					this.avatars[normalizedPos].avatarView.ShowLabel = true;
					this.avatars[normalizedPos].SetPlayer( CGManager.Room.Players[i] );
				}
			}
		}

		protected override void HandleOnAllClientsAreReady(Dictionary<CobraPlayer, string> competitions)
		{
			base.HandleOnAllClientsAreReady(competitions);

			// Only non-master clients call StartGame here. Inside StartGame the dealer choice and
			// the shuffle run only on the master, so on these clients it just advances
			// _roundNumber.
			if (!this.CGManager.IsMaster)
			{
				this.StartGame();
			}
		}

		protected override void StartGame()
		{
			// A previous game is detected by the current theme key in GameData, not by the round
			// key.
			var hasPreviousGame = GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key);
			CobraPlayer prevDealer = null;
			if (hasPreviousGame){
				object lastDealer;
				if (GameManager.Singleton.GameData.TryGetValue(keyPrevDealer, out lastDealer))
				{
					prevDealer = lastDealer as CobraPlayer;
				}
				object roundNumber;
				if (GameManager.Singleton.GameData.TryGetValue(keyPrevRoundNumber, out roundNumber)){
					// Advances the stored round and wraps past maxRounds: a stored 10 becomes 11,
					// which is above 10, so play restarts at round 1.
					this._roundNumber = (int)roundNumber+1;
					if(this._roundNumber > this.maxRounds){
						this._roundNumber = 1;
					}
				}
			}
			if(this.CGManager.IsMaster){
				// Only the master picks the next dealer and shuffles. Other clients learn the
				// result through the framework's state sync.
				this.CGManager.Dealer = this.CGManager.GetNextPlayer( prevDealer );
				this.CGManager.ShuffleCards( this.startRegion, ShuffleType.FULL );
			}
		}

		protected override void StartDealingCards()
		{
			DebugConsole.Log("Start dealing cards");
			
			this.ShowDealerIcon();
			
			// Deals _roundNumber cards to each hand region, in the region order returned for the
			// current dealer, animated with the base delays.
			List<string> dealInfo = this.CGManager.GetDealRegionIds( this.CGManager.Dealer, REGION_NAME_HAND );
			this.CGManager.Deal(this.startRegion, this._roundNumber, new int[] { 1 }, dealInfo.ToArray(),
				DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true);
		}

		protected override void CompleteDealIfNeeded()
		{
			// The dealIsFinished guard makes this run once per deal even though every room command
			// calls it. A client that gets a command before its animated deal ends jumps straight
			// to the dealt state.
			if (!this.dealIsFinished)
			{
				this.dealIsFinished = true;

				DebugConsole.Log("Completing Deal");
				// Everything goes back to the deck first, so the instant deal starts from a full
				// deck and gives the same hand sizes as the animated deal.
				this.ReturnAllCardsToDeck();
				List<string> dealInfo = this.CGManager.GetDealRegionIds( this.CGManager.Dealer, REGION_NAME_HAND );
				this.CGManager.InstantDeal(REGION_ID_DECK, this._roundNumber, new int[] { 1 }, dealInfo.ToArray());
				this.HandleOnDealFinished( this.CGManager.GetRegion( REGION_ID_DECK ) );
			}
		}

		protected override void HandleOnDealFinished( IRegion fromRegion )
		{
			base.HandleOnDealFinished(fromRegion);
			
			this.gameStateUtil.SetPlayerInfo (CGManager, true);
			// Bids from the previous round are dropped before trump selection starts bidding
			// again.
			this.playerBids.Clear ();
			// Turning up the trump card is animated in a coroutine; bidding starts only once it
			// has settled the trump.
			this.StartCoroutine( this.ChangeTrump() );
			this.CGManager.GetRegion (this.CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
			Log("DealFinished");
		}

		/// <summary>
		/// Runs on the master after it takes over. It reads the table, discard piles and hands to
		/// decide which step of the round to resume.
		/// </summary>
		protected override void DetermineAIHandling()
		{
			if (this.CGManager.IsMaster)
			{
				DebugConsole.Log("WizardGame::ActivateAIHandling()\nI'm master, taking over AI control!");
				// A full table means the trick is complete and only needs resolving.
				if(this.CGManager.GetRegion (BaseGame.REGION_ID_TABLE).GetRegionObjectList ().Count == this._playerCount){
					HandleCardOnTable ();
				}else if(this.CGManager.ActivePlayer != null){ //Telt het aantal tafelkaarten. Als dit gelijk is aan het aantal spelers, bepaal dan de winnaar, anders activeer een speler
					// An active player without a bid is still in the bidding phase, so the master
					// bids for them using their remaining turn time.
					if(!PlayerMadeBid(this.CGManager.ActivePlayer)){
						DebugConsole.Log("The active player didn't place a bet yet so I'm doing it for it.");
						float gamerTime = this.GetAvatar (CGManager.ActivePlayer).GetRemainingTime ();
						ActivateAIHandling (this.CGManager.ActivePlayer, WizardGame.ACTION_BID, gamerTime);
					}else if (HasThrownCard (this.CGManager.ActivePlayer)) { //als een gebruiker iets heeft gegooid, ga naar de nextPlayer en gooi zn kaart ook, deze kan bij het autospelen ook automatisch gegooid worden. 
						DebugConsole.Log ("The active player threw a card already so I'm just activating the next player.");
						CobraPlayer nextPlayer = this.GetNextPlayer ();
						this.CGManager.ActivatePlayer (nextPlayer, WizardGame.PLAYER_ACTION_THROW_CARD, WizardGame.DELAY_BEFORE_AUTO_PICK, true);
					} else {
						DebugConsole.Log ("The active player didn't throw a card yet so I'm doing it for it.");
						float gamerTime = this.GetAvatar (this.CGManager.ActivePlayer).GetRemainingTime ();
						ActivateAIHandling (this.CGManager.ActivePlayer, WizardGame.PLAYER_ACTION_THROW_CARD, gamerTime);
					}
				}
				else{
					// No active player and a table that is not full: the round may have stopped in
					// the middle of a discard, between tricks, or before the first lead.
					int numberDiscarded = 0;
					string region = string.Empty;
					for( int i=0; i<_playerCount; i++){//loop door de regio's van de speler heen die zijn slag laat zien, kijkt dan welke regio 1, 2, 3 kaarten bevat
						// Each won trick adds _playerCount cards to a pile, so a remainder means a
						// discard was interrupted. With 4 players and 6 cards in a pile, 6 % 4 = 2
						// cards of the last trick had already moved.
						if(this.CGManager.GetRegion("discard-pile-player-"+i).GetRegionObjectList().Count % _playerCount != 0){
							DebugConsole.Log("The master was discarding cards...");
							numberDiscarded = this.CGManager.GetRegion("discard-pile-player-"+i).GetRegionObjectList().Count % _playerCount;
							region = "discard-pile-player-"+i;

							// --------------------- reverses table order
							List<IRegionObject> tableCards = this.CGManager.GetRegion( REGION_ID_TABLE ).GetRegionObjectList();
							List<IRegionObject> discardedCards = this.CGManager.GetRegion( region ).GetRegionObjectList();
							List<IRegionObject> temp = new List<IRegionObject>();
							// Takes the last numberDiscarded pile cards from the end backwards.
							// With 6 cards and 2 discarded, j is 5 and then 4. These are joined
							// with the cards still on the table so the whole trick can be resolved
							// again.
							for( int j =  discardedCards.Count - 1; j >= discardedCards.Count - numberDiscarded; j-- ){
								temp.Add( discardedCards[ j ] );
							}
							temp.AddRange( tableCards );
							this.DetermineScore( temp );
						}
					}

					if(this.CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 0){ //kaarten liggen niet op de table dus alle kaarten zijn weg en de ronde is afgelopen
						// Empty table and empty hands means every trick has been played.
						if(AllPlayersHaveNumberOfCardsInHand(0)){
							SendRoundFinishedMessage(); //ronde is afgelopen 
						}else if(this.CGManager.ActivePlayer == null && _winnerLastTrick == null && AllPlayersHaveNumberOfCardsInHand(this._roundNumber)){ 
							//de eerste speler moet nu beginnen
							CobraPlayer firstPlayer = this.CGManager.GetNextPlayer(this.CGManager.Dealer);
							this.CGManager.ActivatePlayer (firstPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
						}else { //vorige pakte slag ketst winnaar
							DebugConsole.Log("WizardGame : DetermineAI : LastTrickWinner : "+_winnerLastTrick);
							if (_winnerLastTrick != null) {
								this.CGManager.ActivatePlayer (_winnerLastTrick, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the master schedules automatic actions. The time is first adjusted by GetPlayerTime
		/// using the number of cards on the table.
		/// </summary>
		protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
		{
			if (!this.CGManager.IsMaster)
				return;
			time = this.GetPlayerTime( player, time,  this.CGManager.GetRegion( BaseGame.REGION_ID_TABLE ).GetRegionObjectList().Count );
			switch (action)
			{
				case WizardGame.PLAYER_ACTION_CHOOSE_TRUMP:
					// Trump is chosen automatically only when the dealer is an AI; otherwise the
					// dealer picks from the screen.
					if(cgManager.Dealer.IsAI ()){
						Rood("AI is aan het kiezen");
						this.StartPlayerCoroutine (player, this.AutoChooseTrumpForDealer (time));
					}
					break;
				case WizardGame.PLAYER_ACTION_THROW_CARD:
					this.EnableUI (true);
					this.GetPossibleCardsToPlay (player);
					// Throwing and bidding go through CountDownAutoChoose, so they are automated
					// only for AI players or in quick play.
					this.CountDownAutoChoose (player, this.AutoThrowCardForPlayer (time));
					break;
				case ACTION_BID:
					this.CountDownAutoChoose (player, this.AutoBidForPlayer (player, time));
					break;
			}
		}

		/// <summary>
		/// Waits, asks the AI container for a suit based on the dealer's hand, and sends an
		/// ordinary request, so the choice goes through the same master check as a human's.
		/// </summary>
		private IEnumerator AutoChooseTrumpForDealer(float delay)
		{
			yield return new WaitForSeconds(delay);
			List<IRegionObject> cards = this.cgManager.GetRegion(this.cgManager.Dealer, BaseGame.REGION_NAME_HAND).GetRegionObjectList();
			SUIT chosenTrumpSuit = this.aiContainer.ChooseTrumps(this.cgManager.Dealer, cards);
			Rood(chosenTrumpSuit);
			this.SendRequestSetTrump(chosenTrumpSuit, this.cgManager.Dealer);
		}

		/// <summary>
		/// Starts the routine only for AI players or in quick play. Human turns in other modes are
		/// left to the player and the base timers.
		/// </summary>
		private void CountDownAutoChoose(CobraPlayer p, IEnumerator routine)
		{
			if (p.IsAI() || GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
				this.StartPlayerCoroutine(p, routine);
		}

		/// <summary>
		/// Runs on every client when a player is activated, and chooses which screen or input to
		/// show locally.
		/// </summary>
		protected override void HandleOnPlayerActivatedWithAction (CobraPlayer player, string action, float time)
		{
			base.HandleOnPlayerActivatedWithAction(player, action, time);
			switch (action)
			{
				case WizardGame.PLAYER_ACTION_CHOOSE_TRUMP:
				Rood("player activated to choose trump");
				// Only the activated player sees the trump buttons; everyone else sees a waiting
				// screen.
				if (player.IsMe()){
					Rood ("I'm choosing trump");
					this.ShowChooseTrumpScreen ();
				} else {
					this.ShowTrumpBeingChosenScreen ();
				}
					break;
				case WizardGame.PLAYER_ACTION_THROW_CARD:
					// Input opens only while the table still has room for another card.
					if (this.CGManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ().Count < _playerCount) {
						this.EnableUI (true);
						this.GetPossibleCardsToPlay (player, this.CGManager.GetRegion (REGION_ID_TABLE));
					}
					break;
				case ACTION_BID:
					this.EnableUI (false);
					// The local user gets the bid screen with round-number options. On other
					// clients the master also schedules the auto-bid for the player being
					// activated.
					if (this.CGManager.ActivePlayers.Contains(CGManager.Me)) {
						Rood("Bieden!!");
						BidScreen.ShowScreen(_roundNumber);
					} else {
						if (this.CGManager.IsMaster)
							this.CountDownAutoChoose (player, this.AutoBidForPlayer (player, time));
						Rood("Iemand anders biedt");
						BidScreen.ShowBidInProgress ();
					}
					break;
			}
		}

		protected override void GotActivated (CobraPlayer player, string action, float time)
		{
			base.GotActivated(player, action, time);
		}

		protected override void GotDeactivated ()
		{
			base.GotDeactivated ();
			// Closes the table to drops when the local player is deactivated.
			this.CGManager.GetRegion (BaseGame.REGION_ID_TABLE).GetData ().CanDropCards = false;
		}

		/// <summary>
		/// Disables the whole hand first, then enables only the playable cards. Reversing the two
		/// loops would leave every card disabled.
		/// </summary>
		private void ActivateCards(List<IRegionObject> hand, List<IRegionObject> playableCards)
		{
			foreach (var card in hand)
			{
				this.DisableCard(card);
			}
			foreach (var card in playableCards)
			{
				this.EnableCard(card);
			}
		}

		/// <summary>
		/// Enables every card in the hand by passing it as both lists.
		/// </summary>
		private void ActivateCards(List<IRegionObject> hand)
		{
			this.ActivateCards(hand, hand);
		}

		public List<IRegionObject> GetPossibleCardsToPlay( CobraPlayer player ) { return GetPossibleCardsToPlay( player, null ); }
		/// <summary>
		/// The region argument is not read. Legal cards come from WizardUtil using the current
		/// trump, and the method also updates each card's enabled state as a side effect.
		/// </summary>
		public override List<IRegionObject> GetPossibleCardsToPlay( CobraPlayer player, IRegion region )
		{
			var hand = this.CGManager.GetRegion(player, BaseGame.REGION_NAME_HAND).GetRegionObjectList();
			var possibleCards = WizardUtil.GetValidCards(trump, player);
			this.ActivateCards(hand, possibleCards);
			return possibleCards;
		}

		protected override void HandleOnRoomMessage (Services services, CobraRoom room, CobraPlayer player, CobraObject data)
		{
			base.HandleOnRoomMessage(services, room, player, data);
			// Any command first completes a pending deal so that every client handles it against
			// the dealt hands.
			if (data.ContainsKey(COMMAND))
			{
				this.CompleteDealIfNeeded();
				string command = data.GetString(COMMAND);
				switch (command)
				{
					case CMD_REQUEST_CHOOSE_TRICKS:
						var otherPlayer = GetPlayerRefFromCobraObject(data, "player");
						int tricks = data.GetInt("tricks");
						this.HandleRequestBidTricks(otherPlayer, tricks);
						break;
					case CMD_CHOOSE_TRICKS:
						var chosenPlayer = GetPlayerRefFromCobraObject(data, "player");
						int chosenTricks = data.GetInt("tricks");
						this.HandleBidTricks(chosenPlayer, chosenTricks);
						break;
					// Only the master acts on a trump request; the other commands are either
					// checked for master inside their handler or applied on every client.
					case CMD_REQUEST_SET_TRUMP:
						this.CompleteDealIfNeeded();
						if (this.cgManager.IsMaster){
							SUIT requestTrump = (SUIT)data.GetInt(WizardGame.keySuit);
							CobraPlayer p = this.GetPlayerRefFromCobraObject(data, "player");
							this.HandleRequestSetTrump(requestTrump, p);
						}
						break;
					case CMD_SET_TRUMP:
						// The suit travels as the integer value of SUIT and is cast back here.
						SUIT trump = (SUIT)data.GetInt(WizardGame.keySuit);
						this.HandleSetTrump(trump);
						break;
				}
			}            
		}

		protected override bool HandleOnRequestCardMoveToRegion (CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
		{
			Debug.Log("Request card move\nplayer: "+player+"\ncard: "+card+"\nregion: "+region);
			// Accepts a drop only from the active player, onto the table, while the table is not
			// full and input is open. With 4 players, 3 cards already on the table is allowed but
			// 4 is refused.
			if (player == CGManager.ActivePlayer && region.GetData().Id == BaseGame.REGION_ID_TABLE && CGManager.GetRegion (REGION_ID_TABLE).GetRegionObjectList ().Count < _playerCount && this.ui)
			{
				return true;
			}
			return false;
		}
		
		protected override void HandleOnCardEnterRegion(IRegion region,IRegionObject obj)
		{
			base.HandleOnCardEnterRegion( region, obj );
			if (region.GetData().Id == REGION_ID_TABLE)
			{
				// Every card played to the table is recorded as a throw under the current trick
				// number, owned by the card's owner.
				int trick = this.GameStateUtil.GetNumTricks();
				var data = new Dictionary<string, object>
				{
					{"card", this.GameStateUtil.CreateCardNode(obj)}
				};
				this.GameStateUtil.AddDataToNode (this.GameStateUtil.AddNode ("trick", trick.ToString (), "throw-card", obj.GetOwner ()), data);
				// Only the master moves the turn on or resolves the trick; other clients just
				// record the card and update their view.
				if (cgManager.IsMaster){
					HandleCardEnterTable();
				}
				var cardsOnTable = WizardUtil.GetTableCards();
				var cards = this.CGManager.GetRegion(obj.GetOwner(), BaseGame.REGION_NAME_HAND).GetRegionObjectList();
				// The owner's whole hand is enabled again after the card lands.
				this.ActivateCards(cards);
			}
			if(region.GetData().Name == REGION_NAME_DISCARD_PILE){
				AdjustTrickPoints(region.GetPlayer()); //UPDATE THE TEXT WHEN SOMETHING HAS GONE INTO A DISCARD PILE; BECAUSE OF NETWOKR UPDATES IT HAS TO BE HERE
			}
		}

		protected override void PrepareGameData()
		{
			base.PrepareGameData();
			// Stores the dealer and round so the next round's Awake and StartGame can pick the
			// next dealer and round number.
			GameManager.Singleton.GameData[keyPrevDealer] = this.cgManager.Dealer;
			GameManager.Singleton.GameData[keyPrevRoundNumber] = _roundNumber;
		}

		/// <summary>
		/// Requires every player to have a bid, because the dictionary indexer throws for a missing
		/// id.
		/// </summary>
		protected override void CalculateScores()
		{
			Dictionary<CobraPlayer, string> scores = new Dictionary<CobraPlayer, string>();

			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
			{
				int score = GameManager.Singleton.PointManager.GetPoints(player);
				// Each won trick puts _playerCount cards in the pile. With 4 players, 8 cards
				// means 2 tricks.
				int got = CGManager.GetRegion(player, REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count() / this._playerCount;
				int bid = this.playerBids[player.Id()];

				int pointsWon = 0;
				int newScore = 0;

				// An exact bid earns a bonus plus a score per trick, and a miss loses a score per
				// trick of difference. For example, taking 2 tricks on a bid of 2 gives 20 + 2*10
				// = 40, while a bid of 3 gives -1*10 = -10.
				if (got == bid)
				{
					pointsWon = this.bidCorrectScore + got * this.trickScore;
				}
				else
				{
					pointsWon = -Math.Abs(got - bid) * this.trickScore;
				}
				newScore = score + pointsWon;
				scores.Add(player, newScore.ToString());
				// GameEnded receives the running total, while PointManager.SetPoints receives only
				// this round's points.
				GameManager.Singleton.PointManager.SetPoints(player, pointsWon);
			}
			this.GameStateUtil.GameEnded(scores);
		}

		protected override void CalculatePlayerWinnings ()
		{
			// GainCurrentGame is called only when the local user scored above zero in the last
			// round.
			if(GameManager.Singleton.PointManager.GetPointsLastRound( CGManager.Me ) > 0 ){
				GameManager.Singleton.GainCurrentGame ();
			}
		}
		
		protected override void SetLabelTricks(CobraPlayer player,int tricks)
		{
			var key = "game.tricks";
			// Uses the singular label key when exactly one trick is bid, and also sends the bid to
			// the player's quick chat as a personal message.
			if (tricks == 1)
			{
				key = "game.trick";
			}

			string newLabel = 0 + "/" + this.playerBids[player.Id()];
			SetLabelKey( player, key , new string[]{newLabel});
			MonoSingleton<QuickChat>.Instance.Send( player, QuickChat.QuickChatType.PERSONAL_MESSAGE, key, new string[] { tricks.ToString() } );
		}

		/// <summary>
		/// Refreshes the "taken/bid" label after a discard, for example " 2/3 " for 2 tricks taken
		/// against a bid of 3. The singular key is picked by the bid, not by the tricks taken.
		/// </summary>
		private void AdjustTrickPoints(CobraPlayer player){
			int got = CGManager.GetRegion(player, REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count / this._playerCount;
			string key = "game.tricks";
			if (playerBids [player.Id ()] == 1)
			{
				key = "game.trick";
			}
			string newLabel = " "+got+"/" + playerBids[player.Id()]+" ";
			SetLabelKey (player, key, new string[]{newLabel});
		}

		private IEnumerator ChangeTrump()
		{
			IRegion deck = CGManager.GetRegion(REGION_ID_DECK);
			var oriPos = deck.Position;
			// Moves the deck aside to x 0.7 so the turned-up card is visible, then puts it back
			// after the show delay.
			deck.Position = new Vector3( 0.7f, 0f, oriPos.z );
			deck.SortAndLayout();
			yield return new WaitForSeconds(TRUMP_DECK_MOVEOUT_DELAY);
			IRegionObject trumpCard = null;
			// The last card left in the deck after the deal decides the trump.
			trumpCard = deck.GetRegionObjectList().LastOrDefault();
			trumpCard.FaceUp();
			deck.SortAndLayout();
			yield return new WaitForSeconds(TRUMP_SHOW_DELAY);
			deck.Position = oriPos;
			deck.SortAndLayout();
			ClassicCard cc = (ClassicCard)trumpCard.GetData();
			if(cc.InternalValue == 1){ //not that trumps are cards, but trumps are suits.
				this.HandleSetTrump(SUIT.NONE); //IF TRUMP CARD IS JESTER(raw=0)(VALUE = 1), THERE IS NO TRUMP
			}else if( cc.InternalValue == 15){
				Rood("choose trump");
				// For this value the dealer picks the trump instead. The choice arrives later
				// through CMD_SET_TRUMP, and bidding waits until then.
				this.CGManager.ActivatePlayer (this.CGManager.Dealer, WizardGame.PLAYER_ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
				Rood(this.trump);
			}else {
				this.HandleSetTrump( cc.Suit );
			}
		}
		
		/// <summary>
		/// Returns the room player after the active one and wraps at the end: with 4 players and
		/// the active index 3, (3+1)%4 gives 0. With no active player the index is -1, so it
		/// returns player 0.
		/// </summary>
		protected CobraPlayer GetNextPlayer()
		{
			int index = -1;
			if (CGManager.ActivePlayer != null)
			{
				index = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.CurrentRoom.GetPlayerById(CGManager.ActivePlayer.Id()));
			}
			return GameManager.Singleton.CurrentRoom.Players[(index + 1) % GameManager.Singleton.CurrentRoom.Players.Count];
		}

		/// <summary>
		/// Compares players by id, so a player counts as having thrown when any table card is
		/// theirs.
		/// </summary>
		private bool HasThrownCard(CobraPlayer player){
			List<IRegionObject> cardOnTable =  this.CGManager.GetRegion (BaseGame.REGION_ID_TABLE).GetRegionObjectList ();
			foreach (var card in cardOnTable) {
				if (card.GetOwner ().Id () == player.Id()) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares the total across all hands, not each hand: with 4 players and 3 cards expected
		/// it is true whenever the hands hold 12 cards in all.
		/// </summary>
		private bool AllPlayersHaveNumberOfCardsInHand( int numberOfCards )
		{
			int handsSize = 0;

			foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
				handsSize += this.CGManager.GetRegion (player, BaseGame.REGION_NAME_HAND).GetRegionObjectList ().Count;
			}
			return handsSize == this._playerCount * numberOfCards;
		}

		/// <summary>
		/// Wraps the text in red colour tags for DebugConsole.
		/// </summary>
		private void Rood( object tekst)
		{
			DebugConsole.Log("<color=red>"+tekst+"</color>");
		}
		private void Log( string message ) {
		}
		/// <summary>
		/// Moves the bid, and the points entry if that map exists, from the old player's id to the
		/// replacement's id, so the replacement continues with the same state.
		/// </summary>
		protected override void HandleOnPlayerReplaced (Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
		{
			base.HandleOnPlayerReplaced( services, room, newPlayer, oldPlayer );

			int value = 0;
			int value2 = 0;

			if (this.playerBids.TryGetValue (oldPlayer.Id (), out value)) {
				this.playerBids.Remove (oldPlayer.Id ());
				this.playerBids.Add (newPlayer.Id (), value);
			}
			if (this.pointsPerPlayer != null && this.pointsPerPlayer.TryGetValue (oldPlayer.Id (), out value2)) {
				this.pointsPerPlayer.Remove (oldPlayer.Id ());
				this.pointsPerPlayer.Add (newPlayer.Id (), value2);
			}
		}

		/// <summary>
		/// Applied on every client once the master confirms a bid. It stores the bid, shows the
		/// label, and removes the bid screens once all players have bid.
		/// </summary>
		private void HandleBidTricks(CobraPlayer player, int tricks)
		{
			this.playerBids [player.Id ()] = tricks;
			this.GetAvatar(player).avatarView.ShowLabel = true;
			this.SetLabelTricks(player, tricks);

			bool removeBidScreenManually = false;
			if(playerBids.Count == this._playerCount){
				this.BidScreen.RemoveScreens();//wanneer iedereen biedt verwijder dan het biedscherm
			}
			if (this.CGManager.IsMaster)
			{
				CobraPlayer nextPlayer = CGManager.GetNextPlayer();
				var action = ACTION_BID;
				// If the next player already bid, bidding has gone all the way round. That next
				// player, who is the first bidder after the dealer, then leads the first trick.
				if( this.PlayerMadeBid( nextPlayer ) ) { //wanneer iedereen heeft geboden, activeer gooien en verwijder biedschermen zodat deze niet in the weg zitten
					action = PLAYER_ACTION_THROW_CARD;
					removeBidScreenManually = true;
				}
				this.CGManager.ActivatePlayer(nextPlayer, action, DEFAULT_ACTION_TIME ,true);
			}
			if (removeBidScreenManually) { //sommige clients krijgen het player_throw_card commando niet op tijd, eerste manual verwijdering gebeurt als eerste kaart op tafel belandt, soms is dit ook te laat, dan manual verwijdering > 
				this.BidScreen.RemoveScreens ();
			}
		}

		/// <summary>
		/// Any client may send this; the bid takes effect only after the master echoes it back as
		/// CMD_CHOOSE_TRICKS.
		/// </summary>
		public void SendRequestBidTricks(CobraPlayer player, int tricks)
		{
			CobraObject data = new CobraObject();
			data.Put(COMMAND, CMD_REQUEST_CHOOSE_TRICKS);
			data.Put("player", player.ToCobraObject());
			data.Put("tricks", tricks);
			this.CGManager.SendRoomMessage(data, true);
		}

		private void HandleRequestBidTricks(CobraPlayer player, int tricks)
		{
			if (!this.CGManager.IsMaster)
				return;
			// Accepts only a first bid from the active player within 0 to the round number: in
			// round 3, bids of 0 to 3 pass and 4 is rejected.
			if (this.CGManager.ActivePlayer == player && !this.PlayerMadeBid( player ) && tricks >= 0 && tricks <= this._roundNumber)
			{
				CobraObject data = new CobraObject();
				data.Put(COMMAND, CMD_CHOOSE_TRICKS);
				data.Put("player", player.ToCobraObject());
				data.Put("tricks", tricks);
				this.CGManager.SendRoomMessage(data, true);
			}
			else
			{
				Rood("oeps bad request... "+player+" "+tricks);
				DebugConsole.Log("invalid request: bid tricks");
			}
		}
		private void SendRequestSetTrump(SUIT trump, CobraPlayer player)
		{
			Rood ("SEND REQUEST SET TRUMP");
			CobraObject data = new CobraObject();
			data.Put(COMMAND, CMD_REQUEST_SET_TRUMP);
			data.Put(WizardGame.keySuit, (int)trump);
			data.Put("player", player.ToCobraObject());
			this.cgManager.SendRoomMessage(data, true);
		}

		/// <summary>
		/// The master confirms a trump only when the request comes from the dealer, then broadcasts
		/// CMD_SET_TRUMP to every client.
		/// </summary>
		private void HandleRequestSetTrump(SUIT trump, CobraPlayer player)
		{
			Rood ("HANDLE REQUEST SET TRUMP");
			if (this.cgManager.IsMaster)
			{
				if(this.cgManager.Dealer == player){
					CobraObject data = new CobraObject();
					data.Put(COMMAND, CMD_SET_TRUMP);
					data.Put(WizardGame.keySuit, (int)trump);
					this.cgManager.SendRoomMessage(data, true);
				}
				else
				{
					Rood("invalid request: set trump");
				}
			}
		}

		/// <summary>
		/// Updates the AI container, the trump board and the field, then starts bidding with the
		/// player after the dealer.
		/// </summary>
		protected virtual void HandleSetTrump(SUIT trump)
		{
			Rood ("HANDLE SET TRUMP");
			aiContainer.SetTrump (trump);
			trumpBoard.SetTrump (trump);
			this.trump = trump;
			Rood("Handle setTrump: "+trump);
			this.CGManager.ActivatePlayer (this.CGManager.GetNextPlayer (this.CGManager.Dealer), ACTION_BID, DEFAULT_BID_TIME, true);
		}

		/// <summary>
		/// The trump buttons send the active player as the requester; the master accepts it only if
		/// that player is the dealer.
		/// </summary>
		public void ChooseTrumpSpades(){
			this.SendRequestSetTrump (SUIT.SPADES, CGManager.ActivePlayer);
		}
		public void ChooseTrumpHearts(){
			this.SendRequestSetTrump (SUIT.HEARTS, CGManager.ActivePlayer);
		}
		public void ChooseTrumpClubs(){
			this.SendRequestSetTrump (SUIT.CLUBS, CGManager.ActivePlayer);
		}
		public void ChooseTrumpDiamonds(){
			this.SendRequestSetTrump (SUIT.DIAMONDS, CGManager.ActivePlayer);
		}
		
		/// <summary>
		/// Used by DetermineAIHandling after a takeover: a full table is resolved, otherwise the
		/// next player is activated with the auto-pick delay.
		/// </summary>
		private void HandleCardOnTable()
		{
			List<IRegionObject> tableCardList = this.CGManager.GetRegion (BaseGame.REGION_ID_TABLE).GetRegionObjectList ();
			this.EnableUI (false);
			if(tableCardList.Count == this._playerCount){
				this.EnableUI (false);
				this.DetermineScore( this.CGManager.GetRegion (BaseGame.REGION_ID_TABLE).GetRegionObjectList ());
			}else{
				CobraPlayer nextPlayer = this.GetNextPlayer ();
				this.CGManager.ActivatePlayer (nextPlayer, WizardGame.PLAYER_ACTION_THROW_CARD, WizardGame.DELAY_BEFORE_AUTO_PICK, true);
			}
		}
		/// <summary>
		/// The owner of the winning card under the current trump takes the trick into their own
		/// discard pile.
		/// </summary>
		private void DetermineScore(List<IRegionObject> cardList){
			CobraPlayer winner = WizardUtil.CalculateWinningCard( cardList, trump ).GetOwner();
			IRegion toRegion = this.CGManager.GetRegion (winner, REGION_NAME_DISCARD_PILE);
			this.StartCoroutine (this.DiscardCardsAndActivatePlayer (cardList, toRegion, winner));
		}

		private IEnumerator DiscardCardsAndActivatePlayer (List<IRegionObject> cardList, IRegion toRegion, CobraPlayer winningPlayer)
		{
			this.EnableUI (false);
			// Every player is deactivated while the trick is shown and moved, so no card can be
			// played during the animation.
			this.CGManager.DeactivateAllPlayers ();
			Rood ("discard region: " + toRegion);
			yield return new WaitForSeconds (DELAY_BEFORE_DISCARDING + DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);

			this.CGManager.CancelTouchOnHoldingCards();
			this.CGManager.StopAllMovement();
			foreach( var card in cardList ) {
				card.Disable();
			}

			HandleOnCardHandlingSound(CardHandlingSoundType.DISCARD_CARDS, cardList.Count);
			
			// Moves cards from the end of the list to the start, one per delay.
			for( int i = cardList.Count-1; i >= 0; i-- )
			{
				yield return new WaitForSeconds( DELAY_BETWEEN_EACH_CARD_DISCARD );
				this.CGManager.MoveCardToRegion(cardList[i], toRegion);
			}
			
			// Only the master decides what follows: an empty hand for the winner ends the round,
			// otherwise the winner leads the next trick.
			if(this.CGManager.IsMaster){
				if(this.CGManager.GetRegion(winningPlayer,REGION_NAME_HAND).GetRegionObjectList().Count == 0){
					SendRoundFinishedMessage (); //ronde is afgelopen 
				}else {
					this.EnableUI (true);
					this.CGManager.ActivatePlayer (winningPlayer, WizardGame.PLAYER_ACTION_THROW_CARD, WizardGame.DELAY_BEFORE_AUTO_PICK, true);
				}
			}
		}

		/// <summary>
		/// Acts only on a real change, keeping the ui flag and the table's CanDropCards in step.
		/// </summary>
		private void EnableUI(bool enable)
		{
			if (this.ui != enable)
			{
				this.ui = enable;
				this.CGManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = enable;
				Debug.Log("<color=green>"+this.ui+"</color>");
			}
		}

		private void IncreaseBidValue()
		{
			if (this.BidScreen.currentBidValue < this._roundNumber)
			{
				this.BidScreen.UpdateBidValue(++this.BidScreen.currentBidValue);
			}
		}

		private void DecreaseBidValue()
		{
			if (this.BidScreen.currentBidValue > 0)
			{
				this.BidScreen.UpdateBidValue(--this.BidScreen.currentBidValue);
			}
		}

		private void ConfirmBidValue()
		{
			this.BidScreen.ConfirmBidValue();
		}

		private void ShowChooseTrumpScreen()
		{
			MonoSingleton<QuickChat>.Instance.Send(this.cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn", new string[0]);
			this.BidScreen.ShowChooseTrump();
		}

		private void ShowTrumpBeingChosenScreen()
		{
			this.BidScreen.ShowTrumpBeingChosen();
		}

		/// <summary>
		/// Waits, then sends an ordinary bid request with the AI's bid, so the master checks it
		/// like any other.
		/// </summary>
		private IEnumerator AutoBidForPlayer(CobraPlayer player, float time)
		{
			yield return new WaitForSeconds(time);
			this.SendRequestBidTricks(player, this.aiContainer.GetBid(player));
		}

		private IEnumerator AutoThrowCardForPlayer(float delay)
		{
			// The table is checked before waiting, but the card is played for whoever is active
			// once the delay has passed.
			if (this.CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count < _playerCount)
			{
				yield return new WaitForSeconds(delay);
				this.AutoThrowCard(this.CGManager.ActivePlayer);
			}
		}

		private IEnumerator AutoThrowCardForPlayer(CobraPlayer player, float delay)
		{
			yield return new WaitForSeconds(delay);
			this.AutoThrowCard(player);
		}

		private void AutoThrowCard(CobraPlayer player)
		{
			IRegion region = this.CGManager.GetRegion(BaseGame.REGION_ID_TABLE);
			// The AI container picks the card and PlayCardToRegion places it on the table.
			IRegionObject card = this.aiContainer.GetCardToPlay(player, region);
			this.PlayCardToRegion(card, region);
		}
		/// <summary>
		/// Master-side reaction to each card reaching the table: a full table is resolved,
		/// otherwise the next player gets the default action time.
		/// </summary>
		private void HandleCardEnterTable()
		{
			this.EnableUI(false);
			IRegion region = this.CGManager.GetRegion( BaseGame.REGION_ID_TABLE );
			List<IRegionObject> cardList = region.GetRegionObjectList();
			if(cardList.Count == this._playerCount){
				this.DetermineScore( cardList );
			}else{
				CobraPlayer nextPlayer = this.GetNextPlayer ();
				this.CGManager.ActivatePlayer (nextPlayer, WizardGame.PLAYER_ACTION_THROW_CARD, BaseGame.DEFAULT_ACTION_TIME ,true);
			}
		}
		
		private IEnumerator Discard(List<IRegionObject> cardList, IRegion toRegion)
		{
			yield return new WaitForSeconds(2f);
			this.CGManager.CancelTouchOnHoldingCards();
			this.CGManager.StopAllMovement();
			for( int i = 0; i < cardList.Count; i++ )
			{
				this.CGManager.MoveCardToRegion(cardList[i], toRegion);
			}
			yield return null;
		}
	}
}
