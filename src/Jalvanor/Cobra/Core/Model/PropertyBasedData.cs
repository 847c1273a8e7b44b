/*
 * Keeps a string-keyed bag of loosely typed values and reads them back as typed results. Writers
 * store bool, int, float, double or string values and replace any earlier value under the same
 * key. Readers either cast the stored object directly (booleans, string lists) or turn it into
 * text with InternalGetString and parse that text. The boolean, numeric and date readers each come
 * as a throwing form, a try form with an out value, and defaulting forms built on the try form.
 * Every read goes through Get, which relies on the overridable ContainsKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace JalvaNor.Cobra.Core.Model
{
    public class PropertyBasedData
    {
        /// <summary>
        /// Shared with subclasses; through the second constructor it may hold values of any type,
        /// not only those the Add overloads write.
        /// </summary>
        protected Dictionary<string, Object> properties;

        public PropertyBasedData()
        {
            properties = new Dictionary<string, Object>();
        }

        public PropertyBasedData(Dictionary<string, Object> properties)
        {
            // Keeps the caller's dictionary rather than a copy, so later changes on either side
            // are seen by both.
            this.properties = properties;
        }

        public ICollection Keys
        {
            get { return properties.Keys; }
        }

        /// <summary>
        /// Builds a new dictionary on each read and includes only bool, int, float and string
        /// values, so null and double entries are left out. Booleans become lowercase, so true
        /// yields "true" rather than bool.ToString's "True".
        /// </summary>
        public Dictionary<string, string> ValuesAsStrings
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                foreach (string s in properties.Keys)
                {
                    object value = properties[s];
                    if (value is bool)
                    {
                        bool temp = (bool) value;
                        result.Add(s, temp ? "true" : "false");
                    }
                    else if (value is int || value is float || value is String)
                    {
                        result.Add(s, value + String.Empty);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Each Add overload removes an existing entry first, so a repeated key overwrites the
        /// value, even with a different type, where Dictionary.Add would throw.
        /// </summary>
        public virtual void Add(string key, string value)
        {
            if (properties.ContainsKey(key))
            {
                properties.Remove(key);
            }
            properties.Add(key, value);
        }

        public virtual void Add(string key, bool value)
        {
            if (properties.ContainsKey(key))
            {
                properties.Remove(key);
            }
            properties.Add(key, value);
        }

        public virtual void Add(string key, double value)
        {
            if (properties.ContainsKey(key))
            {
                properties.Remove(key);
            }
            properties.Add(key, value);
        }

        public virtual void Add(string key, float value)
        {
            if (properties.ContainsKey(key))
            {
                properties.Remove(key);
            }
            properties.Add(key, value);
        }

        public virtual void Add(string key, int value)
        {
            if (properties.ContainsKey(key))
            {
                properties.Remove(key);
            }
            properties.Add(key, value);
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value.
        /// </summary>
        public Object Get(string key)
        {
            if (ContainsKey(key))
            {
                return properties[key];
            }
            return null;
        }

        /// <summary>
        /// Turns any stored value into text; a missing or null value becomes an empty string, which
        /// the throwing parsers reject and the try parsers report as failure.
        /// </summary>
        private string InternalGetString(string key)
        {
            return Get(key) + String.Empty;
        }

        public virtual string GetString(string key)
        {
            return InternalGetString(key);
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of List&lt;string&gt; falls through to the
        /// empty result. A stored list is returned as the same instance, so changing it changes the
        /// stored value; the other cases return fresh lists.
        /// </summary>
        public virtual List<string> GetStringList(string key)
        {
            object obj = Get(key);
            if (obj != null && obj.GetType().Equals(typeof (List<string>)))
            {
                return (List<string>) obj;
            }
            if (obj != null && obj.GetType().Equals(typeof (String)))
            {
                List<string> returnResult = new List<string>();
                returnResult.Add(GetString(key));
                return returnResult;
            }
            return new List<string>();
        }

        /// <summary>
        /// Stricter than the try overload for text: only "true" in any letter case counts, with no
        /// trimming. An int counts only when it is 1, so 2 gives false, and a missing key gives
        /// false.
        /// </summary>
        public virtual bool GetBool(string key)
        {
            Object obj = Get(key);

            if (obj is bool)
            {
                return (bool) obj;
            }
            if (obj is string)
            {
                var s = (string) obj;
                return s.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            if (obj is int)
            {
                var i = (int) obj;
                return i == 1;
            }
            return false;
        }

        /// <summary>
        /// The local is only a placeholder, because the out call always assigns it: the parsed
        /// value on success, defaultValue otherwise.
        /// </summary>
        public virtual bool GetBool(string key, bool defaultValue)
        {
            bool returnvalue = false;
            GetBool(key, out returnvalue, defaultValue);
            return returnvalue;
        }

        /// <summary>
        /// The return value says whether a boolean could be read at all. A string goes through
        /// Boolean.TryParse, which fails for "1"; any int succeeds, with value true only for 1.
        /// </summary>
        public virtual bool GetBool(string key, out bool value)
        {
            Object obj = Get(key);
            if (obj is bool)
            {
                value = (bool) obj;
                return true;
            }
            if (obj is string)
            {
                var s = (string) obj;
                return Boolean.TryParse(s, out value);
            }
            if (obj is int)
            {
                var i = (int) obj;
                value = i == 1;
                return true;
            }
            value = false;
            return false;
        }

        public virtual bool GetBool(string key, out bool value, bool defaultValue)
        {
            if (GetBool(key, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Parses the text form, so it throws for a missing key and for stored non-integers; a
        /// float 2.5 becomes "2.5", which int.Parse rejects.
        /// </summary>
        public virtual int GetInt(string key)
        {
            string s = InternalGetString(key);
            return int.Parse(s);
        }

        public virtual int GetInt(string key, int defaultValue)
        {
            int returnvalue = 0;
            GetInt(key, out returnvalue, defaultValue);
            return returnvalue;
        }

        public virtual bool GetInt(string key, out int value)
        {
            string s = InternalGetString(key);
            return int.TryParse(s, out value);
        }

        public virtual bool GetInt(string key, out int value, int defaultValue)
        {
            if (GetInt(key, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Uses invariant culture with double.Parse's default styles, so "1,234.5" reads as 1234.5.
        /// </summary>
        public virtual double GetDouble(string key)
        {
            string s = InternalGetString(key);
            return double.Parse(s, CultureInfo.InvariantCulture);
        }


        public virtual double GetDouble(string key, double defaultValue)
        {
            double returnvalue = 0;
            GetDouble(key, out returnvalue, defaultValue);
            return returnvalue;
        }

        public virtual bool GetDouble(string key, out double value)
        {
            string s = InternalGetString(key);
            return Double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }

        public virtual bool GetDouble(string key, out double value, double defaultValue)
        {
            if (GetDouble(key, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        public virtual float GetFloat(string key)
        {
            string s = InternalGetString(key);
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        public virtual float GetFloat(string key, float defaultValue)
        {
            float returnvalue = 0;
            GetFloat(key, out returnvalue, defaultValue);
            return returnvalue;
        }

        public virtual bool GetFloat(string key, out float value)
        {
            string s = InternalGetString(key);
            return Single.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }


        public virtual bool GetFloat(string key, out float value, float defaultValue)
        {
            if (GetFloat(key, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Removes every "GMT" before DateTime.Parse reads the rest with the current culture; the
        /// try overload below passes the text unchanged.
        /// </summary>
        public virtual DateTime GetDateTime(string key)
        {
            string s = InternalGetString(key).Replace("GMT", String.Empty);
            return DateTime.Parse(s);
        }

        public virtual DateTime GetDateTime(string key, DateTime defaultValue)
        {
            DateTime returnvalue = DateTime.MinValue;
            GetDateTime(key, out returnvalue, defaultValue);
            return returnvalue;
        }

        public virtual bool GetDateTime(string key, out DateTime value)
        {
            string s = InternalGetString(key);
            return DateTime.TryParse(s, out value);
        }

        public virtual bool GetDateTime(string key, out DateTime value, DateTime defaultValue)
        {
            if (GetDateTime(key, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Get depends on this virtual check, so an override changes which keys all readers treat
        /// as present.
        /// </summary>
        public virtual bool ContainsKey(string property)
        {
            return properties.ContainsKey(property);
        }
    }
}
