using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using UnityEngine.UI;

/// <summary>
/// Turns a click on either a tk2d UI item or a Unity UI Button into a quick chat. The chat uses one
/// key picked at random from the list and is sent as the local player in the current room.
/// Listeners are added on enable and removed on disable, so each enabled period has one
/// subscription.
/// </summary>
public class QuickChatButton : MonoBehaviour {

    public List<string> keys = new List<string> ();
    
    void OnEnable() {
		tk2dUIItem button = this.GetComponent<tk2dUIItem> ();
		if (button != null) {
        	button.OnClick += HandleOnClick;
		}

		if (this.GetComponent<Button>() != null) {
			this.GetComponent<Button>().onClick.AddListener(HandleOnClick);
		}
    }

    void OnDisable() {
		tk2dUIItem button = this.GetComponent<tk2dUIItem> ();
		if (button != null) {
        	button.OnClick -= HandleOnClick;
		}

		if (this.GetComponent<Button>() != null) {
			this.GetComponent<Button>().onClick.RemoveListener(HandleOnClick);
		}
    }

    void HandleOnClick() {
		// Clicks are ignored with an empty key list or without a room and its own player. Sends
		// still pass QuickChat's per-minute limit.
		if (keys.Count > 0 && GameManager.Singleton.CurrentRoom != null && GameManager.Singleton.CurrentRoom.Me != null) {
			QuickChat.Instance.Send (GameManager.Singleton.CurrentRoom.Me, QuickChat.QuickChatType.QUICKCHAT, keys.GetRandom<string>());
		}
    }
}
