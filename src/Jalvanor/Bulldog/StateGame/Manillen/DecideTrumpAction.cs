/*
 * A Manillen action that sets trump and picks the next state. With SUIT.NONE the player after the
 * dealer is activated and trick play starts. With a suit, the first team without the dealer is
 * activated and a raise round follows. Equality compares only the suit. The suit is stored under
 * the "trump" key as its name and read back by FromCobraObject.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;

namespace JalvaNor.Bulldog.StateGame.Manillen
{
	public class DecideTrumpAction: GameAction 
	{
		/// <summary>
		/// The parameterless form means no trump; FromCobraObject sets the real suit afterwards.
		/// </summary>
		public DecideTrumpAction ()
		{
			trumpSuit = SUIT.NONE;
		}

		public DecideTrumpAction (SUIT trump)
		{
			trumpSuit = trump;
		}

		public SUIT TrumpSuit { get { return trumpSuit; } }

		public override void Execute (GameState currentState, GamePlayer player, bool sim)
		{
			var game = currentState.GameData as ManillenGame;
			game.Trump = trumpSuit;
			if(game.Trump == SUIT.NONE)
			{
                game.ActivatePlayer(game.GetNextPlayer(game.Dealer), true);
				ReturnState(new PlayCardState(game));
			}
			else
			{
				// Only the first team not containing the dealer is activated; the loop stops
				// there.
				foreach(var team in game.Teams)
				{
					if(!team.Contains(game.Dealer))
					{
                        game.ActivateTeam(team, true);
						break;
					}
				}
				ReturnState(new RaiseState(game));
			}
		}

		public override bool Equals (GameAction other)
		{
			var otherAction = other as DecideTrumpAction;
			if (otherAction == null)
				return false;
			
			return trumpSuit == otherAction.trumpSuit;
		}
		
		public override int GetHashCode ()
		{
			var hash = base.GetHashCode();
			hash = (hash * 397) ^ trumpSuit.GetHashCode();
			return hash;
		}

		public override CobraObject ToCobraObject()
		{
			var ob = base.ToCobraObject();
			// The suit is stored by name, so SuitFromName must be able to read back what
			// NameFromSuit writes.
			ob.Put("trump", SuitHelper.NameFromSuit(trumpSuit));
			return ob;
		}

		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			trumpSuit = SuitHelper.SuitFromName(data.GetString("trump"));
		}

		public override string ToString ()
		{
			return SuitHelper.NameFromSuit(trumpSuit);
		}

		private SUIT trumpSuit;
	}
}
