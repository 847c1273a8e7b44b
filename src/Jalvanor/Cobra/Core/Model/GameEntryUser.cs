/*
 * Holds one participant's result in a game entry: a user key, an optional competition key, a
 * status code and two integer values, converted to and from JSONObject.
 */
using System;

namespace JalvaNor.Cobra.Core.Model
{
	public class GameEntryUser
	{

		private string _userKey = string.Empty;
		private string _competitionKey;
		private int _status;
		private int _value1;
		private int _value2;

		/// <summary>
		/// These are the status codes for SetStatus. A new instance holds 0, which equals STARTED.
		/// </summary>
		public static int STARTED = 0;
		public static int FINISHED = 1;
		public static int ABANDONED = 2;

		public GameEntryUser(string userKey, string competition){
			_userKey = userKey;
			_competitionKey = competition;
		}

		public GameEntryUser(CobraUser user, string competition)
		{
			// A null user leaves the key as the empty string rather than null.
			if (user != null){
				_userKey = user.Key;
			}

			_competitionKey = competition;
		}

		public void SetStatus(int status){
			_status = status;
		}

		public void SetValue1(int value){
			_value1 = value;
		}

		public void SetValue2(int value2){
			_value2 = value2;
		}
		
		public string ToJSONString()
		{
			return ToJSON().ToString();
		}
		
		public JSONObject ToJSON()
		{
			JSONObject userEntry = new JSONObject();
			
			userEntry.AddField("user", _userKey);
			userEntry.AddField("status", _status);
			userEntry.AddField("value1", _value1);
			userEntry.AddField("value2", _value2);
			// Competition is written only when set, and FromJSON turns its absence back into null.
			if (_competitionKey != null) {
				userEntry.AddField("competition", _competitionKey);
			}
			return userEntry;
		}
		
		public static GameEntryUser FromJSON(JSONObject o)
		{
			String compKey = o.HasField("competition") ? o["competition"].str : null;
			GameEntryUser result = new GameEntryUser(o["user"].str, compKey);
			
			// Values arrive as floats and are truncated to int by these casts.
			result.SetStatus((int) o["status"].f);
			result.SetValue1((int) o["value1"].f);
			result.SetValue2((int) o["value2"].f);
			
			return result;
		}

	}
}
