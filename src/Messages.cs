/*
 * Lists the current user's received messages in a grid. Start wires the grid delegates. After
 * move-in the messages are fetched with a receiver filter for the current user. The success
 * handler either shows the empty-state text or stores the list and initialises the grid. Clicking
 * a cell records it as selected and resets the previous selection's background.
 */
using UnityEngine;
using System;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Util;
using UnityEngine.UI;

public class Messages : BaseScene
{
	[Header ("Messages fields")]
	public UIGridView MessageGridView;

	public LocalizedUIText NoMessagesAvailable;
	

		
	List<CobraUserMessage> messageList;
	
	MessageGridCell selectedCell;
	
	protected override void Awake ()
	{
		base.Awake ();
	}

	protected override void Start ()
	{
		base.Start ();
		
		NoMessagesAvailable.gameObject.SetActive (false);
		MessageGridView.OnNumberOfRectTransforms += delegate(UIGridView uiGridView) {
			// At least 5 rows so the screen is filled; e.g. 3 messages give 5 rows, 8 give 8, and
			// a null list gives 0.
			return (messageList == null) ? 0 : messageList.Count >= 5 ? messageList.Count : 5;
		};
		
		MessageGridView.OnRectTransformAtIndex += delegate(UIGridView uiGridView, RectTransform rt, int index) {
			
			MessageGridCell cell = rt.GetComponent<MessageGridCell> ();
			
			cell.OnClick -= HandleCellClick;
			cell.OnClick += HandleCellClick;
			
			// Rows past the list are blank, and a message the cell cannot show is also drawn blank
			// and logged.
			if (index < messageList.Count) {
				
				try {
					cell.SetUserMessage (messageList [index]);
				} catch (Exception e) {
					cell.SetUserMessage (null);
					Debug.Log ("MessageGridCell SetUserMessage exception: " + e.ToString ());
				}
				
			} else {
				cell.SetUserMessage (null);
			}
		};
	}
	
	protected override void MoveInComplete ()
	{
		base.MoveInComplete ();
		
		Services service = BulldogAppManager.Singleton.Service.Services;
		
		CobraUserMessage filter = CobraUserMessage.GetReceiverFilter (service.CurrentUser.Key);
		
		service.Multiplayer.ListUserMessagesAsync (filter, ListUserMessagesSuccessHandler, ListUserMessagesErrorHandler);
	}
	
	private void ListUserMessagesSuccessHandler (Services sender, List<CobraUserMessage> messages)
	{
		// With no messages the list is not stored and the grid is hidden in favour of the
		// empty-state text.
		if (messages.Count == 0) {
			NoMessagesAvailable.gameObject.SetActive (true);
			MessageGridView.gameObject.SetActive (false);
		} else {
			messageList = messages;
			NoMessagesAvailable.gameObject.SetActive (false);
			MessageGridView.gameObject.SetActive (true);
			MessageGridView.Init ();
		}
		
	}
	
	private void ListUserMessagesErrorHandler (Services sender, ServiceException e)
	{
		NoMessagesAvailable.gameObject.SetActive (false);
		// On error neither the grid nor the empty-state text is shown; the exception is only
		// logged.
		MessageGridView.gameObject.SetActive (false);
		DebugConsole.LogException (e);
	}
	
	private void HandleCellClick (MessageGridCell cell)
	{
		if (selectedCell != null) {
			// Only the previous cell's background is reset here; the clicked cell is just
			// recorded.
			selectedCell.UpdateBackgroundAlpha (false);
		}
		selectedCell = cell;
	}
	
	int GetCellCount (int numMessages, int cellsPerScreen)
	{
		if (numMessages == 0) {
			numMessages = cellsPerScreen;
		}
		while (numMessages % cellsPerScreen != 0) {
			numMessages++;
		}
		return numMessages;
	}
}
