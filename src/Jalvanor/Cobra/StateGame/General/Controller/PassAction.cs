/*
 * An action that moves no cards. Executing it activates a preset list of players and returns a
 * preset next state. Both are fixed when the action is built and are saved with it, the state as a
 * nested object and the players as ids.
 */
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{	
	public class PassAction : GameAction
	{
		public PassAction () {}

		public PassAction (GameState nextState, List<GamePlayer> nextPlayers) {
			NextState = nextState;
			NextPlayers = nextPlayers;
		}

		/// <summary>
		/// Wraps the single player in a one-element list so Execute and serialization handle both
		/// forms the same way.
		/// </summary>
		public PassAction (GameState nextState, GamePlayer nextPlayer) : this(nextState, new List<GamePlayer>() {nextPlayer})
		{
		}

		/**
		 * THe next state associated with this action.
		 */
		public GameState NextState {get; set;}

		/**
		 * The next players associated with this action.
		 */
		public List<GamePlayer> NextPlayers {get; set;}

		public override void Execute (GameState currentState, GamePlayer player, bool sim)
		{
			// Players are activated before the state is returned, so the next state starts with
			// them already active.
			currentState.GameData.ActivatePlayers(NextPlayers);
			ReturnState(NextState);
		}

		public override CobraObject ToCobraObject ()
		{
			CobraObject result = base.ToCobraObject();
			// NextState is written without a null check and read back without ContainsKey, so it
			// is treated as required. NextPlayers is optional in both directions.
			result.Put("NextState", NextState.ToCobraObject());
			if(NextPlayers != null) {
				int[] playerIds = new int[NextPlayers.Count];
				for(int i = 0; i < NextPlayers.Count; i ++)
					playerIds[i] = NextPlayers[i].Data.Id();
				result.Put("NextPlayers", playerIds);
			}
			return result;
		}

		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject (data, game);
			CobraObject next = data.GetObject("NextState");
			NextState = GameState.CreateFromCobraObject(next, game);

			if(data.ContainsKey("NextPlayers")) {
				NextPlayers = new List<GamePlayer>();
				int[] playerIds = data.GetIntArray("NextPlayers");
				for(int i = 0; i < playerIds.Length; i++) {
					int playerId = playerIds[i];
					GamePlayer player = game.Players.Find(p => p.Data.Id() == playerId);
					NextPlayers.Add(player);
				}
			}
		}
	}
}
