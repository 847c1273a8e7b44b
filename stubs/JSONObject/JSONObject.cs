// Stand-in for the JSONObject asset (a JSON value class in the global namespace). Written from
// its callers: a value is null, a string, a number, a bool, an object (keys and list side by
// side, in order) or an array (list). Text is parsed with System.Text.Json and printed as JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type
	{
		NULL,
		STRING,
		NUMBER,
		OBJECT,
		ARRAY,
		BOOL
	}

	public Type type = Type.NULL;
	/// <summary>The children of an object or array; for an object, keys holds their names at the same index.</summary>
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	/// <summary>Whether the number is whole (then i holds it exactly).</summary>
	public bool useInt;
	public long i;
	public bool b;
	private double number;

	public JSONObject ()
	{
	}

	/// <summary>Parses the text; text that is not JSON gives a null value.</summary>
	public JSONObject (string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		if (string.IsNullOrEmpty (json)) {
			return;
		}
		try {
			using (JsonDocument doc = JsonDocument.Parse (json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip })) {
				Read (doc.RootElement);
			}
		} catch (JsonException e) {
			Console.Error.WriteLine ("JSONObject: not JSON: " + e.Message);
		}
	}

	public float n {
		get { return (float) number; }
	}

	public float f {
		get { return (float) number; }
	}

	/// <summary>The value as a plain object: string, number, bool, null, or this object for a container.</summary>
	public object o {
		get {
			switch (type) {
			case Type.STRING: return str;
			case Type.NUMBER: return useInt ? (object) i : number;
			case Type.BOOL: return b;
			case Type.NULL: return null;
			default: return this;
			}
		}
	}

	public int Count {
		get { return list == null ? 0 : list.Count; }
	}

	public JSONObject this [string name] {
		get { return GetField (name); }
	}

	public JSONObject this [int index] {
		get { return list [index]; }
	}

	private void Read (JsonElement e)
	{
		switch (e.ValueKind) {
		case JsonValueKind.Object:
			MakeContainer (Type.OBJECT);
			foreach (JsonProperty p in e.EnumerateObject ()) {
				JSONObject child = new JSONObject ();
				child.Read (p.Value);
				keys.Add (p.Name);
				list.Add (child);
			}
			break;
		case JsonValueKind.Array:
			MakeContainer (Type.ARRAY);
			foreach (JsonElement item in e.EnumerateArray ()) {
				JSONObject child = new JSONObject ();
				child.Read (item);
				list.Add (child);
			}
			break;
		case JsonValueKind.String:
			type = Type.STRING;
			str = e.GetString ();
			break;
		case JsonValueKind.Number:
			long whole;
			if (e.TryGetInt64 (out whole)) {
				SetNumber (whole);
			} else {
				type = Type.NUMBER;
				number = e.GetDouble ();
			}
			break;
		case JsonValueKind.True:
		case JsonValueKind.False:
			type = Type.BOOL;
			b = e.GetBoolean ();
			break;
		}
	}

	private void MakeContainer (Type t)
	{
		type = t;
		if (list == null) {
			list = new List<JSONObject> ();
		}
		if (t == Type.OBJECT && keys == null) {
			keys = new List<string> ();
			for (int k = 0; k < list.Count; k++) {
				keys.Add (k.ToString (CultureInfo.InvariantCulture));
			}
		}
	}

	private void SetNumber (long value)
	{
		type = Type.NUMBER;
		useInt = true;
		i = value;
		number = value;
	}

	private static JSONObject Of (string value)
	{
		JSONObject o = new JSONObject ();
		if (value != null) {
			o.type = Type.STRING;
			o.str = value;
		}
		return o;
	}

	private static JSONObject Of (long value)
	{
		JSONObject o = new JSONObject ();
		o.SetNumber (value);
		return o;
	}

	private static JSONObject Of (double value)
	{
		JSONObject o = new JSONObject ();
		o.type = Type.NUMBER;
		o.number = value;
		return o;
	}

	/// <summary>A float keeps the digits it shows (0.1f prints as 0.1).</summary>
	private static JSONObject Of (float value)
	{
		return Of (double.Parse (value.ToString ("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
	}

	private static JSONObject Of (bool value)
	{
		JSONObject o = new JSONObject ();
		o.type = Type.BOOL;
		o.b = value;
		return o;
	}

	/// <summary>Makes this value an object if it is not one, and appends the field (a name may repeat).</summary>
	public void AddField (string name, JSONObject obj)
	{
		MakeContainer (Type.OBJECT);
		keys.Add (name);
		list.Add (obj ?? new JSONObject ());
	}

	public void AddField (string name, string val) { AddField (name, Of (val)); }
	public void AddField (string name, int val) { AddField (name, Of ((long) val)); }
	public void AddField (string name, long val) { AddField (name, Of (val)); }
	public void AddField (string name, float val) { AddField (name, Of (val)); }
	public void AddField (string name, double val) { AddField (name, Of (val)); }
	public void AddField (string name, bool val) { AddField (name, Of (val)); }

	/// <summary>Replaces the first field of that name, or adds it.</summary>
	public void SetField (string name, JSONObject obj)
	{
		int index = keys == null ? -1 : keys.IndexOf (name);
		if (index == -1) {
			AddField (name, obj);
		} else {
			list [index] = obj ?? new JSONObject ();
		}
	}

	public void SetField (string name, bool val) { SetField (name, Of (val)); }

	/// <summary>The first field of that name, or null.</summary>
	public JSONObject GetField (string name)
	{
		int index = type == Type.OBJECT ? keys.IndexOf (name) : -1;
		return index == -1 ? null : list [index];
	}

	public bool HasField (string name)
	{
		return GetField (name) != null;
	}

	/// <summary>Makes a null value an array, and appends the element (to an object, under its index as name).</summary>
	public void Add (JSONObject obj)
	{
		if (type != Type.OBJECT) {
			MakeContainer (Type.ARRAY);
		} else {
			keys.Add (list.Count.ToString (CultureInfo.InvariantCulture));
		}
		list.Add (obj ?? new JSONObject ());
	}

	public void Add (string val) { Add (Of (val)); }
	public void Add (int val) { Add (Of ((long) val)); }
	public void Add (long val) { Add (Of (val)); }
	public void Add (float val) { Add (Of (val)); }
	public void Add (double val) { Add (Of (val)); }
	public void Add (bool val) { Add (Of (val)); }

	/// <summary>Empties an object or array.</summary>
	public void Clear ()
	{
		if (list != null) {
			list.Clear ();
		}
		if (keys != null) {
			keys.Clear ();
		}
	}

	public string Print (bool pretty = false)
	{
		StringBuilder sb = new StringBuilder ();
		Print (sb, pretty, 0);
		return sb.ToString ();
	}

	public override string ToString ()
	{
		return Print ();
	}

	private void Print (StringBuilder sb, bool pretty, int depth)
	{
		switch (type) {
		case Type.STRING:
			PrintString (sb, str);
			break;
		case Type.NUMBER:
			if (useInt) {
				sb.Append (i.ToString (CultureInfo.InvariantCulture));
			} else if (double.IsNaN (number) || double.IsInfinity (number)) {
				sb.Append ("null");
			} else {
				sb.Append (number.ToString ("R", CultureInfo.InvariantCulture));
			}
			break;
		case Type.BOOL:
			sb.Append (b ? "true" : "false");
			break;
		case Type.OBJECT:
		case Type.ARRAY:
			bool isObject = type == Type.OBJECT;
			sb.Append (isObject ? '{' : '[');
			for (int k = 0; k < list.Count; k++) {
				if (k > 0) {
					sb.Append (',');
				}
				if (pretty) {
					sb.Append ('\n').Append ('\t', depth + 1);
				}
				if (isObject) {
					PrintString (sb, keys [k]);
					sb.Append (pretty ? ": " : ":");
				}
				(list [k] ?? new JSONObject ()).Print (sb, pretty, depth + 1);
			}
			if (pretty && list.Count > 0) {
				sb.Append ('\n').Append ('\t', depth);
			}
			sb.Append (isObject ? '}' : ']');
			break;
		default:
			sb.Append ("null");
			break;
		}
	}

	private static void PrintString (StringBuilder sb, string s)
	{
		sb.Append ('"');
		foreach (char c in s ?? string.Empty) {
			switch (c) {
			case '"': sb.Append ("\\\""); break;
			case '\\': sb.Append ("\\\\"); break;
			case '\n': sb.Append ("\\n"); break;
			case '\r': sb.Append ("\\r"); break;
			case '\t': sb.Append ("\\t"); break;
			case '\b': sb.Append ("\\b"); break;
			case '\f': sb.Append ("\\f"); break;
			default:
				if (c < ' ') {
					sb.Append ("\\u").Append (((int) c).ToString ("x4"));
				} else {
					sb.Append (c);
				}
				break;
			}
		}
		sb.Append ('"');
	}
}
