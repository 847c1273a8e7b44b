/*
 * Base for every object placed in a region, keeping all its data as string properties in the
 * inherited property list. ParseFromXmlElement fills them from an element's attributes, and the
 * typed accessors read and write them by key. Copy and Equals are virtual, so subclasses can clone
 * to their own type and compare by their own fields.
 */
using System.Xml;

namespace JalvaNor.Cobra.Game.Model.RegionObject
{
	public class RegionObjectBase : PropertyList
	{
		protected const string keyFront = "front";
		protected const string keyBack = "back";
		protected const string keyId = "id";
		protected const string keyValue = "value";

		public RegionObjectBase()
		{
		}

		public RegionObjectBase(RegionObjectBase data) : base(data)
		{
			
		}
		
		public int Value
		{
			get { return GetPropertyAsInt(keyValue); }
			// Stored as text; the getter converts it back through GetPropertyAsInt.
			set { SetProperty(keyValue, value.ToString()); }
		}
		
		public string Id
		{
			get { return GetProperty(keyId); }
			set  { SetProperty(keyId, value); }
		}

		public string Front
		{
			get { return GetProperty(keyFront); }
			set { SetProperty(keyFront, value); }
		}
		
		public string Back
		{
			get { return GetProperty(keyBack); }
			set { SetProperty(keyBack, value); }
		}
		
		public virtual RegionObjectBase Copy()
		{
			return new RegionObjectBase(this);
		}

		public virtual void ParseFromXmlElement(XmlElement element)
		{
			ParseFromXmlElement(element, string.Empty, string.Empty);
		}
		
		public virtual void ParseFromXmlElement(XmlElement element, string defaultBack)
		{
			ParseFromXmlElement(element, defaultBack, string.Empty);
		}
		
		/// <summary>
		/// Clears old properties, sets the defaults, then copies each attribute by name. A front or
		/// back attribute therefore overrides its default, and every other attribute, such as id or
		/// value, becomes a property too.
		/// </summary>
		public virtual void ParseFromXmlElement(XmlElement element, string defaultBack, string defaultFront)
		{
			Properties.Clear();
			
			Front = defaultFront;
			Back = defaultBack;
			
			foreach (XmlNode attr in element.Attributes)
			{
				SetProperty(attr.Name, attr.Value);
			}
		}

		public virtual bool Equals(RegionObjectBase obj)
		{
			RegionObjectBase rob = obj;
			if (rob == null)
			{
				return false;
			}
			// Base equality is by Id alone; ClassicCard compares suit and rank instead.
			return Id == rob.Id;
		}
		
		public override string ToString ()
		{
			return string.Format ("[RegionObjectBase: Id={0}]", Id);
		}
	}
}
