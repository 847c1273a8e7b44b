/*
 * Wraps another GameActor: GetAction and CancelGetAction are forwarded to it, and when it
 * completes, its action is returned as this actor's own. Player is read from the wrapped actor.
 */
using System;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.Controller
{
	public class LinkedActor: GameActor
	{
		protected GameActor actor;
		
		public LinkedActor (GameActor actor, bool mustLink)
		{
			// A null actor is allowed unless mustLink is set, in which case construction fails.
			if(actor != null) {
				Actor = actor;
			} else if (mustLink) {
				throw new ArgumentNullException("actor");
			}
		}
		
		public GameActor Actor
		{
			get { return actor; }
			set 
			{
				// Swapping actors moves the completion subscription, so only the current actor's
				// results are relayed.
				if (actor != null)	
					actor.OnGetActionComplete -= HandleOnGetActionComplete;
				actor = value;
				if (actor != null)	
					actor.OnGetActionComplete += HandleOnGetActionComplete;
			}
		}

		public override GamePlayer Player
		{
			get { return actor.Player; }
		}

		public override void GetAction (GameState s)
		{
			if (actor != null)
				actor.GetAction (s);
		}

		public override void CancelGetAction ()
		{
			if (actor != null)
				actor.CancelGetAction();
		}
		
		private void HandleOnGetActionComplete(GameActor actor, GameAction action) 
		{
			ReturnAction(action);
		}
	}
}
