/*
 * Checks reachability by starting an asynchronous read of a given URL and storing the result in
 * shared static state. The completion handler sets the flag and raises
 * OnInternetConnectionCheckComplete. If starting the request throws, listeners get false at once
 * and the flag is left unchanged. ForceOfflineMode pins the result to false for every check that
 * completes after it is called.
 */
using System;
using System.Net;

namespace JalvaNor.Cobra.Core.Util{
	public class ConnectivityUtil {
		public delegate void InternetConnectionCheckCompleteDelegate(bool connected);
		
		private static bool hasInternetConnection = false;
		private static bool forcedOffline = false;
		
		public static event InternetConnectionCheckCompleteDelegate OnInternetConnectionCheckComplete;
		
		public static void CheckForInternetConnectionAsync(string url) {
			try {
				WebClient wc = new WebClient();
				wc.OpenReadCompleted += InternetConnectionReadComplete;
				wc.OpenReadAsync(new Uri(url));
			}
			catch(Exception e) {
				if(OnInternetConnectionCheckComplete != null) {
					OnInternetConnectionCheckComplete(false);
				}
			}
		}
		
		public static void ForceOfflineMode() {
			ConnectivityUtil.hasInternetConnection = false;
			ConnectivityUtil.forcedOffline = true;
		}
		
		private static void InternetConnectionReadComplete(object sender, OpenReadCompletedEventArgs args) {
			WebClient client = (WebClient)sender;
			client.OpenReadCompleted -= InternetConnectionReadComplete;
			// A request that succeeds is still reported as offline once ForceOfflineMode has been
			// called.
			if(args.Error == null && ConnectivityUtil.forcedOffline == false) {
				ConnectivityUtil.hasInternetConnection = true;
			}
			else {
				ConnectivityUtil.hasInternetConnection = false;
			}
			
			if(OnInternetConnectionCheckComplete != null) {
				OnInternetConnectionCheckComplete(ConnectivityUtil.hasInternetConnection);
			}
		}
		
		public static bool HasInternetConnection {
			get {
				return (ConnectivityUtil.hasInternetConnection);
			}
		}
	}
}
