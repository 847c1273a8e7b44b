using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Game.Model.RegionObject.Trumps
{
	public class TrumpsCard : RegionObjectBase
	{
		private List<TrumpsCardUnit> _units = new List<TrumpsCardUnit>();
		private string _name = string.Empty;
		private string _collection = string.Empty;
		private int _number = -1;
		private string _image = string.Empty;
		private string _info = string.Empty;
		private string _copyright = string.Empty;
		
		public TrumpsCard()
		{
		}

		public TrumpsCard(TrumpsCard data) : base(data)
		{
			foreach (TrumpsCardUnit unit in data._units)
			{
				// The new units keep type, amount, name, units and win direction but no text
				// meshes, so changing a copy's amount leaves the original untouched.
				_units.Add(new TrumpsCardUnit(unit.Type, unit.Amount, unit.Name, unit.Units, string.Empty, unit.HigherWins));
			}
			_name = data._name;
			_collection = data._collection;
			_number = data._number;
			_image = data._image;
			_info = data._info;
			_copyright = data._copyright;
		}

		public override RegionObjectBase Copy()
		{
			return new TrumpsCard(this);
		}

		public override void ParseFromXmlElement (XmlElement element)
		{
			// The base parse clears the properties and stores every attribute, so name and the
			// other attributes are also available as properties.
			base.ParseFromXmlElement (element);

			_name = element.GetAttribute("name");
			_collection = element.GetAttribute("card_collection");
			// A missing or non-numeric card_number leaves _number at 0, because TryParse writes 0
			// on failure.
			int.TryParse(element.GetAttribute("card_number"), out _number);

			// The image, info and units children are required: if one is missing, [0] is null and
			// the next member access throws NullReferenceException.
			_image = element.GetElementsByTagName("image")[0].InnerText;
			_info = element.GetElementsByTagName("info")[0].InnerText;
			XmlNodeList units = element.GetElementsByTagName("units");
			XmlElement unitsEl = units[0] as XmlElement;
			// Collects unit elements at any depth, but only under the first units element.
			XmlNodeList unitList = unitsEl.GetElementsByTagName("unit");
			
			for (int i = 0; i < unitList.Count; i++)
			{
				_units.Add(new TrumpsCardUnit(unitList.Item(i) as XmlElement));
			}
		}
		
		/// <summary>
		/// Applies the shared unit type table to each unit; units whose type is not in the table
		/// keep their own values.
		/// </summary>
		public void SetUnitData(Dictionary<int, TrumpsCardUnit> unitData)
		{
			foreach (TrumpsCardUnit unit in _units)
			{
				unit.SetUnitData(unitData);
			}
		}
		
		public List<TrumpsCardUnit> Units
		{
			get { return _units; }
		}
		
		public string Name
		{
			get { return _name; }
		}
		
		public string Collection
		{
			get { return _collection; }
		}
		
		public int Number
		{
			get { return _number; }
		}
		
		public string Image
		{
			get { return _image; }
		}
		
		public string Info
		{
			get { return _info; }
		}
		
		public string Copyright
		{
			get { return _copyright; }
			set { _copyright = value; }
		}
	}
}
