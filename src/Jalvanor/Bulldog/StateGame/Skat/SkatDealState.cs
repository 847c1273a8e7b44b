/*
 * Runs the Skat deal phase, offering one SkatDealAction and adding the skat region to the base
 * deal state's serialized data. SkatRegion starts as null, so it has to be assigned before
 * ToCobraObject is called. FromCobraObject rebuilds it from the same "SkatRegion" key against the
 * given game.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class SkatDealState : DealState
	{
		public int SkatCardAmount = 2;
		
		public CardRegion SkatRegion {
			get;
			set;
		}
		
		public SkatDealState () : this(null)
		{
		}
		
		public SkatDealState (CardGame game) : base(game)
		{
			SkatRegion = null;
		}
		
		/// <summary>
		/// Returns the same single action whichever player is passed.
		/// </summary>
		public override List<GameAction> GetPossibleActions(GamePlayer p)
		{
			List<GameAction> possibleActions = new List<GameAction>();
			possibleActions.Add(new SkatDealAction());
			return possibleActions;
		}
		
		public override CobraObject ToCobraObject ()
		{
			CobraObject data = base.ToCobraObject();
			data.Put("SkatRegion", SkatRegion.ToCobraObject());
			return data;
		}
		
		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			SkatRegion = CardRegion.FromCobraObject(data.GetObject("SkatRegion"), game);
		}
	}
}
