/*
 * Loads a card game's layout and deck from XML documents into a property list, a region list and a
 * card list. Layout parsing first replaces the properties with every named property element, then
 * builds a region from each region element. Deck parsing creates each card as an instance of
 * CardType, so a custom card class must be set before it runs. Both parsers merge by id: an entry
 * whose id already exists is parsed again rather than duplicated.
 */
namespace JalvaNor.Cobra.Game.Model {
  using System;
  using System.Collections.Generic;
  using UnityEngine;
  using System.Xml;
  using JalvaNor.Cobra.Game.Model.Region;
  using JalvaNor.Cobra.Game.Model.RegionObject;


  public class CardGameBase : PropertyList {
    protected List<RegionBase> regionList = new List<RegionBase>();
    protected List<RegionObjectBase> cardList = new List<RegionObjectBase>();
    protected System.Type cardType = typeof(RegionObjectBase);

    public CardGameBase() { }

    public List<RegionBase> RegionList { get { return regionList; } }
    public List<RegionObjectBase> CardList { get { return cardList; } }
    public System.Type CardType {
      get { return cardType; }
      set {
        System.Type baseType = typeof(RegionObjectBase);
        // IsAssignableFrom also accepts RegionObjectBase itself; a rejected type is only logged,
        // and the previous cardType stays in place.
        if (!baseType.IsAssignableFrom(value)) {
          Debug.LogError("The CardType (" + value.Name + ") can not be set because it does not implement RegionObjectBase");
          return;
        }
        cardType = value;
      }
    }

    public int ReferenceWidth { get { return GetPropertyAsInt("reference-width"); } }
    public int ReferenceHeight { get { return GetPropertyAsInt("reference-height"); } }
    public int CardWidth { get { return GetPropertyAsInt("card-width"); } }
    public int CardHeight { get { return GetPropertyAsInt("card-height"); } }
    public float FloatZ { get { return GetPropertyAsFloat("float-z"); } }
    public float ZOffset { get { return GetPropertyAsFloat("z-offset", 0.01f); } }

    public virtual void ParseLayoutDataFromXml(XmlDocument doc) {
      // Only the properties are cleared here; regionList keeps regions from earlier calls, and
      // those regions are updated by id below.
      this.Properties.Clear();

      XmlNodeList properties = doc.GetElementsByTagName("property");
      foreach (XmlElement curProperty in properties) {
        string strKey = curProperty.GetAttribute("name");
        // Property elements with a missing or empty name attribute are skipped.
        if (String.IsNullOrEmpty(strKey)) { continue; }
        this.SetProperty(strKey, curProperty.InnerText);
      }

      XmlNodeList regions = doc.GetElementsByTagName("region");
      foreach (XmlElement curRegion in regions) {
        RegionBase region = new RegionBase();
        region.ParseFromXmlElement(curRegion, this);

        // On an id match, the existing region is parsed again from this element, and the freshly
        // built region is dropped.
        RegionBase regionMatch = this.regionList.Find(delegate (RegionBase r) { return string.Equals(r.Id, region.Id); });
        if (regionMatch != null) {
          regionMatch.ParseFromXmlElement(curRegion, this);
        } else {
          this.regionList.Add(region);
        }

      }
    }

    public virtual void ParseDeckDataFromXml(XmlDocument doc) {
      XmlNodeList cards = doc.GetElementsByTagName("card");
      foreach (XmlElement curCard in cards) {
        // Activator.CreateInstance needs CardType to have a public parameterless constructor.
        RegionObjectBase card = Activator.CreateInstance(this.CardType) as RegionObjectBase;
        card.ParseFromXmlElement(curCard);

        RegionObjectBase cardMatch = this.cardList.Find(delegate (RegionObjectBase c) { return string.Equals(c.Id, card.Id); });
        if (cardMatch != null) {
          cardMatch.ParseFromXmlElement(curCard);
        } else {
          this.cardList.Add(card);
        }
      }
    }
  }

}
