/*
 * Holds one key with the distinct locales and levels added to it; AddLocale and AddLevel skip
 * repeats, so both lists keep first-insertion order without duplicates.
 */
using System;
using System.Collections.Generic;
namespace Jalvanor.Thylacine.Commons.Managers
{
	public class LocaleObject
	{
		public string _key;

		public List<string> _locales = new List<string>();

		public List<string> _levels = new List<string>();
		
		public LocaleObject(string k)
		{
			this._key = k;
		}
		
		public void AddLocale(string loc)
		{
			if (!this._locales.Contains(loc))
			{
				this._locales.Add(loc);
			}
		}
		
		public void AddLevel(string lvl)
		{
			if (!this._levels.Contains(lvl))
			{
				this._levels.Add(lvl);
			}
		}
	}
}
