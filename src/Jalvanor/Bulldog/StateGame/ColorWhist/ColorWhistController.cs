/*
 * Runs one round of Color Whist on top of BaseController. Start sets the suit and rank sort
 * orders. On the master, Init shuffles the deck and picks a dealer after the one PrepareGameData
 * saved, then hooks bid, troel and card-entry events, and the initial DealState hands the cards
 * out before CheckTroelState. Bids become chat messages and avatar icons. Discard piles drive the
 * trick counters and a last-trick button, which shows the newest trick for three seconds through a
 * coroutine kept in showingTrickRoutine. Scores come from the game's CurrentReward for each
 * player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.StateGame.General.Controller;
using Jalvanor.Thylacine.Commons.Managers;
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Util;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{

/// <summary>
/// Controls a single game of ColorWhist (a variant of Whist).
/// </summary>
public class ColorWhistController : BaseController
{
	// -----------------------------------------
	// Game Events
	// -----------------------------------------

	protected override void HandleOnPlayerActivated(GamePlayer player)
	{
		base.HandleOnPlayerActivated(player);
		// ActivePlayer is static, so it is shared by every controller instance and holds whichever
		// player was activated last.
		ActivePlayer = player;
	}

	protected override void HandleOnPlayerDeactivated(GamePlayer player)
	{
		base.HandleOnPlayerDeactivated(player);
		// Cleared on any deactivation, so between turns it is null.
		ActivePlayer = null;
	}

    // -----------------------------------------
    // Properties overrides
    // -----------------------------------------

    /// <summary>
    /// The active player.
    /// <para/>
    /// Requires that a controller instance should be present in the scene.
    /// </summary>
    public static GamePlayer ActivePlayer;

    /// <see cref="BaseController.Game"/>
    public override CardGame Game
    {
        get
        {
            // The typed game field is set only here. Init first reads Game, which creates it,
            // before it uses the field directly.
            if (game == null)
            {
                game = new ColorWhistGame();
            }
            return game;
        }
    }

    /// <see cref="BaseController.InteractionPanel"/>
    public override JalvaNor.Cobra.Game.View.IHumanInteraction InteractionPanel
    {
        get
        {
            if (iaPanel == null)
            {
                // Built once, wrapping the base panel. The cast throws InvalidCastException if the
                // base panel is of another type.
                iaPanel = new ColorWhistInteractionPanel(
                    (InteractionPanel)base.InteractionPanel);
            }
            return iaPanel;
        }
    }

    /// <see cref="BaseController.ScoreScreenInfoGenerater"/>
    public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
    {
        get
        {
            // A new generator is created on every read.
            return new ScoreScreenInfoGeneraterTeamsSimple();
        }
    }

    /// <see cref="BaseController.GameName"/>
    protected override string GameName
    {
        get { return "colorwhist"; }
    }

    /// <see cref="BaseController.GameVersion"/>
    protected override string GameVersion
    {
        get { return "2.0"; }
    }

    /// <see cref="BaseController.LayoutDataPath"/>
    protected override string LayoutDataPath
    {
        get
        {
            return "GameConfig/Layout/Kleurenwiezen";
        }
    }

    /// <see cref="BaseController.DeckDataPath"/>
    protected override string DeckDataPath
    {
        get
        {
            return "GameConfig/DeckData/Kleurenwiezen_data";
        }
    }

    /// <see cref="BaseController.StartRegion"/>
    protected override CardRegion StartRegion
    {
        get { return Game.GetRegion("deck"); }
    }

    public override void Start()
    {
        // Suit sort order is hearts, clubs, diamonds, spades. It is set before base.Start so the
        // orders exist when the base starts the game.
        Game.SetSortIndex("suit", new List<string>
        {
            SuitHelper.NameFromSuit(SUIT.HEARTS),
            SuitHelper.NameFromSuit(SUIT.CLUBS),
            SuitHelper.NameFromSuit(SUIT.DIAMONDS),
            SuitHelper.NameFromSuit(SUIT.SPADES)
        });

        // Rank "1" sorts ahead of "13", then the ranks run down to "2".
        Game.SetSortIndex("rank", new List<string>
        {
            "1",
            "13",
            "12",
            "11",
            "10",
            "9",
            "8",
            "7",
            "6",
            "5",
            "4",
            "3",
            "2"
        });

        base.Start();
    }

    // -----------------------------------------
	// Methods
	// -----------------------------------------

	/// <see cref="BaseController.Init(Dictionary{string, object})"/>
	protected override void Init(Dictionary<string, object> gameData)
	{
		base.Init(gameData);

		// Disable last trick interaction.
		CardRegion lastTrickRegion = Game.GetRegion("last-trick");
		// Turning off the collider keeps the last-trick region from taking clicks. The trick is
		// shown through the button instead.
		GetView(lastTrickRegion).GetComponent<Collider2D>().enabled = false;

		// Shuffle and set the next dealer (if master).
		if (IsMaster)
		{
			// Only the master shuffles and picks the dealer.
			StartRegion.Shuffle(CardRegion.ShuffleType.FULL);

			object prevDealer = null;
			if (gameData != null)
			{
				gameData.TryGetValue("prevDealer", out prevDealer);
			}
			// With no saved dealer, or a value that is not a GamePlayer, the "as" cast passes null
			// to GetNextPlayer.
			game.Dealer = game.GetNextPlayer(prevDealer as GamePlayer);
		}

		// Register bid events.
		game.OnBidPlaced += HandleOnBidPlaced;
		// Handlers are added each time Init runs.
		game.OnTroelPartnerSet += HandleOnTroelPartnerSet;
		// Bids are reset for the current players before any bid is placed.
		game.Bids.Reset(game.Players);

		// Init pre-state.
		foreach (var player in game.Players)
		{
			SetLabelTricks(player, 0);

			// Add end trick events
			CardRegion discardRegion = game.GetRegion("discard-pile", player);
			// Each player's discard pile raises the event that counts tricks and stores the newest
			// trick for the last-trick button.
			discardRegion.OnCardEnter += HandleOnCardEnterDiscard;
		}

		CardRegion tableRegion = game.GetRegion("table");
		tableRegion.OnCardEnter += HandleOnCardEnterTable;
	}

	/// <see cref="BaseController.CreateInitialState()"/>
	protected override GameState CreateInitialState()
	{
		// Deals from the deck into the hand regions chosen from the dealer. The pattern 4, 5, 4
		// adds up to 13 cards per pass. After dealing, play moves to CheckTroelState.
		DealState state = new DealState(Game)
		{
			FromRegion = game.GetRegion("deck"),
			ToRegions = game.GetDealRegions(game.Dealer, "hand"),
			DealTimes = 1,
			DealPattern = new List<int> { 4, 5, 4 },
			DelayBetweenEachCard = .1f,
			DelayBetweenEachRegion = .1f,
			NextState = new CheckTroelState(game),
			NextPlayer = null
		};
		return state;
	}

	/// <see cref="BaseController.LoadCompleted"/>
	protected override void LoadCompleted()
	{

		// The score panel is put first among the canvas children, so later siblings draw over it.
		// It is anchored 16 units from the corner.
		GameObject scorePanelObject =
			Instantiate(Resources.Load("ColorWhistScorePanel")) as GameObject;
		scorePanelObject.transform.SetParent(canvas.transform);
		scorePanelObject.transform.SetAsFirstSibling();
		scorePanelObject.transform.localPosition = Vector3.zero;
		scorePanelObject.transform.localScale = Vector3.one;
		scorePanelObject.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-16, 16);;
		ScorePanel scorePanel = scorePanelObject.GetComponent<ScorePanel>();
		scorePanel.Setup(game);
        GameObject panel = Instantiate(Resources.Load("ColorWhistInteractionPanelPrefab")) as GameObject;
        panel.transform.SetParent(canvas.transform);
        panel.transform.SetAsFirstSibling();
        panel.transform.localPosition = Vector3.zero;
        panel.transform.localScale = Vector3.one;
        // Zero offsets make the interaction panel fill the area set by its anchors.
        panel.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        panel.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        ColorWhistBiddingPanel biddingPanel = 
        	panel.GetComponent<ColorWhistBiddingPanel>();
        ((ColorWhistInteractionPanel)InteractionPanel).BiddingPanel = biddingPanel;
        panel.SetActive(false);
		scorePanelObject.SetActive(false);

		base.LoadCompleted();
	}

	private void HandleOnBidPlaced(GamePlayer player, Bid bid)
	{
		// Traced: a pass (no suit, 0 tricks) uses "bid"; a piccolo (no suit, 1 trick) uses
		// "bidtricks" with "1"; a nine-trick abondance in hearts uses "bidtrumptricks" with the
		// lowercased suit name and "9".
		string bidName = bid.TypeName();

		// Create text.
		string suitText = SuitHelper.NameFromSuit(bid.suit);
		int tricks = bid.tricks;

		// Do it depending on type.
		if (bid.suit == SUIT.NONE && bid.type != Bid.Type.SmallSlam && bid.type != Bid.Type.GrandSlam)
		{
			if (tricks > 0)
			{
				MonoSingleton<QuickChat>.Instance.Send(player.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE,
			                          "game.kleurenwiezen.bidtricks",
			                          LanguageManager.Singleton.GetValue(bidName),
			                          tricks.ToString());
			}
			else
			{
				MonoSingleton<QuickChat>.Instance.Send(player.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE,
			                          "game.kleurenwiezen.bid",
			                          LanguageManager.Singleton.GetValue(bidName));
			}
		}
		else
		{
			if (tricks > 0)
			{
				MonoSingleton<QuickChat>.Instance.Send(player.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE,
			                          "game.kleurenwiezen.bidtrumptricks",
			                          LanguageManager.Singleton.GetValue(bidName),
			                          LanguageManager.Singleton.GetValue(suitText).ToLower(),
			                          tricks.ToString());
			}
			else
			{
				MonoSingleton<QuickChat>.Instance.Send(player.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE,
			                          "game.kleurenwiezen.bidtrump",
			                          LanguageManager.Singleton.GetValue(bidName),
			                          LanguageManager.Singleton.GetValue(suitText).ToLower());
			}
		}

		// Every placed bid also updates the bidder's avatar icon.
		UpdateIcon(player, bid);
	}

	private void HandleOnTroelPartnerSet(GamePlayer partner, Bid bid)
	{
		// A personal message tells the partner which suit is trump.
		MonoSingleton<QuickChat>.Instance.Send(partner.Data, QuickChat.QuickChatType.PERSONAL_MESSAGE,
		                        "game.kleurenwiezen.troelwithtrump",
		                        LanguageManager.Singleton.GetValue(SuitHelper.NameFromSuit(bid.suit)).ToLower());

		GameTeam team = game.GetTeam(partner);
		// Every player on the partner's team gets the troel bid's icon.
		foreach (var player in team.PlayerList)
		{
			UpdateIcon(player, bid);
		}
	}

	private void UpdateIcon(GamePlayer player, Bid bid)
	{
		Avatar avatar = GetAvatar(player);
		// A null bid hides the avatar's icon view.
		if (bid == null)
		{
			avatar.avatarView.gameObject.SetActive(false);
			return;
		}

		// The view stays visible for every type except Unknown. Types not listed below keep their
		// previous icon.
		avatar.avatarView.gameObject.SetActive(bid.type != Bid.Type.Unknown);

		switch (bid.type)
		{
			case Bid.Type.AskAccept:
			case Bid.Type.SmallSlam:
			case Bid.Type.Abondance:
			case Bid.Type.GrandSlam:
				// Suited bids show the suit icon, which for no-trump slams is the icon named after
				// SUIT.NONE.
				SetVisual(avatar, bid.suit);
				break;
			case Bid.Type.Solo:
				SetVisual(avatar, bid.suit);
				break;
			case Bid.Type.Pass:
				SetVisual(avatar, "pass");
				break;
			case Bid.Type.SmallMisere:
			case Bid.Type.Piccolo:
			case Bid.Type.GrandMisere:
			case Bid.Type.OpenMisere:
				// All four misère-style bids share the "options" icon.
				SetVisual(avatar, "options");
				break;
			case Bid.Type.Wait:
				SetVisual(avatar, "wait");
				break;
			case Bid.Type.Unknown:
				avatar.avatarView.gameObject.SetActive(false);
				break;
			case Bid.Type.Troel:
				SetVisual(avatar, "troel");
				break;
			default:
				break;

		}
	}

	private void SetVisual(Avatar avatar, SUIT suit)
	{
		avatar.avatarView.SetIcon(SuitHelper.NameFromSuit(suit));
		avatar.avatarView.ShowIcon = true;
	}

	private void SetVisual(Avatar avatar, string spriteName)
	{
		avatar.avatarView.SetIcon(spriteName);
		avatar.avatarView.ShowIcon = true;
	}

	/// <see cref="BaseController.GameActionReceived(GameActor, GameAction)"/>
	protected override void GameActionReceived(GameActor actor, GameAction action)
	{
		base.GameActionReceived(actor, action);

		// After the base has handled the action, the local player is prompted to discard one card
		// when the game is in DiscardState.
		if (game != null &&
		    CurrentState != null &&
		    game.ActivePlayer != null &&
		    actor.Player.IsMe &&
		    CurrentState is DiscardState)
		{
			InteractionPanel.Show("game.kleurenwiezen.discardonecard");
		}
	}

	/// <see cref="BaseController.GameStateChanged(GameState, GameState)"/>
	protected override void GameStateChanged(GameState oldState, GameState newState)
	{
		// The panel is hidden first, so it stays hidden unless one of the checks below shows it
		// again.
		this.InteractionPanel.Hide();
		base.GameStateChanged(oldState, newState);

		// Sort hand.
		if (oldState as DealState != null)
		{
			foreach (CardRegion region in this.Game.Regions)
			{
				if (region.Owner != null && region.Owner.IsMe)
				{
					region.Sort = new SuitRankSort();
				}
			}
		}

		// Show interaction panel.
		bool isActive = game.ActivePlayers.Contains(Me);
		// Players who are not active during bidding see a waiting message.
		if (newState as BidState != null && !isActive)
		{
			this.InteractionPanel.Show("game.kleurenwiezen.waitingforbid");
		}
		else if (showingTrickRoutine != null)
		{
			// The panel is shown again with no text because the last trick is still on display, as
			// ShowLastTrick does.
			this.InteractionPanel.Show(string.Empty);
		}
	}

	/// <summary>
	/// Runs each time any card enters a player's discard pile.
	/// </summary>
	private void HandleOnCardEnterDiscard(CardRegion region, Card card)
	{
		// Hide last trick as a new one was created.
		HideLastTrick();

		// Create last trick icon button.
		if (lastDiscardPile == null)
		{
			// The button is created only once, on the first discard, while lastDiscardPile is
			// still null.
			Sprite sprite = SpriteDictionary.GameIcons.Get("last_trick");
			CreateButton("lastTrick", sprite);
		}
		// The pile that received the newest card becomes the source for GetLastTrick.
		lastDiscardPile = region;

		// Show tricks.
		SetLabelTricks(region.Owner, region.CardCount / 4);
	}

	private void HandleOnCardEnterTable(CardRegion region, Card card)
	{
		// Without a winning bid no special rule applies.
		if(game.Bids.WinningBid == null)
			return;

		// In small misère, cards played while CardsPlayed is below 5 are placed face down.
		if (game.Bids.WinningBid.type == Bid.Type.SmallMisere && game.CardsPlayed < 5)
		{
			card.IsFacingUp = false;
		}else if(game.Bids.WinningBid.type == Bid.Type.OpenMisere && game.CardsPlayed == 4)
		{
			// In open misère, the winning bidder's hand is turned face up when CardsPlayed reaches
			// 4.
			game.GetRegion("hand", game.Bids.GetWinningPlayer()).FaceCardsUp();
		}
	}


	/// <see cref="BaseController.CalculateScores()"/>
	protected override void CalculateScores()
	{
		foreach (var player in game.Players)
		{
			// Each player's points come straight from the game's reward.
			int score = game.CurrentReward(player);
			PointManager.SetPoints(player.Data, score);
		}
	}

	/// <see cref="BaseController.PrepareGameData(Dictionary{string, object})"/>
	protected override void PrepareGameData(Dictionary<string, object> gameData)
	{
		base.PrepareGameData(gameData);
		// Saves the dealer so the next round's Init can rotate the deal from it.
		gameData["prevDealer"] = game.Dealer;
	}

	public override void HandleButtonClicked(string buttonId)
	{
		if (buttonId == "lastTrick")
		{
			// The "lastTrick" id is the one given to the button created in
			// HandleOnCardEnterDiscard.
			ShowLastTrick();
		}
		else
		{
			base.HandleButtonClicked(buttonId);
		}
	}

	// Shows the last trick on the table, or hides it when it is already shown.
	private void ShowLastTrick()
	{
		// A non-null routine means the trick is on display, so a second click hides it.
		if (showingTrickRoutine != null)
		{
			HideLastTrick();
			return;
		}

		// Each card of the trick is tinted white and turned face up as it is collected.
		List<Card> trick = GetLastTrick(card =>
		{
			GetView(card).Color = Color.white;
			card.IsFacingUp = true;
		});
		if (trick == null)
		{
			return;
		}

		CardRegion lastTrickRegion = Game.GetRegion("last-trick");
		CardRegionView lastTrickView = GetView(lastTrickRegion);
		// The trick is laid out in the last-trick region while the cards stay on the discard pile.
		// HideLastTrick lays the pile out again to put them back.
		lastTrickView.LayoutBehaviour.Layout(lastTrickView, trick, lastTrickView.LayoutProperties, SizeInfo);

		this.InteractionPanel.Show(string.Empty);
		// The coroutine field also serves as the shown flag that other methods check.
		showingTrickRoutine = AutoHideLastTrick();
		StartCoroutine(showingTrickRoutine);
	}

	// Returns the last trick or NULL. The last trick contains the cards that won the last trick,
	private List<Card> GetLastTrick(System.Action<Card> addCardToTrickAction)
	{
		// Still null until the first card reaches a discard pile.
		if (lastDiscardPile == null)
		{
			// Discard pile not yet created.
			return null;
		}
		int numCards = lastDiscardPile.Cards.Count;
		int numPlayers = game.Players.Count;
		// Only a whole trick is returned: with 4 players, 12 cards pass and 10 cards return null.
		if (numCards == 0 || numCards % numPlayers != 0 )
		{
			// No cards or not a multiple of the number of players.
			return null;
		}

		// Get last discarded cards.
		List<Card> trick = new List<Card>(numPlayers);
		for (int i = 0; i < numPlayers; i++)
		{
			// With 12 cards and 4 players this reads indices 8 to 11, the last four cards added.
			int cardIndex = numCards - numPlayers + i;
			Card card = lastDiscardPile.Cards[cardIndex];
			if (addCardToTrickAction != null)
			{
				addCardToTrickAction(card);
			}
			trick.Add(card);
		}
		return trick;
	}

	private IEnumerator AutoHideLastTrick()
	{
		yield return new WaitForSeconds(3f);
		// The field is cleared first so HideLastTrick does not stop the coroutine that is running
		// it.
		showingTrickRoutine = null;
		HideLastTrick();
	}

	// Puts the last trick back on the discard pile, face down.
	private void HideLastTrick()
	{
		if (showingTrickRoutine != null)
		{
			StopCoroutine(showingTrickRoutine);
			showingTrickRoutine = null;
		}
		if (lastDiscardPile != null)
		{
			// Laying the pile out again moves the trick cards back from the last-trick region, and
			// the callback turns them face down.
			GetView(lastDiscardPile).Layout();
			GetLastTrick(card => card.IsFacingUp = false);
		}
		// Also hides the empty panel that ShowLastTrick opened.
		this.InteractionPanel.Hide();
	}

	private ColorWhistGame game;

	/// <summary>
	/// The discard pile that most recently received a card, or null before the first discard.
	/// </summary>
	private CardRegion lastDiscardPile;

	/// <summary>
	/// Non-null while the last trick is on display and its auto-hide coroutine is running.
	/// </summary>
	private System.Collections.IEnumerator showingTrickRoutine;

	/// <summary>
	/// Interaction panel specific to color whist.
	/// </summary>
	private ColorWhistInteractionPanel iaPanel;


}
}
