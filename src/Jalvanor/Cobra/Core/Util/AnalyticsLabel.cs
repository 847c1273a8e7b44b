/*
 * Collects analytics event label texts as string constants, matching the label parameter of
 * AnalyticsUtil.TrackEvent.
 */
using UnityEngine;

namespace JalvaNor.Cobra.Core.Util {
    public class AnalyticsLabel {
        public const string UpdateAvailable = "Update available";
        public const string ShowLastTrick = "Show last trick";
        public const string On = "On";
        public const string Off = "Off";
        public const string Online = "Online";
        public const string Offline = "Offline";
        /// <summary>
        /// The three values that begin with "Server: " differ from their field names in case and
        /// punctuation, and the quoted text is what a label carries.
        /// </summary>
        public const string ServerAppBlocked = "Server: app blocked";
        public const string ServerForcedOffline = "Server: forced offline";
        public const string ServerUnreachable = "Server: unreachable";
        public const string General = "General";
        public const string PictureChanged = "Picture changed";
        public const string BadgeChanged = "Badge changed";
        public const string DataChanged = "Data changed";
    }
}
