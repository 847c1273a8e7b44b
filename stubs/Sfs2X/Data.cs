// Stand-in for the SmartFox client's typed data containers (Sfs2X.Entities.Data: ISFSObject,
// SFSObject, ISFSArray, SFSArray). Written from the calls in src/; values keep their C# types.
using System;
using System.Collections.Generic;

namespace Sfs2X.Entities.Data
{
	/// <summary>A value with its kind, as GetData hands it out.</summary>
	public class SFSDataWrapper
	{
		public SFSDataWrapper (object data)
		{
			Data = data;
		}

		/// <summary>
		/// Unlike the SmartFox SFSDataWrapper, which also carries a Type code beside its Data, this
		/// wrapper holds only the value, so a value's kind is its C# type.
		/// </summary>
		public object Data { get; private set; }
	}

	public interface ISFSObject
	{
		bool ContainsKey (string key);
		SFSDataWrapper GetData (string key);
		string[] GetKeys ();
		void RemoveElement (string key);
		int GetInt (string key);
		bool GetBool (string key);
		string GetUtfString (string key);
		string[] GetUtfStringArray (string key);
		ISFSObject GetSFSObject (string key);
		ISFSArray GetSFSArray (string key);
		void PutInt (string key, int val);
		void PutBool (string key, bool val);
		void PutDouble (string key, double val);
		void PutUtfString (string key, string val);
		void PutIntArray (string key, int[] val);
		void PutUtfStringArray (string key, string[] val);
		void PutSFSObject (string key, ISFSObject val);
		void PutSFSArray (string key, ISFSArray val);
	}

	public class SFSObject : ISFSObject
	{
		private readonly Dictionary<string, SFSDataWrapper> data = new Dictionary<string, SFSDataWrapper> ();

		public bool ContainsKey (string key)
		{
			return data.ContainsKey (key);
		}

		public SFSDataWrapper GetData (string key)
		{
			SFSDataWrapper w;
			return data.TryGetValue (key, out w) ? w : null;
		}

		public string[] GetKeys ()
		{
			return new List<string> (data.Keys).ToArray ();
		}

		public void RemoveElement (string key)
		{
			data.Remove (key);
		}

		private object Get (string key)
		{
			SFSDataWrapper w = GetData (key);
			return w == null ? null : w.Data;
		}

		public int GetInt (string key) { object v = Get (key); return v == null ? 0 : (int) v; }
		public bool GetBool (string key) { object v = Get (key); return v != null && (bool) v; }
		public string GetUtfString (string key) { return (string) Get (key); }
		public string[] GetUtfStringArray (string key) { return (string[]) Get (key); }
		public ISFSObject GetSFSObject (string key) { return (ISFSObject) Get (key); }
		public ISFSArray GetSFSArray (string key) { return (ISFSArray) Get (key); }

		/// <summary>Puts a value of any kind the typed Put methods take (used by the wire).</summary>
		internal void PutValue (string key, object val)
		{
			if (key == null) {
				throw new ArgumentNullException ("key");
			}
			data [key] = new SFSDataWrapper (val);
		}

		public void PutInt (string key, int val) { PutValue (key, val); }
		public void PutBool (string key, bool val) { PutValue (key, val); }
		public void PutDouble (string key, double val) { PutValue (key, val); }
		public void PutUtfString (string key, string val) { PutValue (key, val); }
		public void PutIntArray (string key, int[] val) { PutValue (key, val); }
		public void PutUtfStringArray (string key, string[] val) { PutValue (key, val); }
		public void PutSFSObject (string key, ISFSObject val) { PutValue (key, val); }
		public void PutSFSArray (string key, ISFSArray val) { PutValue (key, val); }

		public override string ToString ()
		{
			return "[SFSObject, size: " + data.Count + "]";
		}
	}

	public interface ISFSArray
	{
		int Size ();
		int Count { get; }
		object GetElementAt (int index);
		void RemoveElementAt (int index);
		int GetInt (int index);
		bool GetBool (int index);
		string GetUtfString (int index);
		ISFSObject GetSFSObject (int index);
		ISFSArray GetSFSArray (int index);
		void AddInt (int val);
		void AddBool (bool val);
		void AddUtfString (string val);
		void AddSFSObject (ISFSObject val);
		void AddSFSArray (ISFSArray val);
	}

	public class SFSArray : ISFSArray
	{
		private readonly List<SFSDataWrapper> data = new List<SFSDataWrapper> ();

		public int Size ()
		{
			return data.Count;
		}

		public int Count {
			get { return data.Count; }
		}

		public object GetElementAt (int index)
		{
			return data [index].Data;
		}

		public void RemoveElementAt (int index)
		{
			data.RemoveAt (index);
		}

		public int GetInt (int index) { return (int) data [index].Data; }
		public bool GetBool (int index) { return (bool) data [index].Data; }
		public string GetUtfString (int index) { return (string) data [index].Data; }
		public ISFSObject GetSFSObject (int index) { return (ISFSObject) data [index].Data; }
		public ISFSArray GetSFSArray (int index) { return (ISFSArray) data [index].Data; }

		public void AddInt (int val) { data.Add (new SFSDataWrapper (val)); }
		public void AddBool (bool val) { data.Add (new SFSDataWrapper (val)); }
		public void AddUtfString (string val) { data.Add (new SFSDataWrapper (val)); }
		public void AddSFSObject (ISFSObject val) { data.Add (new SFSDataWrapper (val)); }
		public void AddSFSArray (ISFSArray val) { data.Add (new SFSDataWrapper (val)); }

		/// <summary>Adds a value of any kind a variable may hold (used to carry variables in arrays).</summary>
		internal void AddValue (object val)
		{
			data.Add (new SFSDataWrapper (val));
		}

		public override string ToString ()
		{
			return "[SFSArray, size: " + data.Count + "]";
		}
	}
}
