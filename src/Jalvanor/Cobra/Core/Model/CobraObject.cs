/*
 * Stores typed values under string keys as a dictionary of Property objects, the container used to
 * serialise players, users and room data elsewhere in this model. Every typed Put overload wraps
 * its value in a Property and funnels into Put(Property). Every typed getter reads Get(key) and
 * picks the matching typed field of that Property.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraObject
	{
		private Dictionary<string, Property> properties;

		public CobraObject()
		{
			properties = new Dictionary<string, Property>();
		}

		public ICollection Keys
		{
			get
			{
				return properties.Keys;
			}
		}

		public void Put(Property property)
		{
			// Remove then Add gives last-write-wins behaviour: a second Put with the same key
			// replaces the earlier property instead of throwing.
			if (properties.ContainsKey(property.Key))
			{
				properties.Remove(property.Key);
			}
			
			properties.Add(property.Key, property);
		}
		public void Put(string key, int value)
		{
			Put(new Property(key, value));
		}
		public void Put(string key, int[] value)
		{
			Put(new Property(key, value));
		}
		public void Put(string key, string value)
		{
			Put(new Property(key, value));
		}
		public void Put(string key, string[] value)
		{
			Put(new Property(key, value));
		}
		public void Put(string key, double value)
		{
			Put(new Property(key, value));
		}
		public void Put(string key, bool value)
		{
			Put(new Property(key, value));
		}
		public void Put(string key, CobraObject value)
		{
			Put(new Property(key, value));
		}
		public void Put(string key, CobraObject[] value)
		{
			Put(new Property(key, value));
		}
		
		public Property Get(string key)
		{
			// Uses the dictionary indexer, so a missing key throws KeyNotFoundException; check
			// ContainsKey first for optional entries.
			return properties[key];
		}
		
		public int GetInt(string key)
		{
			return Get(key).IntValue;
		}
		public int[] GetIntArray(string key)
		{
			return Get(key).IntArrayValue;
		}
		public string GetString(string key)
		{
			return Get(key).StringValue;
		}
		public string[] GetStringArray(string key)
		{
			return Get(key).StringArrayValue;
		}
		public double GetDouble(string key)
		{
			return Get(key).DoubleValue;
		}
		public float GetFloat(string key)
		{
			// Reads the stored double and narrows it to float, losing any precision beyond float's
			// range.
			return (float)Get(key).DoubleValue;
		}
		public bool GetBool(string key)
		{
			return Get(key).BoolValue;
		}
		public CobraObject GetObject(string key)
		{
			return Get(key).ObjectValue;
		}
		public CobraObject[] GetObjectArray(string key)
		{
			return Get(key).ObjectArrayValue;
		}
		
		public bool ContainsKey(string key)
		{
			return properties.ContainsKey(key);
		}
	}
}
