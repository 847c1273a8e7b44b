namespace JalvaNor.Cobra.Game.Model {
  using JalvaNor.Cobra.Game.Model.RegionObject;
  using Cobra.Core.Util;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;

  /// <summary>
  /// Represents the cards AND regions of a card game.
  /// </summary>
  public abstract class CardGame {
    private List<CardRegion> regions = new List<CardRegion>();

    public virtual Type CardDataType { get { return typeof(RegionObjectBase); } }
    public List<CardRegion> Regions { get { return regions; } }

    private List<GamePlayer> players;
    public List<GamePlayer> Players {
      get { return this.players; }
      set {
        if (value == null) {
          throw new Exception("Value for players can't be null.");
        }
        this.players = value;
      }
    }

    public List<GameTeam> Teams { get; set; }

    /// <summary>
    /// The player representing me.
    /// </summary>
    public GamePlayer Me {
      get {
        foreach (GamePlayer player in players) {
          if (player.IsMe) {
            return player;
          }
        }
        return null;
      }
    }

    public event Action<GamePlayer, GamePlayer> OnDealerChanged;

    private GamePlayer dealer;
    public GamePlayer Dealer {
      get { return this.dealer; }
      set {
        // Returns early so that setting the same dealer raises no event and keeps previousDealer
        // unchanged.
        if (dealer == value) {
          return;
        }
        previousDealer = dealer;
        dealer = value;

        if (OnDealerChanged != null) {
          OnDealerChanged(previousDealer, dealer);
        }
      }
    }

    public event Action<GamePlayer> OnPlayerActivated;
    public event Action<GamePlayer> OnPlayerDeactivated;

    private List<GamePlayer> activePlayers = new List<GamePlayer>();

    private GamePlayer previousDealer;
    public ReadOnlyCollection<GamePlayer> ActivePlayers { get { return activePlayers.AsReadOnly(); } }

    public GamePlayer ActivePlayer {
      get {
        return activePlayers.FirstOrDefault();
      }
    }

    private int currentRound = 0;
    public int CurrentRound { get { return currentRound; } set { currentRound = value; } }

    /// <summary>
    /// Index by property name of an Ordered list of possible values for sorting.
    /// </summary>
    private Dictionary<string, List<string>> propertySortIndex = new Dictionary<string, List<string>>();

    /// <summary>
    /// Cards I have seen so far.
    /// </summary>
    protected List<Card> knownCards = new List<Card>();

    /// <summary>
    /// Cards that I know players don't have.
    /// </summary>
    protected Dictionary<GamePlayer, List<Card>> playerDoesntHaveTheseCards = new Dictionary<GamePlayer, List<Card>>();

    public CardGame() {
    }

    public CardGame(CardGame game) {
      // These copies are shallow. The dictionaries and lists are new, but the values inside are
      // shared with the source game, except the per-player card lists, which are copied too.
      this.propertySortIndex = new Dictionary<string, List<string>>(game.propertySortIndex);
      this.knownCards = new List<Card>(game.knownCards);
      this.playerDoesntHaveTheseCards = game.playerDoesntHaveTheseCards.ToDictionary(kv => kv.Key, kv => new List<Card>(kv.Value));
      this.regions = new List<CardRegion>(game.Regions.Count);
      foreach (CardRegion region in game.Regions) {
        // Goes through AddRegion so the copied regions raise OnCardEnter into this game rather
        // than the source game.
        this.AddRegion(new CardRegion(region, this));
      }
      this.players = new List<GamePlayer>(game.players);
      if (game.Teams != null) {
        this.Teams = new List<GameTeam>(game.Teams);
      }
      // This sets the field directly, so copying raises no OnDealerChanged. previousDealer is not
      // copied.
      this.dealer = game.dealer;
      this.activePlayers = new List<GamePlayer>(game.activePlayers);
    }

    public void AddRegion(CardRegion region) {
      regions.Add(region);
      region.OnCardEnter += HandleOnCardEnterRegion;
    }

    /// <summary>
    /// Called when a card enters a region.
    /// </summary>
    protected virtual void HandleOnCardEnterRegion(CardRegion region, Card card) {
    }

    /// <summary>
    /// Defaults to 1 for subclasses that do not override it.
    /// </summary>
    public virtual int MaxReward(GamePlayer p) { return 1; }
    public abstract int CurrentReward(GamePlayer p);

    public abstract CardGame Copy();

    /// <summary>
    /// Retrieves the region based on the default constructed Region ID.
    /// </summary>
    public CardRegion GetRegion(string id) => regions.Find((reg) => reg.Id.Equals(id));
    /// <summary>
    /// Get a region based on region name and player.
    /// </summary>
    /// <param name="name">Region name.</param>
    /// <param name="p">Player.</param>
    public CardRegion GetRegion(string name, GamePlayer p) => regions.Find((reg) => reg.Name == name && reg.Owner == p);
    /// <summary>
    /// Get a region based on region name and team.
    /// </summary>
    /// <param name="name">Region name.</param>
    /// <param name="t">Team.</param>
    public CardRegion GetRegion(string name, GameTeam t) => regions.Find((reg) => reg.Name == name && reg.Team == t);
    /// <summary>
    /// Get all regions for a player.
    /// </summary>
    /// <param name="p">Player.</param>
    public List<CardRegion> GetRegions(GamePlayer p) => regions.FindAll((reg) => reg.Owner == p);

    /// <summary>
    /// Deactivates all players.
    /// </summary>
    public void DeactivateAllPlayers() {
      players.ForEach((p) => { DeactivatePlayer(p); });
    }

    /// <summary>
    /// Marks a player as inactive. For playable cards, this will remove the ability for them to play cards.
    /// </summary>
    /// <param name="player">The player to deactivate.</param>
    public void DeactivatePlayer(GamePlayer player) {
      // The event fires only when the player was actually active.
      if (activePlayers.Remove(player)) {
        if (OnPlayerDeactivated != null) {
          OnPlayerDeactivated(player);
        }
      }
    }

    /// <summary>
    /// Marks a player as active. For playable cards, this will allow a player to play cards.
    /// </summary>
    /// <param name="player">The player to activate.</param>
    /// <param name="deactivateOthers">If true (default), marks all other players as inactive.</param>
    public void ActivatePlayer(GamePlayer player, bool deactivateOthers = true) {
      if (player == null) {
        throw new ArgumentNullException("player");
      }
      // Skips the call only when nothing would change: the player is already the sole active one,
      // or is already active and others stay active. This keeps OnPlayerActivated from firing
      // twice for the same player.
      if (activePlayers.Contains(player) && (activePlayers.Count == 1 || !deactivateOthers)) {
        return;
      }

      if (deactivateOthers) {
        // Deactivating first means the player is removed and then added again, so both events fire
        // and this player ends up first in the list as ActivePlayer.
        DeactivateAllPlayers();
      }

      activePlayers.Add(player);

      if (OnPlayerActivated != null) {
        OnPlayerActivated(player);
      }
    }

    public void ActivatePlayers(IList<GamePlayer> players, bool deactivateOthers = true) {
      if (players == null || players.Count == 0) {
        throw new Exception("trying to activate no users");
      }
      if (deactivateOthers) {
        DeactivateAllPlayers();
      }

      // Passes false so that each call keeps the players added before it in the loop.
      foreach (GamePlayer p in players) { ActivatePlayer(p, false); }
    }

    public void ActivateAllPlayers() {
      ActivatePlayers(players, true);
    }

    public void ActivateTeam(GameTeam t, bool deactivateOthers = true) {
      if (deactivateOthers) {
        DeactivateAllPlayers();
      }

      // Deactivation has already happened, so a null team leaves no player active.
      if (t == null) { return; }
      foreach (GamePlayer p in t.PlayerList) {
        ActivatePlayer(p, false);
      }
    }

    /// <summary>
    /// Get a player by number.
    /// </summary>
    /// <param name="id">The user's ID.</param>
    /// <returns>A player or null if they dont' exist.</returns>
    public GamePlayer GetPlayer(int id) {
      foreach (GamePlayer player in players) {
        if (player.Data.Id() == id) {
          return player;
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the next player based on the active player.
    /// </summary>
    public GamePlayer GetNextPlayer() {
      return GetNextPlayer(ActivePlayer);
    }

    /// <summary>
    /// Gets the next player clockwise based on the current player.
    /// </summary>
    /// <param name="current">The player you want to get the next player for.</param>
    /// <returns>The next player after the passed in player.</returns>
    public GamePlayer GetNextPlayer(GamePlayer current) {
      // With no active player the turn falls to a random seat rather than a fixed one.
      if (current == null) { return Players.GetRandom(); }

      int index = Players.IndexOf(current);
      // Wraps past the last seat to index 0, so with 4 players the player at index 3 is followed
      // by index 0. If current is not in Players, IndexOf gives -1 and this returns index 0.
      index = (index + 1) % Players.Count;
      return Players[index];
    }

    /// <summary>
    /// Gets the previous player based on the active player.
    /// </summary>
    public GamePlayer GetPreviousPlayer() {
      return GetPreviousPlayer(ActivePlayer);
    }

    /// <summary>
    /// Gets the previous player counter-clockwise based on the current player.
    /// </summary>
    /// <param name="current">The player you want to get the previous player for.</param>
    /// <returns>The previous player before the passed in player.</returns>
    public GamePlayer GetPreviousPlayer(GamePlayer current) {
      if (current == null) { return Players.GetRandom(); }

      int index = Players.IndexOf(current);
      // C# % keeps the dividend's sign, so (0 - 1) % 4 is -1. The next line adds Count to map it
      // to 3, the last seat.
      index = (index - 1) % Players.Count;
      if (index < 0) {
        index += Players.Count;
      }
      return Players[index];
    }

    /// <summary>
    /// Gets the next player based on the active player.
    /// </summary>
    public GamePlayer GetNextPlayerCCW() {
      return GetNextPlayerCCW(ActivePlayer);
    }

    /// <summary>
    /// Gets the next player counter-clockwise based on the the current player.
    /// </summary>
    /// <param name="current">The player you want to get the next player for.</param>
    /// <returns>The next player counter-clockwise after the passed in player.</returns>
    public GamePlayer GetNextPlayerCCW(GamePlayer current) {
      return GetPreviousPlayer(current);
    }

    /// <summary>
    /// Gets the previous player based on the active player.
    /// </summary>
    public GamePlayer GetPreviousPlayerCCW() {
      return GetPreviousPlayerCCW(ActivePlayer);
    }

    /// <summary>
    /// Gets the previous player clockwise based on the current player.
    /// </summary>
    /// <param name="current">The player you want to get the next player for.</param>
    /// <returns>The previous player clockwise before the passed in player.</returns>
    public GamePlayer GetPreviousPlayerCCW(GamePlayer current) {
      return GetNextPlayer(current);
    }

    /// <summary>
    /// Try to get a team based on a player in that team.
    /// </summary>
    /// <param name="p">The player to get the team from.</param>
    /// <returns>The player's team or null if not in a team game or player is not on a team.</returns>
    public GameTeam GetTeam(GamePlayer p) {
      if (Teams == null) { return null; }
      foreach (GameTeam team in Teams) {
        if (team.Contains(p)) {
          return team;
        }
      }
      return null;
    }

    /// <summary>
    /// Convert a "master" player index to this clients indexing. Used by master client.
    /// </summary>
    /// <param name="masterPlayerIndex">Player index on mast clients space.</param>
    /// <returns>Client's view of player at that index.</returns>
    public int GetClientPlayerIndex(int masterPlayerIndex) {
      var clientIndex = 0;
      for (clientIndex = 0; clientIndex < Players.Count; ++clientIndex) {
        if (Players[clientIndex].IsMe) { break; }
      }

      // Rotates by this client's own seat. If IsMe sits at index 2 of 4, master index 3 maps to (3
      // + 2) % 4 = 1. With no IsMe player the loop ends at Count and the shift is a full turn, so
      // the index comes back unchanged.
      return (masterPlayerIndex + clientIndex) % Players.Count;
    }

    private int GetMyTeamIndex() {
      if (Teams == null) { throw new Exception("Trying to find client team index with no teams"); }
      for (int teamIdx = 0; teamIdx < Teams.Count; teamIdx++) {
        foreach (GamePlayer player in Teams[teamIdx].PlayerList) {
          if (player.IsMe) { return teamIdx; }
        }
      }

      throw new Exception("My team was not found");
    }

    /// <summary>
    /// Convert a "master" team index to this clients indexing. Used by master client.
    /// </summary>
    /// <param name="masterTeamIndex">Team index on mast clients space.</param>
    /// <returns>Client's view of player at that index.</returns>
    public int GetClientTeamIndex(int masterTeamIndex) {
      var myTeamIdx = GetMyTeamIndex();
      // Same rotation as for players, using the index of the team holding IsMe. This throws when
      // there are no teams or when IsMe is on no team.
      return (masterTeamIndex + myTeamIdx) % Teams.Count;
    }

    /// <summary>
    /// Gets a card based on its ID.
    /// </summary>
    /// <param name="id">Card ID.</param>
    /// <returns>The card object for that card.</returns>
    public Card GetCard(string id) {
      foreach (CardRegion region in regions) {
        Card c = region.GetCard(id);
        if (c != null) {
          return c;
        }
      }
      // This throws rather than returning null, so callers must pass an ID that exists in some
      // region.
      throw new Exception("Card not found: " + id);
    }

    /// <summary>
    /// Gets a list of every card in the deck.
    /// </summary>
    /// <returns>List of all cards in the deck.</returns>
    public List<Card> GetCardList() {
      List<Card> cards = new List<Card>();
      foreach (CardRegion region in regions) {
        cards.AddRange(region.Cards);
      }
      return cards;
    }

    /// <summary>
    /// Get a series of regions that cards could be dealt to.
    /// </summary>
    /// <param name="dealer">Player who is dealing.</param>
    /// <param name="regionName">Name of the region to get.</param>
    public List<CardRegion> GetDealRegions(GamePlayer dealer, string regionName) {
      var list = new List<CardRegion>();
      GamePlayer player = dealer;
      // Starts with the player after the dealer and ends with the dealer, so the dealer is dealt
      // last. With 4 players the list holds 4 regions. A player with no region of that name adds a
      // null entry. A dealer not in Players never matches again, so the loop does not end.
      do {
        player = GetNextPlayer(player);
        list.Add(GetRegion(regionName, player));
      } while(player != dealer);
      return list;
    }

    /// <summary>
    /// Get a series of regions counter clockwise that cards could be dealt to.
    /// </summary>
    /// <param name="dealer">Player who is dealing.</param>
    /// <param name="regionName">Name of the region to get.</param>
    public List<CardRegion> GetDealRegionsCCW(GamePlayer dealer, string regionName) {
      var list = new List<CardRegion>();
      GamePlayer player = dealer;
      // Same order as GetDealRegions, walked the other way round the table. The dealer still comes
      // last.
      do {
        player = GetNextPlayerCCW(player);
        list.Add(GetRegion(regionName, player));
      } while (player != dealer);
      return list;
    }

    public void SetSortIndex(string propertyName, List<string> sortIndex) {
      // Keys are stored in lower case, so property names match regardless of case.
      propertyName = propertyName.ToLowerInvariant();
      propertySortIndex[propertyName] = sortIndex;
    }

    public List<string> GetSortIndex(string propertyName) {
      List<string> sortIndex = null;
      propertyName = propertyName.ToLowerInvariant();
      if (!propertySortIndex.TryGetValue(propertyName, out sortIndex)) {
        Log.Warning("SortIndex not registered for property: " + propertyName);
        // An unregistered property returns a new empty list that is not stored, so changing that
        // list has no effect on the index.
        sortIndex = new List<string>();
      }
      return sortIndex;
    }

    /// <summary>
    /// Randomizes all the cards onscreen that are not currently
    /// owned by the local player.  This will be performed
    /// after the cards created in the region base are already
    /// random, but are in a predefined order.
    /// </summary>
    public virtual void Randomize(GamePlayer player) {
      // Pools every card from the chosen regions, shuffles the pool, then refills each region with
      // exactly as many cards as it had. For example, regions holding 3 and 5 cards get cards 0 to
      // 2 and 3 to 7 of the shuffled pool.
      var regions = GetRandomizeRegions(player);
      var cards = new List<Card>();
      var counts = new List<int>(regions.Count);
      foreach (var region in regions) {
        cards.AddRange(region.Cards);
        counts.Add(region.Cards.Count);
      }
      cards.Shuffle();
      var start = 0;
      // start is not reset between regions, so each region continues where the previous one
      // stopped in the pool.
      for (int regionIndex = 0; regionIndex < regions.Count; regionIndex++) {
        for (int end = start + counts[regionIndex]; start < end; start++) {
          cards[start].Region = regions[regionIndex];
        }
      }

    }

    protected virtual List<CardRegion> GetRandomizeRegions(GamePlayer player) {
      var list = new List<CardRegion>();
      foreach (CardRegion region in regions) {
        // Only owned regions count. Unowned regions such as shared piles keep their order, and so
        // do the given player's own regions.
        if (region.Owner != null && region.Owner != player) {
          list.Add(region);
        }
      }
      return list;
    }

    /// <summary>
    /// Mark an existing card as known/unknown. This is used by bot players to track knowledge of cards.
    /// </summary>
    /// <param name="cards">Cards to mark as known/unknown.</param>
    /// <param name="known">Known/Unknown.</param>
    public void SetCardsAsKnown(IList<Card> cards, bool known) {
      foreach (Card c in cards) {
        SetCardAsKnown(c, known);
      }
    }

    /// <summary>
    /// Mark an existing card as known/unknown. This is used by bot players to track knowledge of cards.
    /// </summary>
    /// <param name="c">Card to mark as known/unknown.</param>
    /// <param name="known">Known/Unknown.</param>
    public void SetCardAsKnown(Card c, bool known) {
      if (known) {
        // Nothing stops duplicates here. Marking a card as known twice adds it twice, and Remove
        // takes out only one entry.
        knownCards.Add(c);
      } else {
        knownCards.Remove(c);
      }
    }

    /// <summary>
    /// Marks a player as not having a specific group of cards. This is used by bot players to track knowledge of cards.
    /// </summary>
    /// <param name="player">Player who we know doesn't have the cards.</param>
    /// <param name="cards">Cards the player doesn't have.</param>
    protected void PlayerDoesntHaveTheseCards(GamePlayer player, IList<Card> cards) {
      if (!playerDoesntHaveTheseCards.ContainsKey(player)) {
        // The first call copies the incoming list, so the caller's list is not stored.
        playerDoesntHaveTheseCards.Add(player, new List<Card>(cards));
      } else {
        foreach (Card c in cards) { playerDoesntHaveTheseCards[player].Add(c); }
      }
    }
  }
}
