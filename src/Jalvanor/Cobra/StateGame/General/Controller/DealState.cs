/*
 * Holds the settings for a deal and offers a single DealAction that reads them when executed. The
 * settings are the source region, target regions, per-region pattern, repeat count, delays,
 * leftover region and what follows. ToCobraObject and FromCobraObject save and restore them, with
 * regions stored as nested objects and next players stored as their ids.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
    /// <summary>
    /// A bascic deal state
    /// </summary>
	public class DealState : GameState
	{
		private CardGame game;

		/// <summary>
		/// The game may be left null here and supplied later by FromCobraObject.
		/// </summary>
		public DealState() : this(null) {}

		public DealState(CardGame game) {
			this.game = game;

			FromRegion = null;
			ToRegions = new List<CardRegion>();
			RestRegion = null;
			// With these defaults the pattern runs once, but an empty pattern deals nothing, so
			// the whole deck goes to RestRegion if one is set.
			DealTimes = 1;
			DealPattern = new List<int>();
			DelayBetweenEachCard = 0;
			DelayBetweenEachRegion = 0;
			NextState = null;
			NextPlayers = null;
		}

		public CardRegion FromRegion {get;set;}
		public List<CardRegion> ToRegions {get;set;}
		public CardRegion RestRegion {get;set;}
		public int DealTimes {get;set;}
		public List<int> DealPattern {get;set;}
		public float DelayBetweenEachCard {get;set;}
		public float DelayBetweenEachRegion {get;set;}
		public GameState NextState {get;set;}
		public List<GamePlayer> NextPlayers { get; set; }
		/// <summary>
		/// Single-player view over NextPlayers. The getter returns the first entry or null. The
		/// setter replaces the list with a one-player list and ignores null, so assigning null
		/// leaves NextPlayers unchanged.
		/// </summary>
		public GamePlayer NextPlayer { 
			get {
				if (NextPlayers != null && NextPlayers.Count > 0)
					return NextPlayers [0];
				return null; 
			} 
			set {
				if (value != null) {
					List<GamePlayer> players = new List<GamePlayer> ();
					players.Add (value);
					NextPlayers = players;
				}
			}
		}

		/** {@inheritDoc} */
		public override CardGame GameData {
			get { return game; }
		}

		/** {@inheritDoc} */
		public override List<GameAction> GetPossibleActions (GamePlayer p)
		{
			// A fresh action each call, since DealAction takes all its settings from the state
			// passed to Execute.
			return new List<GameAction>() { new DealAction() };
		}
		
		public override CobraObject ToCobraObject ()
		{
			CobraObject data = base.ToCobraObject();
			CobraObject[] to = new CobraObject[ToRegions.Count];
			for(int i = 0; i < ToRegions.Count; i ++)
				to[i] = ToRegions[i].ToCobraObject();

			// FromRegion and ToRegions are always written. RestRegion, NextState and NextPlayers
			// are written only when set, and are read back only if their keys exist.
			data.Put("FromRegion", FromRegion.ToCobraObject());
			data.Put("ToRegions", to);
			if(RestRegion != null)
				data.Put("RestRegion", RestRegion.ToCobraObject());
			data.Put("DealTimes", DealTimes);
			data.Put("DealPattern", DealPattern.ToArray());
			// Delays are stored as doubles and read back with GetFloat.
			data.Put("DelayBetweenEachCard", (double)DelayBetweenEachCard);
			data.Put("DelayBetweenEachRegion", (double)DelayBetweenEachRegion);

			if(NextState != null)
				data.Put("NextState", NextState.ToCobraObject());
			if(NextPlayers != null) {
				int[] playerIds = new int[NextPlayers.Count];
				for(int i = 0; i < NextPlayers.Count; i ++)
					playerIds[i] = NextPlayers[i].Data.Id();
				data.Put("NextPlayers", playerIds);
			}
			return data;
		}
		
		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject (data, game);
			this.game = game;

			FromRegion = CardRegion.FromCobraObject(data.GetObject("FromRegion"), game);
			if(data.ContainsKey("RestRegion"))
				RestRegion = CardRegion.FromCobraObject(data.GetObject("RestRegion"), game);
			// The lists are cleared and refilled in place, so the instances created by the
			// constructor are kept.
			ToRegions.Clear();
			CobraObject[] to = data.GetObjectArray("ToRegions");
			foreach(CobraObject toData in to) {
				CardRegion region = CardRegion.FromCobraObject(toData, game);
				ToRegions.Add(region);
			}
			DealTimes = data.GetInt("DealTimes");
			DealPattern.Clear();
			int[] pattern = data.GetIntArray("DealPattern");
			foreach(int p in pattern)
				DealPattern.Add(p);
			DelayBetweenEachCard = data.GetFloat("DelayBetweenEachCard");
			DelayBetweenEachRegion = data.GetFloat("DelayBetweenEachRegion");
			if(data.ContainsKey("NextState")) {
				CobraObject next = data.GetObject("NextState");
				NextState = GameState.CreateFromCobraObject(next, game);
			}

			if(data.ContainsKey("NextPlayers")) {
				NextPlayers = new List<GamePlayer>();
				int[] playerIds = data.GetIntArray("NextPlayers");
				for(int i = 0; i < playerIds.Length; i++) {
					int playerId = playerIds[i];
					// Ids are matched against the game's current players. List.Find yields null
					// for an id with no match, and that null is added as it is.
					GamePlayer player = game.Players.Find(p => p.Data.Id() == playerId);
					NextPlayers.Add(player);
				}
			}
		}
	}
}
