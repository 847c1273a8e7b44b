/*
 * Runs one round of Kleurenwiezen on top of the shared classic card game base: it deals thirteen
 * cards to each of four players, runs the bidding, an optional one-card discard phase, trick play
 * and scoring. Only the master client validates bids, activates players and moves finished tricks.
 * Every client applies the room messages (RequestMakeBid, MakeBid, AdjustTroelBid, ReDeal,
 * CancelTouchOnHoldingCards) to the shared BidWrapper, the state log and the AI container.
 * Base-class events such as a card entering a region or a deal finishing drive trick counting, the
 * last-trick display and the next player activation. When the round ends, CalculateScores settles
 * the points and closes the state log.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Control;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;
using UnityEngine;
using JalvaNor.Cobra.Game.AI;
using System;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen
{
    /// <summary>
    /// Round controller for four seats; the trick size of 4 is hard-coded throughout, in counts
    /// such as cards / 4 and table counts of 4.
    /// </summary>
    public class KleurenwiezenGame : ClassicGame
    {
        #region Vars

        /// <summary>
        /// Seconds given to a bidder when they are activated, and the fallback auto-bid delay when
        /// no player is active; it is static, so changing it affects every instance.
        /// </summary>
        public static float DELAY_BEFORE_AUTO_DETERMINE_BID = 20f;

        /// <summary>
        /// Records the round (start, bids, thrown cards, tricks, result) as nodes; created in Awake
        /// and used on every client.
        /// </summary>
        protected GameStateUtil _gameStateUtil;
        /// <summary>
        /// Holds one AI per player; it is kept informed of bids, thrown cards and trick counts so
        /// it can pick bids and cards for AI seats or quick play.
        /// </summary>
        protected KleurenwiezenAIContainer _aiContainer;

        /// <summary>
        /// Shown once a contract is fixed, in InitTrumpForGameLayout.
        /// </summary>
        public GameObject ContractBoard;
        /// <summary>
        /// Only its parent and position are used, as the spot where the instantiated trump icon is
        /// placed.
        /// </summary>
        public GameObject ChosenTrumpIconPlaceHolder;
        public LocalizedTextMeshPro BidtypeText;
        /// <summary>
        /// The icon currently shown on the contract board; it is faded out before a new one
        /// replaces it.
        /// </summary>
        private BaseGameButton chosenTrumpIcon;

        public KleurenwiezenBidScreen BidScreen;

        public GameObject LastTrickButton;

        /// <summary>
        /// Shared discard pile that receives the four face-down cards of the small misere discard
        /// phase; it counts toward the played-trick total but belongs to no player.
        /// </summary>
        public const string REGION_NAME_DISCARD_PILE_GENERAL = "discard-pile-general";
        /// <summary>
        /// Action names passed to ActivatePlayer and back through HandleOnPlayerActivatedWithAction
        /// and ActivateAIHandling; both sides compare these exact strings.
        /// </summary>
        public const string PLAYER_ACTION_DETERMINE_BID = "determine-bid";
        public const string PLAYER_ACTION_BID_TROEL = "bid-troel";
        public const string PLAYER_ACTION_CHOOSE_BID = "choose-bid";
        public const string PLAYER_ACTION_DISCARD_CARD = "discard-card";

        /// <summary>
        /// A full hand is 13 cards, so 13 tricks per round; also passed to GetPlayerTime and used
        /// to detect a team taking every trick.
        /// </summary>
        public const int MAX_TRICKS = 13;

        /// <summary>
        /// Scene objects that get a reference to this game in Awake, before any of them is used.
        /// </summary>
        public List<BaseRefObject> _refObjects;

        #endregion

        public KleurenwiezenGame()
            : base()
        {
        }

        /// <summary>
        /// Exposes the bidding state for the bid screen and helpers; it is created in Awake, so it
        /// is null before then.
        /// </summary>
        public BidWrapper Bids { get { return _bids; } }
        /// <summary>
        /// Number of normal card plays this round; discard-phase cards are not counted and a redeal
        /// resets it to 0.
        /// </summary>
        public int CardsPlayed { get { return _cardsPlayed; } }

        public override GameStateUtil GameStateUtil
        {
            get
            {
                return _gameStateUtil;
            }
        }

        public override JalvaNor.Cobra.Game.AI.IAIContainer AIContainer
        {
            get
            {
                return _aiContainer;
            }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                // A new generator is built on each access; the two false flags are passed as they
                // stand.
                return new ScoreScreenInfoGeneraterTeamsSimple(false, false);
            }
        }

        /// <summary>
        /// True while the small misere discard phase runs: it lets any card be dropped on the
        /// table, makes thrown cards face down, and sends AI choices through
        /// GetCardToDiscardForPlayer. It is set when the local player gets the discard action and
        /// cleared once four cards lie on the table.
        /// </summary>
        private bool _discardingCards = false;

        private BidWrapper _bids;
        /// <summary>
        /// Incremented only for regular plays in HandleOnCardEnterRegion; HandleCardOnTable
        /// compares it with 1 to detect the opening card of a Troel round, and the value 4 triggers
        /// revealing the open misere hands.
        /// </summary>
        private int _cardsPlayed;

        // to timely show or hide the last trick
        private string _lastDiscardPileRegionId = null;

        // for clients
        private bool _isShowingLastTrick = false;
        /// <summary>
        /// True while last-trick cards are moving; HandleOnDealFinished clears it when the deal
        /// came from a discard pile or the last-trick region, and ToggleViewLastTrick ignores
        /// clicks until then.
        /// </summary>
        private bool _isAnimatingLastTrick = false;
        /// <summary>
        /// Turned off when the table fills with four cards and on again once the trick lands on a
        /// discard pile, so the last trick cannot be opened while a trick is being collected.
        /// </summary>
        private bool _canViewLastTrick = true;

        // Trackers
        private bool _troelBid = false;

        protected override void Awake()
        {
            // The base Awake must run first, since the paths and start region set below are read
            // by the layout and deck loading that follow.
            base.Awake();

            gameDataPath = "GameConfig/Layout/Kleurenwiezen";
            deckDataPath = "GameConfig/DeckData/Kleurenwiezen_data";
            startRegion = REGION_ID_DECK;

            // The BidWrapper must exist before the bid screen and the ref objects get their
            // references, because they hold on to this same instance.
            _bids = new BidWrapper(this);

            BidScreen.Game = this;
            BidScreen.Bids = _bids;

            // Utils is static, so it points at whichever game woke last; its card rules and trick
            // counts read from this instance.
            Utils.Core = this;

            foreach (BaseRefObject refObj in _refObjects)
            {
                refObj.SetRef(this);
            }

            _gameStateUtil = new KleurenwiezenStateUtil("1.0");
            // The first player in the current room's list is passed as the starter of the recorded
            // game.
            _gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

            _aiContainer = new KleurenwiezenAIContainer(this);
        }

        protected override void ApplyPreLayout()
        {
            // Sort order for hands: by suit first, in the order hearts, clubs, diamonds, spades.
            base.ApplyPreLayout();

            // The card sorting
            CCGManager.SuitSortIndex = new List<SUIT>() {
                SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES
            };
            // Rank 1 comes first, then 13 down to 2, so rank 1 sorts as the highest card.
            CCGManager.RankSortIndex = new List<int>() {
                1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2
            };
        }

        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();

            // Every region except the discard piles loses its collider, so touches on hands, deck
            // and table do not hit them. The cast assumes each region is a RegionView.
            var regions = cgManager.GetRegions();
            foreach (var region in regions)
            {
                if (region.GetData().Name != REGION_NAME_DISCARD_PILE)
                {
                    RegionView regionView = region as RegionView;
                    regionView.GetComponent<Collider>().enabled = false;
                }
            }
        }

        protected override void SubscribeToEventHandlers()
        {
            base.SubscribeToEventHandlers();
            // Team registration starts trick play (or the discard phase), and Utils asks this game
            // to re-mark playable cards; both handlers must be removed in
            // UnsubscribeToEventHandlers with the same delegates.
            cgManager.OnTeamRegistered += OnTeamRegistered;
            Utils.AdjustPossibleCardsToPlay += AdjustPossibleCardsToPlay;
        }

        protected override void UnsubscribeToEventHandlers()
        {
            base.UnsubscribeToEventHandlers();
            cgManager.OnTeamRegistered -= OnTeamRegistered;
            Utils.AdjustPossibleCardsToPlay -= AdjustPossibleCardsToPlay;
        }

        /// <summary>
        /// Rotates seats so the local player always sits at layout index 0 and the others follow in
        /// room order. Example with four players and the local player at room index 2: player 2
        /// gets regions 0, player 3 gets 1, player 0 gets (0 - 2) + 4 = 2, and player 1 gets 3.
        /// </summary>
        protected override void AssignPlayersToRegions()
        {
            var players = cgManager.Room.Players;
            int myIndex = players.FindIndex((plyr) => { return plyr.IsMe(); });
            for (int i = 0; i < cgManager.Room.Players.Count; ++i)
            {
                int modifiedIndex = i - myIndex;
                if (modifiedIndex < 0)
                {
                    modifiedIndex += cgManager.Room.Players.Count;
                }

                var regionsOfPlayer =
                    cgManager.GetRegionsByPlayerId(modifiedIndex);
                foreach (var region in regionsOfPlayer)
                {
                    region.SetPlayer(cgManager.Room.Players[i]);
                }
            }
        }

        /// <summary>
        /// Uses the same rotation as AssignPlayersToRegions, so each avatar sits next to its
        /// player's regions.
        /// </summary>
        protected override void AssignPlayersToAvatars()
        {
            var players = cgManager.Room.Players;
            int myIndex = players.FindIndex((plyr) => { return plyr.IsMe(); });
            for (int i = 0; i < cgManager.Room.Players.Count; ++i)
            {
                int modifiedIndex = i - myIndex;
                if (modifiedIndex < 0)
                {
                    modifiedIndex += cgManager.Room.Players.Count;
                }

                avatars[modifiedIndex].SetPlayer(cgManager.Room.Players[i]);
                avatars[modifiedIndex].avatarView.ShowLabel = true;

                // Each avatar gets a BidVisual that stays disabled until the deal finishes, so no
                // bid is drawn during dealing.
                BidVisual visualBid = avatars[modifiedIndex].avatarView.gameObject.AddComponent<BidVisual>();
                visualBid.enabled = false;
                visualBid.AvatarView = avatars[modifiedIndex].avatarView;

                // Starts the trick label at 0, before any discard pile has cards.
                SetLabelTricks(cgManager.Room.Players[i], 0); // Because we hide this last thing...
                // Registers the visual under the real player rather than the rotated seat index,
                // so bid updates reach the right avatar.
                Bids.AddVisual(cgManager.Room.Players[i], visualBid);
            }
        }

        protected override void StartGame()
        {
            this.Log("StartGame");

            // only the host is filling the deck
            if (!Bids.RedealNeeded)
            {
                if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
                {
                    cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData["dealer"];
                }
                else
                {
                    cgManager.Dealer = CGManager.GetNextPlayer(cgManager.Dealer);
                }
            }

            // Only the deck is shuffled here; the deal begins later, in StartDealingCards.
            cgManager.ShuffleCards(REGION_ID_DECK);
        }

        protected override void StartDealingCards()
        {
            this.Log("StartDealingCards");

            // Clears all bids for the room's players and records the dealer before any card
            // arrives, so the bidding order starts from the dealer.
            Bids.Reset(cgManager.Room.Players);
            Bids.SetDealer(cgManager.Dealer);

            // The packet sizes 4, 5 and 4 add up to 13 cards per hand, the same as MAX_TRICKS; the
            // target hands come in dealing order starting from the dealer.
            cgManager.Deal(REGION_ID_DECK, 1, new int[] { 4, 5, 4 }, CGManager.GetDealRegionIds(CGManager.Dealer, REGION_NAME_HAND).ToArray(),
                DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        /// <summary>
        /// Runs when a bid message arrives before the animated deal has finished on this client: it
        /// snaps every card back to the deck and deals instantly with the same packets and order,
        /// so the hands match the animated deal. dealIsFinished makes this happen at most once per
        /// deal.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
            if (!dealIsFinished)
            {
                dealIsFinished = true;

                // clearing all region first
                ReturnAllCardsToDeck();

                cgManager.InstantDeal(REGION_ID_DECK, 1, new int[] { 4, 5, 4 }, CGManager.GetDealRegionIds(CGManager.Dealer, REGION_NAME_HAND).ToArray());

                // Only the local hand is sorted; other players' hands keep deal order.
                CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
            }
        }

        /// <summary>
        /// Deals from a discard pile or the last-trick region are the last-trick animation, not the
        /// round deal; they only clear the animation flag and return before any bidding logic runs.
        /// </summary>
        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            // take extra precautions if this is for last trick, just leave
            if (fromRegion.GetData().Name == REGION_NAME_DISCARD_PILE ||
                fromRegion.GetData().Id == REGION_NAME_LAST_TRICK)
            {
                this.Log("HandleOnDealFinished from last trick");
                _isAnimatingLastTrick = false;
                return;
            }

            this.Log("HandleOnDealFinished");

            base.HandleOnDealFinished(fromRegion);

            foreach (var avatar in avatars)
            {
                // All bid visuals are switched on only now, so they appear after every card is
                // dealt.
                avatar.Value.avatarView.gameObject.GetComponent<BidVisual>().enabled = true;
            }

            _gameStateUtil.SetPlayerInfo(cgManager, true);

            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");

            dealIsFinished = true;
            // Only the master decides whether the round opens with a Troel or with normal bidding;
            // other clients wait for the activation.
            if (cgManager.IsMaster)
            {
                CheckTroel();
            }
        }

        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            // Legal cards come from Utils, given the player and the cards already on the table.
            return Utils.GetPossibleCardsToPlay(player, region.GetRegionObjectList());
        }

        /// <summary>
        /// Accepts drops on the table only. A drop is refused if a card of the same owner is
        /// already on the table; otherwise, outside the discard phase, Utils.CanPlayCard checks the
        /// card against the table. Drops on any other region return false.
        /// </summary>
        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            if (region.GetData().Id == REGION_ID_TABLE)
            {
                // Cobra Framework: This is for checking that a player dropped a card on the table more than once, not that he played two cards 
                int cards = region.GetRegionObjectList().Count(value => value.GetOwner().Id() == card.GetOwner().Id());
                if (cards > 0)
                {
                    DebugConsole.LogWarning("HandleOnRequestCardMoveToRegion: player already has card on table");
                    return false;
                }

                // If we're discarding cards we don't have to check on valid cards to play
                // the server should handle the case where a player has to follow suit, but has no cards left. =>
                // Any card can be discarded
                if (_discardingCards)
                    return true;

                // Checks the card against what is already on the table, for example following
                // suit.
                bool validCardMove = Utils.CanPlayCard(player, region.GetRegionObjectList(), card);

                if (!validCardMove)
                {
                    DebugConsole.LogWarning("Invalid card move request to table, card: " + card.GetData().Id);
                }

                return validCardMove;
            }

            return false;
        }

        /// <summary>
        /// Handles three things for every card that enters a region: trick labels for discard
        /// piles, last-trick visibility, and table play (logging, AI updates, discard phase or
        /// trick flow).
        /// </summary>
        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
        {
            // Show last_trick button in disccard-pile
            if (region.GetData().Name == REGION_NAME_DISCARD_PILE)
            {
                LastTrickButton.SetActive(true);

                // Each trick won adds four cards to the winner's pile, so 8 cards means 2 tricks;
                // the count is pushed to both the label and the AI.
                int cardsOnTable = region.GetRegionObjectList().Count;
                int tricks = cardsOnTable / 4;
                // If the player used the 'Korting' trick, and received the cards discarded by the other  team,
                // The tricks label should be kept in sync with that. Therefore pass on the region associated with the player,
                // not with the kleurenwiezen_player_label container
                SetLabelTricks(region.GetPlayer(), tricks);

                _aiContainer.SetNumOfTricks(region.GetPlayer(), tricks);
            }

            // The base handling runs between the trick label update and the table logic, so the
            // label is already current when the base reacts.
            base.HandleOnCardEnterRegion(region, card);

            // handle last_trick visiblity
            string regionName = region.GetData().Name;
            string regionId = region.GetData().Id;
            if (regionName == REGION_NAME_DISCARD_PILE)
            {
                // only take region changes which are coming from table
                if (card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE)
                {
                    _lastDiscardPileRegionId = regionId;

                    // Also make sure the player can see the last_trick button
                    if (region.GetRegionObjectList().Count % 4 == 0 &&
                        cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count != 0)
                    {
                        _canViewLastTrick = true;
                    }
                }
            }

            if (regionId == REGION_ID_TABLE)
            {
                // Counts all cards already collected, including the discard-phase pile; the card
                // entering the table is not in these piles yet. Example: after two full tricks the
                // sum is 8, so the card is logged under trick "2", counting from 0.
                int cardsPlayed = cgManager.GetRegion("discard-pile-player-0").GetRegionObjectList().Count
                                  + cgManager.GetRegion("discard-pile-player-1").GetRegionObjectList().Count
                                  + cgManager.GetRegion("discard-pile-player-2").GetRegionObjectList().Count
                                  + cgManager.GetRegion("discard-pile-player-3").GetRegionObjectList().Count
                                  + cgManager.GetRegion(REGION_NAME_DISCARD_PILE_GENERAL).GetRegionObjectList().Count;
                int tricksPlayed = cardsPlayed / 4;

                Dictionary<string, object> cardObj = new Dictionary<string, object>();
                cardObj.Add("card", _gameStateUtil.CreateCardNode(card));

                _gameStateUtil.AddDataToNode(_gameStateUtil.AddNode("trick", tricksPlayed.ToString(), "throw-card", card.GetOwner()), cardObj);

                // The avatar of the card's owner is disabled once the card reaches the table.
                DisableAvatar(card.GetOwner());

                List<IRegionObject> cardList = region.GetRegionObjectList();

                // Every AI learns which card was played, by whom and onto which table, to track
                // what is left in play.
                _aiContainer.CardThrownByPlayer(card, card.GetOwner(), region);

                if (_discardingCards)
                {
                    // Discarded cards stay hidden from the other players.
                    card.FaceDown();
                    // Four cards mean every player has discarded: the phase ends, the table stops
                    // accepting drops and the bid screens close. Only the master then moves the
                    // cards away and activates the start player.
                    if (cardList.Count == 4)
                    {
                        _discardingCards = false;
                        cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;

                        BidScreen.RemoveScreens();

                        // The Master is in charge of starting the game now that was cleared and new cards dealt on the table
                        if (cgManager.IsMaster)
                        {
                            CobraPlayer firstPlayer = Bids.GetStartPlayer();
                            if (firstPlayer == null)
                            {
                                LogError("the start player is not supposed to be NULL", gameObject);
                            }
                            IRegion discardRegion = CGManager.GetRegion(REGION_NAME_DISCARD_PILE_GENERAL);
                            StartCoroutine(DiscardCardsAndActivatePlayer(cardList, discardRegion, firstPlayer));
                        }
                    }
                }
                else
                {
                    _cardsPlayed++;

                    // Disables card playing on the local client when the active player is the
                    // local player.
                    if (cgManager.ActivePlayer.IsMe())
                    {
                        Utils.EnableCardsPlaying(false);
                    }

                    DisableAllAvatars();

                    // A full table means the trick is being collected, so the last-trick view is
                    // closed and blocked until the cards reach the winner's pile.
                    if (cardList.Count == 4)
                    {
                        _canViewLastTrick = false;

                        HideLastTrick();
                    }

                    // Runs once, right after the fourth regular card of the round, that is when
                    // the first trick is complete: every open misere bidder's hand is sorted and
                    // turned face up for all clients.
                    if (_cardsPlayed == 4)
                    {
                        // Show the cards for the open misere
                        foreach (var player in cgManager.Room.Players)
                        {
                            if (Bids.GetBid(player).type == Bid.Type.OpenMisere)
                            {
                                var hand = cgManager.GetRegion(player, REGION_NAME_HAND);
                                hand.SetSort("suit_rank");
                                foreach (var card2 in hand.GetRegionObjectList())
                                {
                                    card2.FaceUp();
                                }
                            }
                        }
                    }

                    // Decides the next step: the winner when four cards lie on the table,
                    // otherwise the next player (master only).
                    HandleCardOnTable(cardList);
                }
            }
        }

        protected override void HandleOnPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            // The bid entry moves to the new player before the base handling, so the replacement
            // keeps the old player's bid.
            Bids.Switch(oldPlayer, newPlayer);

            base.HandleOnPlayerReplaced(services, room, newPlayer, oldPlayer);
        }

        /// <summary>
        /// Master only: works out which wait is pending and starts the matching automatic action.
        /// The branches are checked in order: opening turn with no bid yet, discard phase,
        /// unfinished bidding, full table, then the active player's turn.
        /// </summary>
        protected override void DetermineAIHandling()
        {
            if (!cgManager.IsMaster)
            {
                return;
            }

            this.Log("DetermineAIHandling");

            // Nothing is scheduled while cards are still being dealt.
            if (cgManager.IsDealing)
            {
                this.Log("DetermineAIHandling::_ccgManager.IsDealing");
                return;
            }

            // The dealer being active while nobody has bid means bidding has not started, so it
            // starts again with the Troel check.
            if (cgManager.ActivePlayer == cgManager.Dealer && !Bids.LastBidPlayerId.HasValue)
            {
                this.Log("DetermineAIHandling::_ccgManager.ActivePlayer == _ccgManager.Dealer");
                CheckTroel();
            }
            else if (_discardingCards)
            {
                this.Log("DetermineAIHandling::_discardingCards");
                // In the discard phase every player acts at once, so each gets its own countdown
                // with the time left on its avatar.
                foreach (var player in cgManager.Room.Players)
                {
                    float remainingTime = GetAvatar(player).GetRemainingTime();
                    ActivateAIHandling(player, PLAYER_ACTION_DISCARD_CARD,
                                       remainingTime);
                }
            }
            else if (!Bids.IsWinningBid)
            {
                this.Log("DetermineAIHandling::!Bids.IsWinningBid, active player: " + cgManager.ActivePlayer);
                if (cgManager.ActivePlayer != null)
                {
                    float remainingTime =
                        GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                    ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_DETERMINE_BID,
                                       remainingTime);
                }
                else
                {
                    // With no active player, the next bidder from the bid order gets an auto-bid
                    // countdown of DELAY_BEFORE_AUTO_DETERMINE_BID seconds.
                    ActivateAIHandling(Bids.GetNextPlayer(), PLAYER_ACTION_DETERMINE_BID,
                                       DELAY_BEFORE_AUTO_DETERMINE_BID);
                }
            }
            else if (cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 4)
            {
                this.Log("DetermineAIHandling::GetObjectListCountFromRegion(REGION_ID_TABLE) == 4");
                HandleCardOnTable(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
            }
            else if (cgManager.ActivePlayer != null)
            {
                this.Log("DetermineAIHandling::_ccgManager.ActivePlayer != null, hasThrownCard: " + Utils.HasThrownCard(cgManager.ActivePlayer));
                // Append the regular action time to the possible miseree action time
                if (Utils.HasThrownCard(cgManager.ActivePlayer))
                {
                    // This can happen if the player is in a bind, *must* play a card, but the cards in his hand
                    // are all higher than that of the other teamplayer on the table.
                    // The server never gets an 'AutoPlay' for this, so it should be handled client side.
                    cgManager.ActivatePlayer(CGManager.GetNextPlayer(), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
                else
                {
                    float remainingTime = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                    ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD,
                                       remainingTime);
                }
            }
        }

        /// <summary>
        /// Master only. The time is first passed through GetPlayerTime with MAX_TRICKS. A Troel
        /// activation places the Troel bid directly (no suit, 8 tricks); bid actions start an
        /// auto-bid countdown and throw or discard actions an auto-play countdown. The countdowns
        /// only run for AI players or in quick play.
        /// </summary>
        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            if (cgManager.IsMaster)
            {
                time = GetPlayerTime(player, time, MAX_TRICKS);

                if (action == PLAYER_ACTION_BID_TROEL)
                {
                    ChooseBid(player, new Bid(Bid.Type.Troel, SUIT.NONE, 8));
                }

                if (action == PLAYER_ACTION_DETERMINE_BID ||
                    action == PLAYER_ACTION_CHOOSE_BID)
                {
                    if (player.IsAI())
                    {
                        // AI bidders use a short random wait between 2 and 3.5 seconds instead of
                        // the full turn time.
                        time = UnityEngine.Random.Range(2f, 3.5f);
                    }

                    CountDownAutoChooseBid(player, time);
                }
                else if (action == PLAYER_ACTION_THROW_CARD ||
                         action == PLAYER_ACTION_DISCARD_CARD)
                {
                    CountDownAutoThrowCard(player, time);
                }
            }
        }

        /// <summary>
        /// Runs on every client when a player is activated: the local player gets the bid screen,
        /// card input or discard prompt; other clients see a waiting screen or have card input
        /// turned off.
        /// </summary>
        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);

            this.Log("HandleOnPlayerActivatedWithAction: isMe: " + player.IsMe() + ", action: " + action + ", time: " + time);

            if (player.IsMe())
            {
                if (action == PLAYER_ACTION_DETERMINE_BID)
                {
                    BidScreen.ShowChooseBid();
                }
                else if (action == PLAYER_ACTION_THROW_CARD)
                {
                    Utils.EnableCardsPlaying(true);
                }
                else if (action == PLAYER_ACTION_DISCARD_CARD)
                {
                    BidScreen.ShowDiscardOneCard();
                    // The discard phase starts on this client only when its own player is asked to
                    // discard; the table is opened for drops at the same time.
                    _discardingCards = true;
                    cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
                }
            }
            else
            {
                if (action == PLAYER_ACTION_DETERMINE_BID)
                {
                    BidScreen.ShowWaitingForBid();
                }
                else if (action == PLAYER_ACTION_THROW_CARD)
                {
                    Utils.EnableCardsPlaying(false);
                }
            }

            // Before each card throw under a misere or piccolo contract, the AI recomputes which
            // player is playing the misere.
            if (action == PLAYER_ACTION_THROW_CARD)
            {
                // Check miserie player
                if (Bids.HighestBid.type == Bid.Type.GrandMisere ||
                    Bids.HighestBid.type == Bid.Type.OpenMisere ||
                    Bids.HighestBid.type == Bid.Type.SmallMisere ||
                    Bids.HighestBid.type == Bid.Type.Piccolo)
                {
                    _aiContainer.DetermineMiseriePlayer();
                }
            }
        }

        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player,
                                                    CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, player, data);

            try
            {
                // Messages without a command key are ignored; any exception while handling one is
                // logged and swallowed, so a bad message does not stop the game.
                if (data.ContainsKey(COMMAND))
                {
                    string command = data.GetString(COMMAND);

                    if (command == "CancelTouchOnHoldingCards")
                    {
                        // Sent by the master before each new turn, so cards held down when a trick
                        // was collected are released.
                        cgManager.CancelTouchOnHoldingCards();
                    }
                    else if (command == "RequestMakeBid")
                    {
                        CompleteDealIfNeeded();

                        Bid b = new Bid(data.GetObject("bid"));

                        if (cgManager.IsMaster)
                        {
                            CobraPlayer player2 = GetPlayerRefFromCobraObject(data, "player");
                            b = new Bid(data.GetObject("bid"));

                            // Check whether or not the server want to allow the bid in the first place
                            if (Bids.IsBidPossible(player2, b))
                            {
                                CobraObject obj = new CobraObject();
                                obj.Put(COMMAND, "MakeBid");
                                obj.Put("player", data.GetObject("player"));
                                obj.Put("bid", data.GetObject("bid"));
                                obj.Put("currentBidRound", _bids.CurrentBidRound);
                                cgManager.SendRoomMessage(obj, true);
                            }
                        }
                    }
                    else if (command == "MakeBid")
                    {
                        // Bids can arrive while this client is still animating the deal, so the
                        // deal is finished instantly first.
                        CompleteDealIfNeeded();

                        CobraPlayer playerMakingTheBid = GetPlayerRefFromCobraObject(data, "player");
                        Bid b = new Bid(data.GetObject("bid"));
                        int currentBidRound = data.GetInt("currentBidRound");
                        // The master's bid round overwrites the local value, which keeps every
                        // client's BidWrapper on the same round.
                        _bids.CurrentBidRound = currentBidRound;

                        string type = b.TypeName();
                        string suit = SuitHelper.NameFromSuit(b.suit);
                        int tricks = b.tricks;

                        // Chooses a chat line: bids with a trump suit, or slam bids, name the
                        // suit, with the trick count when it is above 0; suitless bids name the
                        // trick count only when it is above 0; anything else shows just the bid
                        // type.
                        if (b.suit != SUIT.NONE || b.type == Bid.Type.SmallSlam || b.type == Bid.Type.GrandSlam)
                        {
                            if (tricks > 0)
                            {
                                MonoSingleton<QuickChat>.Instance.Send(playerMakingTheBid,
                                        QuickChat.QuickChatType.PERSONAL_MESSAGE,
                                        "game.kleurenwiezen.bidtrumptricks", new string[] { LanguageManager.Singleton.GetValue(type), LanguageManager.Singleton.GetValue(suit).ToLower(), tricks.ToString() });
                            }
                            else
                            {
                                MonoSingleton<QuickChat>.Instance.Send(playerMakingTheBid,
                                        QuickChat.QuickChatType.PERSONAL_MESSAGE,
                                        "game.kleurenwiezen.bidtrump", new string[] { LanguageManager.Singleton.GetValue(type), LanguageManager.Singleton.GetValue(suit).ToLower() });
                            }
                        }
                        else if (tricks > 0)
                        {
                            MonoSingleton<QuickChat>.Instance.Send(playerMakingTheBid,
                                        QuickChat.QuickChatType.PERSONAL_MESSAGE,
                                        "game.kleurenwiezen.bidtricks", new string[] { LanguageManager.Singleton.GetValue(type), tricks.ToString() });
                        }
                        else
                        {
                            MonoSingleton<QuickChat>.Instance.Send(playerMakingTheBid,
                                        QuickChat.QuickChatType.PERSONAL_MESSAGE,
                                        "game.kleurenwiezen.bid", LanguageManager.Singleton.GetValue(type));
                        }

                        Bids.PlaceBid(playerMakingTheBid, b);
                        if (b.type == Bid.Type.Troel)
                        {
                            _troelBid = true;
                        }

                        // The bidder's AI records the bid suit as its suit to play; every other
                        // player's AI records this player's suit choice.
                        _aiContainer.SetSuitToPlay(playerMakingTheBid, b.suit);
                        foreach (var player2 in room.Players)
                        {
                            if (player2.Id() != playerMakingTheBid.Id())
                            {
                                _aiContainer.AddBidChoice(player2, playerMakingTheBid, b.suit);
                            }
                        }

                        ((KleurenwiezenStateUtil)_gameStateUtil).Bid(playerMakingTheBid, b);
                        // The bidder's avatar is turned off before the next bidder is activated.
                        DisableAvatar(playerMakingTheBid);

                        CheckNextBiddingPlayer();
                    }
                    else if (command == "AdjustTroelBid")
                    {
                        CompleteDealIfNeeded();

                        // Adjust the bid taking into consideration the gekozen troef
                        CobraPlayer player2 = GetPlayerRefFromCobraObject(data, "player");
                        SUIT adjustedSuit = (SUIT)data.GetInt("suit");
                        int adjustedTricks = data.GetInt("tricks");

                        MonoSingleton<QuickChat>.Instance.Send(player2,
                                        QuickChat.QuickChatType.PERSONAL_MESSAGE,
                                        "game.kleurenwiezen.troelwithtrump", new string[] { "" + LanguageManager.Singleton.GetValue(SuitHelper.NameFromSuit(adjustedSuit)).ToLower() });

                        Bids.SetBid(player2, Bids.WinningBid);
                        Bids.WinningBid.suit = adjustedSuit;
                        Bids.WinningBid.tricks = adjustedTricks;

                        InitTrumpForGameLayout();
                        BidScreen.RemoveScreens();
                    }
                    else if (command == "ReDeal")
                    {
                        CompleteDealIfNeeded();

                        ((KleurenwiezenStateUtil)_gameStateUtil).Redeal();

                        BidScreen.RemoveScreens();
                        ReDealCards();
                    }

                }
            }
            catch (Exception e)
            {
                LogException(e, gameObject);
            }
        }

        /// <summary>
        /// Works in two stages: a multiplier (1, plus 1 for any Troel bid, plus 1 when team 0 takes
        /// all 13 tricks in AskAccept or Solo), then points by contract type. Solo-type contracts
        /// settle per bidder against each other player with AddPoints; team contracts use SetPoints
        /// for both teams. After that the result goes into the state log and the game ends.
        /// </summary>
        protected override void CalculateScores()
        {
            int extraPointMultiplier = 1;

            if (_troelBid)
            {
                extraPointMultiplier += 1;
            }

            switch (Bids.WinningBid.type)
            {
                case Bid.Type.AskAccept:
                case Bid.Type.Solo:
                    if (Utils.CountTeamTricks(cgManager.TeamList[0]) == MAX_TRICKS)
                        extraPointMultiplier += 1;
                    break;
            }


            int points = 0;

            switch (Bids.WinningBid.type)
            {
                case Bid.Type.SmallMisere:
                case Bid.Type.Piccolo:
                case Bid.Type.Solo:
                case Bid.Type.Abondance:
                case Bid.Type.GrandMisere:
                case Bid.Type.OpenMisere:
                case Bid.Type.SmallSlam:
                case Bid.Type.GrandSlam:
                    // Every player whose BidSuccesfull returns a value takes part; a negative
                    // value means the contract failed and flips the sign of the points.
                    foreach (var player in GameManager.Singleton.CurrentRoom.Players)
                    {
                        int? succes = Bids.BidSuccesfull(player);
                        if (succes != null)
                        {
                            points = 5;

                            switch (Bids.WinningBid.type)
                            {
                                case Bid.Type.SmallMisere:
                                    points = 3;
                                    break;
                                case Bid.Type.Piccolo:
                                    points = 4;
                                    break;
                                case Bid.Type.Solo:
                                    // Solo scores 2 plus the size of the result. Example: a result
                                    // of 3 gives 5 points, and -2 gives -(2 + 2) = -4.
                                    points = 2 + Mathf.Abs(succes.Value);
                                    break;
                                case Bid.Type.GrandMisere:
                                    points = 5;
                                    break;
                                case Bid.Type.OpenMisere:
                                    points = 10;
                                    break;
                                case Bid.Type.Abondance:
                                    points = 3;
                                    break;
                                case Bid.Type.SmallSlam:
                                    points = 15;
                                    break;
                                case Bid.Type.GrandSlam:
                                    points = 20;
                                    break;
                            }

                            if (succes < 0)
                            {
                                points *= -1;
                            }

                            // The bidder settles with each other player in turn. Example with four
                            // players and an Abondance worth 3: the bidder gains 3 three times
                            // (+9) and each other player loses 3.
                            foreach (var player2 in GameManager.Singleton.CurrentRoom.Players)
                            {
                                if (player != player2)
                                {
                                    GameManager.Singleton.PointManager.AddPoints(player, points);
                                    GameManager.Singleton.PointManager.AddPoints(player2, points * -1);
                                }
                            }
                        }
                    }

                    break;
                case Bid.Type.AskAccept:
                case Bid.Type.Troel:
                    {
                        // Points depend only on team 0's tricks against the bid. Example: 10
                        // tricks on a bid of 8 with multiplier 1 gives (2 + 2) × 1 = 4; 6 tricks
                        // gives (-2 - 2) × 1 = -4. With the Troel bonus the multiplier is 2, so 10
                        // tricks gives 8.
                        int tricks = Utils.CountTeamTricks(cgManager.TeamList[0]);
                        int bidTricks = Bids.WinningBid.tricks;
                        int minTrickValue = 2;
                        int trickMultiplier = 1;
                        points = ((tricks - bidTricks) * trickMultiplier + (tricks < bidTricks ? -1 : 1) * minTrickValue) * extraPointMultiplier;
                        foreach (var member in cgManager.TeamList[0].MemberList)
                        {
                            // SetPoints gives team 0 members the full amount and team 1 members
                            // its negative, so the two teams always get opposite results.
                            GameManager.Singleton.PointManager.SetPoints(member.Player, points);
                        }

                        foreach (var member in cgManager.TeamList[1].MemberList)
                        {
                            GameManager.Singleton.PointManager.SetPoints(member.Player, points * -1);
                        }
                        break;
                    }
            }

            // Finally calculate the points for the board
            {
                // The board entry lists every player with a contract result, and counts as won if
                // at least one of those results is 0 or more.
                var finishedPlayers = new List<CobraPlayer>();
                bool hasWon = false;
                foreach (var player in GameManager.Singleton.CurrentRoom.Players)
                {
                    if (Bids.BidSuccesfull(player) != null)
                    {
                        finishedPlayers.Add(player);
                        if (Bids.BidSuccesfull(player) >= 0)
                        {
                            hasWon = true;
                        }
                    }
                }

                ((KleurenwiezenStateUtil)_gameStateUtil).AddWinningBid(Bids.WinningBid, finishedPlayers, hasWon);

                // end the game
                Dictionary<CobraPlayer, string> pointsLastRound = new Dictionary<CobraPlayer, string>();
                // Each player's last-round points are passed as text to GameEnded for the final
                // record.
                foreach (var p in GameManager.Singleton.CurrentRoom.Players)
                {
                    Debug.Log(p + " points last rounde: " + GameManager.Singleton.PointManager.GetPointsLastRound(p).ToString());
                    pointsLastRound.Add(p, GameManager.Singleton.PointManager.GetPointsLastRound(p).ToString());
                }

                _gameStateUtil.GameEnded(pointsLastRound);
            }
        }

        protected override void PrepareGameData()
        {
            base.PrepareGameData();

            // Stores the player after the current dealer, wrapping to the start. Example with four
            // players and the dealer at index 3: 3 + 1 = 4 is past the last index, so index 0
            // deals next.
            int dealerIndex = cgManager.Room.Players.IndexOf(cgManager.Dealer) + 1;
            if (dealerIndex > cgManager.Room.Players.Count - 1)
            {
                dealerIndex = 0;
            }

            GameManager.Singleton.GameData["dealer"] = cgManager.Room.Players[dealerIndex];
        }

        /// <summary>
        /// Runs on every client and checks only the local player: a positive score in the last
        /// round counts as a won game.
        /// </summary>
        protected override void CalculatePlayerWinnings()
        {
            // check if the local active player has won
            if (GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) > 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        //----------COMMANDS-----------
        private void CheckTroel()
        {
            CobraPlayer troelPlayer = Bids.CheckTroel();
            if (troelPlayer != null)
            {
                cgManager.ActivatePlayer(troelPlayer, PLAYER_ACTION_BID_TROEL, DELAY_BEFORE_AUTO_DETERMINE_BID, true);
            }
            else
            {
                troelPlayer = Bids.GetNextPlayer();
                cgManager.ActivatePlayer(troelPlayer, PLAYER_ACTION_DETERMINE_BID, DELAY_BEFORE_AUTO_DETERMINE_BID, true);
            }
        }

        /// <summary>
        /// Runs once the playing teams are known. It refreshes the AI hands and the bid visuals,
        /// sets up AskAccept trump data for the AIs, and works out the misere player. Then small
        /// misere starts the discard phase, and every other contract shows the contract board and
        /// activates the start player (master only).
        /// </summary>
        private void OnTeamRegistered(List<Team> teamList)
        {
            if (Bids.WinningBid == null)
            {
                Debug.LogError("WinningBid is null? How is this possible?");
            }

            // The hand check runs before anything else in this handler.
            _aiContainer.CheckOwnHands();

            try
            {
                // A failure while drawing bid visuals is logged and skipped, so the rest of the
                // setup still runs.
                _bids.UpdateVisuals();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            // For AskAccept every AI gets the winning suit as trump. An AI whose suit to play
            // differs from any opponent's suit to play moves that suit to its avoid slot, and a
            // suit to play equal to trump is cleared to NONE.
            if (_bids.WinningBid.type == Bid.Type.AskAccept)
            {
                LogAI("pTroef voor alle spelers wordt: " + _bids.WinningBid.suit);
                foreach (var team in teamList)
                {
                    foreach (var member in team.MemberList)
                    {
                        KleurenwiezenAI ai = _aiContainer.GetAi(member.Player);
                        LogAI("pTroef wordt " + Bids.WinningBid.suit);
                        ai.pTroef = Bids.WinningBid.suit;

                        var oppenents = cgManager.GetOpponents(member.Player);
                        foreach (var opp in oppenents)
                        {
                            KleurenwiezenAI oppAi = _aiContainer.GetAi(opp);
                            if (oppAi.pToPlay != ai.pTroef)
                            {
                                ai.pNotPlay = ai.pToPlay;
                                LogAI("pNotPlay wordt " + ai.pNotPlay + " voor speler: " + member.Player.Name());
                            }
                        }

                        if (ai.pToPlay == ai.pTroef)
                        {
                            ai.pToPlay = SUIT.NONE;
                        }
                        LogAI("pToPlay wordt " + ai.pToPlay + " voor speler: " + member.Player.Name());
                    }
                }
            }

            if (Bids.HighestBid.type == Bid.Type.SmallMisere ||
                Bids.HighestBid.type == Bid.Type.GrandMisere ||
                Bids.HighestBid.type == Bid.Type.OpenMisere ||
                Bids.HighestBid.type == Bid.Type.Piccolo)
            {
                _aiContainer.DetermineMiseriePlayer();
            }

            // Small misere needs one discard from everyone, so the master clears all activations
            // and activates all four players for the discard action.
            if (Bids.HighestBid.type == Bid.Type.SmallMisere)
            {
                if (cgManager.IsMaster)
                {
                    cgManager.DeactivateAllPlayers();
                    foreach (CobraPlayer pl in cgManager.Room.Players)
                    {
                        cgManager.ActivatePlayer(pl, PLAYER_ACTION_DISCARD_CARD,
                                               DEFAULT_ACTION_TIME, false);
                    }

                }
            }
            else
            {
                BidScreen.RemoveScreens();
                InitTrumpForGameLayout();
                if (cgManager.IsMaster)
                {
                    CobraPlayer firstPlayer = Bids.GetStartPlayer();
                    if (firstPlayer == null)
                    {
                        LogError("the start player is not supposed to be NULL", gameObject);
                    }
                    cgManager.ActivatePlayer(firstPlayer, PLAYER_ACTION_THROW_CARD,
                                               DEFAULT_ACTION_TIME, true);
                }
            }
        }

        /// <summary>
        /// Called on every client after a bid. In kiosk mode the inactivity timer is reset first.
        /// The next bidder is taken from BidWrapper on every client, but only the master acts on
        /// it: it activates that bidder, or, when nobody is left, registers the teams for a winning
        /// bid or broadcasts a redeal.
        /// </summary>
        private void CheckNextBiddingPlayer()
        {
            if (BulldogAppManager.Singleton.KioskMode)
            {
                inactiveTime = 0f;
            }

            CobraPlayer firstPlayer = Bids.GetNextPlayer();

            if (!cgManager.IsMaster)
                return;

            if (firstPlayer != null)
            {
                this.Log("CheckNextBiddingPlayer: " + firstPlayer);
                cgManager.ActivatePlayer(firstPlayer, PLAYER_ACTION_DETERMINE_BID,
                                                DELAY_BEFORE_AUTO_DETERMINE_BID, true);
            }
            else
            {
                this.Log("ALLRIGHT! It's almost working? " + Bids.IsWinningBid + " - " + Bids.RedealNeeded);
                // When nobody is left to bid, either a bid has won or the round must be redealt;
                // if neither holds, nothing further happens here.
                if (Bids.IsWinningBid)
                {
                    Bids.RegisterPlayingTeams();
                }
                else if (Bids.RedealNeeded)
                {
                    DisableAllAvatars();

                    CobraObject obj = new CobraObject();
                    obj.Put(COMMAND, "ReDeal");
                    cgManager.SendRoomMessage(obj, true);
                }
            }
        }

        private void CountDownAutoChooseBid(CobraPlayer p, float time)
        {
            // Human players only get an automatic bid in quick play; otherwise the turn timer
            // handles them.
            if (p.IsAI() || Utils.QuickPlay())
            {
                StartPlayerCoroutine(p, AutoChooseBid(p, time));
            }
        }

        private IEnumerator AutoChooseBid(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            // The bid comes from the player's AI after the wait; it goes through the same
            // RequestMakeBid round trip as a human bid.
            ChooseBid(player, _aiContainer.GetBidForPlayer(player));
        }

        /// <summary>
        /// Convenience overload that wraps a bare bid type in a new Bid.
        /// </summary>
        public void ChooseBid(CobraPlayer player, Bid.Type t)
        {
            ChooseBid(player, new Bid(t));
        }

        public void ChooseBid(CobraPlayer player, Bid b)
        {
            this.Log("Core::ChooseBid: " + (Bids.LastBidPlayerId == player.Id() && Bids.LastBidPlayerId != null) +
                     " && " + (b == Bids.GetBid(player)));

            // A repeat of the player's own last bid is dropped, so no second RequestMakeBid goes
            // out for the same bid.
            if (Bids.LastBidPlayerId == player.Id() && Bids.LastBidPlayerId != null &&
                b == Bids.GetBid(player))
            {
                // Player is already in this bid, stop here
                return;
            }

            CobraObject obj = new CobraObject();
            obj.Put(COMMAND, "RequestMakeBid");
            obj.Put("player", player.ToCobraObject());
            obj.Put("bid", b.ToCobraObject());
            cgManager.SendRoomMessage(obj, true);
        }

        /// <summary>
        /// Called through Utils: first disables every card in the active player's hand, then
        /// enables only the legal ones, so a card that became illegal does not stay enabled.
        /// </summary>
        private void AdjustPossibleCardsToPlay()
        {
            List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            List<IRegionObject> activePlayerCards = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();
            List<IRegionObject> possibleCards = Utils.GetPossibleCardsToPlay(cgManager.ActivePlayer, cardsOnTable);

            foreach (var card in activePlayerCards)
            {
                DisableCard(card);
            }

            foreach (var card in possibleCards)
            {
                EnableCard(card);
            }
        }

        /// <summary>
        /// Runs on every client after a regular card reaches the table. A full trick is logged
        /// under its winner, worked out with the winning bid's suit as trump. On the master it also
        /// handles the Troel trump choice and moves on to collecting the trick or to the next
        /// player.
        /// </summary>
        private void HandleCardOnTable(List<IRegionObject> cardList)
        {
            IRegionObject winningCard = Utils.GetWinningCard(cardList, Bids.WinningBid.suit);


            // First, add the score card to the stategeutil
            if (cardList.Count == 4)
            {
                _gameStateUtil.AddTrickNode(winningCard.GetOwner());
            }

            if (CGManager.IsMaster)
            {
                // If we play troel, check if the first played card (in trick 1) was the highest card of that suit    
                if (CardsPlayed == 1 && cardList.Count == 1 && Bids.WinningBid.type == Bid.Type.Troel)
                {
                    ClassicCard c = (ClassicCard)cardList[0].GetData();

                    CobraObject obj = new CobraObject();
                    obj.Put(COMMAND, "AdjustTroelBid");
                    obj.Put("player", cardList[0].GetOwner().ToCobraObject());
                    obj.Put("suit", (int)c.Suit);
                    if (c.Rank == 1)
                    {
                        obj.Put("tricks", 8);
                    }
                    else
                    {
                        obj.Put("tricks", 9);
                    }

                    CGManager.SendRoomMessage(obj, true);
                }

                if (cardList.Count == 4)
                {
                    this.Log("HandleCardOnTable: DiscardCardsAndActivatePlayer");
                    CobraPlayer winnerPlayer = winningCard.GetOwner();
                    IRegion discardRegion = CGManager.GetRegion(winnerPlayer, REGION_NAME_DISCARD_PILE);
                    // The collected trick goes to the winner's discard pile, and the winner leads
                    // the next trick.
                    StartCoroutine(DiscardCardsAndActivatePlayer(cardList, discardRegion, winnerPlayer));
                }
                else
                {
                    this.Log("HandleCardOnTable: ActivatePlayer");
                    CGManager.ActivatePlayer(CGManager.GetNextPlayer(), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
            }
        }

        /// <summary>
        /// Master only. It waits so all four cards can be seen, disables them, then moves them one
        /// by one, last card first, to the target pile. The round ends when the active player's
        /// hand is empty or BidWrapper reports an early fail; otherwise touches are cancelled on
        /// every client and the given player leads.
        /// </summary>
        private IEnumerator DiscardCardsAndActivatePlayer(List<IRegionObject> cardList,
                                                          IRegion toRegion,
                                                          CobraPlayer player)
        {
            if (!cgManager.IsMaster)
                yield break;

            // The wait is the discard delay plus the delay for hiding the last trick, so a
            // last-trick view closed for the full table can animate back first.
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING +
                                            DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);

            foreach (IRegionObject obj in cardList)
            {
                // Disabled cards can no longer be touched while they fly to the pile.
                obj.Disable();
            }

            for (int i = cardList.Count - 1; i >= 0; i--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cgManager.MoveCardToRegion(cardList[i], toRegion);
            }

            // check whether the game is finished or not
            if (cgManager.ActivePlayer != null &&
                (cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0 ||
                 Bids.CheckEarlyFail()))
            {
                this.Log("DiscardCardsAndActivatePlayer: FINISHED GAME");
                SendRoundFinishedMessage();
            }
            else
            {
                this.Log("DiscardCardsAndActivatePlayer: ActivatePlayer");
                CobraObject obj2 = new CobraObject();
                obj2.Put(COMMAND, "CancelTouchOnHoldingCards");
                cgManager.SendRoomMessage(obj2, true);

                // For opening last trick on client side
                _canViewLastTrick = true;

                cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD,
                                           DEFAULT_ACTION_TIME, true);
            }

            // Range(1, 3) with integers never returns 3, so this picks one of two discard sounds,
            // ending in 01 or 02.
            MonoSingleton<AudioManager>.Instance.ChannelGameEngine.Play("Sounds/cardhandling/discard_4_cards_0" + UnityEngine.Random.Range(1, 3), null);
        }

        private void CountDownAutoThrowCard(CobraPlayer p, float time)
        {
            // Like bids, automatic card play runs only for AI players or in quick play.
            if (p.IsAI() || Utils.QuickPlay())
            {
                StartPlayerCoroutine(p, AutoThrowCard(p, time));
            }
        }

        /// <summary>
        /// Overload with no delay; it plays the AI's card at once.
        /// </summary>
        private void AutoThrowCard(CobraPlayer player)
        {
            InternAutoThrowCard(player);
        }

        private IEnumerator AutoThrowCard(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            InternAutoThrowCard(player);
        }

        /// <summary>
        /// The AI picks a discard in the discard phase and a card for the current table otherwise.
        /// The card goes through PlayCardToRegion onto the table, which brings it back through
        /// HandleOnCardEnterRegion.
        /// </summary>
        private void InternAutoThrowCard(CobraPlayer player)
        {
            IRegionObject cardToThrow = null;
            IRegion tableRegion = CGManager.GetRegion(REGION_ID_TABLE);

            if (_discardingCards)
            {
                cardToThrow = _aiContainer.GetCardToDiscardForPlayer(player);
            }
            else
            {
                cardToThrow = _aiContainer.GetCardToPlay(player, tableRegion);
            }

            PlayCardToRegion(cardToThrow, tableRegion);
        }

        /// <summary>
        /// Resets the local round state, then gathers every card from the hands, the players'
        /// discard piles and the general pile so RestartGame can return them to the deck.
        /// </summary>
        private void ReDealCards()
        {
            ShowDealerIcon();

            BidScreen.RemoveScreens();
            _cardsPlayed = 0;

            // Sorting is turned off so the next deal shows in dealing order until the deal is
            // finished.
            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("no_sort");

            IRegion deckRegion = cgManager.GetRegion(REGION_ID_DECK);

            List<IRegionObject> cards = new List<IRegionObject>();
            foreach (var player in cgManager.Room.Players)
            {
                var region = cgManager.GetRegion(player, REGION_NAME_HAND);
                cards.AddRange(region.GetRegionObjectList());

                region = cgManager.GetRegion(player, REGION_NAME_DISCARD_PILE);
                cards.AddRange(region.GetRegionObjectList());
            }
            cards.AddRange(cgManager.GetRegion(REGION_NAME_DISCARD_PILE_GENERAL).GetRegionObjectList());

            StartCoroutine(RestartGame(cards, deckRegion, 1f, 2.5f));
        }

        /// <summary>
        /// Waits d1, places the cards back in the deck from last to first, re-lays out every
        /// region, and waits d2. It then marks the deal unfinished so CompleteDealIfNeeded can act
        /// again; only the master calls StartGame.
        /// </summary>
        private IEnumerator RestartGame(List<IRegionObject> cards, IRegion deck, float d1, float d2)
        {
            yield return new WaitForSeconds(d1);

            for (int i = cards.Count - 1; i >= 0; i--)
            {
                cards[i].SetCurrentRegion(deck);
            }

            foreach (var region in cgManager.GetRegions())
            {
                region.SortAndLayout();
            }

            yield return new WaitForSeconds(d2);

            dealIsFinished = false;
            if (cgManager.IsMaster)
            {
                StartGame();
            }
        }

        /// <summary>
        /// Bound to the last-trick button. Clicks are ignored while viewing is blocked, while cards
        /// are animating, or before any trick has been collected.
        /// </summary>
        public void ToggleViewLastTrick()
        {
            if (_canViewLastTrick && !_isAnimatingLastTrick && _lastDiscardPileRegionId != null)
            {
                if (!_isShowingLastTrick)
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
        /// Tells the other players that the last trick was opened, covers the bid area with an
        /// empty screen, and deals the four cards from the last discard pile to the last-trick
        /// region. A hide is scheduled after DELAY_BEFORE_AUTO_HIDE_LAST_TRICK seconds.
        /// </summary>
        private void ShowLastTrick()
        {
            if (!_isShowingLastTrick)
            {
                MonoSingleton<QuickChat>.Instance.Send(cgManager.Me,
                                                    QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST,
                                                    "game.kleurenwiezen.quickchat.openlasttrick");

                BidScreen.ShowEmptyScreen();

                _isAnimatingLastTrick = true;
                _isShowingLastTrick = true;

                cgManager.Deal(_lastDiscardPileRegionId, 4, new int[] { 1 }, new String[] { REGION_NAME_LAST_TRICK },
                               DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);

                Invoke("HideLastTrick", DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);

                JalvaNor.Cobra.Core.Util.AnalyticsUtil.TrackEvent("Game", GameManager.Singleton.CurrentGame.GameScene, "Show last trick");
            }
        }

        /// <summary>
        /// Deals the four cards back to the pile they came from. The scheduled auto-hide is
        /// cancelled even when nothing was showing, so a stale Invoke never fires later.
        /// </summary>
        private void HideLastTrick()
        {
            if (_isShowingLastTrick)
            {
                BidScreen.RemoveScreens();
                _isAnimatingLastTrick = true;
                _isShowingLastTrick = false;

                cgManager.Deal(REGION_NAME_LAST_TRICK, 4, new int[] { 1 }, new String[] { _lastDiscardPileRegionId },
                DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
            }

            CancelInvoke("HideLastTrick");
        }

        /// <summary>
        /// Sets the contract text by bid type and picks the trump icon. Suits are shown for
        /// AskAccept, Solo, Abondance and both slams, and for Troel only once a suit is chosen; the
        /// misere types and Piccolo fall back to the specials icon.
        /// </summary>
        private void InitTrumpForGameLayout()
        {
            ContractBoard.SetActive(true);

            Bid bid = Bids.WinningBid;
            bool showSuit = false;
            SUIT suit = SUIT.NONE;

            if (bid != null)
            {
                switch (bid.type)
                {
                    case Bid.Type.Piccolo:
                        BidtypeText.Key = "game.kleurenwiezen.bidtype.display.piccolo";
                        break;
                    case Bid.Type.SmallMisere:
                        BidtypeText.Key = "game.kleurenwiezen.bidtype.display.smallmisere";
                        break;
                    case Bid.Type.AskAccept:
                        showSuit = true;
                        suit = bid.suit;
                        BidtypeText.SetKey("game.kleurenwiezen.bidtype.display.askaccept", new string[] { bid.tricks.ToString() });
                        break;
                    case Bid.Type.GrandMisere:
                        BidtypeText.Key = "game.kleurenwiezen.bidtype.display.grandmisere";
                        break;
                    case Bid.Type.OpenMisere:
                        BidtypeText.Key = "game.kleurenwiezen.bidtype.display.openmisere";
                        break;
                    case Bid.Type.Troel:
                        suit = bid.suit;
                        showSuit = suit != SUIT.NONE;
                        BidtypeText.Key = "game.kleurenwiezen.bidtype.display.troel";
                        break;
                    case Bid.Type.Solo:
                        showSuit = true;
                        suit = bid.suit;
                        BidtypeText.SetKey("game.kleurenwiezen.bidtype.display.solo", new string[] { bid.tricks.ToString() });
                        break;
                    case Bid.Type.Abondance:
                        showSuit = true;
                        suit = bid.suit;
                        BidtypeText.SetKey("game.kleurenwiezen.bidtype.display.abondance", new string[] { bid.tricks.ToString() });
                        break;
                    case Bid.Type.SmallSlam:
                        showSuit = true;
                        suit = bid.suit;
                        BidtypeText.Key = "game.kleurenwiezen.bidtype.display.smallslam";
                        break;
                    case Bid.Type.GrandSlam:
                        showSuit = true;
                        suit = bid.suit;
                        BidtypeText.Key = "game.kleurenwiezen.bidtype.display.grandslam";
                        break;
                }
            }

            ShowTrumpIcon(showSuit, suit);
        }


        /// <summary>
        /// Picks the matching suit button from the bid screen as a template, or the specials button
        /// when no suit is shown. It fades out the old icon, then instantiates a copy, turns off
        /// its collider so it works only as a display, puts it at the placeholder's spot at half
        /// scale with its text hidden, and fades it in.
        /// </summary>
        private void ShowTrumpIcon(bool showSuit, SUIT suit)
        {
            BaseGameButton prefab = BidScreen.SpecialsButton;

            if (showSuit)
            {
                if (suit == SUIT.CLUBS)
                {
                    prefab = BidScreen.ClubsButton;
                }
                else if (suit == SUIT.HEARTS)
                {
                    prefab = BidScreen.HeartsButton;
                }
                else if (suit == SUIT.DIAMONDS)
                {
                    prefab = BidScreen.DiamondsButton;
                }
                else if (suit == SUIT.SPADES)
                {
                    prefab = BidScreen.SpadesButton;
                }
                else if (suit == SUIT.NONE)
                {
                    prefab = BidScreen.NoneButton;
                }
            }

            if (chosenTrumpIcon != null)
            {
                FadeOut(chosenTrumpIcon, 0.3f);
            }

            chosenTrumpIcon = Instantiate(prefab);
            BidScreen.EnableButton(chosenTrumpIcon);
            chosenTrumpIcon.Button.GetComponent<Collider>().enabled = false;
            chosenTrumpIcon.transform.parent = ChosenTrumpIconPlaceHolder.transform.parent;
            chosenTrumpIcon.transform.position = ChosenTrumpIconPlaceHolder.transform.position;
            chosenTrumpIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            chosenTrumpIcon.gameObject.SetActive(true);
            chosenTrumpIcon.Text.gameObject.SetActive(false);

            FadeIn(chosenTrumpIcon, 0.3f);
        }
        #region Utility calls

        /// <summary>
        /// Local log helpers that forward to DebugConsole; LogAI prefixes messages so AI trump
        /// decisions are easy to find.
        /// </summary>
        private void LogError(string msg, object context = null)
        {
            DebugConsole.LogError(msg, context);
        }

        private void Log(string msg)
        {
            DebugConsole.Log(msg);
        }

        private void LogAI(string msg)
        {
            Log(" === AI: " + msg);
        }

        private void LogException(Exception e, object o)
        {
            DebugConsole.LogException(e, o);
        }
        #endregion
    }
}
