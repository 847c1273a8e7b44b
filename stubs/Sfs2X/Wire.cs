// The wire between the SmartFox client stand-in (SmartFox.cs) and the server stand-in (Server.cs),
// the stand-ins' own: one SFSObject a line, as JSON whose every value is tagged with its kind
// ({"i":1}, {"b":true}, {"s":"x"}, {"S":["x"]}, {"o":{...}}, {"a":[...]}, null). A request is an
// object with its "op"; an event is one with its "type" and "params".
using System;
using System.Text.Json.Nodes;

namespace Sfs2X.Entities.Data
{
	internal static class SFSWire
	{
		/// <summary>An object of the given names and values (name, value, name, value, ...).</summary>
		internal static SFSObject Message (params object[] namesAndValues)
		{
			SFSObject obj = new SFSObject ();
			for (int i = 0; i + 1 < namesAndValues.Length; i += 2) {
				obj.PutValue ((string) namesAndValues [i], namesAndValues [i + 1]);
			}
			return obj;
		}

		/// <summary>A name and a value as a two-element array (how variables travel).</summary>
		internal static SFSArray Pair (string name, object value)
		{
			SFSArray pair = new SFSArray ();
			pair.AddUtfString (name);
			pair.AddValue (value);
			return pair;
		}

		internal static string Write (ISFSObject obj)
		{
			return ToJson (obj).ToJsonString ();
		}

		internal static SFSObject Read (string line)
		{
			return (SFSObject) FromJson (JsonNode.Parse (line));
		}

		private static JsonNode ToJson (object value)
		{
			if (value == null) return null;
			if (value is bool b) return new JsonObject { ["b"] = b };
			if (value is int i) return new JsonObject { ["i"] = i };
			if (value is short h) return new JsonObject { ["h"] = h };
			if (value is double d) return new JsonObject { ["d"] = d };
			if (value is string s) return new JsonObject { ["s"] = s };
			if (value is int[] ints) {
				JsonArray list = new JsonArray ();
				foreach (int n in ints) list.Add (n);
				return new JsonObject { ["I"] = list };
			}
			if (value is string[] strings) {
				JsonArray list = new JsonArray ();
				foreach (string n in strings) list.Add (n);
				return new JsonObject { ["S"] = list };
			}
			if (value is ISFSObject obj) {
				JsonObject fields = new JsonObject ();
				foreach (string key in obj.GetKeys ()) fields [key] = ToJson (obj.GetData (key).Data);
				return new JsonObject { ["o"] = fields };
			}
			if (value is ISFSArray arr) {
				JsonArray list = new JsonArray ();
				for (int n = 0; n < arr.Size (); n++) list.Add (ToJson (arr.GetElementAt (n)));
				return new JsonObject { ["a"] = list };
			}
			throw new ArgumentException ("Unsupported value type: " + value.GetType ().FullName);
		}

		private static object FromJson (JsonNode node)
		{
			if (node == null) return null;
			foreach (var tagged in node.AsObject ()) {
				JsonNode v = tagged.Value;
				switch (tagged.Key) {
				case "b": return v.GetValue<bool> ();
				case "i": return v.GetValue<int> ();
				case "h": return v.GetValue<short> ();
				case "d": return v.GetValue<double> ();
				case "s": return v.GetValue<string> ();
				case "I": {
					JsonArray list = v.AsArray ();
					int[] ints = new int[list.Count];
					for (int n = 0; n < ints.Length; n++) ints [n] = list [n].GetValue<int> ();
					return ints;
				}
				case "S": {
					JsonArray list = v.AsArray ();
					string[] strings = new string[list.Count];
					for (int n = 0; n < strings.Length; n++) strings [n] = list [n] == null ? null : list [n].GetValue<string> ();
					return strings;
				}
				case "o": {
					SFSObject obj = new SFSObject ();
					foreach (var field in v.AsObject ()) obj.PutValue (field.Key, FromJson (field.Value));
					return obj;
				}
				case "a": {
					SFSArray arr = new SFSArray ();
					foreach (JsonNode item in v.AsArray ()) arr.AddValue (FromJson (item));
					return arr;
				}
				}
			}
			throw new FormatException ("Not a tagged value: " + node.ToJsonString ());
		}
	}
}
