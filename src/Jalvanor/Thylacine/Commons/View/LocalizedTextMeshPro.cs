/*
 * Shows localized text on the required TextMeshPro component. It formats the LanguageManager
 * string for key with args when args are given. The text is refreshed on enable, on key or args
 * changes, and on each language change while enabled.
 */
using UnityEngine;
using System.Text;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;

namespace Jalvanor.Thylacine.Commons.View
{
	/// <summary>
	/// Textmesh pro with localization
	/// </summary>
	[RequireComponent(typeof(TMPro.TextMeshPro))]
	[ExecuteInEditMode]
	public class LocalizedTextMeshPro : MonoBehaviour
	{
		
		[UnityEngine.SerializeField]
		protected string key;
		[UnityEngine.SerializeField]
		protected string[] args;

		protected TMPro.TextMeshPro textMesh;

		private void Start()
		{
			textMesh = gameObject.GetComponent<TMPro.TextMeshPro>();
		}
		
		protected void OnEnable()
		{	
			LanguageManager.OnChange += UpdateText;
			// OnEnable can run before Start, so UpdateText gets the component through TextMeshObj
			// rather than relying on textMesh.
			UpdateText();
		}
		
		protected void OnDisable()
		{
			LanguageManager.OnChange -= UpdateText;
		}

		public void UpdateText () {
            string newText;
            // With no args the string is used as-is, so braces in it are not parsed. With args,
            // each {n} is replaced, and an index past the array makes AppendFormat throw.
            if (args != null && args.Length > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendFormat(Text, args);
                newText = stringBuilder.ToString();
            }
            else
            {
                newText = Text;
            }

			TextMeshObj.text = newText;
        }

		/// <summary>
		/// Sets both fields and then refreshes once, instead of once per property setter.
		/// </summary>
		public void SetKey(string pKey, params string[] pArgs)
		{
			key = pKey;
			args = pArgs;
			UpdateText();
		}
		
		public string Key
		{
			get { return key; }
			set
			{ 
				key = value;
				UpdateText();
			}
		}
		
		public string[] Args
		{
			get { return args; }
			set
			{
				args = value;
				UpdateText();
			}
		}
		
		public string Text 
		{
			get 
			{
				return LanguageManager.Singleton.GetValue(Key);
			}
		}

		/// <summary>
		/// Fetches the component lazily and caches it, so it works even before Start has run.
		/// </summary>
		public TMPro.TextMeshPro TextMeshObj
		{
			get 
			{
				if(textMesh == null)
				{
					textMesh = gameObject.GetComponent<TMPro.TextMeshPro>();
				}
				
				return textMesh;
			}
		}


	}
}
