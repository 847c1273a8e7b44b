/*
 * Makes an actor's turn request wait until a player timer runs out. GetAction cancels any pending
 * wait, then starts a coroutine that polls the timer each frame, raises OnDelayedCancelGetAction
 * when time is up and only then forwards to the base GetAction. CancelGetAction stops both the
 * timing and the coroutine.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;

namespace JalvaNor.Cobra.Game.Controller{
	public class DelayedActor : LinkedActor {
	
		
		public event Action OnDelayedCancelGetAction;

		IPlayerTimer playerTimer;
		System.Collections.IEnumerator routine;
		
		public DelayedActor(GameActor actor, IPlayerTimer playerTimer) : base(actor, true) {
			if(playerTimer == null) {
				throw new ArgumentNullException("playerTimer");
			}
			this.playerTimer = playerTimer;
		}
		
		public override void GetAction(GameState s) {
			this.CancelGetAction();
			this.routine = this.DelayedGetAction(s);
			CoroutineManager.StartCoroutine(this.routine);
		} 
		
		public override void CancelGetAction() {
			base.CancelGetAction();
			this.playerTimer.StopTiming(this.Player);
			if(this.routine != null) {
				CoroutineManager.StopCoroutine(this.routine);
			}
			this.routine = null;
		}
		
		System.Collections.IEnumerator DelayedGetAction(GameState s) {
			float remainingTime = playerTimer.StartTiming(this.Player, s);
			// StartTiming returns -1 when no timer was started; the coroutine then ends without
			// ever calling the base GetAction.
			if(remainingTime == -1f) {
				// no timer was started
				yield break;
			}
			
			while(remainingTime > 0f) {
				yield return null;
				remainingTime = playerTimer.GetRemainingTime(this.Player);
			}
		
			if(OnDelayedCancelGetAction != null) {
				OnDelayedCancelGetAction();
			}
			
			base.GetAction(s);	
		}
	}
}
