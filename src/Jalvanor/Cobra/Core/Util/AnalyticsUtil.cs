/*
 * Wraps the GoogleAnalyticsV3 singleton in static helpers that set the bundle version, start and
 * stop sessions, and log screen views and events. Each helper looks up the instance on every call.
 * When the instance is missing, the helper writes an error through Log and sends nothing, so the
 * call does not throw. Event calls pass through overloads that supply a null label and a zero
 * value.
 */
using UnityEngine;

namespace JalvaNor.Cobra.Core.Util {
	public class AnalyticsUtil {
		/// <summary>
		/// Sets nothing and sends nothing: it only reports through Log when the instance is
		/// missing.
		/// </summary>
		[System.Obsolete]
		public static void InitGoogleAnalytics(string trackingCode) {
			if(GoogleAnalyticsV3.getInstance() == null) {
				Log.Error("GoogleAnalyticsV3.getInstance() == null\nMake sure the GAv3 prefab is in the first scene and no GA code is called from the Awake() (Initialization happens in the Awake()).");
			}
		}

		public static void SetBundleVersion(string version) {
			if(GoogleAnalyticsV3.getInstance() != null) {
				GoogleAnalyticsV3.getInstance().bundleVersion = version;
			} else {
				Log.Error("GoogleAnalyticsV3.getInstance() == null\nFailed to set bundle version.");
			}
		}
		
		public static void StartSession() {
			if(GoogleAnalyticsV3.getInstance()) {
				GoogleAnalyticsV3.getInstance().StartSession();
			} else {
				Log.Error("GoogleAnalyticsV3.getInstance() == null\nFailed to start session.");
			}
		}
		
		public static void StopSession() {
			if(GoogleAnalyticsV3.getInstance()) {
				GoogleAnalyticsV3.getInstance().StopSession();
			} else {
				Log.Error("GoogleAnalyticsV3.getInstance() == null\nFailed to stop session.");
			}
		}

		public static void TrackView(string id) {
			if(GoogleAnalyticsV3.getInstance()) {
				GoogleAnalyticsV3.getInstance().LogScreen(new AppViewHitBuilder().SetScreenName(id));
			} else {
				Log.Error("GoogleAnalyticsV3.getInstance() == null\nFailed to track view\nID : " + id);
			}
		}

		public static void TrackEvent(string category, string action) {
			// The shorter overloads fill in the missing arguments. For example,
			// TrackEvent(AnalyticsCategory.Game, AnalyticsAction.Save) reaches the four-argument
			// overload as ("Game", "Save", null, 0).
			TrackEvent(category, action, null, 0);
		}

		public static void TrackEvent(string category, string action, string label) {
			TrackEvent(category, action, label, 0);
		}

		public static void TrackEvent(string category, string action, string label, long value) {
			if(GoogleAnalyticsV3.getInstance()) {
				GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory(category).SetEventAction(action).SetEventLabel(label).SetEventValue(value));
			} else {
				Log.Error("GoogleAnalyticsV3.getInstance() == null\nFailed to track event\nCategory : " + category + "\nAction : " + action + "\nLabel : " + label + "\nValue : " + value);
			}
		}
	}
}
