/*
 * Exposes the Button's interactable state and forwards Key to the linked LocalizedUIText, whose
 * setter redraws the text; UIText must be assigned first.
 */
using Jalvanor.Thylacine.Commons.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LocalizedUIButton : MonoBehaviour
{
	public LocalizedUIText UIText;

	public bool Interactable
	{
		get { return GetComponent<Button>().interactable; }
		set { GetComponent<Button>().interactable = value; }
	}

	public string Key
	{
		get { return UIText.Key; }
		set { UIText.Key = value; }
	}

}
