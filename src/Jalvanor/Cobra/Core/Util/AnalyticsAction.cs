/*
 * Collects analytics event action names as string constants, matching the action parameter of
 * AnalyticsUtil.TrackEvent.
 */
using UnityEngine;

namespace JalvaNor.Cobra.Core.Util {
    public class AnalyticsAction {
        /// <summary>
        /// Being const, each value is copied into the code that reads it at compile time, so a
        /// changed string reaches callers in other assemblies only after they are rebuilt.
        /// </summary>
        public const string Start = "Start";
        public const string Announcement = "Announcement";
        public const string ConnectivityCheck = "Connectivity check";
        public const string Details = "Details";
        public const string Level = "Level";
        public const string Achievement = "Achievement";
        public const string Change = "Change";
        public const string Touchcode = "Touchcode";
        public const string Code = "Code";
        public const string Save = "Save";
        public const string RequestChange = "Request change";
        public const string TogglePlayAll = "Toggle play all";
        public const string ToggleSound = "Toggle sound";
        public const string LoadContent = "Load content";
        public const string MarkAsRead = "Mark as read";
    }
}
