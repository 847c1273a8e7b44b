/*
 * Holds a token string and its lifetime in seconds, both read from an XML reply whose root text is
 * the token and whose expired attribute gives the seconds.
 */
using System.Xml;

namespace JalvaNor.Cobra.Core.Model {
	public class DataToken {
		private string value;
		private int expiresInSeconds;

		public DataToken (string value, int expiresInSeconds) {
			this.value = value;
			this.expiresInSeconds = expiresInSeconds;
		}

		public static DataToken ParseFromXml(XmlDocument xml) {
			var rootElement = xml.DocumentElement;
			
			string content = rootElement.InnerText;
			// int.Parse throws unless the attribute text is a whole number.
			int expire = int.Parse(rootElement.GetAttribute("expired"));
			
			return new DataToken(content, expire);
		}

		public string Value {
			get {
				return this.value;
			}
		}

		public int ExpiresInSeconds {
			get {
				return expiresInSeconds;
			}
		}
	}
}
