using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;

namespace Jalvanor.Thylacine.Commons.View
{
	/// <summary>
	/// TK2D button whose label shows the localized value of key.
	/// </summary>
	[ExecuteInEditMode]
	public class LocalizedButton : MonoBehaviour
	{
		[SerializeField]
		protected string key;
		[SerializeField]
		protected tk2dTextMesh label;

		protected virtual void Start()
		{
			SetText();
		}

		protected virtual void SetText()
		{
			label.text = LanguageManager.Singleton.GetValue(key);
		}
	}
}
