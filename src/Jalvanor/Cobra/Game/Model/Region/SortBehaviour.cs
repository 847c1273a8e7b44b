/*
 * Describes one sort option of a region: its type name, stored lowercased, and whether it is the
 * default that RegionBase.GetDefaultSort returns.
 */
using System.Xml;

namespace JalvaNor.Cobra.Game.Model.Region
{
	public class SortBehaviour
	{
		private string type;
		private bool isDefault;

		public SortBehaviour()
		{
		}
		
		public void ParseFromElement(XmlElement element)
		{
			string type = element.GetAttribute("type");
			// Lowercased, so callers of RegionBase.GetSort must pass lowercase types; a missing
			// attribute yields an empty string, so no null reaches ToLowerInvariant.
			this.type = type.ToLowerInvariant();

			isDefault = XmlUtil.GetAttributeAsBool(element, "default");
		}
		
		public string Type
		{
			get { return type; }
		}

		public bool IsDefault
		{
			get { return isDefault; }
		}
	}
}
