/*
 * Abstract GameAction subtype that adds no state or behaviour of its own.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
	public abstract class AutomatedAction : GameAction
	{
		protected AutomatedAction ()
		{
		}
	}
}
