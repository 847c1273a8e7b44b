/*
 * Button label that formats its localized string with Param in place of {0} and re-renders
 * whenever Param is set.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;

namespace Jalvanor.Thylacine.Commons.View
{
	/// <summary>
	/// Extends LocalizedButton
	/// </summary>
	[ExecuteInEditMode]
	public class LocalizedButtonFormatted : LocalizedButton
	{
		public string param = string.Empty;

		public string Param
		{
			get { return param; }
			set 
			{
				param = value;
				SetText();
			}
		}

		protected override void SetText ()
		{
			// If the string has no {0}, Param is ignored. Any placeholder above {0} makes
			// string.Format throw.
			string text = string.Format(LanguageManager.Singleton.GetValue(key), Param);
			label.text = text;
		}
	}
} 
