/*
 * Runs a Klaverjassen table on top of ClassicGame for four players in two teams. It deals the
 * cards, settles trump in either "classic" or "utrecht" mode, plays out the tricks and scores the
 * round per team. Trump and end-of-round changes follow a request/broadcast pattern: a client
 * sends a Request* room message, the master checks it against its own state and broadcasts the
 * plain command, and every client applies that command in the matching Handle* method. The game
 * moves forward by activating one player at a time with an action. The activation hooks then
 * enable cards or show trump screens, and on the master the AI hooks act for AI players, or for
 * anyone in quick play. Per-client state such as the trump pool, pass count, mode and last player
 * is kept in step by every client applying the same broadcast commands.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using TMPro;

using Jalvanor.Thylacine.Commons.Util;


using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

using JalvaNor.Cobra.Game.Model.RegionObject;

using JalvaNor.Bulldog.Game.Klaverjassen.Manager;
using JalvaNor.Bulldog.Game.Klaverjassen.Screens;

namespace JalvaNor.Bulldog.Game.Klaverjassen
{
    public class KlaverjassenGame : ClassicGame
    {
        /// <summary>
        /// Screen used to propose, take or choose trump. Card moves are refused while its game
        /// object is active, and DetermineAIHandling treats an active screen as "trump still
        /// pending".
        /// </summary>
        public TrumpScreen trumpScreen;
        public GameObject trumpIconPlaceHolder, scoreBoard;
        public TextMeshPro ourScoreText, theirScoreText;

        /// <summary>
        /// Icon shown for the current trump in the score area. HandleSetTrump destroys the previous
        /// one before creating a new one, so at most one is kept.
        /// </summary>
        private BaseGameButton _chosenTrumpIcon;

        /// <summary>
        /// Suit currently offered in classic mode. SUIT.NONE means no suit is on offer, so the next
        /// take-trump activation draws a new one through GetRandomTrump.
        /// </summary>
        private SUIT _currentVoteTrump;
        /// <summary>
        /// Pool of suits not yet offered in classic mode. Every client removes a suit from it in
        /// HandleSetRandomTrump. Once it is empty, GetRandomTrump asks to switch to "utrecht" mode.
        /// </summary>
        private List<SUIT> _trumpSuitsLeft;
        /// <summary>
        /// Number of passes on the current offered suit. It is reset to 0 on each new offer, and at
        /// 4 the offer is cleared.
        /// </summary>
        private int _timesPassed;
        /// <summary>
        /// _teamThatChoseTrump is used by CalculateScores to decide which team must reach the
        /// majority. _teamLastWinningMove is broadcast after the last trick and feeds the meld
        /// calculation.
        /// </summary>
        private Team _teamThatChoseTrump, _teamLastWinningMove;
        /// <summary>
        /// Id of the only player whose card move is accepted. It is set on each throw-card
        /// activation and reset to -1 (nobody) as soon as a card lands on the table.
        /// </summary>
        private int _playerIdThatCanThrowCard = -1;

        /// <summary>
        /// Trump-selection mode. HandleRequestChangeTrumpMode only accepts "classic" or "utrecht".
        /// </summary>
        private string _mode = "classic";

        /// <summary>
        /// One-shot flag: when set, the next GotActivated clears it and skips base.GotActivated. It
        /// is set before the local player is activated again with a new action.
        /// </summary>
        private bool _ShouldSilentSwitchPlayer = false;

        private const string REGION_NAME_DISCARD_PILE_TEAM_1 = "discard-pile-team-1";
        private const string REGION_NAME_DISCARD_PILE_TEAM_2 = "discard-pile-team-2";

        private const string PLAYER_ACTION_CHOOSE_TRUMP = "choose_trump";
        private const string PLAYER_ACTION_TAKE_TRUMP = "take_trump";

        /// <summary>
        /// Player who was most recently deactivated, or the first bidder after the deal. Used as a
        /// fallback when ActivePlayer is null.
        /// </summary>
        private CobraPlayer _lastPlayer;

        protected KlaverjassenAIContainer _aiContainer;

        public KlaverjassenGame() : base() { }
        /// <summary>
        /// Returns null, so no game-state helper is supplied for this game.
        /// </summary>
        public override GameStateUtil GameStateUtil { get { return null; } }
        public override IAIContainer AIContainer { get { return _aiContainer; } }
        /// <summary>
        /// A new generator is built on each access; it holds no state of its own.
        /// </summary>
        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater { get { return new ScoreScreenInfoGeneraterKlaverjassen(); } }

        protected override void Awake()
        {
            base.Awake();

			// Resource paths for this game's layout and deck data. They are set right after
			// base.Awake in this method.
			gameDataPath = "GameConfig/Layout/klaverjassen";
			deckDataPath = "GameConfig/DeckData/klaverjassen_data";

            _aiContainer = new KlaverjassenAIContainer(this);
            // Starts the pool with all four suits, so classic mode can offer at most four suits
            // before it falls back to "utrecht".
            _trumpSuitsLeft = new List<SUIT>() { SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES };
        }
		protected override void ApplyPreLayout()
		{
			base.ApplyPreLayout();

			// The trump screen starts hidden. HandleOnRequestCardMoveToRegion and
			// DetermineAIHandling both read its active state.
			trumpScreen.gameObject.SetActive (false);
            // Card sort order used for hands before trump is known. HandleSetTrump replaces it
            // with a different order once trump is set.
            CCGManager.RankSortIndex = new List<int> { 11, 9, 1, 10, 13, 12, 8, 7 };
		}
        /// <summary>
        /// Empty override, so the call from OnTeamRegistered does nothing here.
        /// </summary>
        protected override void AssignPlayersToRegions()
        {
        }
        protected override void SubscribeToEventHandlers()
        {
            base.SubscribeToEventHandlers();
            // OnTeamRegistered is where avatars, AI and the score board get set up, so this
            // handler has to be attached before StartGame registers the teams.
            cgManager.OnTeamRegistered += OnTeamRegistered;
        }
        protected override void UnsubscribeToEventHandlers()
        {
            base.UnsubscribeToEventHandlers();
            cgManager.OnTeamRegistered -= OnTeamRegistered;
        }

		protected override void AssignPlayersToAvatars()
		{
			// Returns early until teams are registered. OnTeamRegistered calls this again once
			// they exist.
			if (cgManager.TeamList == null || cgManager.TeamList.Count == 0) {
				return;
			}
			foreach (CobraPlayer player in cgManager.Room.Players) {
				// Each avatar is indexed by the PlayerId stored in the player's hand region, not
				// by the player's position in the room list.
				IRegion region = cgManager.GetRegion (player, REGION_NAME_HAND);
				int playerId = region.GetData ().PlayerId;
				avatars [playerId].SetPlayer (region.GetPlayer ());
			}
			ShowAllAvaters ();
		}
		protected override void AssignAIToPlayers()
		{
			// Same guard as for avatars: AI is only assigned after teams are registered, through
			// OnTeamRegistered.
			if (cgManager.TeamList == null || cgManager.TeamList.Count == 0) {
				return;
			}
			base.AssignAIToPlayers ();
		}

        protected override void StartGame()
		{
            // Only the room master sets up teams, dealer and shuffle. Other clients get the result
            // through the card game manager.
            if (!GameManager.Singleton.CurrentRoom.Master.IsMe())
			{
				return;
			}
            
            List<Team> tl = new List<Team>();

            // When GameData holds an entry under the current theme's key, the team list and dealer
            // saved by PrepareGameData in the previous round are reused. Otherwise fresh teams and
            // a random dealer are made.
            if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                tl = (List<Team>)GameManager.Singleton.GameData["teamList"];
            }
            else
            {
                // Default teams pair room seats 0 with 2 and 1 with 3, so partners are never next
                // to each other in room order.
                Team team1 = new Team(0, "wieder");
                team1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[0], 0));
                team1.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[2], 2));
                Team team2 = new Team(1, "zieder");
                team2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[1], 1));
                team2.AddMember(new TeamMember(GameManager.Singleton.CurrentRoom.Players[3], 3));
                tl.Add(team1);
                tl.Add(team2);
            }

            cgManager.RegisterTeams(tl);

            if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData["dealer"];
            }
            else
            {
                // Random.Range with int bounds excludes the upper bound, so this picks an index
                // from 0 to Count - 1. With four players that is 0 to 3.
                cgManager.Dealer = GameManager.Singleton.CurrentRoom.Players[UnityEngine.Random.Range(0, GameManager.Singleton.CurrentRoom.Players.Count)];
            }
                     
            // The deck is moved to the dealer before shuffling so the deal starts from the
            // dealer's side.
            RepositionDeck(cgManager.Dealer);
            cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        protected override void CreateCardGameManager()
        {
            cgManager = KlaverjassenGameManager.InitKlaverjassenGame();
        }

		protected override void StartDealingCards()
		{
			ShowDealerIcon ();
            // Builds the target hand region ids in room order, one entry per player.
            string[] regionNames = new string[GameManager.Singleton.CurrentRoom.Players.Count];
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                regionNames[i] = cgManager.GetRegion(GameManager.Singleton.CurrentRoom.Players[i], REGION_NAME_HAND).GetData().Id;
            }
			// Deals from the start region in packets of 3, 2 and 3, which adds up to eight cards
			// per hand.
			cgManager.Deal (startRegion, 1, new int[] { 3, 2, 3 }, regionNames, BaseGame.DELAY_BETWEEN_EACH_DEALT_REGION, BaseGame.DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
		}

        /// <summary>
        /// Used when a trump request arrives before this client has finished dealing. It drops the
        /// animated deal and deals the same packets at once from the deck, then does the sort and
        /// AI init that HandleOnDealFinished would do.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
            if (!dealIsFinished)
            {
                // Cards already dealt are gathered back first so InstantDeal starts from a full
                // deck.
                ReturnAllCardsToDeck();
                string[] regionNames = new string[GameManager.Singleton.CurrentRoom.Players.Count];
                for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
                {
                    regionNames[i] = cgManager.GetRegion(GameManager.Singleton.CurrentRoom.Players[i], REGION_NAME_HAND).GetData().Id;
                }
                cgManager.InstantDeal(REGION_ID_DECK, 1, new int[] { 3, 2, 3 }, regionNames);
                CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(KlaverjassenGameManager.KLAVERJASSENSORT);
                dealIsFinished = true;
                _aiContainer.Init();
            }
        }
        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            base.HandleOnDealFinished(fromRegion);
         
            // Every client sorts its own hand and initialises its AI container. Only the master
            // goes on to start trump selection.
            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(KlaverjassenGameManager.KLAVERJASSENSORT);
            _aiContainer.Init();
            if (!cgManager.IsMaster)
                return;
            // The first bidder is the player after the dealer in team order. It is stored in
            // _lastPlayer so the AI fallback has a player even before anyone is activated.
            _lastPlayer = cgManager.GetNextPlayerByTeams(cgManager.Dealer);

            if (_mode == "classic")
            {
                // Classic mode proposes a random suit from the pool to that player. Utrecht mode
                // lets that player choose a suit freely.
                GetRandomTrump(_lastPlayer);
            }
            else if (_mode == "utrecht")
            {
                cgManager.ActivatePlayer(_lastPlayer, PLAYER_ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
            }

        }
        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            // Legal cards are worked out from the player's hand, the cards already in the given
            // region and the current trump.
            List<IRegionObject> hand = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            List<IRegionObject> plays = region.GetRegionObjectList();

            return KlaverjassenUtil.GetPossibleMoves(hand, plays, ((KlaverjassenGameManager)CGManager).trump);
        }

        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            // Rejects the move unless this player holds the current throw permission, and also
            // while the trump screen is open. Only then are the game rules checked.
            if (_playerIdThatCanThrowCard != player.Id())
            {
                return false;
            }
            if (trumpScreen.gameObject.activeSelf)
            {
                return false;
            }
            return KlaverjassenUtil.isValidMove((KlaverjassenGameManager)cgManager, player, card, region);
        }
		
		protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
		{
			base.HandleOnCardEnterRegion (region, obj);

			switch (region.GetData().Id)
			{
			    case REGION_ID_TABLE:
                    // Clears the throw permission at once, so a second card from the same player
                    // is refused before the next activation.
                    _playerIdThatCanThrowCard = -1;

                    if (cgManager.IsMaster)
                    {
                        // Only the master resolves the trick or moves play on. Every client still
                        // tells its AI container about the card so its card tracking stays
                        // current.
                        HandleCardEnterTable();
                    }

					_aiContainer.CardThrownByPlayer(obj, obj.GetOwner(), region);
					break;
			}
		}
		
		private void HandleCardEnterTable()
		{
			if (!cgManager.IsMaster)
			{
				return;
			}

			// Copies the table contents because Discard moves these cards away later, which would
			// change the live list.
			List<IRegionObject> currentTrick = new List<IRegionObject>(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
			// The winning card is worked out for every card placed but only used once the trick
			// holds four cards.
			IRegionObject card = KlaverjassenUtil.GetWinningCard(currentTrick, ((KlaverjassenGameManager)cgManager).trump);

			if (currentTrick.Count == 4) {
				// Team membership is checked against the master's own team, because this code runs
				// only on the master. The trick goes to pile 1 when the master's team won it and
				// to pile 2 otherwise.
				if (cgManager.PlayerIsPartOfTeam (card.GetOwner (), cgManager.GetTeamByPlayer (cgManager.Me))) {
					StartCoroutine (Discard (currentTrick, REGION_NAME_DISCARD_PILE_TEAM_1));
				} else {
					StartCoroutine (Discard (currentTrick, REGION_NAME_DISCARD_PILE_TEAM_2));
				}
				// Discard waits 2 seconds and StartNextRound waits 3 seconds, so the cards are
				// cleared before the winner is activated to lead.
				StartCoroutine (StartNextRound (card));
			} else {
				StartCoroutine (ActivateNextPlayerToThrowCard (1f));	// next player
			}
		}
		private IEnumerator ActivateNextPlayerToThrowCard(float timeToWait) 
		{
			CobraPlayer currentPlayer = cgManager.ActivePlayer;
			// Falls back to _lastPlayer when nobody is active, so the turn still passes to the
			// player after the last one.
			if (currentPlayer == null) {
				// When quickplay: Ai switches directly to next player after activating so a null check must be carried out in this delayed function.
				// Move active player to the player AFTER the last Player
				currentPlayer = _lastPlayer;
			}
			// The current player's coroutines are stopped and the player deactivated before the
			// wait, so a pending AI throw cannot fire during the pause.
			StopPlayerCoroutines (currentPlayer);
			cgManager.DeactivatePlayer (currentPlayer);
            yield return new WaitForSeconds(timeToWait);
            cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(currentPlayer), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
		}

		private IEnumerator Discard(List<IRegionObject> cardList, string toRegion)
		{
			CobraPlayer currentPlayer = cgManager.ActivePlayer;
			if (currentPlayer != null) {
				StopPlayerCoroutines (currentPlayer);
				cgManager.DeactivatePlayer (currentPlayer);
			}
            // Leaves the finished trick visible for 2 seconds. Touches and movements are then
            // cancelled so no held or moving card blocks the move to the pile.
            yield return new WaitForSeconds(2f);
            cgManager.CancelTouchOnHoldingCards ();
			cgManager.StopAllMovement();
            IRegion reg = CGManager.GetRegion(toRegion);
			for (int i = 0; i < cardList.Count; i++)
			{
				cgManager.MoveCardToRegion(cardList[i], reg);
			}

			// Resets the local hand's enabled state from the now empty table.
			EnableValidCards();

			yield return null;
		}
		IEnumerator StartNextRound(IRegionObject winningCard)
		{
			// Uses the local hand's card count to tell whether tricks are left. Zero means the
			// round is over.
			int cardsLeft = CGManager.GetRegion(GameManager.Singleton.Me, REGION_NAME_HAND).GetRegionObjectList().Count;
			if (cardsLeft > 0)
			{
                yield return new WaitForSeconds(3f);
                // The owner of the winning card leads the next trick.
                cgManager.ActivatePlayer(winningCard.GetOwner(), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
			}
			else if (cardsLeft == 0)
			{
				// After the last trick, the master asks to record which team won it.
				// CalculateScores later reads that team.
				if (cgManager.PlayerIsPartOfTeam(winningCard.GetOwner(), cgManager.TeamList[0])) {
					SendRequestSetTeamLastWinningMove (cgManager.TeamList [0], GameManager.Singleton.Me);
				} else {
					SendRequestSetTeamLastWinningMove (cgManager.TeamList [1], GameManager.Singleton.Me);
				} 
                // Waits 2 seconds so the SetTeamLastWinningMove broadcast can be sent before the
                // round ends.
                yield return new WaitForSeconds(2f);
                SendRoundFinishedMessage();
			}
		}
		protected override void CalculateScores()
		{
			Team myTeam, otherTeam;
			// team1 is always the local player's team and team2 the other team, whatever their
			// order in TeamList.
			if (cgManager.PlayerIsPartOfTeam (cgManager.Me, cgManager.TeamList [0])) {
				myTeam = cgManager.TeamList [0];
				otherTeam = cgManager.TeamList [1];
			} else {
				myTeam = cgManager.TeamList [1];
				otherTeam = cgManager.TeamList [0];
			}

            List<IRegionObject> team1Cards = cgManager.GetRegion(myTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
            List<IRegionObject> team2Cards = cgManager.GetRegion(otherTeam, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
            int team1Points = KlaverjassenUtil.CalculatePoints(team1Cards, ((KlaverjassenGameManager)cgManager).trump);
            int team2Points = KlaverjassenUtil.CalculatePoints(team2Cards, ((KlaverjassenGameManager)cgManager).trump);

            // Only the team that won the last trick gets true here, so the flag passed to
            // CalculateMeld differs between the two teams.
            bool myTeamDidLastWinningMove = cgManager.PlayerIsPartOfTeam(cgManager.Me, _teamLastWinningMove);

            int team1Meld = KlaverjassenUtil.CalculateMeld(team1Cards, ((KlaverjassenGameManager)cgManager).trump, myTeamDidLastWinningMove);
            int team2Meld = KlaverjassenUtil.CalculateMeld(team2Cards, ((KlaverjassenGameManager)cgManager).trump, !myTeamDidLastWinningMove);

            int team1Total = team1Points + team1Meld;
            int team2Total = team2Points + team2Meld;
            // roundTotal is everything scored this round, points and meld together, by both teams.
            int roundTotal = team1Total + team2Total;

            // The team that chose trump must score more than half of roundTotal, or both its
            // points and its meld go to the other team. For example, with 162 in total the bar is
            // 162 / 2 + 1 = 82, so a trump team with 81 loses everything and the other team gets
            // all 162.
            if (cgManager.PlayerIsPartOfTeam(cgManager.Me, _teamThatChoseTrump))
            {
                if (team1Total < (roundTotal) / 2 + 1)
                {
                    team2Points += team1Points;
                    team2Meld += team1Meld;
                    team1Points = 0;
                    team1Meld = 0;
                }
            }
            else
            {
                if (team2Total < (roundTotal) / 2 + 1)
                {
                    team1Points += team2Points;
                    team1Meld += team2Meld;
                    team2Points = 0;
                    team2Meld = 0;
                }
            }
            

            // Points and meld are packed into one integer per team so PointManager can store them.
            // SplitPointsAndMeld reverses this.
            int team1 = KlaverjassenUtil.MergePointsAndMeld(team1Points, team1Meld);
            int team2 = KlaverjassenUtil.MergePointsAndMeld(team2Points, team2Meld);

			// Every member of a team gets the same packed value.
			foreach (TeamMember member in myTeam.MemberList) {
				GameManager.Singleton.PointManager.SetPoints (member.Player, (team1));
			}
			foreach (TeamMember member in otherTeam.MemberList) {
				GameManager.Singleton.PointManager.SetPoints (member.Player, (team2));
			}

		}

        public override int GetGameEntryDataValue1(CobraPlayer player)
        { // Points we earned that round, including meld.
            // Unpacks the last-round value for this player and returns points plus meld.
            int points = GameManager.Singleton.PointManager.GetPointsLastRound(player);
            int p = 0;
            int m = 0;
            KlaverjassenUtil.SplitPointsAndMeld(points, ref p, ref m);
            return p + m;
        }

        public override int GetGameEntryDataValue2(CobraPlayer player)// my total - their total
        {
            int points = GameManager.Singleton.PointManager.GetPointsLastRound(player);
            int p = 0;
            int m = 0;
            KlaverjassenUtil.SplitPointsAndMeld(points, ref p, ref m);
            int score = p + m;

            // The score used for "their" side is that of the player who follows this one in team
            // order. p and m are overwritten by this second split.
            points = GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.GetNextPlayerByTeams(player));
            KlaverjassenUtil.SplitPointsAndMeld(points, ref p, ref m);
            int otherScore = p + m;

            return score - otherScore;
        }


        protected override void CalculatePlayerWinnings()
		{
			Team myTeam;
			// myTeam ends up as the team that does not contain the local player. The local
			// player's last-round points are compared with that team's first member.
			if (cgManager.PlayerIsPartOfTeam (cgManager.Me, cgManager.TeamList [0])) {
				myTeam = cgManager.TeamList [1];
			} else {
				myTeam = cgManager.TeamList [0];
			}

			// GainCurrentGame is called only when the local player's last-round score is strictly
			// higher. A tie gains nothing.
			if (GameManager.Singleton.PointManager.GetPointsLastRound (GameManager.Singleton.CurrentRoom.Me) > GameManager.Singleton.PointManager.GetPointsLastRound (myTeam.MemberList [0].Player)) {
				GameManager.Singleton.GainCurrentGame ();
			}
		}

        protected override void PrepareGameData()
		{
			base.PrepareGameData ();
			// Stores the player after the current dealer, so the deal passes on each round.
			// StartGame reads this value back.
			GameManager.Singleton.GameData ["dealer"] = cgManager.GetNextPlayerByTeams(cgManager.Dealer);
			GameManager.Singleton.GameData ["teamList"] = cgManager.TeamList;
		}

        IEnumerator AutoThrowCard(CobraPlayer player, float delay)
        {
            // The AI picks the card after the delay, from the table as it is at that moment.
            yield return new WaitForSeconds(delay);
            IRegion reg = CGManager.GetRegion(REGION_ID_TABLE);
			IRegionObject card = _aiContainer.GetCardToPlay (player, reg);
			PlayCardToRegion (card, reg);
        }

        IEnumerator AutoPickTrump(CobraPlayer player, float delay)
        {
			yield return new WaitForSeconds(delay);
			// Re-checks mode and trump after the delay, because a SetTrump or mode change may have
			// come in while waiting.
			if (_mode == "utrecht" && ((KlaverjassenGameManager)cgManager).trump == SUIT.NONE)
            {
                SendRequestSetTrump(_aiContainer.GetTrump(player), player);
            }
        }
		
		IEnumerator AutoTakeTrump(CobraPlayer player, float delay)
		{
            bool canExecute = true;
            // When no suit is on offer, for example after four passes, a new one is requested
            // first. If the pool is empty, GetRandomTrump asks for "utrecht" mode and the
            // take/pass decision is skipped.
            if (_currentVoteTrump == SUIT.NONE)
            {
                canExecute = GetRandomTrump(player);
            }

            yield return new WaitForSeconds(delay);
            if (_mode == "classic")
            {
                if (canExecute)
                {
                    // The AI container decides whether this player takes the suit on offer. Either
                    // way the answer goes out as a request that the master checks.
                    if (_aiContainer.TakeTrump(player, _currentVoteTrump))
                    {
                        SendRequestTakeTrump(player);
                    }
                    else
                    {
                        SendRequestNotTakeTrump(player);
                    }
                }
            }
        }
		
		protected override void DetermineAIHandling()
		{
			// AI handling runs only on the master. Other clients learn the results through room
			// messages.
			if (!cgManager.IsMaster)
			{
				return;
			}
			Debug.Log ("DetermineAIHandling: I'm master!");

			// Works out what should happen next for the active player, or the last player if
			// nobody is active. The checks run in order: trump still open, table full, player
			// already threw, player holds cards, and a fallback that re-checks the table.
			CobraPlayer player = cgManager.ActivePlayer;
			if (player == null) {
				// When quickplay: Ai switches directly to next player after activating so a null check must be carried out in this delayed function.
				// Move active player to the player AFTER the last Player
				player = _lastPlayer;
                if (_lastPlayer == null)
                {
                    Debug.Log("There is no active and no last player, so wait till the deal is finished.");
                    return;
                }
			}
			// While the trump screen is open, the AI action depends on the mode: take/pass in
			// classic, free choice in utrecht.
			if (trumpScreen.gameObject.activeSelf)
            {
                if (((KlaverjassenGameManager)cgManager).trump == SUIT.NONE) // geen dubbele actie door race conditions.
				{
					if (_mode == "classic") {
						Debug.Log ("Classic mode: take trump");
						// Only classic mode uses TakeTrump (AI)
						float remainingTime = GetAvatar (player).GetRemainingTime ();
						ActivateAIHandling (player, PLAYER_ACTION_TAKE_TRUMP, remainingTime);
					} else if (_mode == "utrecht") {
						Debug.Log ("Utrecht mode: choose trump");
						float remainingTime = GetAvatar (player).GetRemainingTime ();
						ActivateAIHandling (player, PLAYER_ACTION_CHOOSE_TRUMP, remainingTime);
					} else {
						Debug.Log ("Trump not chosen and unknown mode.");
					}
				}


            }
			else if(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 4)
			{
				Debug.Log ("Table full.");
                // A full table means the trick was not resolved yet, so the master resolves it
                // now.
                HandleCardEnterTable();
            }
            else if (HasThrownCard(player))
            {
                Debug.Log ("Player already threw card.");
				// The player already has a card on the table, so the turn moves to the next
				// player.
				cgManager.ActivatePlayer (cgManager.GetNextPlayerByTeams(player), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
            }
			else if (cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count > 0) // if there are cards in hand, the player has no thrown a card yet, so start ai to throw a card.
			{
				Debug.Log ("Player has not yet thrown a card.");
				float remainingTime = GetAvatar (player).GetRemainingTime ();
				ActivateAIHandling (player, PLAYER_ACTION_THROW_CARD, remainingTime);
			}
			else 
			{
				Debug.Log("I don't know, let the table check.");
				HandleCardEnterTable();
			}
		}

		protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
		{
			if (!cgManager.IsMaster) {
				return;
			}
			switch (action) {
				case PLAYER_ACTION_THROW_CARD:
					if (player.IsAI ()) {
						int cardsLeft = cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ().Count;
						// The AI delay grows with the number of cards in hand: (cardsLeft - 1) / 7
						// is 1 with eight cards and 0 with one card. Mathf.Lerp clamps values
						// below 0, so zero cards also gives the NO_CARDS values.
						float minTime = Mathf.Lerp (DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (cardsLeft - 1) / 7f);
						float maxTime = Mathf.Lerp (DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (cardsLeft - 1) / 7f);

						// The random delay is capped at the remaining turn time, so the AI never
						// acts after the turn timer has run out.
						StartPlayerCoroutine (player, AutoThrowCard (player, Mathf.Min(UnityEngine.Random.Range(minTime, maxTime), time)));
					}
					else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
						// In quick play a human's turn is played by the AI once the full remaining
						// time has passed.
						StartPlayerCoroutine (player, AutoThrowCard (player, time));
					}

					break;
				
				case PLAYER_ACTION_TAKE_TRUMP:
					if (player.IsAI ()) {
						int cardsLeft = cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ().Count;
						float minTime = Mathf.Lerp (DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (cardsLeft - 1) / 7f);
						float maxTime = Mathf.Lerp (DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (cardsLeft - 1) / 7f);

						StartPlayerCoroutine (player, AutoTakeTrump (player, Mathf.Min(UnityEngine.Random.Range(minTime, maxTime), time)));
					}
					else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
						StartPlayerCoroutine (player, AutoTakeTrump (player, time));
					} else if (_currentVoteTrump == SUIT.NONE) {
						GetRandomTrump (player);
					}

					break;

				case PLAYER_ACTION_CHOOSE_TRUMP:
					if (player.IsAI ()) {
						int cardsLeft = cgManager.GetRegion (player, REGION_NAME_HAND).GetRegionObjectList ().Count;
						float minTime = Mathf.Lerp (DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (cardsLeft - 1) / 7f);
						float maxTime = Mathf.Lerp (DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (cardsLeft - 1) / 7f);

						StartPlayerCoroutine (player, AutoPickTrump (player, Mathf.Min(UnityEngine.Random.Range(minTime, maxTime), time)));

					}
					else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
						StartPlayerCoroutine (player, AutoPickTrump (player, time));
					}
					
					break;
			}
		}
		
		protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
		{
			base.HandleOnPlayerActivatedWithAction (player, action, time);
			
			switch (action)
			{
				case PLAYER_ACTION_THROW_CARD:
					// Every client records who may throw, and HandleOnRequestCardMoveToRegion
					// checks against it.
					_playerIdThatCanThrowCard = player.Id();
					if (player.IsMe())
					{
						// The local player only gets the cards that are legal against the table.
						// When someone else is to play, all local cards are enabled again.
						EnableValidCards();
					}
					else
					{
						EnableAllCards();
					}
					break;
				
				case PLAYER_ACTION_TAKE_TRUMP:
					if (player.IsMe())
					{
						// The take/pass screen is only shown once a suit is actually on offer.
						if (_currentVoteTrump != SUIT.NONE)
                        {
                            trumpScreen.ShowTakeTrump(_currentVoteTrump);
						}
					}
					else
					{
						// When someone else is taking a trump instead of you.
                        if (_currentVoteTrump != SUIT.NONE)
                        {
                            trumpScreen.ShowTrumpBeingTaken(_currentVoteTrump);
                        }

                    }
					break;
				
				case PLAYER_ACTION_CHOOSE_TRUMP:
					if (player.IsMe())
					{
						trumpScreen.ShowChooseTrump();
					}
					else
					{
						trumpScreen.ShowTrumpBeingChosen();
					}
					break;
			}
		}
		
		protected override void GotActivated(CobraPlayer player, string action, float time)
		{
			// A pending silent switch skips base.GotActivated once and clears the flag. The table
			// is opened for drops either way.
			if(_ShouldSilentSwitchPlayer){
				_ShouldSilentSwitchPlayer = false;
			}else{
				base.GotActivated(player, action, time);	
			}
			

            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
		}
		
		protected override void HandleOnPlayerDeactivated(CobraPlayer player)
		{
			base.HandleOnPlayerDeactivated (player);
			// Recording the deactivated player gives ActivateNextPlayerToThrowCard and
			// DetermineAIHandling a fallback when ActivePlayer is null.
			_lastPlayer = player;
		}

		protected override void GotDeactivated()
		{
			base.GotDeactivated();
            // Dropping cards on the table is switched off when the local player is deactivated,
            // and switched back on in GotActivated.
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
        }

        private void OnTeamRegistered(List<Team> teamList)
        {
            // Teams now exist, so the avatar and AI setup that were skipped earlier by the guards
            // can run.
            AssignPlayersToRegions();
            AssignPlayersToAvatars();
			AssignAIToPlayers();

            // Orders the two teams so myTeam is the one that contains the local player.
            Team myTeam = teamList[0];
            Team otherTeam = teamList[1];
            if (!cgManager.PlayerIsPartOfTeam(GameManager.Singleton.Me, teamList[0]))
            {
                myTeam = teamList[1];
                otherTeam = teamList[0];
            }
            scoreBoard.SetActive(true);
            // Shows each team's running total using its first member's points, since every member
            // stores the same packed value.
            ourScoreText.text = KlaverjassenUtil.MergedPointsToString(GameManager.Singleton.PointManager.GetPoints(myTeam.MemberList[0].Player));
            theirScoreText.text = KlaverjassenUtil.MergedPointsToString(GameManager.Singleton.PointManager.GetPoints(otherTeam.MemberList[0].Player));
        }

		/// <summary>
		/// The four suit buttons only send a request for the local player. Nothing changes until
		/// the master broadcasts SetTrump.
		/// </summary>
		public void ChooseTrumpSpades()
		{
            SendRequestSetTrump(SUIT.SPADES, GameManager.Singleton.Me);
		}
		public void ChooseTrumpHearts()
		{
            SendRequestSetTrump(SUIT.HEARTS, GameManager.Singleton.Me);
        }
		public void ChooseTrumpClubs()
		{
            SendRequestSetTrump(SUIT.CLUBS, GameManager.Singleton.Me);
        }
		public void ChooseTrumpDiamonds()
		{
            SendRequestSetTrump(SUIT.DIAMONDS, GameManager.Singleton.Me);
        }
		public void ChooseTakeTrump(){
			// Take and pass only apply in classic mode. In other modes these buttons send nothing.
			if (_mode == "classic") {
				SendRequestTakeTrump (GameManager.Singleton.Me);
			}
		}
		public void ChoosePassTrump(){
			if (_mode == "classic") {
				SendRequestNotTakeTrump (GameManager.Singleton.Me);
			}
		}

		private void SendRequestSetTrump(SUIT trump, CobraPlayer player)
		{
			CobraObject data = new CobraObject ();
			data.Put (BaseGame.COMMAND, "RequestSetTrump");
			data.Put ("suit", (int)trump);
			data.Put ("player", player.ToCobraObject ());

			cgManager.SendRoomMessage (data, true);
		}
		private void HandleRequestSetTrump(SUIT trump, CobraPlayer player)
		{
			if (cgManager.IsMaster) {
				// The master accepts only while trump is unset and only from the active player, so
				// a late or duplicate request is logged and dropped.
				if (((KlaverjassenGameManager)cgManager).trump == SUIT.NONE && cgManager.ActivePlayer == player) {
					SendSetTrump (trump);
				} else {
					DebugConsole.Log ("invalid request: set trump");
				}
			}
		}
		private void SendSetTrump(SUIT trump)
		{
			CobraObject data = new CobraObject ();
			data.Put (BaseGame.COMMAND, "SetTrump");
			data.Put ("suit", (int)trump);

			cgManager.SendRoomMessage (data, true);
		}
		/// <summary>
		/// Applied on every client: stores trump and the chooser's team, updates AI, icons, chat
		/// and hand sort, then closes the trump screens.
		/// </summary>
		private void HandleSetTrump(SUIT trump)
		{
			((KlaverjassenGameManager)cgManager).trump = trump;
			// The trump-choosing team is the team of the player active when SetTrump arrives.
			if (cgManager.PlayerIsPartOfTeam(cgManager.ActivePlayer, cgManager.TeamList [0])) {
				_teamThatChoseTrump = cgManager.TeamList [0];
			} else {
				_teamThatChoseTrump = cgManager.TeamList [1];
			}
			_aiContainer.SetTrump (trump);
			ShowIcon (cgManager.ActivePlayer, trump);

            MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, SuitHelper.NameFromSuit(trump));

            if (_chosenTrumpIcon != null)
            {
                Destroy(_chosenTrumpIcon);
            }
            _chosenTrumpIcon = ScreenUtil.ShowTrumpInScoreTable(trumpScreen, trump, trumpIconPlaceHolder, this);


			// Once trump is known, the hand is re-sorted with a different rank order.
			CCGManager.RankSortIndex = new List<int> { 1, 10, 13, 12, 11, 9, 8, 7 };
            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(KlaverjassenGameManager.KLAVERJASSENSORT);

			trumpScreen.RemoveScreens ();

			// The chooser is activated again, now to throw a card. The local client does this for
			// itself without the usual activation handling, and the master does it for an AI
			// chooser.
			if(cgManager.ActivePlayer.IsMe()){
				_ShouldSilentSwitchPlayer = true;
				cgManager.ActivatePlayer(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
			}else if(cgManager.IsMaster && cgManager.ActivePlayer.IsAI()){
				cgManager.ActivatePlayer(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
			}
		}

		private void SendRequestSetRandomTrump(SUIT trump, CobraPlayer player)
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, "RequestSetRandomTrump");
            data.Put("suit", (int)trump);
            data.Put("player", player.ToCobraObject());

            cgManager.SendRoomMessage(data, true);
        }

        private void HandleRequestSetRandomTrump(SUIT trump, CobraPlayer player)
        {
            if (cgManager.IsMaster)
            {
                // The master accepts a proposed suit only if it is still in the pool. The sender
                // must be the active player, or nobody may be active.
                if(_trumpSuitsLeft.Contains(trump))
                {
                    if (player == cgManager.ActivePlayer || cgManager.ActivePlayer == null) // ActivePlayer null for remaining trumps after timeout
                    {
                        SendSetRandomTrump(trump, player);
                    }
                    else
                    {
                        DebugConsole.Log("invalid request: set random trump");
                    }
                }
                else
                {
                    DebugConsole.Log("invalid request: set random trump");
                }
                
            }
        }

        private void SendSetRandomTrump(SUIT trump, CobraPlayer player)
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, "SetRandomTrump");
            data.Put("suit", (int)trump);
            data.Put("player", player.ToCobraObject());

            cgManager.SendRoomMessage(data, true);
        }

        private void HandleSetRandomTrump(SUIT trump, CobraPlayer player)
        {
            // Every client removes the suit from its own pool and resets the pass count, so all
            // pools stay in step.
            _trumpSuitsLeft.Remove(trump);
			_timesPassed = 0;
            _currentVoteTrump = trump;
            if (player == cgManager.Me)
            {
                // When the local player is already active, a silent switch is set so moving on to
                // take_trump skips the base activation handling.
                _ShouldSilentSwitchPlayer = player == cgManager.ActivePlayer;
                cgManager.ActivatePlayer(player, PLAYER_ACTION_TAKE_TRUMP, DEFAULT_ACTION_TIME, true);
            }
            else if (cgManager.IsMaster && player.IsAI())
            {
                cgManager.ActivatePlayer(player, PLAYER_ACTION_TAKE_TRUMP, DEFAULT_ACTION_TIME, true);
            }
        }

        private void SendRequestTakeTrump(CobraPlayer player)
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, "RequestTakeTrump");
            data.Put("player", player.ToCobraObject());

            cgManager.SendRoomMessage(data, true);
        }

        private void HandleRequestTakeTrump(CobraPlayer player)
        {
            if (cgManager.IsMaster)
            {
                if (((KlaverjassenGameManager)cgManager).trump == SUIT.NONE && cgManager.ActivePlayer == player)
                {
                    SendTakeTrump();
                }
                else
                {
                    DebugConsole.Log("invalid request: take trump");
                }
            }
        }

        private void SendTakeTrump()
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, "TakeTrump");

            cgManager.SendRoomMessage(data, true);
        }

        private void HandleTakeTrump()
        {
            // Taking trump means setting the suit on offer as trump, through the same path as a
            // chosen suit.
            HandleSetTrump(_currentVoteTrump);
        }

        private void SendRequestNotTakeTrump(CobraPlayer player)
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, "RequestNotTakeTrump");
            data.Put("player", player.ToCobraObject());

            cgManager.SendRoomMessage(data, true);
        }

        private void HandleRequestNotTakeTrump(CobraPlayer player)
        {
            if (cgManager.IsMaster)
            {
                // The master only accepts a pass while trump is unset and only from the active
                // player.
                if (((KlaverjassenGameManager)cgManager).trump == SUIT.NONE && cgManager.ActivePlayer == player)
                {
                    SendNotTakeTrump();
                }
                else
                {
                    DebugConsole.Log("invalid request: take trump");
                }
            }
        }

        private void SendNotTakeTrump()
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, "NotTakeTrump");

            cgManager.SendRoomMessage(data, true);
        }

        private void HandleNotTakeTrump()
        {
            // After four passes on one suit the offer is cleared. The next player's take_trump
            // activation then draws a new suit.
            _timesPassed++;
            if(_timesPassed == 4)
            {
                _currentVoteTrump = SUIT.NONE;
            }
            
            MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.klaverjassen.pass");
            // Each pass is announced in chat and the next player in team order is activated to
            // take or pass.
            cgManager.ActivatePlayer(cgManager.GetNextPlayerByTeams(cgManager.ActivePlayer), PLAYER_ACTION_TAKE_TRUMP, DEFAULT_ACTION_TIME, true);
        }
        
        private void SendRequestChangeTrumpMode(string newMode, CobraPlayer player)
		{
			CobraObject data = new CobraObject ();
			data.Put (BaseGame.COMMAND, "RequestChangeTrumpMode");
			data.Put ("player", player.ToCobraObject ());
			data.Put ("mode", newMode);

			cgManager.SendRoomMessage (data, true);
		}

		private void HandleRequestChangeTrumpMode(string newMode, CobraPlayer player)
		{
			if (cgManager.IsMaster) {
				// The master accepts a mode change only from the active player, only to a
				// different mode, and only for one of the two known modes.
				if (newMode != _mode && cgManager.ActivePlayer == player) {
					if (newMode == "classic" || newMode == "utrecht") {
						SendChangeTrumpMode (newMode);
					} else {
						DebugConsole.Log ("invalid request: unknown trump mode");
					}
				} else {
					DebugConsole.Log ("invalid request: change trump mode");
				}
			}				
		}

		private void SendChangeTrumpMode(string newMode)
		{
			CobraObject data = new CobraObject ();
			data.Put (BaseGame.COMMAND, "ChangeTrumpMode");
			data.Put ("mode", newMode);

			cgManager.SendRoomMessage (data, true);
		}

		private void HandleChangeTrumpMode(string newMode)
		{
			// Every client stores the new mode. Only the active player's own client, or the master
			// for an AI, re-activates that player with the matching trump action.
			_mode = newMode;
            if(cgManager.ActivePlayer.IsMe())
            {
                _ShouldSilentSwitchPlayer = true;
            }
            else if(!cgManager.ActivePlayer.IsAI() || !cgManager.IsMaster)
            {
                return;
            }
            if (newMode == "classic")
			{
				cgManager.ActivatePlayer (cgManager.ActivePlayer, PLAYER_ACTION_TAKE_TRUMP, DEFAULT_ACTION_TIME, true);
			} 
			else if (newMode == "utrecht")
			{
				cgManager.ActivatePlayer (cgManager.ActivePlayer, PLAYER_ACTION_CHOOSE_TRUMP, DEFAULT_ACTION_TIME, true);
			}
		}

		private void SendRequestSetTeamLastWinningMove(Team winningTeam, CobraPlayer player)
		{
			CobraObject data = new CobraObject ();
			data.Put (BaseGame.COMMAND, "RequestSetTeamLastWinningMove");
			data.Put ("player", player.ToCobraObject ());
			data.Put ("team", winningTeam.Id);

			cgManager.SendRoomMessage (data, true);
		}
		private void HandleRequestSetTeamLastWinningMove(Team winningTeam, CobraPlayer player)
		{
			if (cgManager.IsMaster) {
				// Only a request sent by the master itself is accepted. StartNextRound sends it
				// with GameManager.Singleton.Me as the player.
				if (player.IsMe()) {
					SendSetTeamLastWinningMove (winningTeam);
				} else {
					DebugConsole.Log ("invalid request: set team last winning move");
				}
			}
		}
		private void SendSetTeamLastWinningMove(Team winningTeam)
		{
			CobraObject data = new CobraObject ();
			data.Put (BaseGame.COMMAND, "SetTeamLastWinningMove");
			data.Put ("team", winningTeam.Id);

			cgManager.SendRoomMessage (data, true);
		}

		private void HandleSetTeamLastWinningMove(Team winningTeam)
		{
			_teamLastWinningMove = winningTeam;
		}
					
        /// <summary>
        /// Proposes a random suit from the pool and returns true. When the pool is empty it asks to
        /// switch to "utrecht" mode and returns false.
        /// </summary>
        private bool GetRandomTrump(CobraPlayer player)
        {
            if (_trumpSuitsLeft.Count > 0)
            {
                // The int overload of Random.Range excludes the upper bound, so the index always
                // falls inside the pool.
                int trumpInt = UnityEngine.Random.Range(0, _trumpSuitsLeft.Count);
                SUIT trump = _trumpSuitsLeft[trumpInt];
                SendRequestSetRandomTrump(trump, player);
                return true;
            }
            else
            {
                SendRequestChangeTrumpMode("utrecht", player);
                return false;
            }
        }

        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {
            // Runs the base command handling first, then this game's commands. Any exception here
            // is logged and does not escape.
            base.HandleOnRoomMessage(services, room, player, data);
            try
            {
                if (data.ContainsKey(COMMAND))
                {
                    string command = data.GetString(COMMAND);
                    if (command == "RequestSetTrump")
                    {
                        // The hands must be complete before trump is set, so a client still
                        // dealing finishes at once.
                        CompleteDealIfNeeded();
                        if (cgManager.IsMaster)
                        {
                            SUIT trump = (SUIT)data.GetInt("suit");
                            CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
                            // Requests are forwarded only when the named player matches the sender
                            // under IsRequestFromSender. Other messages are logged.
                            if (IsRequestFromSender(p, player))
                            {
                                HandleRequestSetTrump(trump, p);
                            }
                            else
                            {
                                DebugConsole.Log("invalid request: set trump");
                            }
                        }
                    }
                    else if (command == "SetTrump")
                    {
                        // Broadcast commands such as SetTrump are applied on every client without
                        // checks; the master already validated them.
                        SUIT trump = (SUIT)data.GetInt("suit");
                        HandleSetTrump(trump);
                    }
                    else if (command == "RequestSetRandomTrump")
                    {
                        if (cgManager.IsMaster)
                        {
                            SUIT trump = (SUIT)data.GetInt("suit");
                            CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
                            if (IsRequestFromSender(p, player))
                            {
                                HandleRequestSetRandomTrump(trump, p);
                            }
                            else
                            {
                                DebugConsole.Log("invalid request: set random trump");
                            }
                        }
                    }
                    else if (command == "SetRandomTrump")
                    {
                        SUIT trump = (SUIT)data.GetInt("suit");
                        CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
                        HandleSetRandomTrump(trump, p);
                    }
                    else if (command == "RequestTakeTrump")
                    {
                        if (cgManager.IsMaster)
                        {
                            CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
                            if (IsRequestFromSender(p, player))
                            {
                                HandleRequestTakeTrump(p);
                            }
                            else
                            {
                                DebugConsole.Log("invalid request: take trump");
                            }
                        }
                    }
                    else if (command == "TakeTrump")
                    {
                        HandleTakeTrump();
                    }
                    else if(command == "RequestNotTakeTrump")
                    {
                        if (cgManager.IsMaster)
                        {
                            CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
                            if (IsRequestFromSender(p, player))
                            {
                                HandleRequestNotTakeTrump(p);
                            }
                            else
                            {
                                DebugConsole.Log("invalid request: take trump");
                            }
                        }
                    }
                    else if(command == "NotTakeTrump")
                    {
                        HandleNotTakeTrump();
                    }
					else if (command == "RequestChangeTrumpMode")
					{
						if (cgManager.IsMaster)
						{
							string newMode = data.GetString("mode");
							CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
							if (IsRequestFromSender(p, player))
							{
								HandleRequestChangeTrumpMode(newMode, p);
							}
							else
							{
								DebugConsole.Log("invalid request: change trump mode");
							}
						}
					}
					else if (command == "ChangeTrumpMode")
					{
						string newMode = data.GetString("mode");
						HandleChangeTrumpMode(newMode);
					}
					else if (command == "RequestSetTeamLastWinningMove")
					{
						if (cgManager.IsMaster)
						{
							Team winningTeam = cgManager.GetTeamById(data.GetInt("team"));
							CobraPlayer p = GetPlayerRefFromCobraObject(data, "player");
							if (IsRequestFromSender(p, player))
							{
								HandleRequestSetTeamLastWinningMove(winningTeam, p);
							}
							else
							{
								DebugConsole.Log("invalid request: set team last winning move");
							}
						}
					}
					else if (command == "SetTeamLastWinningMove")
					{
						Team winningTeam = cgManager.GetTeamById(data.GetInt("team"));
						HandleSetTeamLastWinningMove(winningTeam);
					}

				}
            }
            catch (Exception e)
            {
                DebugConsole.LogException(e);
            }
        }

        // A request may name the sending player, or any player when sent by the master (AI and timeouts).
        private bool IsRequestFromSender(CobraPlayer requested, CobraPlayer sender)
        {
            // A missing player on either side means the request is rejected.
            if (requested == null || sender == null)
            {
                return false;
            }
            // sender.IsMe() is only checked on the master, so it holds exactly when the master
            // sent the message itself.
            return requested.Id() == sender.Id() || sender.IsMe();
        }

        private void EnableValidCards()
        {
            // Works only on the local player's hand.
            List<IRegionObject> myHand = cgManager.GetRegion(GameManager.Singleton.Me, REGION_NAME_HAND).GetRegionObjectList();
            List<IRegionObject> table = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

            foreach (IRegionObject card in myHand)
            {
                // Every card is disabled first, so only the legal moves end up enabled.
                DisableCard(card);
            }
            List<IRegionObject> possibleMoves = KlaverjassenUtil.GetPossibleMoves(myHand, table, ((KlaverjassenGameManager)cgManager).trump);
            foreach (IRegionObject card in possibleMoves)
            {
                EnableCard(card);
            }
        }

		private void EnableAllCards()
		{
			List<IRegionObject> myHand = cgManager.GetRegion(GameManager.Singleton.Me, REGION_NAME_HAND).GetRegionObjectList();
			foreach (IRegionObject card in myHand)
			{
				EnableCard(card);
			}
		}
        
        private bool HasThrownCard(CobraPlayer player)
        {
            List<IRegionObject> currentTrick = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            foreach (IRegionObject card in currentTrick)
            {
                // Returns true when any card on the table belongs to this player, meaning they
                // have already played in this trick.
                if (card.GetOwner().Id() == player.Id())
                {
                    return true;
                }
            }
            return false;
        }

        public class ScoreScreenInfoGeneraterKlaverjassen : IScoreScreenInfoGenerater
        {
            public ScoreScreenInfoGeneraterKlaverjassen() : base() { }
            /// <summary>
            /// Builds the end-of-round screen data. The headline is the local player's difference
            /// against the other side, and one entry is made per team.
            /// </summary>
            public GameScore.ScreenInfo Generate(BaseGame game)
            {
                int value2 = game.GetGameEntryDataValue2(game.CGManager.Me);
                GameScore.ScreenInfo info = new GameScore.ScreenInfo(value2);
                info.showTotal = true;

                foreach (Team team in game.CGManager.TeamList)
                {
                    bool isTeamMine = team.Contains(game.CGManager.Me);

                    GameScore.TeamInfo ti = new GameScore.TeamInfo();
                    ti.sharedTotal = true;
                    // The title keys differ only by whether the local player belongs to the team.
                    ti.title = isTeamMine ? "game.scorescreen.us" : "game.scorescreen.them";  

                    int p = 0;
                    int m = 0;
                    
                    // line1 and line2 show the last round as a total and as "points + meld".
                    // total1 and total2 show the running totals the same way.
                    KlaverjassenUtil.SplitPointsAndMeld(GameManager.Singleton.PointManager.GetPointsLastRound(team.MemberList[0].Player), ref p, ref m);
                    int score = p + m;
                    ti.line1 = score.ToString();
                    ti.line2 = p.ToString() + " + " + m.ToString();

                    KlaverjassenUtil.SplitPointsAndMeld(GameManager.Singleton.PointManager.GetPoints(team.MemberList[0].Player), ref p, ref m);
                    score = p + m;
                    ti.total1 = score.ToString();
                    ti.total2 = p.ToString() + " + " + m.ToString();

                    foreach (TeamMember member in team.MemberList)
                    {
                        GameScore.MemberInfo mi = new GameScore.MemberInfo();
                        mi.player = member.Player;

                        ti.members.Add(mi);
                    }

                    if (isTeamMine)
                    {
                        // The local player's team is inserted at index 0, so it is listed first
                        // whatever the order in TeamList.
                        info.teams.Insert(0, ti);
                    }
                    else
                    {
                        info.teams.Add(ti);
                    }
                }
                return info;
            }
        }
    }
}
