/*
 * Collects analytics event category names as string constants, matching the category parameter of
 * AnalyticsUtil.TrackEvent.
 */
using UnityEngine;

namespace JalvaNor.Cobra.Core.Util {
    public class AnalyticsCategory {
        public const string App = "App";
        public const string Preloader = "Preloader";
        public const string Tournaments = "Tournaments";
        public const string Achievements = "Achievements";
        public const string Theme = "Theme";
        public const string Unlock = "Unlock";
        /// <summary>
        /// Several values contain spaces and differ from their field names, and TrackEvent passes
        /// on the string, not the field name.
        /// </summary>
        public const string EditProfile = "Edit profile";
        public const string ChangePassword = "Change password";
        public const string HowToPlay = "How to play";
        public const string Messages = "Messages";
        public const string QuickChat = "Quick chat";
        public const string Game = "Game";
        public const string GameScore = "Game score";
    }
}
