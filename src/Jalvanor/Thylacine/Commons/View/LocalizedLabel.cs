/*
 * Shows localized text on a tk2dTextMesh, which is found or created on first use. The text is
 * refreshed on Start, whenever key or args change, and on every LanguageManager.OnChange while the
 * object is enabled.
 */
using System.Text;
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

namespace Jalvanor.Thylacine.Commons.View
{
	/// <summary>
	/// TK2D label with localization
	/// </summary>
	[ExecuteInEditMode]
	public class LocalizedLabel : MonoBehaviour
	{
		[UnityEngine.SerializeField]
		protected string key;
		public string Key
		{
			get { return key; }
			set
			{ 
				key = value;
				UpdateText();
			}
		}

		[UnityEngine.SerializeField]
		protected string[] args;
		public string[] Args
		{
			get { return args; }
			set
			{
				args = value;
				UpdateText();
			}
		}

		public virtual string Text 
		{
			get 
			{
				return LanguageManager.Singleton.GetValue(key);
			}
		}

		[HideInInspector]
		public tk2dFontData FontData;

		private void Start()
		{
			UpdateText();
		}
		
		private void OnEnable()
		{
			// The handler is subscribed while enabled and unsubscribed in OnDisable, so the static
			// event stops calling this label once it is disabled.
			LanguageManager.OnChange += UpdateText;
		}
		
		private void OnDisable()
		{
			LanguageManager.OnChange -= UpdateText;
		}
		
		private void Update ()
		{
		}
		
		private void UpdateText()
		{
			if(Label != null)
            {
                // Args fill {n} placeholders. Without args the raw string is used, so any braces
                // in it are never parsed as format items.
                if (args != null && args.Length > 0)
                {
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.AppendFormat(Text, args);
					Label.text = stringBuilder.ToString();
				}
                else
                {
					Label.text = Text;
				}
				// Sets the mesh's character capacity to exactly the new text length.
				Label.maxChars = Label.text.Length;
            }
		}

		/// <summary>
		/// Assigning the fields directly means only one refresh runs, instead of one per property
		/// setter.
		/// </summary>
		public void SetKey(string pKey, params string[] pArgs)
		{
			key = pKey;
			args = pArgs;
			UpdateText();
		}

		private tk2dTextMesh _label;
		public tk2dTextMesh Label
		{
			get
			{
				// Lookup order: a mesh on this object first, then one on a child named "label".
				// Failing both, a new mesh is added with FontData and committed. The result is
				// cached.
				if(_label == null)
				{
					_label = GetComponent<tk2dTextMesh>();
                    if (_label == null)
                    {
						GameObject label = GameObjectUtil.FindChild(gameObject, "label");
                        if (label == null)
                        {
                            _label = gameObject.AddComponent<tk2dTextMesh>();
                            _label.font = FontData;
                            _label.Commit();
                        }
                        else
                        {
                            _label = label.GetComponent<tk2dTextMesh>();
                        }
                    }
				}
				
				return _label;
			}
		}
	}
}
