/*
 * Pairs a trigger string with an action string and an optional value, either read from a region's
 * behaviour elements or added through RegionBase.AddBehaviour. The constants name known triggers
 * and actions. RegionBase matches the stored trigger with exact string equality.
 */
using System.Globalization;

namespace JalvaNor.Cobra.Game.Model.Region
{
	public class RegionBehaviour
	{
		public const string TRIGGER_CARD_ENTER = "CARD_ENTER";
		public const string TRIGGER_CARD_EXIT = "CARD_EXIT";
		public const string TRIGGER_CARD_INDEX_CHANGED = "CARD_INDEX_CHANGED";
		public const string TRIGGER_CARD_CLICK = "CARD_CLICK";

		public const string ACTION_FACE_UP = "FACE_UP";
		public const string ACTION_FACE_DOWN = "FACE_DOWN";
		public const string ACTION_DISABLE_CARD = "DISABLE_CARD";
		public const string ACTION_ENABLE_CARD = "ENABLE_CARD";
		public const string ACTION_SET_CARD_ROTATABLE = "SET_CARD_ROTATABLE";
		public const string ACTION_SCALE_CARD_TO = "SCALE_CARD_TO";
		public const string ACTION_DEAL = "DEAL";
		public const string ACTION_ROTATE = "ROTATE";
		
		/// <summary>
		/// The fields are public as well as exposed through read-only properties;
		/// RegionBase.RemoveBehaviour reads the trigger field directly.
		/// </summary>
		public string trigger;
		public string action;
		/// <summary>
		/// Null when no value was given.
		/// </summary>
		public string value;

		public RegionBehaviour(string trigger, string action)
			: this(trigger, action, null)
		{
		}

		public RegionBehaviour(string trigger, string action, string value)
		{
			this.trigger = trigger;
			this.action = action;
			this.value = value;
		}

		public string Trigger
		{
			get { return trigger; }
		}

		public string Action
		{
			get { return action; }
		}
		
		public string Value
		{
			get { return value; }
		}
		
		public bool ValueAsBool
		{
			// Only an exact "true" or "TRUE" counts; "True", any other text and null all read as
			// false.
			get { return value == "true" || value == "TRUE"; }
		}
		
		/// <summary>
		/// Read with the invariant culture; float.Parse throws when the value is null or not a number.
		/// </summary>
		public float ValueAsFloat
		{
			get { return float.Parse(value, CultureInfo.InvariantCulture); }
		}
	}
}
