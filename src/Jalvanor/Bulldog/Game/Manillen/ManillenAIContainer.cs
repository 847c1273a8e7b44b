using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Bulldog.Game.AI;


namespace JalvaNor.Bulldog.Game.Manillen
{
	/// <summary>
	/// Declares the AI for the individual AI players
	/// </summary>
	public class ManillenAIContainer: BaseAIContainer<ManillenAI> 
	{
		private BaseGame game;

		/// <summary>
		/// Constructor
		/// </summary>
		public ManillenAIContainer(BaseGame game)
		{
			this.game = game;
		}

		/// <summary>
		/// Defining the game
		/// </summary>
		public override BaseGame Game 
		{
			get 
			{
				return game; 
			}
		}


		/// <summary>
		/// Creates an AI behaviour for each of the given players
		/// </summary>
		public override void AssignPlayers(List<CobraPlayer> players)
		{
			foreach(CobraPlayer p in players)
			{
				// Dictionary.Add throws if a player Id is already registered, so assigning the
				// same player twice fails instead of replacing its AI.
				aiBehaviours.Add(p.Id(), new ManillenAI(game));
			}
		}

		/// <summary>
		/// Called when the hands for a new round are dealt
		/// </summary>
		public void CheckOwnHands()
		{
			foreach(KeyValuePair<int, ManillenAI> ai in aiBehaviours)
			{
				// Each AI looks up its own player by the Id key, so the keys must stay valid
				// player Ids in the CGManager.
				ai.Value.CheckOwnHands(this.Game.CGManager.GetPlayerById(ai.Key));
			}
		}

		/// <summary>
		/// Set the chosen trump suit in used in the calculation of the valid cards to play
		/// </summary>
		public void SetTrumpSuit(SUIT s)
		{
			// Every AI gets the same suit, including ones whose player did not choose it.
			foreach(ManillenAI ai in aiBehaviours.Values)
				ai.SetTrumpSuit(s);
		}

		/// <summary>
		/// chose a suit for the computer player
		/// </summary>
		public SUIT ChooseTrumps(CobraPlayer player, List<IRegionObject> pCards)
		{
			ManillenAI ai = null;
			if(aiBehaviours.TryGetValue(player.Id(), out ai))
				return ai.ChooseTrumps(pCards);

			// Players with no registered AI, such as human players, get SUIT.NONE instead of a
			// chosen suit, so callers must handle NONE.
			return SUIT.NONE;
		}
	}
}
