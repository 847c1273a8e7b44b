/*
 * Gives derived components a shared game reference, set through SetRef.
 */
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen {
	public abstract class BaseRefObject : MonoBehaviour {
		protected KleurenwiezenGame _coreObj;
		
		public virtual void SetRef(KleurenwiezenGame r) {
			_coreObj = r;
		}
	}
}
