/*
 * One scored value on a trumps card: a unit type number, an amount, a display name, unit text and
 * whether higher wins. The same class also serves as an entry in the shared type table parsed from
 * unitType elements, and SetUnitData copies name, units and win direction from that table.
 * Optional tk2dTextMesh links display the amount and name. Assigning a mesh writes the current
 * text at once, and IncreaseAmount refreshes the amount text and plays a punch-scale animation.
 */
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Cobra.Game.Model.RegionObject.Trumps
{
	public class TrumpsCardUnit
	{
		private int _type;
		private float _amount;
		private string _name;
		private string _units;
		private bool _higherWins;
		
		private tk2dTextMesh _amountTextMesh;
		private tk2dTextMesh _nameTextMesh;
		
		/// <summary>
		/// Defaults to an empty name and units, with higher wins set to true.
		/// </summary>
		public TrumpsCardUnit(int t, float a)
		{
			_type = t;
			_amount = a;
			_name = string.Empty;
			_units = string.Empty;
			_higherWins = true;
		}
		
		public TrumpsCardUnit(int t, float a, string n, string u, string i, bool hw) : this(t,a)
		{
			_name = n;
			_units = u;
			_higherWins = hw;
		}
		
		/// <summary>
		/// Starts from the same defaults, then reads each attribute that is present.
		/// </summary>
		public TrumpsCardUnit(XmlElement element)
		{
			_type = 0;
			_amount = 0f;
			_name = string.Empty;
			_units = string.Empty;
			_higherWins = true;
			
			if (element.HasAttribute("type"))
			{
				// TryParse writes 0 on failure, so a non-numeric type becomes 0.
				int.TryParse(element.GetAttribute("type"), out _type);
			}
			
			if (element.HasAttribute("amount"))
			{
				// Uses the invariant culture and allows thousands separators, so "1,250.5" reads
				// as 1250.5; unparsable text sets 0.
				float.TryParse(element.GetAttribute("amount"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _amount);
			}
			
			if (element.HasAttribute("name"))
			{
				_name = element.GetAttribute("name");
			}

			if (element.HasAttribute("units"))
			{
				_units = element.GetAttribute("units");
			}

			if (element.HasAttribute("higherWins"))
			{
				// A present but unparsable value such as "yes" sets false, not the default true.
				bool.TryParse(element.GetAttribute("higherWins"), out _higherWins);
			}
		}
		
		public void SetUnitData (Dictionary<int, TrumpsCardUnit> unitTypes)
		{
			TrumpsCardUnit tcu;
			// Only a unit whose type exists in the table is changed, and the amount is never taken
			// from the table.
			if (unitTypes.TryGetValue(_type, out tcu))
			{
				_name = tcu.Name;
				_units = tcu.Units;
				_higherWins = tcu.HigherWins;
			}
		}
		
		/// <summary>
		/// A negative argument lowers the amount; the text and the animation run only when an
		/// amount mesh is attached.
		/// </summary>
		public void IncreaseAmount(float amount)
		{
			_amount += amount;
			
			if (_amountTextMesh != null)
			{
				_amountTextMesh.text = _amount.ToString();
				iTween.PunchScale(_amountTextMesh.gameObject, iTween.Hash("x", 1, "y", 1, "time", 2));
			}
		}
		
		public int Type
		{
			get { return _type; }
		}
		
		public float Amount
		{
			get { return _amount; }
		}
		
		public string Name
		{
			get { return _name; }
		}
		
		public string Units
		{
			get { return _units; }
		}
		
		public bool HigherWins
		{
			get { return _higherWins; }
		}
		
		public tk2dTextMesh AmountTextMesh
		{
			get { return _amountTextMesh; }
			// Assigning null throws NullReferenceException, because the text is written right
			// after the value is stored.
			set
			{
				_amountTextMesh = value;
				_amountTextMesh.text = _amount.ToString();
			}
		}
		
		public tk2dTextMesh NameTextMesh
		{
			get { return _nameTextMesh; }
			set
			{
				_nameTextMesh = value;
				_nameTextMesh.text = _name;
			}
		}
	}
}
