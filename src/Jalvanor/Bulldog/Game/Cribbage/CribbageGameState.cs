/*
 * Tracks which cribbage phase is active (crib, play, show) and whether the first go is still open.
 * Each Start method clears only the flag of the phase before it, so the calls are expected in
 * crib, play, show order. _isFirstGo starts true, FirstPlayerIsGo clears it and ResetFirstGo sets
 * it again.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Cribbage
{
	public class CribbageGameState
	{
		private bool _cribPhase;
		private bool _playPhase;
		private bool _showPhase;
		private string _regionNameCrib;
		private bool _isFirstGo = true;

		public string RegionNameCrib {
			get {
				return this._regionNameCrib;
			}
		}

		public CribbageGameState ()
		{
		}

		public bool IsCribPhase(){ 
			return this._cribPhase;
		}

		public bool IsPlayPhase(){ 
			return this._playPhase;
		}

		public bool IsShowPhase(){ 
			return this._showPhase;
		}

		public bool IsFirstGo(){
			return this._isFirstGo;
		}

		public void StartCribPhase(string regionNameCrib){
			this._regionNameCrib = regionNameCrib;
			this._cribPhase = true;
		}

		public void StartPlayPhase(){
			this._cribPhase = false;
			this._playPhase = true;
		}

		public void StartShowPhase(){
			this._playPhase = false;
			this._showPhase = true;
		}

		public void FirstPlayerIsGo(){
			this._isFirstGo = false;
		}

		public void ResetFirstGo(){
			this._isFirstGo = true;
		}
	}
}
