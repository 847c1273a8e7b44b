/*
 * Tracks whether a configured URL can be reached, probing it with an asynchronous web read and
 * reporting each final outcome through a static event, and relays Unity's application pause
 * notifications through a second static event. ConnectivityUrl must be set before
 * CheckForInternetConnectionAsync does anything; the completion handler then sets the connection
 * flag, retries failed probes and clears the in-progress flag. ForceOfflineMode clears the flag
 * and blocks further probes until ResetForcedOfflineMode is called.
 */
using System;
using UnityEngine;
using System.Net;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Service.Impl;
using JalvaNor.Cobra.Core.Util;

namespace Jalvanor.Thylacine.Commons.Managers {
	public class ConnectivityManager : MonoSingleton<ConnectivityManager> {
		
		private bool hasInternetConnection = false;
		private bool forcedOffline = false;
		private string connectivityUrl = string.Empty;
		
		/// <summary>
		/// Set for the duration of one probe, including its chain of retries, so overlapping calls
		/// are ignored rather than starting a second client.
		/// </summary>
		private bool isCheckingInternet;
		/// <summary>
		/// Counts failed probes and is reset only after a failure is finally reported.
		/// </summary>
		private int internetCheckRetryCount;
		private const int maxRetryCount = 10;
		
		#region DELEGATES

		public delegate void InternetConnectionChangeDelegate(bool connected);

		public delegate void OnApplicationPauseHandler(bool pause);

		#endregion
		
		#region EVENT HANDLERS
		
		public static event InternetConnectionChangeDelegate OnInternetConnectionChange;

		public static event OnApplicationPauseHandler OnHandlePause;

		#endregion
		
		#region GETTER/SETTER AREA

		public bool HasInternetConnection { get { return hasInternetConnection; } }

		public bool ForcedOffline { get { return forcedOffline; } }

		public string ConnectivityUrl {
			get { return connectivityUrl; }
			set { connectivityUrl = value; }
		}
		#endregion

		#region CLASS AREA

		protected override void Init() {
			if(!Initialized) {
				base.Init();
				
				DontDestroyOnLoad(gameObject);
			}
		}

		/// <summary>
		/// Checks for internet connection async.
		/// </summary>
		public void CheckForInternetConnectionAsync() {
			Debug.Log("CheckForInternetConnectionAsync::START");
			Debug.Log(connectivityUrl);
			Debug.Log(isCheckingInternet);
			Debug.Log(forcedOffline);
			Debug.Log("CheckForInternetConnectionAsync::END");
			if(string.IsNullOrEmpty(connectivityUrl)) {
				DebugConsole.LogWarning("ConnectivityManager: connectivityManager no valid connectivityUrl");
				return;
			}

			// Only one probe runs at a time, and forced offline mode suppresses probing entirely.
			if(isCheckingInternet || forcedOffline) {
				return;
			}
			
			try {
				isCheckingInternet = true;
				var client = new MyWebClient(10000);
				client.OpenReadCompleted += InternetConnectionReadComplete;
				client.OpenReadAsync(new Uri(connectivityUrl));
			} catch {
				DebugConsole.LogError("ConnectivityManager: CheckForInternetConnectionAsync failed");
				if(OnInternetConnectionChange != null) {
					OnInternetConnectionChange(false);
				}
	
				isCheckingInternet = false;
			}
		}

		/// <summary>
		/// Resets the forced offline mode.
		/// </summary>
		public void ResetForcedOfflineMode() {
			forcedOffline = false;
		}

		/// <summary>
		/// Forces the offline mode.
		/// </summary>
		public void ForceOfflineMode() {
			hasInternetConnection = false;
			forcedOffline = true;
		}

		/// <summary>
		/// Handles the completion of the internet connection check.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		private void InternetConnectionReadComplete(object sender, OpenReadCompletedEventArgs args) {
			((WebClient) sender).OpenReadCompleted -= InternetConnectionReadComplete;
			// Result is read only when Error is null, since accessing it on a failed read throws.
			if(args.Error == null && !args.Cancelled && args.Result != null) {
				args.Result.Close();
			}
			((WebClient) sender).Dispose();
			Debug.Log("InternetConnectionReadComplete");
			// While offline mode is forced, even a successful read counts as a failure; the retry
			// call then returns immediately without raising the event.
			if(args.Error == null && !forcedOffline) {
				hasInternetConnection = true;
			} else {
				Debug.Log("InternetConnectionReadComplete:: ERROR = " + args.Error);
				isCheckingInternet = false;
				internetCheckRetryCount++;
				
				// With a limit of 10, the first nine counted failures each start a new probe and
				// raise no event; on the tenth the counter resets and false is reported.
				if(internetCheckRetryCount < maxRetryCount) {
					CheckForInternetConnectionAsync();
					return;
				}
				
				internetCheckRetryCount = 0;
				Loom.QueueOnMainThread(() => {
					DebugConsole.Log("ConnectivityManager: InternetConnectionReadComplete::ERROR - " + args.Error);	
				});

				hasInternetConnection = false;
			}

			if(OnInternetConnectionChange != null) {
				OnInternetConnectionChange(hasInternetConnection);
			}

			isCheckingInternet = false;
		}
		
		/// <summary>
		/// Unity invokes this message on pause and resume; it is forwarded unchanged to
		/// OnHandlePause subscribers.
		/// </summary>
		private void OnApplicationPause(bool pause) {
			DebugConsole.Log("ConnectivityManager.OnApplicationPause:: pause = " + pause);
			if(OnHandlePause != null) {
				OnHandlePause(pause);
			}
		}
		
		#endregion
	}
}
