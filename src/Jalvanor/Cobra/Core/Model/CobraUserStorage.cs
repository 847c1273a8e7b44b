/*
 * Models a named, per-user storage record as a property bag of six string fields, in the same way
 * as CobraUserMessage. Records are parsed from a storage-list XML reply, built from a CobraObject,
 * or copied back into one. The getters read the shared properties dictionary by fixed key names,
 * and ContentJSON parses the content field as JSON.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model {
	public class CobraUserStorage : PropertyBasedData {
		public CobraUserStorage (Dictionary<string,Object> properties) : base(properties)
		{
		}

		public CobraUserStorage (string user, string name, string type, string content, string inserted, string updated) : base()
		{
			// The dictionary must exist before Fill, which adds each key once.
			properties = new Dictionary<string, object>();
			Fill(user, name, type, content, inserted, updated);
		}
		
		public static List<CobraUserStorage> ParseStorageListFromXml(XmlDocument xml)
		{
			var rootElement = xml.DocumentElement;
			// This takes the first storage-list element anywhere under the root.
			XmlElement storagesElement = (XmlElement)rootElement.GetElementsByTagName("storage-list") [0];
			XmlNodeList nodeList = storagesElement.GetElementsByTagName("storage");
			List<CobraUserStorage> storages = new List<CobraUserStorage>();
			for (int i = 0; i < nodeList.Count; i++)
			{
				// The tag search covers all descendants, so a storage element nested inside
				// another storage element is skipped and only outer records are kept.
				if (nodeList[i].ParentNode.Name != "storage")
				{
					storages.Add(ParseFromXml((XmlElement)nodeList[i]));
				}
			}
			
			return storages;
		}
		public static CobraUserStorage ParseFromXml(XmlElement xml) {
			if (xml == null) {
				return null;
			}
			
			// Each field is the first matching descendant, and a missing element makes InnerText
			// throw.
			string user = xml.GetElementsByTagName("user") [0].InnerText;
			string name = xml.GetElementsByTagName("name") [0].InnerText;
			string type = xml.GetElementsByTagName("type") [0].InnerText;
			string content = xml.GetElementsByTagName("content") [0].InnerText;
			string inserted = xml.GetElementsByTagName("inserted") [0].InnerText;
			string updated = xml.GetElementsByTagName("updated") [0].InnerText;
			
			return new CobraUserStorage(user,name,type,content,inserted,updated);
		}

		protected void Fill (string user, string name, string type, string content, string inserted, string updated) {
			properties.Add("user", user);
			properties.Add("name", name);
			properties.Add("type", type);
			properties.Add("content", content);
			properties.Add("inserted", inserted);
			properties.Add("updated", updated);
		}

		public string User {
			get { return GetString("user"); }
		}

		public string Name {
			get { return GetString("name"); }
		}

		public string Type {
			get { return GetString("type"); }
		}

		public string Content {
			get { return GetString("content"); }
		}
		
		public string Inserted {
			get { return GetString("inserted"); }
		}

		public string Updated {
			get { return GetString("updated"); }
		}

		/// <summary>
		/// This is parsed again on every access, and nothing is cached.
		/// </summary>
		public JSONObject ContentJSON {
			get { return new JSONObject(Content); }
		}

		public override string ToString () {
			return "[UserStorage{type=" + Type + ", name=" + Name + ", user=" + User + ", updated=" + Updated + "}]";
		}
		
		
		public static CobraUserStorage FromCobraObject(CobraObject data)
		{
			Dictionary<string,Object> d = new Dictionary<string, object>();
			foreach(string key in data.Keys)
			{
				// Raw values are copied unchanged, so a non-string value is kept here but later
				// makes the string cast in ToCobraObject throw.
				Object val = data.Get(key).Value;
				d.Add (key, val);
			}
			return new CobraUserStorage(d);
		}
		
		
		public CobraObject ToCobraObject()
		{
			CobraObject o = new CobraObject();
			foreach (KeyValuePair<string,Object> entry in properties)
			{
			    // A null value passes this cast, but any non-string value throws
			    // InvalidCastException.
			    o.Put(entry.Key, (string) entry.Value);
			}
			return o;
		}
	}
}
