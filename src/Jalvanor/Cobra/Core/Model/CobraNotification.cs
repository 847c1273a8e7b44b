/*
 * Carries a notification's target user key, alert text and button keys with text arguments, badge
 * count, sound and an optional string map.
 */
using System.Collections.Generic;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraNotification
	{
		public string UserKey;
		public string AlertButtonKey;
		public string AlertTextKey;
		public string[] AlertTextArgs;
		public int Badge;
		public string Sound;
		public Dictionary<string, string> Data;

		/// <summary>
		/// Data stays null unless assigned afterwards.
		/// </summary>
		public CobraNotification(string userKey, string alertButtonKey, string alertTextKey, string[] alertTextArgs, int badge, string sound)
		{
			UserKey = userKey;
			AlertButtonKey = alertButtonKey;
			AlertTextKey = alertTextKey;
			AlertTextArgs = alertTextArgs;
			Badge = badge;
			Sound = sound;
		}
	}
}
