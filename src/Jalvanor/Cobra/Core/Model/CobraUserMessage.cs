/*
 * Models a user-to-user message as a string-keyed property bag that is built from server XML, from
 * a CobraObject, or as a partial filter. ParseMessageListFromXml finds the message-list element
 * and turns each top-level message element into an instance through ParseFromXml. ParseFromXml
 * fills the nine string fields and attaches sender and receiver profiles decoded from JSON. The
 * typed getters read the shared properties dictionary by fixed key names, and ToCobraObject and
 * FromCobraObject copy that dictionary to and from the CobraObject form.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraUserMessage : PropertyBasedData
	{
		/// <summary>
		/// These are set only by ParseFromXml, so instances built from a dictionary or a
		/// CobraObject keep both profiles null.
		/// </summary>
		protected ProfileData senderProfile;
		protected ProfileData receiverProfile;
		
		/// <summary>
		/// This is the cache behind DataJSON and is filled on first access.
		/// </summary>
		private JSONObject dataJSON;
		
		public CobraUserMessage (Dictionary<string,Object> properties) : base(properties)
		{
		}
		
		/// <summary>
		/// Fill adds into properties, so the dictionary has to exist before Fill runs.
		/// </summary>
		public CobraUserMessage (string key, string sender, string receiver, string type, string status, string message, string data, string inserted, string updated) : base()
		{
			properties = new Dictionary<string, object>();
			Fill(key, sender, receiver, type, status, message, data, inserted, updated);
		}

		public static List<CobraUserMessage> ParseMessageListFromXml(XmlDocument xml)
		{
			var rootElement = xml.DocumentElement;
			// This takes the first message-list element found anywhere under the root.
			XmlElement messagesElement = (XmlElement)rootElement.GetElementsByTagName("message-list") [0];
			XmlNodeList nodeList = messagesElement.GetElementsByTagName("message");
			List<CobraUserMessage> messages = new List<CobraUserMessage>();
			for (int i = 0; i < nodeList.Count; i++)
			{
				// GetElementsByTagName searches every descendant, and each record has an inner
				// message field. That inner field also matches, so nodes whose parent is a message
				// are skipped. For example,
				// <message-list><message>…<message>hi</message>…</message></message-list> yields
				// one entry.
				if (nodeList[i].ParentNode.Name != "message")
				{
					messages.Add(ParseFromXml((XmlElement)nodeList[i]));
				}
			}
			
			return messages;
		}
		
		public static CobraUserMessage ParseFromXml(XmlElement xml) {
			if (xml == null) {
				return null;
			}
			
			// Each field is the first descendant with that tag, and a missing tag makes the
			// indexer return null so that InnerText throws. The search excludes the element
			// itself, so "message" finds the inner text field.
			string key = xml.GetElementsByTagName("key") [0].InnerText;
			string sender = xml.GetElementsByTagName("sender") [0].InnerText;
			string receiver = xml.GetElementsByTagName("receiver") [0].InnerText;
			string type = xml.GetElementsByTagName("type") [0].InnerText;
			string status = xml.GetElementsByTagName("status") [0].InnerText;
			string message = xml.GetElementsByTagName("message") [0].InnerText;
			string data = xml.GetElementsByTagName("data") [0].InnerText;
			string inserted = xml.GetElementsByTagName("inserted") [0].InnerText;
			string updated = xml.GetElementsByTagName("updated") [0].InnerText;

			// Profiles come from JSON text; see ProfileData.FromJSONString for the key layout this
			// produces.
			ProfileData senderPD = ProfileData.FromJSONString(xml.GetElementsByTagName("senderdata") [0].InnerText);
			ProfileData receiverPD = ProfileData.FromJSONString(xml.GetElementsByTagName("receiverdata") [0].InnerText);
			
			// The constructor has no profile parameters, so both profiles are attached after
			// construction.
			CobraUserMessage result = new CobraUserMessage(key,sender,receiver,type,status,message,data,inserted,updated);
			
			result.senderProfile = senderPD;
			result.receiverProfile = receiverPD;
			
			return result;
		}

		protected void Fill (string key, string sender, string receiver, string type, string status, string message, string data, string inserted, string updated) {
			properties.Add("key", key);
			properties.Add("sender", sender);
			properties.Add("receiver", receiver);
			properties.Add("type", type);
			properties.Add("status", status);
			properties.Add("message", message);
			properties.Add("data", data);
			properties.Add("inserted", inserted);
			properties.Add("updated", updated);
		}

		public string Key {
			get { return GetString("key"); }
		}
		
		public string Sender{
			get { return GetString("sender"); }
		}
		
		public string Receiver{
			get { return GetString("receiver"); }
		}

		public string Type {
			get { return GetString("type"); }
		}

		public string Status {
			get { return GetString("status"); }
		}

		public string Message {
			get { return GetString("message"); }
		}

		public string Data {
			get { return GetString("data"); }
		}

		public string Inserted {
			get { return GetString("inserted"); }
		}

		/// <summary>
		/// This parses the inserted string through the base class date lookup.
		/// </summary>
		public DateTime InsertedDate {
			get { return GetDateTime("inserted"); }
		}

		public string Updated {
			get { return GetString("updated"); }
		}				

		/// <summary>
		/// This is parsed again on every access, unlike DataJSON.
		/// </summary>
		public JSONObject MessageJSON {
			get { return new JSONObject(Message); }
		}
		
		/// <summary>
		/// It is parsed once and then cached, so later reads return the same object.
		/// </summary>
		public JSONObject DataJSON {
			get {
				if (dataJSON == null){
					dataJSON = new JSONObject(Data);
				} 
				return dataJSON;
			}
		}
		
		public ProfileData SenderProfile
		{
			get {
				return senderProfile;
			}
		}
		
		public ProfileData ReceiverProfile
		{
			get {
				return receiverProfile;
			}
		}

		public override string ToString () {
			return "[UserMessage{type=" + Type + ", status=" + Status + ", sender=" + Sender + ", receiver=" + Receiver + ", key=" + Key + "}]";
		}
		
		/// <summary>
		/// Each key is copied with its raw value, so the result keeps whatever value types the
		/// CobraObject held, and both profiles stay null.
		/// </summary>
		public static CobraUserMessage FromCobraObject(CobraObject data)
		{
			Dictionary<string,Object> d = new Dictionary<string, object>();
			foreach(string key in data.Keys)
			{
				Object val = data.Get(key).Value;
				d.Add (key, val);
			}
			return new CobraUserMessage(d);
		}
		
		
		public CobraObject ToCobraObject()
		{
			CobraObject o = new CobraObject();
			foreach (KeyValuePair<string,Object> entry in properties)
			{
			    // Every value is cast to string, so a non-string value, such as an int copied in
			    // by FromCobraObject, throws InvalidCastException.
			    o.Put(entry.Key, (string) entry.Value);
			}
			return o;
		}
		
		/// <summary>
		/// This returns a partial instance that carries only the receiver entry, with no other keys
		/// present.
		/// </summary>
		public static CobraUserMessage GetReceiverFilter(string userKey)
		{
			Dictionary<string,Object> d = new Dictionary<string, object>();
			d.Add("receiver", userKey);
			return new CobraUserMessage(d);
		}
		
		/// <summary>
		/// This is GetReceiverFilter with a status entry added.
		/// </summary>
		public static CobraUserMessage GetStatusFilter(string userKey, string status)
		{
			Dictionary<string,Object> d = new Dictionary<string, object>();
			d.Add("receiver", userKey);
			d.Add("status", status);
			return new CobraUserMessage(d);
		}
		

	}
}
