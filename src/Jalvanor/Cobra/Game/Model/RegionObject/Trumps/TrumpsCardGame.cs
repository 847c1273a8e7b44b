using System.Xml;
using System.Collections.Generic;

namespace JalvaNor.Cobra.Game.Model.RegionObject.Trumps
{
	public class TrumpsCardGame : CardGameBase
	{
		private string copyright = string.Empty;
		private Dictionary<int, TrumpsCardUnit> unitList = new Dictionary<int, TrumpsCardUnit>();
		
		public TrumpsCardGame()
		{
		}

		public override void ParseDeckDataFromXml(XmlDocument doc)
		{
			CardType = typeof(TrumpsCard);
			base.ParseDeckDataFromXml(doc);
			
			XmlNodeList nodeUnitList = doc.GetElementsByTagName("unitType");
			for (int i = 0; i < nodeUnitList.Count; i++)
			{
				TrumpsCardUnit unit = new TrumpsCardUnit(nodeUnitList[i] as XmlElement);
				// Dictionary.Add throws ArgumentException when two unitType elements share a type,
				// and every type that fails to parse becomes 0, so such elements collide too.
				unitList.Add(unit.Type, unit);
			}
			
			// The foreach casts each card to TrumpsCard, so the base parse must have filled
			// cardList with TrumpsCard objects.
			foreach (TrumpsCard card in cardList)
			{
				card.SetUnitData(unitList);
				card.Copyright = copyright;
			}
		}
	}
}
