/*
 * Stores string key/value properties and raises events on writes. The typed getters fall back to a
 * default when a value is missing or does not parse.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Cobra.Game.Model
{
	public class PropertyList
	{
		public delegate void PropertyAdd(string key, string value);
		public delegate void PropertyChanged(string key, string value, string oldValue);
		
		public event PropertyAdd OnPropertyAdded;
		public event PropertyChanged OnPropertyChanged;
		
		protected Dictionary<string, string> properties = new Dictionary<string, string>();
		public Dictionary<string, string> Properties
		{ get{ return this.properties; } }
		
		public PropertyList()
		{
		}

		/// <summary>
		/// Copies the entries into a new dictionary; event subscribers are not carried over.
		/// </summary>
		public PropertyList(PropertyList pList)
		{
			properties = new Dictionary<string, string>(pList.properties);
		}
		
		public void SetProperty(string key, string value)
		{
			string oldValue;
			// A new key fires OnPropertyAdded, then OnPropertyChanged with oldValue null unless
			// the value is also null. An existing key fires only OnPropertyChanged, and only when
			// the value differs.
			bool hasBeenCreated = !properties.TryGetValue(key, out oldValue);
			properties[key] = value;
			
			if(this.OnPropertyAdded != null)
			{
				if(hasBeenCreated)
				{
					this.OnPropertyAdded(key, value);
				}
			}
			
			if(this.OnPropertyChanged != null)
			{
				if(!String.Equals(value, oldValue))
				{
					this.OnPropertyChanged(key, value, oldValue);
				}
			}
		}

		public string GetProperty(string key)
		{
			string val;
			if(properties.TryGetValue(key, out val))
			{
				return val;
			}
			
			return String.Empty;
		}

		/// <summary>
		/// A missing key reads as an empty string, which fails to parse, so the default comes back
		/// (-1 here).
		/// </summary>
		public int GetPropertyAsInt(string key) { return GetPropertyAsInt(key, -1); }
		public int GetPropertyAsInt(string key, int def)
		{
			string val = GetProperty(key);
			int ret;
			if (Int32.TryParse(val, out ret))
			{
				return ret;
			}
			return def;
		}

		public float GetPropertyAsFloat(string key) { return GetPropertyAsFloat(key, 0); }
		public float GetPropertyAsFloat(string key, float def)
		{
			string val = GetProperty(key);
            float ret;
			if (Single.TryParse(val, out ret))
			{
				return ret;
			}
			return def;
		}
	}
}
