/*
 * Represents a catalog with a key, a type and its list of games, built from XML. ParseListFromXML
 * takes the first catalog-list under the document root and turns each catalog element below it
 * into an instance through ParseFromXMLElement. That method hands the game list to
 * CobraCatalogGame.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraCatalog
	{
		private string key;
		private string type;
		private	List<CobraCatalogGame> gameList;
		
		public CobraCatalog(string key, string type, List<CobraCatalogGame> gameList) {
			this.key = key;
			this.type = type;
			this.gameList = gameList;
		}

		/// <summary>
		/// A missing catalog-list makes the indexer return null, and the chained call then throws
		/// NullReferenceException.
		/// </summary>
		public static List<CobraCatalog> ParseListFromXML(XmlDocument doc) {
			XmlNodeList nodeList = ((XmlElement) doc.DocumentElement.GetElementsByTagName("catalog-list")[0]).GetElementsByTagName("catalog");
			List<CobraCatalog> catalogList = new List<CobraCatalog>();
			foreach(XmlNode node in nodeList) {
				catalogList.Add(ParseFromXMLElement((XmlElement) node));
			}
			return catalogList;
		}

		public static CobraCatalog ParseFromXMLElement(XmlElement element) {
			// Absent key or type attributes come back as empty strings, not null.
			string key = element.GetAttribute("key");
			string type = element.GetAttribute("type");
			List<CobraCatalogGame> gameList = CobraCatalogGame.ParseListFromXMLElement(element);
			return new CobraCatalog(key, type, gameList);
		}
		
		public string Key {
			get {
				return key;
			}
		}
		
		public string Type {
			get {
				return type;
			}
		}
		
		public List<CobraCatalogGame> GameList {
			get {
				return gameList;
			}
		}
		
		public override string ToString () {
			return "[Catalog{key=" + key + ", type=" + type + ", numGames=" + gameList.Count + "}]";
		}
	}
}
