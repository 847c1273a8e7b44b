/*
 * Runs one round of a four-player Schafkopf card game on top of ClassicGame: dealing, bidding for
 * a game type, calling an ace or a suit, the contra and retour raises, trick play and scoring.
 * Most player choices, from the UI buttons or from AI coroutines, go out as REQUEST_* room
 * messages. The master logs each one and broadcasts a HANDLE_* message, and every client applies
 * the same state change from it, so the bidding fields stay the same on all clients. Only the
 * master activates players, runs AI coroutines and resolves tricks. Teams are registered when
 * bidding ends, and GetRanking turns team card points into per-player round scores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Schafkopf.Manager;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Schafkopf
{
    /// <summary>
    /// Adds Schafkopf bidding, raises and scoring to ClassicGame. FinishBidding casts cgManager to
    /// SchafkopfGameManager to set the game type and trump, so the manager from
    /// CreateCardGameManager must be of that type.
    /// </summary>
    public class SchafkopfGame : ClassicGame
    {
        /// <summary>
        /// Seconds FinishSieGame waits before it sends the round-finished message. This wait starts
        /// after the SIE declarer's hand has been moved to the last-trick region.
        /// </summary>
        public static float DELAY_BEFORE_END_SIE_GAME = 8f;

        /// <summary>
        /// Action time in seconds for most ActivatePlayer calls. The retour activation, the throws
        /// that resume after the contra or retour step, and the first lead after teams are
        /// registered use DEFAULT_ACTION_TIME instead.
        /// </summary>
        public static float DELAY_BEFORE_AUTO_PICK = 20f;

        /// <summary>
        /// Move log for the round. Bid and raise nodes are added only on the master. Throw and
        /// trick nodes are added on every client as cards reach the table, and CalculateScores
        /// writes the final points into it.
        /// </summary>
        protected GameStateUtil gameStateUtil;

        /// <summary>
        /// Receives every thrown card and the results of bidding, so its decisions fit the current
        /// round. SetLowestGametypeToPlay and CardThrownByPlayer are called on every client; the
        /// other bidding setters are called only on the master.
        /// </summary>
        protected SchafkopfAIContainer aiContainer;

        public GameObject ScoreBoard;

        public SchafkopfTrumpScreen trumpScreen;

        public GameObject lastTrickScreen;
        public GameObject chosenTrumpIconPlaceHolder;
        public GameObject raisedIconPlaceHolder;

        public GameObject LastTrickButton;

        public TMPro.TextMeshPro gametypeText;


        /// <summary>
        /// Copy of one of the trump screen's suit buttons. InitLayoutForChosenSuit creates it on
        /// first use and reuses it afterwards.
        /// </summary>
        private BaseGameButton chosenSuitIcon;

        private GameObject raisedIcon;

        /// <summary>
        /// Lowest game type an announcement must reach. It starts at ACEGAME and rises in the
        /// HANDLE_REQUEST_PLAY handler as players announce. It also sets the minimum shown on the
        /// announce and choose-game screens.
        /// </summary>
        private SCHAFKOPFGAMETYPE lowestGameToPlay = SCHAFKOPFGAMETYPE.ACEGAME;

        /// <summary>
        /// While true, the choose-game screen starts one type below lowestGameToPlay, through
        /// GetLowerGameType. The pass handler clears it when the first of two announcers passes.
        /// </summary>
        private bool decreaseGametypeToPlay = true;

        /// <summary>
        /// Id of the discard pile that most recently took a card from the table. ShowLastTrick
        /// copies it into lastTrickRegionId so that HideLastTrick deals the cards back into the
        /// same pile.
        /// </summary>
        private string lastDiscardPileRegionId;
        private string lastTrickRegionId;

        /// <summary>
        /// True while the last trick is laid out in the last-trick region. ShowLastTrick sets it
        /// and HideLastTrick clears it.
        /// </summary>
        private bool isShowingLastTrick;

        /// <summary>
        /// Set when a last-trick deal starts in either direction. HandleOnDealFinished clears it
        /// when a deal from a discard pile or from the last-trick region ends, and
        /// ToggleViewLastTrick ignores clicks while it is set.
        /// </summary>
        private bool isAnimatingLastTrick;

        /// <summary>
        /// Limits last-trick viewing to the time between tricks. It is set when a whole trick
        /// reaches a pile while the active hand still holds cards, and cleared as soon as the
        /// fourth card lands on the table.
        /// </summary>
        private bool canViewLastTrick;

        /// <summary>
        /// Owner of the pile whose count last reached a multiple of four. DetermineAIHandling lets
        /// this player lead when the table is empty.
        /// </summary>
        private CobraPlayer _winnerLastTrick;

        /// <summary>
        /// Announcers in the order of their first announcement. Index 0 counts as the declarer once
        /// bidding ends, for teams, the suit icon, chat, contra skipping and scoring. The SIE path
        /// resets the list to just the announcing player, and the pass handler removes players who
        /// pass.
        /// </summary>
        private List<CobraPlayer> allPlayingPlayers = new List<CobraPlayer>();

        /// <summary>
        /// Suit picked in the call-ace or suit-solo step. It keeps the enum's default value for
        /// game types that skip that step, and both DetermineAIHandling and InitLayoutForChosenSuit
        /// test for that default.
        /// </summary>
        private SUIT chosenSuit;

        private SCHAFKOPFGAMETYPE chosenGametype;

        /// <summary>
        /// Bidding passes since the last redeal. Three passes give the choice of game to an
        /// announcer, four trigger a redeal, and RedealCards resets the count to zero.
        /// </summary>
        private int numberOfPasses;

        /// <summary>
        /// Set by OnTeamRegistered. Until then GetRanking and GetPointsOfTeamByPlayer return 0 and
        /// the game-type buttons choose a game; afterwards the same buttons pass on contra or
        /// retour.
        /// </summary>
        private bool teamsRegistered = false;
        private bool contra;

        private bool retour;

        /// <summary>
        /// Counted on every client. When it reaches 3 the contra step closes and HandleCardOnTable
        /// stops offering contra.
        /// </summary>
        private int numberOfContraPasses;

        /// <summary>
        /// Set on every client by REQUEST_CALLED_ACE_FALLEN; only the master passes it on to the
        /// AI.
        /// </summary>
        private bool calledAceFallen = false;

        /// <summary>
        /// Action names given to ActivatePlayer and compared in ActivateAIHandling,
        /// HandleOnPlayerActivatedWithAction and GotActivated. Every client must use the same
        /// strings.
        /// </summary>
        private static string PLAYER_ACTION_ANNOUNCE_GAME = "announce_game";

        private static string PLAYER_ACTION_CHOOSE_GAMETYPE = "choose_gametype";

        private static string PLAYER_ACTION_CALL_ACE = "call_ace";

        private static string PLAYER_ACTION_CHOOSE_SUIT = "choose_suit";

        private static string PLAYER_ACTION_CHOOSE_CONTRA = "contra";

        private static string PLAYER_ACTION_CHOOSE_RETOUR = "retour";

        /// <summary>
        /// Room commands. When a client sends a REQUEST_* command, the master checks it, logs it
        /// and broadcasts the matching HANDLE_* command, which all clients apply. The called-ace,
        /// redeal, contra and retour commands have no HANDLE_* pair; every client applies them
        /// directly.
        /// </summary>
        private static string REQUEST_PLAY = "request_play";

        private static string HANDLE_REQUEST_PLAY = "handle_request_play";

        private static string REQUEST_PASS = "request_pass";

        private static string HANDLE_REQUEST_PASS = "handle_request_pass";

        private static string REQUEST_SET_GAMETYPE = "set_gametype";

        private static string HANDLE_REQUEST_SET_GAMETYPE = "handle_request_set_gametype";

        private static string REQUEST_CHOOSE_SUIT = "request_choose_suit";

        private static string HANDLE_REQUEST_CHOOSE_SUIT = "handle_request_choose_suit";

        private static string REQUEST_CALLED_ACE_FALLEN = "request_called_ace_fallen";

        private static string REQUEST_REDEAL = "request_redeal";

        private static string REQUEST_PASS_CONTRA = "request_pass_contra";

        private static string REQUEST_CHOOSE_CONTRA = "request_choose_contra";

        private static string REQUEST_CHOOSE_RETOUR = "request_choose_retour";

        private static string REQUEST_PASS_RETOUR = "request_pass_retour";

        public override GameStateUtil GameStateUtil => gameStateUtil;

        public override IAIContainer AIContainer => aiContainer;

        /// <summary>
        /// Builds a new generator on each access; nothing is cached.
        /// </summary>
        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                return new ScoreScreenInfoGeneraterTeamsSchafkopf();
            }
        }

        /// <summary>
        /// Sets the layout and deck paths, starts the state log against the room's first player and
        /// creates the AI container for this game.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            gameDataPath = "GameConfig/Layout/Schafkopf";
            deckDataPath = "GameConfig/DeckData/Schafkopf_data_gentlemen";
            gameStateUtil = new GameStateUtil("Schafkopf", "1.0");
            gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);
            aiContainer = new SchafkopfAIContainer(this);
        }

        protected override void CreateCardGameManager()
        {
            cgManager = SchafkopfGameManager.InitSchafkopfGame();
        }

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();
            // Hand sort order given to the card manager: suits in the listed order. Within a suit,
            // rank 1 comes first, then 10, then 13 down to 11, then 9 down to 7.
            CCGManager.SuitSortIndex = new List<SUIT>
            {
                SUIT.CLUBS,
                SUIT.HEARTS,
                SUIT.SPADES,
                SUIT.DIAMONDS
            };
            CCGManager.RankSortIndex = new List<int>
            {
                1,
                10,
                13,
                12,
                11,
                9,
                8,
                7
            };
            // Both overlay screens start hidden. They appear only when bidding screens are needed
            // or when the last trick is viewed.
            trumpScreen.gameObject.SetActive(value: false);
            lastTrickScreen.SetActive(value: false);
        }

        /// <summary>
        /// After layout, every region whose name is not REGION_NAME_DISCARD_PILE has its collider
        /// turned off, so among regions only discard piles take touches. Each region is cast to
        /// RegionView to reach its collider.
        /// </summary>
        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();
            List<IRegion> regions = cgManager.GetRegions();
            foreach (IRegion region in regions)
            {
                if (region.GetData().Name != REGION_NAME_DISCARD_PILE)
                {
                    RegionView regionView = region as RegionView;
                    regionView.GetComponent<Collider>().enabled = false;
                }
            }
        }

        /// <summary>
        /// OnTeamRegistered starts trick play, so it is added and removed together with the base
        /// handlers.
        /// </summary>
        protected override void SubscribeToEventHandlers()
        {
            base.SubscribeToEventHandlers();
            cgManager.OnTeamRegistered += OnTeamRegistered;
        }

        protected override void UnsubscribeToEventHandlers()
        {
            base.UnsubscribeToEventHandlers();
            cgManager.OnTeamRegistered -= OnTeamRegistered;
        }

        /// <summary>
        /// Maps room order to seats so the local player takes seat 0 and the others follow in room
        /// order.
        /// </summary>
        protected override void AssignPlayersToRegions()
        {
            int index = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                // Example with 4 players and Me at room index 2: players 2, 3, 0 and 1 get seats
                // 0, 1, 2 and 3. Count is added before the subtraction so the value is never
                // negative before the modulo.
                int seat = (i + GameManager.Singleton.CurrentRoom.Players.Count - index) % GameManager.Singleton.CurrentRoom.Players.Count;
                foreach (IRegion item in cgManager.GetRegionsByPlayerId(seat))
                {
                    item.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        /// <summary>
        /// Uses the same seat mapping as AssignPlayersToRegions. Seats without an avatar are
        /// skipped, and each label shown starts at 0 points.
        /// </summary>
        protected override void AssignPlayersToAvatars()
        {
            int index = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int seat = (i + GameManager.Singleton.CurrentRoom.Players.Count - index) % GameManager.Singleton.CurrentRoom.Players.Count;
                if (avatars.ContainsKey(seat))
                {
                    avatars[seat].SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                    avatars[seat].avatarView.ShowLabel = true;
                    SetLabelPoints(GameManager.Singleton.CurrentRoom.Players[i], 0);
                }
            }
        }

        protected override void AssignAIToPlayers()
        {
            base.AssignAIToPlayers();
        }

        protected override void StartGame()
        {
            // When GameData holds an entry under the current theme's key, the dealer that
            // PrepareGameData stored in the previous round is used. That stored dealer is the
            // player after the previous dealer. Otherwise GetNextPlayer(null) supplies the dealer.
            if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData["dealer"];
            }
            else
            {
                cgManager.Dealer = cgManager.GetNextPlayer(null);
            }
            cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        /// <summary>
        /// The dealer icon and the score board appear when dealing starts. Hand regions are dealt
        /// in an order based on the dealer, and the {4, 4} array sums to 8, the hand size that
        /// DetermineAIHandling later tests with AllPlayersHaveNumberOfCardsInHand(8).
        /// </summary>
        protected override void StartDealingCards()
        {
            ShowDealerIcon();
            ScoreBoard.SetActive(value: true);
            List<string> dealRegionIds = cgManager.GetDealRegionIds(cgManager.Dealer, REGION_NAME_HAND);
            cgManager.Deal(startRegion, 1, new int[2] { 4, 4 }, dealRegionIds.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD);
        }

        /// <summary>
        /// Left empty, so the call to it in the REQUEST_PLAY handler does nothing in this game.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
        }

        /// <summary>
        /// Receives the end of every deal, including the last-trick moves made with cgManager.Deal.
        /// </summary>
        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            // A deal from a discard pile or from the last-trick region only shows or hides the
            // last trick, so it just releases the animation lock that ToggleViewLastTrick checks.
            // Any other source is treated as the hand deal.
            if (fromRegion.GetData().Name == REGION_NAME_DISCARD_PILE || fromRegion.GetData().Name == REGION_NAME_LAST_TRICK)
            {
                DebugConsole.Log("HandleOnDealFinished from last trick");
                isAnimatingLastTrick = false;
            }
            else
            {
                DebugConsole.Log("HandleOnDealFinished");
                base.HandleOnDealFinished(fromRegion);
                if (cgManager.IsMaster)
                {
                    // Bidding starts with the player after the dealer. Only the master activates;
                    // other clients react to the activation in HandleOnPlayerActivatedWithAction.
                    cgManager.ActivatePlayer(cgManager.GetNextPlayer(cgManager.Dealer), PLAYER_ACTION_ANNOUNCE_GAME, DELAY_BEFORE_AUTO_PICK, true);
                }
                ShowCards(false);
                CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(SchafkopfGameManager.SCHAFKOPFSORT);
            }
        }

        /// <summary>
        /// Returns a copy of the whole hand. Filtering down to legal cards for the local player
        /// happens in AdjustPossibleCardsToPlay.
        /// </summary>
        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            return new List<IRegionObject>(CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
        }

        /// <summary>
        /// Runs on every client as cards arrive. A card moving from the table into a discard pile
        /// updates last-trick tracking. A card arriving on the table is logged, reported to the AI
        /// and checked for the called ace, and on the master it triggers the next activation.
        /// </summary>
        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
        {
            base.HandleOnCardEnterRegion(region, card);
            string name = region.GetData().Name;
            string id = region.GetData().Id;
            // Only moves from the table count, so cards dealt back into a pile from the last-trick
            // region do not count here.
            if (name == REGION_NAME_DISCARD_PILE && card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE)
            {
                lastDiscardPileRegionId = id;
                IRegion activeHand = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND);
                // A pile count divisible by 4 means a whole trick has arrived; for example, the
                // winner of two tricks holds 8 cards. Viewing is allowed only if the active player
                // still has cards, so it stays off after the final trick.
                if (region.GetRegionObjectList().Count % 4 == 0 && activeHand.GetRegionObjectList().Count != 0)
                {
                    canViewLastTrick = true;
                }
                if (region.GetRegionObjectList().Count % 4 == 0)
                {
                    // The button appears and the pile's owner is stored as the next leader. The
                    // owner's label shows the card value sum of that player's own pile, not the
                    // team's.
                    LastTrickButton.SetActive(value: true);
                    _winnerLastTrick = region.GetPlayer();
                    CobraPlayer player = region.GetPlayer();
                    SetLabelPoints(player, GetPointsOfPlayer(player));

                }
            }
            // Each card that reaches the table adds a throw-card node to the log under the current
            // trick number.
            if (id == REGION_ID_TABLE)
            {
                int numTricks = gameStateUtil.GetNumTricks();
                Dictionary<string, object> cardData = new Dictionary<string, object>();
                cardData.Add("card", gameStateUtil.CreateCardNode(card));
                gameStateUtil.AddDataToNode(gameStateUtil.AddNode("trick", string.Concat(numTricks, string.Empty), "throw-card", card.GetOwner()), cardData);

                aiContainer.CardThrownByPlayer(card, card.GetOwner(), region);

                // In ACEGAME, the ace of the called suit (rank 1 of chosenSuit) reveals the
                // declarer's partner, and its owner gets the suit icon. Every client runs this, so
                // the fallen-ace message can be sent more than once; its handler only sets a flag
                // to true, so repeats change nothing.
                if (chosenGametype == SCHAFKOPFGAMETYPE.ACEGAME)
                {
                    ClassicCard classicCard = (ClassicCard)card.GetData();
                    if (classicCard.Rank == 1 && classicCard.Suit == chosenSuit)
                    {
                        ShowIcon(card.GetOwner(), chosenSuit);
                        SendRequestCalledAceFallen();
                    }
                }
                // Input is locked and avatar highlights are cleared as soon as a card lands,
                // before the next player is activated.
                if (cgManager.ActivePlayer.IsMe())
                {
                    EnableUI(enable: false);
                }
                DisableAllAvatars();
                // With four cards the trick is complete: last-trick viewing stops and any shown
                // trick is hidden after a delay. The sum of the card values and the winner are
                // logged here, but only the master's HandleCardOnTable moves the cards.
                if (region.GetRegionObjectList().Count == 4)
                {
                    canViewLastTrick = false;
                    HideLastTrickBecauseOfTableFull();
                    int trickScore = 0;
                    for (int i = 0; i < region.GetRegionObjectList().Count; i++)
                    {
                        trickScore += ((ClassicCard)region.GetRegionObjectList()[i].GetData()).Value;
                    }

                    CobraPlayer trickWinner = SchafkopfUtil.CalculateWinningCard(region.GetRegionObjectList(), chosenGametype, chosenSuit).GetOwner();
                    Dictionary<string, object> trickData = new Dictionary<string, object>();
                    trickData.Add("score", trickScore);
                    gameStateUtil.AddDataToNode(gameStateUtil.AddTrickNode(trickWinner), trickData);

                }
                if (cgManager.IsMaster)
                {
                    // The active player's pending coroutines, such as an automatic throw, are
                    // stopped so they cannot fire for a turn already taken.
                    StopPlayerCoroutines(cgManager.ActivePlayer);
                    HandleCardOnTable();
                }
            }
        }

        /// <summary>
        /// Master-only recovery. It reads the table and the discard piles to find where play
        /// stopped, then resolves a trick, activates a player or plays for the active player.
        /// </summary>
        protected override void DetermineAIHandling()
        {
            if (cgManager.IsMaster)
            {
                DebugConsole.Log("DetermineAIHandling :: I'm master, taking over AI control! activePlayer:" + cgManager.ActivePlayer);
                IRegion table = CGManager.GetRegion(REGION_ID_TABLE);
                // Returns while chosenSuit still holds the enum's default value.
                if (chosenSuit == default(SUIT))
                {
                    return;
                }
                // A full table means the trick was not cleared, so it is resolved now.
                if (table.GetRegionObjectList().Count == 4)
                {
                    HandleCardOnTable();
                    return;
                }
                int countPlayer0 = cgManager.GetRegion("discard-pile-player-0").GetRegionObjectList().Count;
                int countPlayer1 = cgManager.GetRegion("discard-pile-player-1").GetRegionObjectList().Count;
                int countPlayer2 = cgManager.GetRegion("discard-pile-player-2").GetRegionObjectList().Count;
                int countPlayer3 = cgManager.GetRegion("discard-pile-player-3").GetRegionObjectList().Count;
                // A total not divisible by 4 means a trick was partly moved into a pile; the log
                // line reports this as the master discarding cards.
                if ((countPlayer0 + countPlayer1 + countPlayer2 + countPlayer3) % 4 != 0)
                {
                    DebugConsole.Log("The master was discarding cards...");
                    string discardPileId = string.Empty;
                    int cardsOnPile = 0;
                    if (countPlayer0 % 4 != 0)
                    {
                        discardPileId = "discard-pile-player-0";
                        cardsOnPile = countPlayer0 % 4;
                    }
                    else if (countPlayer1 % 4 != 0)
                    {
                        discardPileId = "discard-pile-player-1";
                        cardsOnPile = countPlayer1 % 4;
                    }
                    else if (countPlayer2 % 4 != 0)
                    {
                        discardPileId = "discard-pile-player-2";
                        cardsOnPile = countPlayer2 % 4;
                    }
                    else if (countPlayer3 % 4 != 0)
                    {
                        discardPileId = "discard-pile-player-3";
                        cardsOnPile = countPlayer3 % 4;
                    }
                    List<IRegionObject> tableCards = table.GetRegionObjectList();
                    List<IRegionObject> discardedCards = cgManager.GetRegion(discardPileId).GetRegionObjectList();
                    List<IRegionObject> cardList = new List<IRegionObject>();
                    // The partial trick is rebuilt from the top cardsOnPile cards of the first
                    // pile with a remainder, plus the cards still on the table. Example: a pile of
                    // 6 gives cardsOnPile 2, so indices 5 and 4 are taken, then the two table
                    // cards are added, and the winner is worked out again from those four.
                    for (int i = discardedCards.Count - 1; i >= discardedCards.Count - cardsOnPile; i--)
                    {
                        cardList.Add(discardedCards[i]);
                    }
                    cardList.AddRange(tableCards);
                    DetermineTrickWinnerAndDiscard(cardList);
                }
                else if (HasThrownCard(cgManager.ActivePlayer))
                {
                    // The active player's card is already on the table, so play moves on to the
                    // next player.
                    DebugConsole.Log("The active player threw a card already so I'm just activating the next player.");
                    CobraPlayer nextPlayerByTeams = cgManager.GetNextPlayerByTeams();
                    cgManager.ActivatePlayer(nextPlayerByTeams, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
                }
                else if (table.GetRegionObjectList().Count == 0)
                {
                    // An empty table and no cards in any hand mean the last trick is done, so the
                    // round ends.
                    if (AllPlayersHaveNumberOfCardsInHand(0))
                    {
                        SendRoundFinishedMessage();
                        return;
                    }
                    // No active player, no trick won yet and full hands mean play has not started,
                    // so the player after the dealer leads.
                    if (cgManager.ActivePlayer == null && _winnerLastTrick == null && AllPlayersHaveNumberOfCardsInHand(8))
                    {
                        CobraPlayer firstPlayer = cgManager.GetNextPlayerByTeams(cgManager.Dealer);
                        cgManager.ActivatePlayer(firstPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
                        return;
                    }
                    DebugConsole.Log("SchafkopfGame : DetermineAI : LastTrickWinner : " + _winnerLastTrick);
                    // Otherwise the winner of the last trick leads. If no winner is recorded,
                    // nobody is activated.
                    if (_winnerLastTrick != null)
                    {
                        cgManager.ActivatePlayer(_winnerLastTrick, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
                    }
                }
                else
                {
                    DebugConsole.Log("The active player didn't throw a card yet so I'm doing it for it.");
                    // The active player still owes a card, so the automatic move is scheduled
                    // within the time left on that player's avatar.
                    float remainingTime = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                    ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, remainingTime);
                }
            }
        }

        /// <summary>
        /// Master-only dispatcher that schedules the automatic move for an action. AI players act
        /// after a random delay from GetRandomTimeForPlayer; human players get an automatic move
        /// only in quick play, after the full time. Unknown actions do nothing. Each coroutine is
        /// started per player so that StopPlayerCoroutines can cancel it.
        /// </summary>
        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            if (!cgManager.IsMaster)
            {
                return;
            }
            // GetPlayerTime gets 8 as its third argument. The adjusted time is the upper limit for
            // the AI's random delay.
            time = GetPlayerTime(player, time, 8);
            if (PLAYER_ACTION_THROW_CARD.Equals(action))
            {
                if (player.IsAI())
                {
                    StartPlayerCoroutine(player, AutoThrowCardForPlayer(player, GetRandomTimeForPlayer(player, time)));
                }
                else if (QuickPlay())
                {
                    StartPlayerCoroutine(player, AutoThrowCardForPlayer(player, time));
                }
            }
            else if (PLAYER_ACTION_ANNOUNCE_GAME.Equals(action))
            {
                if (player.IsAI())
                {
                    StartPlayerCoroutine(player, AutoAnnounceGameForPlayer(player, GetRandomTimeForPlayer(player, time)));
                }
                else if (QuickPlay())
                {
                    StartPlayerCoroutine(player, AutoAnnounceGameForPlayer(player, time));
                }
            }
            else if (PLAYER_ACTION_CHOOSE_GAMETYPE.Equals(action))
            {
                if (player.IsAI())
                {
                    StartPlayerCoroutine(player, AutoChooseGametypeForPlayer(player, GetRandomTimeForPlayer(player, time)));
                }
                else if (QuickPlay())
                {
                    StartPlayerCoroutine(player, AutoChooseGametypeForPlayer(player, time));
                }
            }
            else if (PLAYER_ACTION_CALL_ACE.Equals(action))
            {
                if (player.IsAI())
                {
                    StartPlayerCoroutine(player, AutoCallAceForPlayer(player, GetRandomTimeForPlayer(player, time)));
                }
                else if (QuickPlay())
                {
                    StartPlayerCoroutine(player, AutoCallAceForPlayer(player, time));
                }
            }
            else if (PLAYER_ACTION_CHOOSE_SUIT.Equals(action))
            {
                if (player.IsAI())
                {
                    StartPlayerCoroutine(player, AutoChooseSuitForPlayer(player, GetRandomTimeForPlayer(player, time)));
                }
                else if (QuickPlay())
                {
                    StartPlayerCoroutine(player, AutoChooseSuitForPlayer(player, time));
                }
            }
            else if (PLAYER_ACTION_CHOOSE_CONTRA.Equals(action))
            {
                if (player.IsAI())
                {
                    StartPlayerCoroutine(player, AutoChooseContraForPlayer(player, GetRandomTimeForPlayer(player, time)));
                }
                else if (QuickPlay())
                {
                    StartPlayerCoroutine(player, AutoChooseContraForPlayer(player, time));
                }
            }
            else
            {
                if (!PLAYER_ACTION_CHOOSE_RETOUR.Equals(action))
                {
                    return;
                }
                if (player.IsAI())
                {
                    StartPlayerCoroutine(player, AutoChooseRetourForPlayer(player, GetRandomTimeForPlayer(player, time)));
                }
                else if (QuickPlay())
                {
                    StartPlayerCoroutine(player, AutoChooseRetourForPlayer(player, time));
                }
            }
        }

        /// <summary>
        /// Runs on every client when a player is activated. The activated local player sees the
        /// screen for the action, and everyone else sees a waiting screen.
        /// </summary>
        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);
            if (PLAYER_ACTION_ANNOUNCE_GAME.Equals(action))
            {
                // If SchafkopfUtil accepts the hand for SIE, bidding is skipped. The announcer
                // becomes the only entry in allPlayingPlayers and teams are registered at once,
                // and OnTeamRegistered then finishes the round.
                if (SchafkopfUtil.CanPlaySieWithHand(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList()))
                {
                    if (cgManager.IsMaster)
                    {
                        cgManager.DeactivateAllPlayers();
                    }
                    trumpScreen.RemoveScreens();
                    allPlayingPlayers.Clear();
                    allPlayingPlayers.Add(player);
                    chosenGametype = SCHAFKOPFGAMETYPE.SIE;
                    RegisterTeams();
                }
                else if (player.IsMe())
                {
                    ShowAnnounceGameScreen(lowestGameToPlay);
                }
                else
                {
                    ShowGameBeingAnnouncedScreen();
                }
            }
            else if (PLAYER_ACTION_CHOOSE_GAMETYPE.Equals(action))
            {
                if (player.IsMe())
                {
                    // The minimum offered is one step below lowestGameToPlay while
                    // decreaseGametypeToPlay is true; otherwise it is lowestGameToPlay itself.
                    ShowChooseGameScreen(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList(),
                        !decreaseGametypeToPlay ? lowestGameToPlay : SchafkopfGameTypeHelper.GetLowerGameType(lowestGameToPlay));
                    return;
                }
                ShowGameBeingAnnouncedScreen();
            }
            else if (PLAYER_ACTION_CALL_ACE.Equals(action))
            {
                if (player.IsMe())
                {
                    ShowCallingAceScreen(cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND).GetRegionObjectList());
                }
                else
                {
                    ShowGameBeingAnnouncedScreen();
                }
            }
            else if (PLAYER_ACTION_CHOOSE_SUIT.Equals(action))
            {
                if (player.IsMe())
                {
                    ShowChooseSoloSuit(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
                }
                else
                {
                    ShowGameBeingAnnouncedScreen();
                }
            }
            else if (PLAYER_ACTION_CHOOSE_CONTRA.Equals(action))
            {
                if (player.IsMe())
                {
                    ShowChooseContraScreen();
                }
                else
                {
                    ShowContraBeingChosenScreen();
                }
            }
            else if (PLAYER_ACTION_CHOOSE_RETOUR.Equals(action))
            {
                if (player.IsMe())
                {
                    ShowChooseRetourScreen();
                }
                else
                {
                    ShowRetourBeingChosenScreen();
                }
            }
            else if (PLAYER_ACTION_THROW_CARD.Equals(action))
            {
                // For THROW_CARD this class only switches the local hand's input on or off.
                OnPlayerMustThrowCard(player);
            }
        }

        /// <summary>
        /// Contra and retour activations, and actions that GeneralUtil.IsNotNullOrEmpty rejects,
        /// skip the base handling; all other actions go through it.
        /// </summary>
        protected override void GotActivated(CobraPlayer player, string action, float time)
        {
            if (!PLAYER_ACTION_CHOOSE_CONTRA.Equals(action) 
                && !PLAYER_ACTION_CHOOSE_RETOUR.Equals(action)
                && GeneralUtil.IsNotNullOrEmpty(action)
                )
            {
                base.GotActivated(player, action, time);
            }
        }

        /// <summary>
        /// Handles every room message. An exception from any command is caught and logged, so a
        /// handler that fails leaves the round in whatever state it had reached.
        /// </summary>
        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, player, data);
            try
            {
                if (!data.ContainsKey(COMMAND))
                {
                    return;
                }
                string command = data.GetString(COMMAND);
                if (command == REQUEST_PLAY)
                {
                    CompleteDealIfNeeded();
                    if (cgManager.IsMaster)
                    {
                        CobraPlayer requestingPlayer = GetPlayerRefFromCobraObject(data, "player");
                        HandleRequestPlay(requestingPlayer);
                    }
                }
                else if (command == HANDLE_REQUEST_PLAY)
                {
                    CobraPlayer announcingPlayer = GetPlayerRefFromCobraObject(data, "player");
                    // A player who announces again is not added twice, so the list order stays the
                    // order of first announcements.
                    if (!allPlayingPlayers.Contains(announcingPlayer))
                    {
                        allPlayingPlayers.Add(announcingPlayer);
                    }

                    // Each announcement by the first announcer raises the minimum one step while
                    // it is below WENZTOUT, comparing enum values. A second announcer raises it
                    // one more step only when the minimum is exactly SUITSOLOTOUT.
                    if (announcingPlayer == allPlayingPlayers[0] && lowestGameToPlay < SCHAFKOPFGAMETYPE.WENZTOUT)
                    {
                        lowestGameToPlay = lowestGameToPlay.GetHigherGameType();
                        aiContainer.SetLowestGametypeToPlay(lowestGameToPlay);
                    }

                    if (allPlayingPlayers.Count > 1 && announcingPlayer == allPlayingPlayers[1] && lowestGameToPlay == SCHAFKOPFGAMETYPE.SUITSOLOTOUT)
                    {
                        lowestGameToPlay = lowestGameToPlay.GetHigherGameType();
                        aiContainer.SetLowestGametypeToPlay(lowestGameToPlay);
                    }
                    if (cgManager.IsMaster)
                    {
                        // After three passes this announcer is the only one left, so it picks the
                        // game type.
                        if (numberOfPasses == 3)
                        {
                            cgManager.ActivatePlayer(announcingPlayer, PLAYER_ACTION_CHOOSE_GAMETYPE, DELAY_BEFORE_AUTO_PICK, true);
                        }
                        else if (allPlayingPlayers.Count == 1)
                        {
                            // With only one announcer so far, bidding moves on to the next player.
                            CobraPlayer nextPlayer = cgManager.GetNextPlayer();
                            cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_ANNOUNCE_GAME, DELAY_BEFORE_AUTO_PICK, true);
                        }
                        else if (lowestGameToPlay == SCHAFKOPFGAMETYPE.SIE && allPlayingPlayers[0] == announcingPlayer)
                        {
                            // When the minimum has reached SIE and the first announcer announces
                            // again, the minimum is set back to SUITSOLOTOUT and the first
                            // announcer chooses the game type.
                            lowestGameToPlay = SCHAFKOPFGAMETYPE.SUITSOLOTOUT;
                            aiContainer.SetLowestGametypeToPlay(lowestGameToPlay);
                            cgManager.ActivatePlayer(allPlayingPlayers[0], PLAYER_ACTION_CHOOSE_GAMETYPE,DELAY_BEFORE_AUTO_PICK, true);
                        }
                        else
                        {
                            // Otherwise the other announcer, the first entry that is not the
                            // player who just announced, must announce again.
                            cgManager.ActivatePlayer(allPlayingPlayers.Find((CobraPlayer p) => p != announcingPlayer), 
                                PLAYER_ACTION_ANNOUNCE_GAME, DELAY_BEFORE_AUTO_PICK, true);
                        }
                    }
                }
                else if (command == REQUEST_PASS)
                {
                    if (cgManager.IsMaster)
                    {
                        CobraPlayer requestingPlayer = GetPlayerRefFromCobraObject(data, "player");
                        HandleRequestPass(requestingPlayer);
                    }
                }
                else if (command == HANDLE_REQUEST_PASS)
                {
                    CobraPlayer passingPlayer = GetPlayerRefFromCobraObject(data, "player");
                    // Runs on every client, so numberOfPasses matches on all of them.
                    numberOfPasses++;
                    // When the first of two announcers passes, the remaining announcer is later
                    // offered lowestGameToPlay itself instead of one step lower.
                    if (allPlayingPlayers.Count == 2 && passingPlayer == allPlayingPlayers[0])
                    {
                        decreaseGametypeToPlay = false;
                    }
                    // A fourth pass ends bidding, and the master requests a redeal.
                    if (numberOfPasses == 4)
                    {
                        if (cgManager.IsMaster)
                        {
                            SendRequestRedeal();
                        }
                    }
                    else if (cgManager.IsMaster)
                    {
                        // Below three passes bidding goes on. With at most one announcer the next
                        // player is asked; with two, a pass by the first announcer skips to the
                        // player after the second.
                        if (numberOfPasses < 3)
                        {
                            if (allPlayingPlayers.Count <= 1)
                            {
                                cgManager.ActivatePlayer(cgManager.GetNextPlayer(), PLAYER_ACTION_ANNOUNCE_GAME, DELAY_BEFORE_AUTO_PICK, true);
                            }
                            else if (allPlayingPlayers.Count == 2)
                            {
                                if (passingPlayer == allPlayingPlayers[0])
                                {
                                    cgManager.ActivatePlayer(cgManager.GetNextPlayer(allPlayingPlayers[1]), PLAYER_ACTION_ANNOUNCE_GAME, DELAY_BEFORE_AUTO_PICK, true);
                                }
                                else
                                {
                                    cgManager.ActivatePlayer(cgManager.GetNextPlayer(), PLAYER_ACTION_ANNOUNCE_GAME, DELAY_BEFORE_AUTO_PICK, true);
                                }
                            }
                        }
                        else if (allPlayingPlayers.Count == 0)
                        {
                            // Three passes and no announcer: the next player is still asked to
                            // announce.
                            cgManager.ActivatePlayer(cgManager.GetNextPlayer(), PLAYER_ACTION_ANNOUNCE_GAME, DELAY_BEFORE_AUTO_PICK, true);
                        }
                        else if (allPlayingPlayers.Count == 1)
                        {
                            // Three passes and one announcer: that announcer chooses the game
                            // type.
                            cgManager.ActivatePlayer(allPlayingPlayers[0], PLAYER_ACTION_CHOOSE_GAMETYPE, DELAY_BEFORE_AUTO_PICK, true);
                        }
                        else if (passingPlayer == allPlayingPlayers[0])
                        {
                            // With two announcers left, the one who did not pass chooses.
                            cgManager.ActivatePlayer(allPlayingPlayers[1], PLAYER_ACTION_CHOOSE_GAMETYPE, DELAY_BEFORE_AUTO_PICK, true);
                        }
                        else
                        {
                            cgManager.ActivatePlayer(allPlayingPlayers[0], PLAYER_ACTION_CHOOSE_GAMETYPE, DELAY_BEFORE_AUTO_PICK, true);
                        }
                    }
                    // The passing player is removed only after the branches above, because they
                    // still read its position in allPlayingPlayers.
                    allPlayingPlayers.Remove(passingPlayer);
                }
                else if (command == REQUEST_SET_GAMETYPE)
                {
                    if (cgManager.IsMaster)
                    {
                        CobraPlayer requestingPlayer = GetPlayerRefFromCobraObject(data, "player");
                        SCHAFKOPFGAMETYPE gametype = (SCHAFKOPFGAMETYPE)data.GetInt("gametype");
                        HandleRequestSetGametype(requestingPlayer, gametype);
                    }
                }
                else if (command == HANDLE_REQUEST_SET_GAMETYPE)
                {
                    CobraPlayer declaringPlayer = GetPlayerRefFromCobraObject(data, "player");
                    // Every client stores the game type. ACEGAME continues with calling an ace,
                    // the suit solos continue with choosing a suit, and all other types finish
                    // bidding at once.
                    chosenGametype = (SCHAFKOPFGAMETYPE)data.GetInt("gametype");
                    if (chosenGametype == SCHAFKOPFGAMETYPE.ACEGAME)
                    {
                        if (cgManager.IsMaster)
                        {
                            cgManager.ActivatePlayer(declaringPlayer, PLAYER_ACTION_CALL_ACE, DELAY_BEFORE_AUTO_PICK, true);
                        }
                    }
                    else if (chosenGametype == SCHAFKOPFGAMETYPE.SUITSOLO || chosenGametype == SCHAFKOPFGAMETYPE.SUITSOLOTOUT)
                    {
                        if (cgManager.IsMaster)
                        {
                            cgManager.ActivatePlayer(declaringPlayer, PLAYER_ACTION_CHOOSE_SUIT, DELAY_BEFORE_AUTO_PICK, true);
                        }
                    }
                    else
                    {
                        FinishBidding();
                    }
                }
                else if (command == REQUEST_CHOOSE_SUIT)
                {
                    if (cgManager.IsMaster)
                    {
                        CobraPlayer requestingPlayer = GetPlayerRefFromCobraObject(data, "player");
                        SUIT suit = (SUIT)data.GetInt("suit");
                        HandleRequestChooseSuit(requestingPlayer, suit);
                    }
                }
                else if (command == HANDLE_REQUEST_CHOOSE_SUIT)
                {
                    // The suit from the call-ace or suit-solo step is stored on every client
                    // before bidding finishes.
                    chosenSuit = (SUIT)data.GetInt("suit");
                    FinishBidding();
                }
                else if (command == REQUEST_CALLED_ACE_FALLEN)
                {
                    calledAceFallen = true;
                    if (cgManager.IsMaster)
                    {
                        aiContainer.SetCalledAceFallen(calledAceFallen);
                    }
                }
                else if (command == REQUEST_REDEAL)
                {
                    if (cgManager.IsMaster)
                    {
                        cgManager.DeactivateAllPlayers();
                        // The redeal is logged against the player after the dealer, before
                        // RedealCards moves the dealer on.
                        gameStateUtil.AddNode("bid", null, "redeal", cgManager.GetNextPlayer(cgManager.Dealer));
                    }
                    RedealCards();
                }
                else if (command == REQUEST_PASS_CONTRA)
                {
                    // Every client counts the pass. Below three passes, the master logs it and
                    // asks the next player, skipping allPlayingPlayers[0] when that player is
                    // next, so the declarer is not asked here.
                    numberOfContraPasses++;
                    if (numberOfContraPasses != 3 && cgManager.IsMaster)
                    {
                        gameStateUtil.AddNode("raise", "contra", "pass", cgManager.ActivePlayer);
                        QuickChat.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schafkopf.passcontra");

                        CobraPlayer nextPlayer = cgManager.GetNextPlayer();
                        cgManager.ActivatePlayer(nextPlayer != allPlayingPlayers[0] ? nextPlayer : cgManager.GetNextPlayer(nextPlayer), PLAYER_ACTION_CHOOSE_CONTRA, DELAY_BEFORE_AUTO_PICK, true);
                    }
                    else
                    {
                        // The third pass closes the contra step. Play resumes with the player
                        // after the owner of the first table card, so the table must hold at least
                        // one card at this point.
                        trumpScreen.RemoveScreens();
                        if (cgManager.IsMaster)
                        {
                            gameStateUtil.AddNode("raise", "contra", "pass", cgManager.ActivePlayer);
                            QuickChat.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schafkopf.passcontra");
                            List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                            cgManager.ActivatePlayer(cgManager.GetNextPlayer(tableCards[0].GetOwner()), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                        }
                    }
                }
                else if (command == REQUEST_CHOOSE_CONTRA)
                {
                    // Contra is set on every client, and the master then asks the declarer about
                    // retour.
                    contra = true;
                    if (cgManager.IsMaster)
                    {
                        gameStateUtil.AddNode("raise", "contra", "choose-contra", cgManager.ActivePlayer);
                        QuickChat.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schafkopf.contra");
                        cgManager.ActivatePlayer(allPlayingPlayers[0], PLAYER_ACTION_CHOOSE_RETOUR, DEFAULT_ACTION_TIME, true);
                    }
                }
                else if (command == REQUEST_CHOOSE_RETOUR)
                {
                    // Retour ends the raise step. Throwing resumes after the first table card's
                    // owner, as it does after a third contra pass.
                    trumpScreen.RemoveScreens();
                    retour = true;
                    if (cgManager.IsMaster)
                    {
                        gameStateUtil.AddNode("raise", "retour", "choose-retour", cgManager.ActivePlayer);
                        QuickChat.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schafkopf.retour");
                        List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                        cgManager.ActivatePlayer(cgManager.GetNextPlayer(tableCards[0].GetOwner()), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                    }
                }
                else if (command == REQUEST_PASS_RETOUR)
                {
                    // Passing on retour also ends the raise step, and throwing resumes the same
                    // way.
                    trumpScreen.RemoveScreens();
                    if (cgManager.IsMaster)
                    {

                        gameStateUtil.AddNode("raise", "retour", "pass-retour", cgManager.ActivePlayer);
                        QuickChat.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schafkopf.passretour");
                        List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                        cgManager.ActivatePlayer(cgManager.GetNextPlayer(tableCards[0].GetOwner()), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);

                    }
                }
                else if (command == "HideLastTrick")
                {
                    // This plain string command, not one of the constants, starts the delayed
                    // last-trick hide.
                    HideLastTrickBecauseOfTableFull();
                }
            }
            catch (Exception exception)
            {
                DebugConsole.LogException(exception);
            }
        }

        /// <summary>
        /// Applies the result of bidding on every client. It picks the deck data, sets the game
        /// type and trump on the manager, updates the AI on the master, shows the game label and
        /// suit icon, re-sorts the local hand and registers teams. The chat line is sent from
        /// allPlayingPlayers[0], so at least one announcer must remain.
        /// </summary>
        private void FinishBidding()
        {
            trumpScreen.RemoveScreens();
            if (cgManager.IsMaster)
            {
                cgManager.DeactivateAllPlayers();
                QuickChat.Instance.Send(allPlayingPlayers[0], QuickChat.QuickChatType.AUTOMATED_MESSAGE, LanguageManager.Singleton.GetValue(chosenGametype.GetDescription()));
            }
            // WENZ and WENZTOUT load their own deck data, and every other type uses the default
            // path set in Awake. The path is set before ReloadDeckData is called below.
            if (chosenGametype == SCHAFKOPFGAMETYPE.WENZ || chosenGametype == SCHAFKOPFGAMETYPE.WENZTOUT)
            {
                deckDataPath = "GameConfig/DeckData/Schafkopf_data_wenz";
            }
            else
            {
                deckDataPath = "GameConfig/DeckData/Schafkopf_data_gentlemen";
            }
            ((SchafkopfGameManager)cgManager).gametype = chosenGametype;
            if (cgManager.IsMaster)
            {
                aiContainer.SetChosenGametype(chosenGametype);
            }
            // In ACEGAME the trump is fixed to HEARTS and chosenSuit is the called suit. In the
            // suit solos chosenSuit is the trump. Other types leave the manager's trump as it was.
            if (chosenGametype == SCHAFKOPFGAMETYPE.ACEGAME)
            {
                ((SchafkopfGameManager)cgManager).trump = SUIT.HEARTS;
                if (cgManager.IsMaster)
                {
                    aiContainer.SetTrumpSuit(SUIT.HEARTS);
                    aiContainer.SetCalledSuit(chosenSuit);
                }
            }
            else if (chosenGametype == SCHAFKOPFGAMETYPE.SUITSOLO || chosenGametype == SCHAFKOPFGAMETYPE.SUITSOLOTOUT)
            {
                ((SchafkopfGameManager)cgManager).trump = chosenSuit;
                if (cgManager.IsMaster)
                {
                    aiContainer.SetTrumpSuit(chosenSuit);
                }
            }
            InitLayoutForChosenSuit();
            ReloadDeckData();
            // The local hand is re-sorted after the game type and trump have been set.
            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort(SchafkopfGameManager.SCHAFKOPFSORT);
            // Teams are registered last, and OnTeamRegistered then starts trick play.
            RegisterTeams();
        }

        /// <summary>
        /// Shows the game name. If a suit was chosen, it also shows a half-size copy of the
        /// matching trump-screen button, with its collider off so it cannot be clicked, at
        /// chosenTrumpIconPlaceHolder's position.
        /// </summary>
        private void InitLayoutForChosenSuit()
        {
            gametypeText.text = LanguageManager.Singleton.GetValue(chosenGametype.GetDescription());
            ShowIcon(allPlayingPlayers[0], chosenSuit);
            if (chosenSuit != default(SUIT))
            {
                ShowIcon(allPlayingPlayers[0], chosenSuit);
                // NoneButton is used when the suit matches none of the four named suits.
                BaseGameButton sourceObj = trumpScreen.NoneButton;
                if (chosenSuit == SUIT.SPADES)
                {
                    sourceObj = trumpScreen.SpadesButton;
                }
                else if (chosenSuit == SUIT.CLUBS)
                {
                    sourceObj = trumpScreen.ClubsButton;
                }
                else if (chosenSuit == SUIT.HEARTS)
                {
                    sourceObj = trumpScreen.HeartsButton;
                }
                else if (chosenSuit == SUIT.DIAMONDS)
                {
                    sourceObj = trumpScreen.DiamondsButton;
                }
                // The copy is created once; later calls only move it, scale it and show it again.
                if (chosenSuitIcon == null)
                {
                    chosenSuitIcon = Instantiate(sourceObj);                    
                }
                chosenSuitIcon.Button.GetComponent<Collider>().enabled = false;
                chosenSuitIcon.transform.parent = chosenTrumpIconPlaceHolder.transform.parent;
                chosenSuitIcon.transform.position = chosenTrumpIconPlaceHolder.transform.position;
                chosenSuitIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                chosenSuitIcon.gameObject.SetActive(true);
                chosenSuitIcon.Text.gameObject.SetActive(false);
                FadeIn(chosenSuitIcon, 0.3f);
            }
        }

        /// <summary>
        /// Builds team 0, the declaring side, and team 1 from the room's players and registers both
        /// with the manager.
        /// </summary>
        private void RegisterTeams()
        {
            List<Team> teamList = new List<Team>();
            Team team = new Team(0, "wieder");
            Team otherTeam = new Team(1, "zieder");
            // In ACEGAME the declarer is joined by the first player in room order who holds rank 1
            // of the called suit, and the search stops there. Everyone not in team 0 goes into
            // team 1.
            if (chosenGametype == SCHAFKOPFGAMETYPE.ACEGAME)
            {
                team.AddMember(new TeamMember(allPlayingPlayers[0], GameManager.Singleton.CurrentRoom.Players.IndexOf(allPlayingPlayers[0])));
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    List<IRegionObject> handCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                    if (handCards.Exists((IRegionObject c) => ((ClassicCard)c.GetData()).Rank == 1 && ((ClassicCard)c.GetData()).Suit == chosenSuit))
                    {
                        team.AddMember(new TeamMember(player, GameManager.Singleton.CurrentRoom.Players.IndexOf(player)));
                        break;
                    }
                }
                foreach (CobraPlayer otherPlayer in GameManager.Singleton.CurrentRoom.Players)
                {
                    if (!team.MemberList.ToList().Exists((TeamMember m) => m.Player == otherPlayer))
                    {
                        otherTeam.AddMember(new TeamMember(otherPlayer, GameManager.Singleton.CurrentRoom.Players.IndexOf(otherPlayer)));
                    }
                }
            }
            else
            {

                // In every other game type the declarer plays alone against all other players.
                team.AddMember(new TeamMember(allPlayingPlayers[0], GameManager.Singleton.CurrentRoom.Players.IndexOf(allPlayingPlayers[0])));
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    if (player != allPlayingPlayers[0])
                    {
                        otherTeam.AddMember(new TeamMember(player, GameManager.Singleton.CurrentRoom.Players.IndexOf(player)));
                    }
                }
            }
            teamList.Add(team);
            teamList.Add(otherTeam);
            cgManager.RegisterTeams(teamList);
        }

        private void HandleSie()
        {
            StartCoroutine(FinishSieGame());
        }

        /// <summary>
        /// Waits DELAY_BEFORE_END_SIE_GAME seconds, then ends the round.
        /// </summary>
        private IEnumerator FinishSieGame()
        {
            yield return new WaitForSeconds(DELAY_BEFORE_END_SIE_GAME);
            SendRoundFinishedMessage();
        }

        /// <summary>
        /// Sets each player's points to the card value sum of that player's team. It then reads
        /// every player's last-round points from PointManager and closes the state log with them.
        /// If no teams were registered, no points are set.
        /// </summary>
        protected override void CalculateScores()
        {
            if (teamsRegistered)
            {
                Team myTeam = (!cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0])) ? cgManager.TeamList[1] : cgManager.TeamList[0];
                Team otherTeam = (!cgManager.PlayerIsPartOfTeam(cgManager.Me, cgManager.TeamList[0])) ? cgManager.TeamList[0] : cgManager.TeamList[1];
                foreach (TeamMember member in myTeam.MemberList)
                {
                    GameManager.Singleton.PointManager.SetPoints(member.Player, GetPointsOfTeamByPlayer(member.Player));
                }
                foreach (TeamMember member in otherTeam.MemberList)
                {
                    GameManager.Singleton.PointManager.SetPoints(member.Player, GetPointsOfTeamByPlayer(member.Player));
                }
            }
            else
            {
                DebugConsole.Log("Game ended before teams were made.");
            }
            Dictionary<CobraPlayer, string> pointsByPlayer = new Dictionary<CobraPlayer, string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                pointsByPlayer.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound(player) + string.Empty);
            }
            gameStateUtil.GameEnded(pointsByPlayer);
            Debug.Log(gameStateUtil.ToString());
        }



        /// <summary>
        /// The player's ranking serves as the first game entry value.
        /// </summary>
        public override int GetGameEntryDataValue1(CobraPlayer player)
        {
            return GetRanking(player);
        }

        public override int GetGameEntryDataValue2(CobraPlayer player)
        {
            return 0;
        }

        /// <summary>
        /// The local player gains the game only if their ranking for the round is positive.
        /// </summary>
        protected override void CalculatePlayerWinnings()
        {
            if (GetRanking(cgManager.Me) > 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        /// <summary>
        /// Carries scores into the next round through GameData. Totals add this round's ranking,
        /// per-round scores are replaced by it, the next dealer is stored and the raise multiplier
        /// is recorded.
        /// </summary>
        protected override void PrepareGameData()
        {
            Dictionary<int, int> totalScoresByPlayer;
            Dictionary<int, int> scoresByPlayer;
            // The check uses the current theme's key, the same check StartGame makes before it
            // reads the stored dealer.
            if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                totalScoresByPlayer = (Dictionary<int, int>)GameManager.Singleton.GameData["totalScoreByPlayer"];
                totalScoresByPlayer.Keys.ToList().ForEach(delegate (int id)
                {
                    totalScoresByPlayer[id] = totalScoresByPlayer[id] + GetRanking(cgManager.GetPlayerById(id));
                });
                scoresByPlayer = (Dictionary<int, int>)GameManager.Singleton.GameData["scoreByPlayer"];
                scoresByPlayer.Keys.ToList().ForEach(delegate (int id)
                {
                    scoresByPlayer[id] = GetRanking(cgManager.GetPlayerById(id));
                });
            }
            else
            {
                totalScoresByPlayer = new Dictionary<int, int>();
                scoresByPlayer = new Dictionary<int, int>();
                GameManager.Singleton.CurrentRoom.Players.ForEach(delegate (CobraPlayer player)
                {
                    totalScoresByPlayer.Add(player.Id(), GetRanking(player));
                    scoresByPlayer.Add(player.Id(), GetRanking(player));
                });
            }
            GameManager.Singleton.GameData["totalScoreByPlayer"] = totalScoresByPlayer;
            GameManager.Singleton.GameData["scoreByPlayer"] = scoresByPlayer;
            GameManager.Singleton.GameData["dealer"] = cgManager.GetNextPlayer(cgManager.Dealer);
            // The multiplier is 1 without contra, 2 with contra and 4 with contra and retour, the
            // same doublings GetRanking applies.
            GameManager.Singleton.GameData["multiplier"] = (contra ? (retour ? 4 : 2) : 1);
            base.PrepareGameData();
        }

        /// <summary>
        /// Called from the last-trick button. Clicks are ignored while a trick is on the table,
        /// while cards are moving, or before any trick has been finished.
        /// </summary>
        public void ToggleViewLastTrick()
        {
            if (canViewLastTrick && !isAnimatingLastTrick && lastDiscardPileRegionId != null)
            {
                if (!isShowingLastTrick)
                {
                    ShowLastTrick();
                }
                else
                {
                    HideLastTrick();
                }
            }
        }

        /// <summary>
        /// Posts a chat line, then deals the top 4 cards of the latest pile one at a time into the
        /// last-trick region and schedules the automatic hide.
        /// </summary>
        private void ShowLastTrick()
        {
            if (!isShowingLastTrick)
            {
                QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.manillen.quickchat.openlasttrick");

                lastTrickScreen.SetActive(value: true);
                isAnimatingLastTrick = true;
                isShowingLastTrick = true;
                lastTrickRegionId = lastDiscardPileRegionId;
                cgManager.Deal(lastTrickRegionId, 4, new int[1] { 1 }, new string[1] { REGION_NAME_LAST_TRICK }, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD);
                // Invoke and CancelInvoke find AutoHideLastTrick by its name string, so renaming
                // the method stops the automatic hide without any error.
                Invoke("AutoHideLastTrick", DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);
                AnalyticsUtil.TrackEvent("Game", GameManager.Singleton.CurrentGame.GameScene, "Show last trick");
            }
        }

        private void AutoHideLastTrick()
        {
            HideLastTrick();
        }

        /// <summary>
        /// Deals the 4 cards back into the pile they came from. The pending automatic hide is
        /// cancelled in every case, even when nothing was shown.
        /// </summary>
        private void HideLastTrick()
        {
            if (isShowingLastTrick)
            {
                lastTrickScreen.SetActive(value: false);
                isAnimatingLastTrick = true;
                isShowingLastTrick = false;
                cgManager.Deal(REGION_NAME_LAST_TRICK, 4, new int[1] { 1 }, new string[1] { lastTrickRegionId }, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD);
            }
            CancelInvoke("AutoHideLastTrick");
        }

        /// <summary>
        /// Delayed through Invoke by method name. DiscardCardsAndActivatePlayer waits this same
        /// delay, plus DELAY_BEFORE_DISCARDING, before moving a trick into a pile.
        /// </summary>
        private void HideLastTrickBecauseOfTableFull()
        {
            Invoke("HideLastTrickBecauseOfTableFull_part2", DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
        }

        private void HideLastTrickBecauseOfTableFull_part2()
        {
            HideLastTrick();
        }

        /// <summary>
        /// Disables every card in the active player's hand, then enables the legal cards
        /// SchafkopfUtil returns for the table, game type and suit. It is reached only through
        /// EnableUI(true), which OnPlayerMustThrowCard calls for the local player.
        /// </summary>
        private void AdjustPossibleCardsToPlay()
        {
            List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            List<IRegionObject> handCards = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();
            foreach (IRegionObject card in handCards)
            {
                DisableCard(card);
            }
            List<IRegionObject> possibleCardsToPlay = SchafkopfUtil.GetPossibleCardsToPlay(cgManager, chosenGametype, cgManager.ActivePlayer, tableCards, chosenSuit);
            foreach (IRegionObject card in possibleCardsToPlay)
            {
                EnableCard(card);
            }
        }

        /// <summary>
        /// Master-only step after a card lands. A full table is resolved; otherwise the next player
        /// is activated, either to throw or, while the contra step is open, to decide on contra.
        /// </summary>
        private void HandleCardOnTable()
        {
            List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            if (tableCards.Count == 4)
            {
                DetermineTrickWinnerAndDiscard(tableCards);
            }
            else
            {
                CobraPlayer nextPlayer = cgManager.GetNextPlayer();
                // The contra step stays open until there are three passes or a contra. The owner
                // of the first table card is asked, unless that owner is the declarer, in which
                // case the next player is asked.
                if (numberOfContraPasses != 3 && !contra)
                {
                    cgManager.ActivatePlayer((tableCards[0].GetOwner() != allPlayingPlayers[0]) ? tableCards[0].GetOwner() : nextPlayer, PLAYER_ACTION_CHOOSE_CONTRA, DELAY_BEFORE_AUTO_PICK, true);
                }
                else
                {
                    cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
                }
            }
        }

        /// <summary>
        /// The owner of the winning card collects the trick into their own discard pile. The
        /// coroutine runs under the local player, and both callers run only on the master.
        /// </summary>
        private void DetermineTrickWinnerAndDiscard(List<IRegionObject> cardList)
        {
            IRegionObject winningCard = SchafkopfUtil.CalculateWinningCard(cardList, chosenGametype, chosenSuit);
            CobraPlayer owner = winningCard.GetOwner();
            IRegion toRegion = cgManager.GetRegion(owner, REGION_NAME_DISCARD_PILE);
            StartPlayerCoroutine(cgManager.Me, DiscardCardsAndActivatePlayer(cardList, toRegion, owner));
        }

        private IEnumerator DiscardCardsAndActivatePlayer(List<IRegionObject> cardList, IRegion toRegion, CobraPlayer player)
        {
            // Waiting both delays lets the delayed last-trick hide run before the new trick moves
            // into a pile.
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING + DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
            cgManager.CancelTouchOnHoldingCards();
            cgManager.StopAllMovement();
            foreach (IRegionObject item in cardList)
            {
                item.Disable();
            }
            // Cards move one at a time starting from the end of the list. When the pile count
            // reaches a multiple of 4, HandleOnCardEnterRegion does the last-trick bookkeeping.
            for (int i = cardList.Count - 1; i >= 0; i--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cgManager.MoveCardToRegion(cardList[i], toRegion);
            }
            if (cgManager.IsMaster)
            {
                // An empty hand for the active player marks the last trick of the round; otherwise
                // the trick winner leads the next trick.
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

        /// <summary>
        /// Runs on every client once teams exist: it marks teams as registered and stores player
        /// info in the log. For SIE the master moves the declarer's hand, sorted, into the
        /// last-trick region, and HandleSie ends the round after a delay. For any other type the
        /// master activates the player after the dealer to lead.
        /// </summary>
        private void OnTeamRegistered(List<Team> teamList)
        {
            DebugConsole.Log("OnTeamRegistered");
            teamsRegistered = true;
            gameStateUtil.SetPlayerInfo(cgManager, true);
            if (chosenGametype == SCHAFKOPFGAMETYPE.SIE)
            {
                if (cgManager.IsMaster)
                {
                    QuickChat.Instance.Send(allPlayingPlayers[0], QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.button.sie");
                    cgManager.GetRegion(REGION_NAME_LAST_TRICK).SetSort(SchafkopfGameManager.SCHAFKOPFSORT);
                    cgManager.MoveCards(cgManager.GetRegion(allPlayingPlayers[0], REGION_NAME_HAND), cgManager.GetRegion(REGION_NAME_LAST_TRICK), HandleSie);
                }
                return;
            }
            if (cgManager.IsMaster)
            {
                cgManager.ActivatePlayer(cgManager.GetNextPlayer(cgManager.Dealer), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
            }
        }

        /// <summary>
        /// UI handler. Interactable is turned off before the request is sent, so a second click
        /// cannot send it again. The request is sent for the local player.
        /// </summary>
        public void AnnouncePlayGame()
        {
            if (!trumpScreen.Interactable)
            {
                return;
            }
            trumpScreen.Interactable = false;
            SendRequestPlay(cgManager.Me);
        }

        public void PassGame()
        {
            if (!trumpScreen.Interactable)
            {
                return;
            }
            trumpScreen.Interactable = false;
            // The pass is sent for the active player rather than for Me.
            SendRequestPass(cgManager.ActivePlayer);
        }

        /// <summary>
        /// Each game-type button handler has two uses. Before teams are registered it sends that
        /// game type as the active player's choice. After that it passes on contra, or on retour
        /// once contra is set.
        /// </summary>
        public void ChooseGameTypeAceGame()
        {
            if (!teamsRegistered)
            {
                ChooseGameType(SCHAFKOPFGAMETYPE.ACEGAME);
            }
            else if (!contra)
            {
                SendRequestPassContra();
            }
            else
            {
                SendRequestPassRetour();
            }
        }

        public void ChooseGameTypeWenz()
        {
            if (!teamsRegistered)
            {
                ChooseGameType(SCHAFKOPFGAMETYPE.WENZ);
            }
            else if (!contra)
            {
                SendRequestPassContra();
            }
            else
            {
                SendRequestPassRetour();
            }
        }

        public void ChooseGameTypeSuitSolo()
        {
            if (!teamsRegistered)
            {
                ChooseGameType(SCHAFKOPFGAMETYPE.SUITSOLO);
            }
            else if (!contra)
            {
                SendRequestPassContra();
            }
            else
            {
                SendRequestPassRetour();
            }
        }

        public void ChooseGameTypeWenzTout()
        {
            if (!teamsRegistered)
            {
                ChooseGameType(SCHAFKOPFGAMETYPE.WENZTOUT);
            }
            else if (!contra)
            {
                SendRequestPassContra();
            }
            else
            {
                SendRequestPassRetour();
            }
        }

        public void ChooseGameTypeSuitSoloTout()
        {
            if (!teamsRegistered)
            {
                ChooseGameType(SCHAFKOPFGAMETYPE.SUITSOLOTOUT);
            }
            else if (!contra)
            {
                SendRequestPassContra();
            }
            else
            {
                SendRequestPassRetour();
            }
        }

        public void ChooseGameTypeSie()
        {
            if (!teamsRegistered)
            {
                ChooseGameType(SCHAFKOPFGAMETYPE.SIE);
            }
            else if (!contra)
            {
                SendRequestPassContra();
            }
            else
            {
                SendRequestPassRetour();
            }
        }

        public void ChooseGameType(SCHAFKOPFGAMETYPE gameType)
        {
            SendRequestSetGametype(cgManager.ActivePlayer, gameType);
        }

        public void ChooseSuitDiamonds()
        {
            ChooseSuit(SUIT.DIAMONDS);
        }

        public void ChooseSuitSpades()
        {
            ChooseSuit(SUIT.SPADES);
        }

        public void ChooseSuitHearts()
        {
            ChooseSuit(SUIT.HEARTS);
        }

        public void ChooseSuitClubs()
        {
            ChooseSuit(SUIT.CLUBS);
        }

        public void ChooseSuit(SUIT suit)
        {
            SendRequestChooseSuit(cgManager.ActivePlayer, suit);
        }

        /// <summary>
        /// The same button raises one level: contra first, then retour once contra is set.
        /// </summary>
        public void ChooseContraOrRetour()
        {
            if (contra)
            {
                SendRequestChooseRetour();
            }
            else
            {
                SendRequestChooseContra();
            }
        }

        /// <summary>
        /// Sends the raw request to the room; the master answers in HandleRequestPlay.
        /// </summary>
        private void SendRequestPlay(CobraPlayer player)
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_PLAY);
            cobraObject.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(cobraObject, true);
        }

        /// <summary>
        /// The master logs the bid, posts a chat line and broadcasts HANDLE_REQUEST_PLAY to all
        /// clients.
        /// </summary>
        private void HandleRequestPlay(CobraPlayer player)
        {
            if (cgManager.IsMaster)
            {
                gameStateUtil.AddNode("bid", null, "request-declare-game", player);
                // With no announcers yet, or when the first announcer announces again, the chat
                // uses the game.schafkopf.iplay key. Anyone else posts the description of
                // lowestGameToPlay followed by a question mark.
                if (allPlayingPlayers.Count == 0)
                {
                    QuickChat.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schafkopf.iplay");
                }
                else if (player == allPlayingPlayers[0])
                {
                    QuickChat.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schafkopf.iplay");
                }
                else
                {
                    QuickChat.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, lowestGameToPlay.GetDescription() + "?");
                }

                CobraObject cobraObject = new CobraObject();
                cobraObject.Put(COMMAND, HANDLE_REQUEST_PLAY);
                cobraObject.Put("player", player.ToCobraObject());
                cgManager.SendRoomMessage(cobraObject, true);
            }
        }

        private void SendRequestPass(CobraPlayer player)
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_PASS);
            cobraObject.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(cobraObject, true);
        }

        private void HandleRequestPass(CobraPlayer player)
        {
            if (cgManager.IsMaster)
            {
                gameStateUtil.AddNode("bid", null, "pass-declare-game", player);
                QuickChat.Instance.Send(player, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schafkopf.pass");
                CobraObject cobraObject = new CobraObject();
                cobraObject.Put(COMMAND, HANDLE_REQUEST_PASS);
                cobraObject.Put("player", player.ToCobraObject());
                cgManager.SendRoomMessage(cobraObject, true);
            }
        }

        private void SendRequestSetGametype(CobraPlayer player, SCHAFKOPFGAMETYPE gametype)
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_SET_GAMETYPE);
            cobraObject.Put("player", player.ToCobraObject());
            cobraObject.Put("gametype", (int)gametype);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        /// <summary>
        /// Logs the bid with the game type's description, then broadcasts it with the enum sent as
        /// an int.
        /// </summary>
        private void HandleRequestSetGametype(CobraPlayer player, SCHAFKOPFGAMETYPE gametype)
        {
            if (cgManager.IsMaster)
            {
                gameStateUtil.AddNode("bid", null, "set-gametype", player, "gametype", SchafkopfGameTypeHelper.GetDescription(gametype));
                CobraObject cobraObject = new CobraObject();
                cobraObject.Put(COMMAND, HANDLE_REQUEST_SET_GAMETYPE);
                cobraObject.Put("player", player.ToCobraObject());
                cobraObject.Put("gametype", (int)gametype);
                cgManager.SendRoomMessage(cobraObject, true);
            }
        }

        private void SendRequestChooseSuit(CobraPlayer player, SUIT suit)
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_CHOOSE_SUIT);
            cobraObject.Put("player", player.ToCobraObject());
            cobraObject.Put("suit", (int)suit);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        /// <summary>
        /// The suit goes through the same relay; the log records it by name through SuitHelper.
        /// </summary>
        private void HandleRequestChooseSuit(CobraPlayer player, SUIT suit)
        {
            if (cgManager.IsMaster)
            {
                gameStateUtil.AddNode("bid", null, "choose-suit", player, "suit", SuitHelper.NameFromSuit(suit));
                CobraObject cobraObject = new CobraObject();
                cobraObject.Put(COMMAND, HANDLE_REQUEST_CHOOSE_SUIT);
                cobraObject.Put("player", player.ToCobraObject());
                cobraObject.Put("suit", (int)suit);
                cgManager.SendRoomMessage(cobraObject, true);
            }
        }

        /// <summary>
        /// Carries no player; receivers only set calledAceFallen.
        /// </summary>
        private void SendRequestCalledAceFallen()
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_CALLED_ACE_FALLEN);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        private void SendRequestRedeal()
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_REDEAL);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        /// <summary>
        /// Contra and retour messages go straight to all clients with no payload; their handlers
        /// act on cgManager.ActivePlayer.
        /// </summary>
        private void SendRequestPassContra()
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_PASS_CONTRA);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        private void SendRequestChooseContra()
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_CHOOSE_CONTRA);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        private void SendRequestChooseRetour()
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_CHOOSE_RETOUR);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        private void SendRequestPassRetour()
        {
            CobraObject cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, REQUEST_PASS_RETOUR);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        /// <summary>
        /// Runs on every client. It clears the passes and screens, hides the current dealer's icon,
        /// moves the dealer on one player and collects all hand cards for the Redeal coroutine.
        /// dealIsFinished is cleared before the cards move.
        /// </summary>
        private void RedealCards()
        {
            numberOfPasses = 0;
            trumpScreen.RemoveScreens();
            HideIcon(cgManager.Dealer);
            cgManager.Dealer = cgManager.GetNextPlayer(cgManager.Dealer);
            List<IRegionObject> cards = new List<IRegionObject>();
            foreach (CobraPlayer player in cgManager.Room.Players)
            {
                string id = cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id;
                cards.AddRange(cgManager.GetRegion(id).GetRegionObjectList());
            }
            dealIsFinished = false;
            IRegion deck = cgManager.GetRegion(REGION_ID_DECK);
            StartCoroutine(Redeal(cards, deck, 1.5f, 1f));
        }

        /// <summary>
        /// After d1 seconds every collected card is put back into the deck, last card first; after
        /// d2 more seconds the master shuffles the deck.
        /// </summary>
        private IEnumerator Redeal(List<IRegionObject> cards, IRegion deck, float d1, float d2)
        {
            yield return new WaitForSeconds(d1);
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                cards[i].SetCurrentRegion(deck);
            }
            yield return new WaitForSeconds(d2);
            if (cgManager.IsMaster)
            {
                cgManager.ShuffleCards(REGION_ID_DECK, ShuffleType.FULL);
            }
        }

        /// <summary>
        /// Automatic moves send the same requests a human's clicks would, so they go through the
        /// master relay like UI input.
        /// </summary>
        private IEnumerator AutoAnnounceGameForPlayer(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            DebugConsole.Log("AutoAnnounceGameForPlayer");
            if (aiContainer.AnnounceGame(player))
            {
                SendRequestPlay(player);
            }
            else
            {
                SendRequestPass(player);
            }
        }

        private IEnumerator AutoChooseGametypeForPlayer(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            DebugConsole.Log("AutoChooseGametypeForPlayer");
            SendRequestSetGametype(player, aiContainer.ChooseGametype(player));
        }

        private IEnumerator AutoCallAceForPlayer(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            DebugConsole.Log("AutoCallAceForPlayer");
            SendRequestChooseSuit(player, aiContainer.CallAce(player));
        }

        private IEnumerator AutoChooseSuitForPlayer(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            DebugConsole.Log("AutoChooseSuitForPlayer");
            SendRequestChooseSuit(player, aiContainer.ChooseSuit(player));
        }

        /// <summary>
        /// Plays the card the AI picks onto the table; HandleOnCardEnterRegion handles the rest.
        /// </summary>
        private IEnumerator AutoThrowCardForPlayer(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            DebugConsole.Log("AutoThrowCardForPlayer");
            IRegion table = CGManager.GetRegion(REGION_ID_TABLE);
            IRegionObject card = aiContainer.GetCardToPlay(player, cgManager.GetRegion(player, REGION_NAME_HAND));
            DebugConsole.Log(player + "\nthrows\n" + card);
            PlayCardToRegion(card, table);
            HandleOnCardHandlingSound(CardHandlingSoundType.SHOVE_CARD, 1);
        }

        private IEnumerator AutoChooseContraForPlayer(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            DebugConsole.Log("AutoChooseContraForPlayer");
            if (aiContainer.ChooseContra(player))
            {
                SendRequestChooseContra();
            }
            else
            {
                SendRequestPassContra();
            }
        }

        private IEnumerator AutoChooseRetourForPlayer(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            DebugConsole.Log("AutoChooseContraForPlayer");
            if (aiContainer.ChooseRetour(player))
            {
                SendRequestChooseRetour();
            }
            else
            {
                SendRequestPassRetour();
            }
        }

        /// <summary>
        /// For the local player, held touches and moving cards are stopped before the legal cards
        /// are enabled; on other clients the local input is locked.
        /// </summary>
        private void OnPlayerMustThrowCard(CobraPlayer player)
        {
            if (player.IsMe())
            {
                cgManager.CancelTouchOnHoldingCards();
                cgManager.StopAllMovement();
                EnableUI(enable: true);
            }
            else
            {
                EnableUI(enable: false);
            }
        }

        /// <summary>
        /// UNDEFINED is the default when no minimum is given; the one call in this class passes
        /// lowestGameToPlay.
        /// </summary>
        private void ShowAnnounceGameScreen(SCHAFKOPFGAMETYPE minimalGameToPlay = SCHAFKOPFGAMETYPE.UNDEFINED)
        {
            QuickChat.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
            trumpScreen.ShowAnnounceGame(minimalGameToPlay);
        }

        private void ShowGameBeingAnnouncedScreen()
        {
            trumpScreen.ShowGameBeingAnnounced();
        }

        /// <summary>
        /// Offers only the game types SchafkopfUtil allows for this hand and this minimum.
        /// </summary>
        private void ShowChooseGameScreen(List<IRegionObject> cardsInHand, SCHAFKOPFGAMETYPE minimalGameToPlay)
        {
            List<SCHAFKOPFGAMETYPE> possibleGamesToPlayWithHand = SchafkopfUtil.GetPossibleGamesToPlayWithHand(cardsInHand, minimalGameToPlay);
            trumpScreen.ShowChooseGameTypeToPlay(possibleGamesToPlayWithHand);
        }

        private void ShowCallingAceScreen(List<IRegionObject> cardsInHand)
        {
            trumpScreen.ShowCallingAceScreen(cardsInHand);
        }

        private void ShowChooseSoloSuit(List<IRegionObject> cardsInHand)
        {
            trumpScreen.ShowChooseSoloSuit(cardsInHand);
        }

        private void ShowChooseContraScreen()
        {
            trumpScreen.ShowChooseContraScreen(chosenGametype);
        }

        private void ShowContraBeingChosenScreen()
        {
            trumpScreen.ShowContraBeingChosen();
        }

        private void ShowChooseRetourScreen()
        {
            trumpScreen.ShowChooseRetourScreen(chosenGametype);
        }

        private void ShowRetourBeingChosenScreen()
        {
            trumpScreen.ShowRetourBeingChosen();
        }

        /// <summary>
        /// Random AI delay that depends on hand size. t = (count - 1) / 7 goes from 0 with one card
        /// to 1 with eight cards, and Mathf.Lerp clamps t, so an empty hand counts as one card.
        /// Example: 4 cards give t = 3/7, between the NO_CARDS and ALL_CARDS limits. The result
        /// never exceeds playerTime.
        /// </summary>
        private float GetRandomTimeForPlayer(CobraPlayer player, float playerTime)
        {
            int count = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
            float minDelay = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (float)(count - 1) / 7f);
            float maxDelay = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (float)(count - 1) / 7f);
            return Mathf.Min(UnityEngine.Random.Range(minDelay, maxDelay), playerTime);
        }

        /// <summary>
        /// Sums the card values in the discard piles of every member of the player's team; returns
        /// 0 before teams exist.
        /// </summary>
        private int GetPointsOfTeamByPlayer(CobraPlayer player)
        {
            int points = 0;
            if (teamsRegistered)
            {
                Team team = (!cgManager.PlayerIsPartOfTeam(player, cgManager.TeamList[0])) ? cgManager.TeamList[1] : cgManager.TeamList[0];
                foreach (TeamMember member in team.MemberList)
                {
                    CobraPlayer memberPlayer = member.Player;
                    List<IRegionObject> discardedCards = cgManager.GetRegion(memberPlayer, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
                    foreach (IRegionObject item in discardedCards)
                    {
                        points += ((ClassicCard)item.GetData()).Value;
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Card value sum of this player's own pile, shown on the avatar label.
        /// </summary>
        private int GetPointsOfPlayer(CobraPlayer player)
        {
            List<IRegionObject> discardedCards = cgManager.GetRegion(player, REGION_NAME_DISCARD_PILE).GetRegionObjectList();
            return discardedCards.Sum((IRegionObject obj) => ((ClassicCard)obj.GetData()).Value);
        }

        /// <summary>
        /// Round score for one player, from the team's card points and the game type. It is doubled
        /// for contra and again for retour, and is 0 before teams exist.
        /// </summary>
        private int GetRanking(CobraPlayer player)
        {
            int result = 0;
            if (teamsRegistered)
            {
                int pointsOfTeamByPlayer = GetPointsOfTeamByPlayer(player);
                // SIE: the declarer gets +24 and every other player gets -8, which adds up to 0
                // with three opponents.
                if (chosenGametype == SCHAFKOPFGAMETYPE.SIE)
                {
                    if (player == allPlayingPlayers[0])
                    {
                        result = 24;
                    }
                    else
                    {
                        result = -8;
                    }
                }
                else if (chosenGametype == SCHAFKOPFGAMETYPE.ACEGAME)
                {
                    // ACEGAME: a team with 120 points scores 3 and a team with 0 scores -3, on
                    // either side. The declaring team needs 61 for 1 and 91 for 2, and gets -2 at
                    // 30 or less; the other team's limits are one lower (60, 90, 29). Example:
                    // declarers with 75 get 1 each and opponents with 45 get -1 each.
                    if (pointsOfTeamByPlayer == 120)
                    {
                        result = 3;
                    }
                    else if (pointsOfTeamByPlayer == 0)
                    {
                        result = -3;
                    }
                    else if (cgManager.PlayerIsPartOfTeam(player, cgManager.GetTeamByPlayer(allPlayingPlayers[0])))
                    {
                        if (pointsOfTeamByPlayer >= 91)
                        {
                            result = 2;
                        }
                        else if (pointsOfTeamByPlayer >= 61)
                        {
                            result = 1;
                        }
                        else if (pointsOfTeamByPlayer <= 30)
                        {
                            result = -2;
                        }
                        else if (pointsOfTeamByPlayer < 61)
                        {
                            result = -1;
                        }
                    }
                    else if (pointsOfTeamByPlayer >= 90)
                    {
                        result = 2;
                    }
                    else if (pointsOfTeamByPlayer >= 60)
                    {
                        result = 1;
                    }
                    else if (pointsOfTeamByPlayer <= 29)
                    {
                        result = -2;
                    }
                    else if (pointsOfTeamByPlayer < 60)
                    {
                        result = -1;
                    }
                }
                else if (chosenGametype == SCHAFKOPFGAMETYPE.WENZ || chosenGametype == SCHAFKOPFGAMETYPE.SUITSOLO)
                {
                    // WENZ and SUITSOLO: the declarer scores three times an opponent's amount.
                    // Example: a declarer with 95 gets +9 and each opponent, whose team holds 25,
                    // gets -3; with contra and retour these become +36 and -12.
                    if (player == allPlayingPlayers[0])
                    {
                        if (pointsOfTeamByPlayer == 120)
                        {
                            result = 12;
                        }
                        else if (pointsOfTeamByPlayer == 0)
                        {
                            result = -12;
                        }
                        else if (pointsOfTeamByPlayer >= 91)
                        {
                            result = 9;
                        }
                        else if (pointsOfTeamByPlayer >= 61)
                        {
                            result = 6;
                        }
                        else if (pointsOfTeamByPlayer <= 30)
                        {
                            result = -9;
                        }
                        else if (pointsOfTeamByPlayer < 61)
                        {
                            result = -6;
                        }
                    }
                    else if (pointsOfTeamByPlayer == 120)
                    {
                        result = 4;
                    }
                    else if (pointsOfTeamByPlayer == 0)
                    {
                        result = -4;
                    }
                    else if (pointsOfTeamByPlayer >= 90)
                    {
                        result = 3;
                    }
                    else if (pointsOfTeamByPlayer >= 60)
                    {
                        result = 2;
                    }
                    else if (pointsOfTeamByPlayer <= 29)
                    {
                        result = -3;
                    }
                    else if (pointsOfTeamByPlayer < 60)
                    {
                        result = -2;
                    }
                }
                else if (chosenGametype == SCHAFKOPFGAMETYPE.SUITSOLOTOUT || chosenGametype == SCHAFKOPFGAMETYPE.WENZTOUT)
                {
                    // Tout types: the declarer gets +18 only with all 120 points, otherwise -18.
                    // Opponents get +6 if their team took any points, otherwise -6.
                    if (player == allPlayingPlayers[0])
                    {
                        if (pointsOfTeamByPlayer == 120)
                        {
                            result = 18;
                        }
                        else
                        {
                            result = -18;
                        }
                    }
                    else if (pointsOfTeamByPlayer > 0)
                    {
                        result = 6;
                    }
                    else
                    {
                        result = -6;
                    }
                }
                // Each raise doubles the score: a result of 1 becomes 2 with contra, and 4 with
                // contra and retour.
                if (contra)
                {
                    result *= 2;
                }
                if (retour)
                {
                    result *= 2;
                }
            }
            return result;
        }

        /// <summary>
        /// Enabling applies the legal-card filter. Disabling turns every card in the local hand
        /// back on, so none stays disabled by the filter. The table accepts dropped cards only
        /// while enabled.
        /// </summary>
        private void EnableUI(bool enable)
        {
            if (enable)
            {
                AdjustPossibleCardsToPlay();
            }
            else
            {
                IRegion region = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND);
                if (region != null)
                {
                    List<IRegionObject> handCards = region.GetRegionObjectList();
                    foreach (IRegionObject item in handCards)
                    {
                        EnableCard(item);
                    }
                }
            }
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = enable;
        }

        /// <summary>
        /// Matches table cards to the player by Id.
        /// </summary>
        private bool HasThrownCard(CobraPlayer player)
        {
            List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            foreach (IRegionObject item in tableCards)
            {
                CobraPlayer owner = item.GetOwner();
                if (owner.Id() == player.Id())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the total is compared with 4 × numberOfCards; with 8 it is true whenever all hands
        /// together hold 32 cards.
        /// </summary>
        private bool AllPlayersHaveNumberOfCardsInHand(int numberOfCards)
        {
            int totalCards = 0;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                totalCards += cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
            }
            return totalCards == 4 * numberOfCards;
        }

        /// <summary>
        /// Quick play is the only case in which ActivateAIHandling gives human players automatic
        /// moves.
        /// </summary>
        public bool QuickPlay()
        {
            return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
        }
    }
}
