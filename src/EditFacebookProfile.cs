/*
 * A scene that adds nothing to BaseScene; its constructor is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

public class EditFacebookProfile : BaseScene
{
	public EditFacebookProfile()
	{
	}
}
