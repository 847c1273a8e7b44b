/*
 * Builds a list of card definitions from an XML deck description. ParseFromXml takes optional back
 * and front resources from the first default-card element. It then creates one CardType instance
 * per card element, which parses itself with those defaults. GetEqualCard returns the first stored
 * definition equal to a given card, or null.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.Model.RegionObject;
using System.Xml;

namespace JalvaNor.Cobra.Game.Model
{
	public class DeckBase 
	{
		protected Type cardType = typeof(RegionObjectBase);
		public Type CardType 
		{
			// A type not derived from RegionObjectBase is logged as an error and the previous type
			// is kept.
			set
			{
				if(!typeof(RegionObjectBase).IsAssignableFrom(value))
				{
					JalvaNor.Cobra.Core.Util.Log.Error("The CardType ("+value.Name+") can not be set because it does not implement RegionObjectBase");
					return;
				}
				cardType = value;
			}
			get { return cardType; }
		}

		protected List<RegionObjectBase> cardList = new List<RegionObjectBase>();
		public List<RegionObjectBase> CardList
		{
			get { return cardList; }
		}

		public DeckBase()
		{
		}

		public virtual void ParseFromXml(XmlDocument doc)
		{
			XmlNodeList defaultCards = doc.GetElementsByTagName("default-card");
			string backResrc = null;
			string frontResrc = null;
			if(defaultCards.Count > 0)
			{
				var def = (XmlElement)defaultCards[0];
				if(def.HasAttribute("back"))
				{
					backResrc = def.GetAttribute("back");
				}
				if(def.HasAttribute("front"))
				{
					frontResrc = def.GetAttribute("front");
				}
			}

			XmlNodeList cards = doc.GetElementsByTagName("card");
			for(int i = 0; i < cards.Count; i++)
			{
				// CardType needs a public parameterless constructor for Activator.CreateInstance.
				// Cards are appended, so a second ParseFromXml call keeps the earlier ones.
				RegionObjectBase card = (RegionObjectBase)Activator.CreateInstance(CardType);
				card.ParseFromXmlElement((XmlElement)cards[i], backResrc, frontResrc);

				cardList.Add(card);
			}
		}

		public virtual RegionObjectBase GetEqualCard(RegionObjectBase card)
		{
			return cardList.Find(delegate(RegionObjectBase value) {
				return value.Equals(card);
			});
		}
	}
}
