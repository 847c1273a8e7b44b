/*
 * Drives a Skat match on top of BaseController: it lazily creates the SkatGame and its interaction
 * panel, sets card sort orders, deals, and builds one actor chain per player. Each round starts in
 * a deal state that hands over to BidState, with Middlehand to act. The dealer seat rotates
 * through the prevDealer entry that PrepareGameData saves and Init reads back. Incoming actions
 * and state changes become chat messages and panel text, the contract-set event rearranges icons
 * and hand sorting, and scoring gives points only to the declarer.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Bulldog.StateGame.Controller;
using JalvaNor.Bulldog.StateGame.Skat.Sort;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class SkatController : BaseController
	{
		/// <summary>
		/// Created on the first read of Game. Members that use the field directly, such as Init and
		/// Game_OnContractSet, rely on that getter having run first.
		/// </summary>
		private SkatGame game;
		/// <summary>
		/// Created on the first read of InteractionPanel by wrapping the base panel. LoadCompleted
		/// writes into this field directly, so the getter must have run before it.
		/// </summary>
		private SkatInteractionPanel iaPanel;

		public SkatController() : base()
		{
		}

		public override CardGame Game 
		{ 
			get
			{
				if(game == null)
					game = new SkatGame();
				return game;
			}
		}

		public override IHumanInteraction InteractionPanel
		{
			get
			{
				if(iaPanel == null)
					iaPanel = new SkatInteractionPanel((InteractionPanel)base.InteractionPanel);
				return iaPanel;
			}
		}

		/// <summary>
		/// Returns a new generator on every read.
		/// </summary>
		public override IScoreScreenInfoGenerater  ScoreScreenInfoGenerater { 
			get {
				return new ScoreScreenInfoGeneraterSkat();
			}
		}

		#region implemented abstract members of BaseController

		protected override string GameName {
			get {
				return "skat";
			}
		}

		protected override string GameVersion {
			get {
				return "2.0";
			}
		}

		protected override string LayoutDataPath {
			get {
				return "GameConfig/Layout/Skat";
			}
		}

		protected override string DeckDataPath {
			get {
				return "GameConfig/DeckData/Skat_data";
			}
		}

		/// <summary>
		/// The deck is both the region Init shuffles and the source region of the initial deal.
		/// </summary>
		protected override CardRegion StartRegion {
			get {
				return Game.GetRegion("deck");
			}
		}

		/// <summary>
		/// Default suit and rank orders are set before base.Start, so they are in place from the
		/// start. A Null contract, or a suit contract other than clubs, replaces them later in
		/// Game_OnContractSet.
		/// </summary>
		public override void Start() {
			Game.SetSortIndex("suit", new List<string>(){
				SuitHelper.NameFromSuit(SUIT.CLUBS),
				SuitHelper.NameFromSuit(SUIT.SPADES),
				SuitHelper.NameFromSuit(SUIT.HEARTS),
				SuitHelper.NameFromSuit(SUIT.DIAMONDS)
			});
			Game.SetSortIndex("rank", new List<string>(){
				"11",
				"1",
				"10",
				"13",
				"12",
				"9",
				"8",
				"7"
			});
			base.Start();
		}

		/// <summary>
		/// Registers the SkatSort type under the name skat.
		/// </summary>
		protected override void AddCustomSorts() {
			AddSort("skat", typeof(SkatSort));
		}

		
		protected override void Init(Dictionary<string, object> gameData) {
			base.Init (gameData);
			// Cleared on every Init, so no value from an earlier round remains.
			game.WinnerFirstAuction = null;
			
			// Disable the stupid collider
			CardRegionView view = GetView(game.GetRegion("last-trick"));
			// Disabling this Collider2D stops the last-trick view from taking part in 2D collision
			// or raycast hits.
			view.GetComponent<Collider2D>().enabled = false;
			
			// Only the master shuffles and assigns the dealer and the seats.
			if(IsMaster) {
				StartRegion.Shuffle(CardRegion.ShuffleType.FULL);
				object prevDealer = null;
				if(gameData != null)
					gameData.TryGetValue("prevDealer", out prevDealer);
				// The dealer is the player after the previous dealer. Forehand is the next player
				// after the dealer, Middlehand is reached counterclockwise from the dealer, and
				// the dealer is Rearhand.
				Game.Dealer = Game.GetNextPlayer(prevDealer as GamePlayer);
				game.Forehand = Game.GetNextPlayer(Game.Dealer);
				game.Middlehand = Game.GetNextPlayerCCW(Game.Dealer);
				game.Rearhand = Game.Dealer;
				
				SetLabelKey(game.Forehand, "game.skat.f");
				SetLabelKey(game.Middlehand, "game.skat.m");
				SetLabelKey(game.Rearhand, "game.skat.r");
			}
			// Subscribed on every Init; the earlier subscription is removed first so the handler
			// runs once each time a contract is set.
			game.OnContractSet -= Game_OnContractSet;
			game.OnContractSet += Game_OnContractSet;
		}

		/// <summary>
		/// Each returned SkatActor starts a chain. Next comes the player's own actor (human input
		/// or network), then a DelayedActor wrapping a MasterOnlyActor wrapping a ThreadEndActor,
		/// which points back at the start actor.
		/// </summary>
		protected override List<GameActor> CreateGameActors() {
			List<GameActor> ret = new List<GameActor>();
			foreach(GamePlayer gp in Game.Players) {
				ThreadStartActor start = new SkatActor(Game.Players, 1.4f);
				GameActor ga = new DelayedActor(
					new MasterOnlyActor(new ThreadEndActor(start, gp)), this);
				
				GameActor action = null;
				// The local player's actor reads input through the interaction panel and records
				// that a human actor exists; every other player is driven through a NetworkActor.
				if(gp.IsMe) {
					action = new HumanCardPlayingActor(gp, ga, Game, this, InteractionPanel);
					IHaveHumanActor = true;
				} else
					action = new NetworkActor(ga);
				// start.Actor can only be set after the chain is built, because ThreadEndActor
				// already holds start; only the start actors go into the returned list.
				start.Actor = action;
				ret.Add(start);
			}
			return ret;
		}
		
		/// <summary>
		/// The bidding and contract panels are placed under the canvas as first siblings, so they
		/// draw behind later siblings. Zero offsets make each one fill its anchor area. Both are
		/// handed to the interaction panel and then deactivated. The score panel sits at a fixed
		/// corner offset and is set up with the game.
		/// </summary>
		protected override void LoadCompleted() {
			// We must load whatever panel we need here
			GameObject go = UnityEngine.Object.Instantiate(Resources.Load("SkatBiddingPanelPrefab")) as GameObject;
			go.transform.SetParent(canvas.transform);
			go.transform.SetAsFirstSibling();
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.GetComponent<RectTransform>().offsetMax = Vector2.zero;
			go.GetComponent<RectTransform>().offsetMin = Vector2.zero;
			
			GameObject go2 = UnityEngine.Object.Instantiate(Resources.Load("SkatContractPanelPrefab")) as GameObject;
			go2.transform.SetParent(canvas.transform);
			go2.transform.SetAsFirstSibling();
			go2.transform.localPosition = Vector3.zero;
			go2.transform.localScale = Vector3.one;
			go2.GetComponent<RectTransform>().offsetMax = Vector2.zero;
			go2.GetComponent<RectTransform>().offsetMin = Vector2.zero;
			
			// These assignments need iaPanel already created by the InteractionPanel getter.
			iaPanel.ContractsPanel =
				go2.GetComponent<SkatContractsPanel>();
			iaPanel.BiddingPanel =
				go.GetComponent<SkatBiddingPanel>();
				
			go2.SetActive(false);
			go.SetActive(false);
			
			GameObject go3 = UnityEngine.Object.Instantiate(Resources.Load("SkatScorePanelPrefab")) as GameObject;
			go3.transform.SetParent(canvas.transform);
			go3.transform.SetAsFirstSibling();
			go3.transform.localPosition = Vector3.zero;
			go3.transform.localScale = Vector3.one;
			(go3.transform as RectTransform).anchoredPosition = new Vector2(-16, 16);
			SkatScorePanel scorePanel = go3.GetComponent<SkatScorePanel>();
			scorePanel.Setup(game);
			
			// base.LoadCompleted runs last, after every Skat panel exists.
			base.LoadCompleted();
		}

		/// <summary>
		/// Deals from the deck into the hands in a 3, 4, 3 card pattern, once, with short delays
		/// per card and per region, and passes the skat region along. When the deal ends, control
		/// goes to BidState with Middlehand acting.
		/// </summary>
		protected override GameState CreateInitialState() {
			SkatDealState ret = new SkatDealState(Game);
			ret.FromRegion = game.GetRegion("deck");
			// The hand regions come from GetDealRegions using the dealer set in Init, so Init must
			// run before this.
			ret.ToRegions = game.GetDealRegions(game.Dealer, "hand");
			ret.SkatRegion = game.SkatRegion;
			ret.DealPattern = new List<int>(){ 3, 4, 3 };
			ret.DealTimes = 1;
			ret.DelayBetweenEachCard = 0.1f;
			ret.DelayBetweenEachRegion = 0.2f;
			ret.NextState = new BidState(game);
			ret.NextPlayer = game.Middlehand;
			return ret;
		}
		
		/// <summary>
		/// Runs each time a contract is set. It posts the declarer's choice to chat, swaps the
		/// avatar icons, opens the declarer's hand when needed and re-sorts the local hand for the
		/// new order.
		/// </summary>
		private void Game_OnContractSet(SkatContract contract, bool schneider, bool schwarz, bool open) {
			// Create quick chat
			string tigerWords = string.Empty;
			// Only one announcement is named even when several are set. Schneider is the fallback,
			// schwarz replaces it, and open replaces both, so open plus schwarz reads as open.
			if(game.HasAnnouncedSomething) {
				string announcements = "game.skat.schneider";
				if(game.Schwarz)
					announcements = "game.skat.schwarz";
				if(game.Open)
					announcements = "game.skat.open";
				announcements = LanguageManager.Singleton.GetValue(announcements);
				tigerWords = LanguageManager.Singleton.GetValue("game.skat.andIAnnounce", announcements);
			}
			
			// Grand is the fallback when the contract is neither a suit game nor either Null type.
			string contractType = "game.skat.grand";
			if(contract.IsSuitGame)
				contractType = "game.button." + SuitHelper.NameFromSuit(contract.Suit);
			else if(contract.Null)
				contractType = "game.skat.null";
			else if(contract.NullOuvert)
				contractType = "game.skat.nullouvert";
			contractType = LanguageManager.Singleton.GetValue(contractType).ToLower();
			
			string handOrSkat = "game.skat.handGame";
			if(game.IsSkatGame)
				handOrSkat = "game.skat.skatGame";
			handOrSkat = LanguageManager.Singleton.GetValue(handOrSkat);
			
			string finalString = LanguageManager.Singleton.GetValue("game.skat.contractChosen", 
				contractType, handOrSkat, tigerWords);
			// The message goes out as an automated chat line from the declarer.
			MonoSingleton<QuickChat>.Instance.Send(game.Declarer.Data, 
				QuickChat.QuickChatType.AUTOMATED_MESSAGE, finalString, new string[0]);
			
			// Hide all.
			GetAvatar(game.Forehand).avatarView.ShowIcon = false;
			GetAvatar(game.Middlehand).avatarView.ShowIcon = false;
			GetAvatar(game.Rearhand).avatarView.ShowIcon = false;
			
			// Show the icon of the contract
			string icon = null;
			if(contract.IsSuitGame)
				icon = SuitHelper.NameFromSuit(contract.Suit);
			else if(contract.Grand)
				icon = "grand";
			// Null and Null Ouvert set no icon, so after the hide step their declarer shows none.
			if(icon != null)
				GetAvatar(game.Declarer).avatarView.SetIcon(icon);
				
			// Open the hand of the declarer on Null Ouvert
			if(contract.NullOuvert || game.Open) {
				// An Open announcement also turns the declarer's cards face up, not only Null
				// Ouvert.
				game.GetRegion("hand", game.Declarer).FaceCardsUp();
			}
			
			if(contract.Null || contract.NullOuvert) {
				// It becomes clubs - hearts - spades - diamonds
				game.SetSortIndex("suit", new List<string>(){
					SuitHelper.NameFromSuit(SUIT.CLUBS),
					SuitHelper.NameFromSuit(SUIT.HEARTS),
					SuitHelper.NameFromSuit(SUIT.SPADES),
					SuitHelper.NameFromSuit(SUIT.DIAMONDS)
				});
				game.SetSortIndex("rank", new List<string>(){
					"1",
					"13",
					"12",
					"11",
					"10",
					"9",
					"8",
					"7"
				});
			} else if(contract.IsSuitGame && contract.Suit != SUIT.CLUBS) {
				// The suit we choose is the most important, then it goes
				// with the right side of the symbol alternating colors.
				SUIT mainSuit = contract.Suit;
				List<string> suits = new List<string>();
				suits.Add(SuitHelper.NameFromSuit(mainSuit));
				
				// For example, hearts gives hearts, clubs, diamonds, spades. Clubs is left out
				// above because the default order from Start already puts clubs first; Grand also
				// keeps the current order.
				if(mainSuit == SUIT.DIAMONDS) {
					suits.Add(SuitHelper.NameFromSuit(SUIT.CLUBS));
					suits.Add(SuitHelper.NameFromSuit(SUIT.HEARTS));
					suits.Add(SuitHelper.NameFromSuit(SUIT.SPADES));
				} else if(mainSuit == SUIT.HEARTS) {
					suits.Add(SuitHelper.NameFromSuit(SUIT.CLUBS));
					suits.Add(SuitHelper.NameFromSuit(SUIT.DIAMONDS));
					suits.Add(SuitHelper.NameFromSuit(SUIT.SPADES));
				} else if(mainSuit == SUIT.SPADES) {
					suits.Add(SuitHelper.NameFromSuit(SUIT.HEARTS));
					suits.Add(SuitHelper.NameFromSuit(SUIT.CLUBS));
					suits.Add(SuitHelper.NameFromSuit(SUIT.DIAMONDS));
				}
				
				game.SetSortIndex("suit", suits);
			}
			// Only the local player's hand is re-sorted here.
			game.GetRegion("hand", game.Me).DoSort();
		}

		#endregion

		/// <summary>
		/// After the base handling, bid and take-skat actions are echoed as automated chat from the
		/// acting player.
		/// </summary>
		protected override void GameActionReceived(GameActor actor, GameAction action) {
			base.GameActionReceived(actor, action);
			
			if(action is BidAction) {
				BidAction ba = action as BidAction;
				string tigerWords = null;
				if(ba.Pass) {
					tigerWords = LanguageManager.Singleton.GetValue("game.skat.ipass");
					// The dealer gets no pass icon, even when passing.
					if(actor.Player != game.Dealer)
						GetAvatar(actor.Player).avatarView.SetIcon("pass");
				}
				// The follow text takes precedence over the pass text; any other bid that is not a
				// pass announces its value.
				if(ba.Follow)
					tigerWords = LanguageManager.Singleton.GetValue("game.skat.ifollow");
				else if(!ba.Pass)
					tigerWords = LanguageManager.Singleton.GetValue("game.skat.announceBid", ba.Value);
				
				MonoSingleton<QuickChat>.Instance.Send(actor.Player.Data, 
						QuickChat.QuickChatType.AUTOMATED_MESSAGE, tigerWords, new string[0]);
			} else if(action is TakeSkatAction) {
				TakeSkatAction ba = action as TakeSkatAction;
				// These keys are sent as they are, without the LanguageManager lookup used for the
				// bid messages.
				if(ba.TakeSkat)
					MonoSingleton<QuickChat>.Instance.Send(actor.Player.Data, 
						QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.skat.keepSkat", new string[0]);
				else
					MonoSingleton<QuickChat>.Instance.Send(actor.Player.Data, 
						QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.skat.declineSkat", new string[0]);
			}
		}

		/// <summary>
		/// The panel is hidden on every change and then refilled with text for the new state; me is
		/// true when the local player is among the active players.
		/// </summary>
		protected override void GameStateChanged(GameState oldState, GameState newState) {
			InteractionPanel.Hide();
			base.GameStateChanged(oldState, newState);
			
			bool me = game.ActivePlayers.Contains(Me);
			
			// The possible actions are fetched only to detect a null list, which returns early and
			// leaves the panel hidden.
			List<GameAction> actions = newState.GetPossibleActions(game.ActivePlayer);
			if(actions == null)
				return;
			
			// Other players see who is bidding and, once a standing bid exists, the current bid
			// value.
			if((newState is BidState) && !me) {
				string previousBid = string.Empty;
				if(game.StandingBidPlayer != null)
					previousBid = LanguageManager.Singleton.GetValue("game.skat.previousbid", game.BidValue);
				string follow = LanguageManager.Singleton.GetValue("game.skat.followProgress", 
					game.ActivePlayer.Name, previousBid);
				InteractionPanel.Show(follow);
			}
			
			else if((newState is SkatOrNotState) && !me) {
				string personWhoIsChoosing = LanguageManager.Singleton.GetValue("game.skat.skatBeingChosen", 
					game.ActivePlayer.Name);
				InteractionPanel.Show(personWhoIsChoosing);
			}
			
			else if(newState is TakeSkatCardsState) {
				// In the take and discard states, the local player gets an instruction key and
				// everyone else gets a line naming the active player.
				if(me) {
					InteractionPanel.Show("game.skat.takeSkat");
				} else {
					string personWhoIsTaking = LanguageManager.Singleton.GetValue("game.skat.skatBeingTaken", 
						game.ActivePlayer.Name);
					InteractionPanel.Show(personWhoIsTaking);
				}
			}
			
			else if(newState is DiscardSkatCardsState) {
				if(me) {
					InteractionPanel.Show("game.skat.discardSkat");
				} else {
					string personWhoIsDiscarding = LanguageManager.Singleton.GetValue("game.skat.skatBeingTaken", 
						game.ActivePlayer.Name);
					InteractionPanel.Show(personWhoIsDiscarding);
				}
			}
			
			else if((newState is ContractState || newState is AnnounceState) && !me) {
				// Contract and announce choices show the same waiting text to everyone except the
				// chooser.
				InteractionPanel.Show("game.skat.trumpBeingChosen");
			}
		}
		
		/// <summary>
		/// The declarer's current reward becomes their points; every other player is set to 0.
		/// </summary>
		protected override void CalculateScores() {
			int points = game.CurrentReward(game.Declarer);
			foreach(GamePlayer p in game.Players) {
				PointManager.SetPoints(p.Data, p == game.Declarer ? points : 0);
			}
		}
		
		protected override void PrepareGameData(Dictionary<string, object> gameData) {
			base.PrepareGameData(gameData);
			// Stores this round's dealer so that the next Init makes the following player the
			// dealer.
			gameData["prevDealer"] = game.Dealer;
		}
		
		protected override int CalculateRankingPoints(GamePlayer player) {
			// Ranking points come straight from CurrentReward for each player, not only the
			// declarer.
			return game.CurrentReward(player);
		}
		
		/// <summary>
		/// Adds a scoring breakdown as the declarer's say text; Null and Null Ouvert contracts keep
		/// the base screen info unchanged.
		/// </summary>
		public class ScoreScreenInfoGeneraterSkat : ScoreScreenInfoGeneraterTeamsSimple {
			public ScoreScreenInfoGeneraterSkat() : base(false, false) { }
			
			public override GameScore.ScreenInfo Generate(CardGame game, 
				int rankingPoints) {
				SkatGame g = game as SkatGame;
				GameScore.ScreenInfo info = base.Generate(game, rankingPoints);
				SkatContract contract = g.Contract;
				if(!contract.Null && !contract.NullOuvert) {
					foreach(GameScore.TeamInfo ti in info.teams)
						foreach(GameScore.MemberInfo mi in ti.members) {
							if(mi.player.Id() == g.Declarer.Data.Id()) {
								SkatGame.ScoreInfo si = g.GetScoreInfo();
								string text = string.Empty;
								// tims is a running multiplier count: the matador count first,
								// then one more per factor, and each label shows the total so far.
								// For example, playing against 2 matadors in a hand game with
								// schneider achieved gives against 2, game 3, hand 4, schneider 5.
								int tims = 0;
								
								if(si.Matadors != 0) {
									tims += Math.Abs(si.Matadors);
									if(si.Matadors > 0)
										text += LanguageManager.Singleton.GetValue("game.skat.scoringWith",
											si.Matadors);
									else
										text += LanguageManager.Singleton.GetValue("game.skat.scoringAgainst",
											Math.Abs(si.Matadors));
								}
								
								// The separator only follows a matador part; with zero matadors,
								// the text starts at the game step with tims at 1.
								if(tims > 0)
									text += ", ";
								
								tims++;
								text += LanguageManager.Singleton.GetValue("game.skat.scoringGame", 
									tims);
									
								if(g.IsHandGame) {
									tims++;
									text += ", " + LanguageManager.Singleton.GetValue("game.skat.scoringHand", 
										tims);
								}
								
								if(si.Schneider) {
									tims++;
									text += ", " + LanguageManager.Singleton.GetValue("game.skat.scoringSchneiderAchieved", 
										tims);
								}
								
								if(g.Schneider) {
									tims++;
									text += ", " + LanguageManager.Singleton.GetValue("game.skat.scoringSchneiderAnnounced", 
										tims);
								}
								
								if(si.Schwarz) {
									tims++;
									text += ", " + LanguageManager.Singleton.GetValue("game.skat.scoringSchwarzAchieved", 
										tims);
								}
								
								if(g.Schwarz) {
									tims++;
									text += ", " + LanguageManager.Singleton.GetValue("game.skat.scoringSchwarzAnnounced", 
										tims);
								}
								
								if(g.Open) {
									tims++;
									text += ", " + LanguageManager.Singleton.GetValue("game.skat.scoringOpen", 
										tims);
								}
								
								// Suit names come from SuitHelper, lowercased rather than
								// localized; only grand goes through LanguageManager.
								string contr = string.Empty;
								if(contract.IsSuitGame)
									contr = SuitHelper.NameFromSuit(contract.Suit).ToLower();
								else if(contract.Grand)
									contr = LanguageManager.Singleton.GetValue("game.skat.grand").ToLower();
								
								text += " " + LanguageManager.Singleton.GetValue("game.skat.scoringTimes", contr);
								
								mi.say = text;
							}
						}
				}
				return info;
			}
		}
	}
}
