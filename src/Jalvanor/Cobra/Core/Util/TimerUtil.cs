using UnityEngine;
using System;
using System.Collections;

namespace JalvaNor.Cobra.Core.Util {
	
	
	/// <summary> Timer Util Class using Unity Coroutines</summary>
	/// <remarks> Replaces the System Timer that could crash the whole app/game in
	/// some cases without advise, where the system timer was used in order to 
	/// schedule some gui update logic or others (for example polling)</remarks>
	public class TimerUtil {
		
		/// <summary>
		/// The host GameObject survives scene loads, so coroutines started here keep running.
		/// </summary>
		private static TimerUtil instance = new TimerUtil();
		
		private GameObject bitchObject;
		
		private TimerUtil() {
			bitchObject = new GameObject("TimerUtilThatReallyWorks");
			GameObject.DontDestroyOnLoad(bitchObject);
		}
		
		public static TimerUtil Instance {
			get {
				return instance;
			}
		}
		
		
		/// <summary>
		/// Starts the coroutine.
		/// </summary>
		/// <param name='id'>
		/// Id.
		/// </param>
		/// <param name='task'>
		/// Task.
		/// </param>
		public void StartCoroutine(String id, IEnumerator task) {
			// Each coroutine gets its own component, so destroying it stops only that coroutine.
			// The component stays until StopCoroutine is called with this id.
			MonoBitch bitch = this.bitchObject.AddComponent<MonoBitch>();
			bitch.Id = id;
			bitch.StartCoroutine(task);
			 
		}
		
		
		/// <summary>
		/// Starts the coroutine without having references to the coroutine.
		/// </summary>
		/// <param name='task'>
		/// Task.
		/// </param>
		public void StartCoroutine(IEnumerator task) {
			MonoBitch bitch = this.bitchObject.AddComponent<MonoBitch>();
			bitch.Id = System.Guid.NewGuid().ToString();
			// The random id puts this out of reach of StopCoroutine; RemoveOnFinish destroys the
			// component instead.
			bitch.StartCoroutine(this.RemoveOnFinish(bitch, task));
		}
		
		private IEnumerator RemoveOnFinish(MonoBitch bitch, IEnumerator task) {
			// Waits for the task to finish before destroying its host component.
			yield return bitch.StartCoroutine(task);
			UnityEngine.GameObject.Destroy(bitch);
		}
		
		/// <summary>
		/// Stops the coroutine.
		/// </summary>
		/// <param name='id'>
		/// Id.
		/// </param>
		public void StopCoroutine(String id) {
			// Ids need not be unique; every component with a matching id is destroyed.
			MonoBitch[] bitches = this.bitchObject.GetComponents<MonoBitch>();
			for(int i = 0; i < bitches.Length; i++) {
				MonoBitch bitch = bitches[i];
				if(bitch.Id == id) {
					UnityEngine.GameObject.Destroy(bitch);
				}
			}
		}
			
		public delegate void TimerUtilTask();
		
		private class MonoBitch : MonoBehaviour {
			public String Id;
		}
	}
}
