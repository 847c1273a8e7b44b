// Stand-in for the SmartFox client's user and room variables (Sfs2X.Entities.Variables).
// A variable holds null, bool, int, double, string, an SFSObject or an SFSArray; any other
// value is refused when the variable is made, as the client refuses to send it.
using System;
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
	public interface UserVariable
	{
		string Name { get; }
		object Value { get; }
		int GetIntValue ();
		bool GetBoolValue ();
		ISFSObject GetSFSObjectValue ();
		ISFSArray GetSFSArrayValue ();
	}

	public interface RoomVariable : UserVariable
	{
	}

	public class SFSUserVariable : UserVariable
	{
		private readonly string name;
		private readonly object value;

		public SFSUserVariable (string name, object val)
		{
			if (name == null) {
				throw new ArgumentNullException ("name");
			}
			if (!(val == null || val is bool || val is int || val is double || val is string || val is ISFSObject || val is ISFSArray)) {
				throw new ArgumentException ("Unsupported variable value type: " + val.GetType ().FullName);
			}
			this.name = name;
			this.value = val;
		}

		public string Name { get { return name; } }
		public object Value { get { return value; } }
		public int GetIntValue () { return (int) value; }
		public bool GetBoolValue () { return (bool) value; }
		public ISFSObject GetSFSObjectValue () { return (ISFSObject) value; }
		public ISFSArray GetSFSArrayValue () { return (ISFSArray) value; }

		public override string ToString ()
		{
			return "[Var: " + name + ", value: " + value + "]";
		}
	}

	public class SFSRoomVariable : SFSUserVariable, RoomVariable
	{
		public SFSRoomVariable (string name, object val) : base (name, val)
		{
		}
	}
}
