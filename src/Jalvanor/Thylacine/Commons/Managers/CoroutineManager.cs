/*
 * Keeps a single persistent singleton GameObject alive across scene loads, initialising it only
 * once.
 */
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Managers {
	public class CoroutineManager : MonoSingleton<CoroutineManager> {
		
		#region CLASS AREA
		
		protected override void Init () {
			if(!Initialized) {
				base.Init();
				
				DontDestroyOnLoad(gameObject);
			}
		}
		
		#endregion
	}
}
