/*
 * Holds the daily bonus state read from the first dailybonus element below the root: a key, the
 * time it was received and a counter.
 */
using System;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraDailyBonus
	{
		private string key;
		private DateTime received;
		private int counter;
		
		public CobraDailyBonus(string key, DateTime received, int counter) {
			this.key = key;
			this.received = received;
			this.counter = counter;
		}

		public static CobraDailyBonus ParseFromXML(XmlDocument document) {
			// If the element is missing, dailybonus is null and the next line throws
			// NullReferenceException. A missing received or counter attribute throws
			// FormatException.
			XmlElement dailybonus = (XmlElement) document.DocumentElement.GetElementsByTagName("dailybonus")[0];
			string key = dailybonus.GetAttribute("key");
			DateTime received = DateTime.Parse(dailybonus.GetAttribute("received"));
			int counter = int.Parse(dailybonus.GetAttribute("counter"));
			return new CobraDailyBonus(key, received, counter);
		}
		
		public string Key {
			get {
				return key;
			}
		}
		
		public DateTime Received {
			get {
				return received;
			}
		}
		
		public int Counter {
			get {
				return counter;
			}
		}
	}
}
