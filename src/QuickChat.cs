/*
 * Routes short chat messages between the local player and the multiplayer room and shows each one
 * on the matching player's avatar. Send picks a type string ("manual", "quickchat" or "automated")
 * and whether to echo to the room. Incoming room messages pass through HandleRoomMessage, and both
 * paths end in ReceivedMessage, which raises OnReceivedMessageEvent and calls Say on a cached
 * Avatar. Quick chats are rate-limited through a list of recent keys that is trimmed on a timer.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Service;

public class QuickChat : MonoSingleton<QuickChat> {

	public delegate void OnReceivedMessageDelegate(CobraPlayer player, string type, string key, params string[] args);
	public event OnReceivedMessageDelegate OnReceivedMessageEvent;
	
	public enum QuickChatType {PERSONAL_MESSAGE, PERSONAL_MESSAGE_BROADCAST, QUICKCHAT, AUTOMATED_MESSAGE, AUTOMATED_MESSAGE_BROADCAST}

	private const int MAX_QUICKCHATS_PER_MINUTE = 5;

	/// <summary>
	/// Maps player id to avatar. Entries whose avatar was destroyed compare equal to null under
	/// Unity's equality and are rebuilt on demand.
	/// </summary>
	private Dictionary<int, Avatar> _avatarDictionary = new Dictionary<int, Avatar>();
	
	/// <summary>
	/// Holds one entry per quick chat sent in the last 60 seconds. Its Count is the rate limit's
	/// counter.
	/// </summary>
	private List<string> _previousQuickChats = new List<string>();
	
	private void Start ()
	{
		BulldogAppManager.Singleton.OnUserChangeHandled += HandleOnUserChangeHandled;
	}

	private void OnDestroy ()
	{
		BulldogAppManager.Singleton.OnUserChangeHandled -= HandleOnUserChangeHandled;
	}

	private void OnEnable ()
	{
		if (BulldogAppManager.Singleton.Service.Services.Multiplayer != null) {
			BulldogAppManager.Singleton.Service.Services.Multiplayer.RoomMessage += HandleRoomMessage;
		}
	}

	private void OnDisable ()
	{
		if (BulldogAppManager.Singleton.Service.Services.Multiplayer != null) {
			BulldogAppManager.Singleton.Service.Services.Multiplayer.RoomMessage -= HandleRoomMessage;
		}
	}

	/// <summary>
	/// Toggling the object runs OnDisable then OnEnable. This moves the RoomMessage subscription
	/// onto whatever Multiplayer service exists after the user change.
	/// </summary>
	private void HandleOnUserChangeHandled ()
	{
		this.gameObject.SetActive (false);
		this.gameObject.SetActive (true);
	}

	#region Room Messages
	private void HandleRoomMessage (Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
	{
		try
		{
			if(data.ContainsKey("cmd"))
			{
				string cmd = data.GetString("cmd");
				if(cmd == "QuickChat")
				{
					CobraPlayer player = new CobraPlayer(data.GetObject("player"), services);

					// The message is dropped unless the player embedded in the payload has the
					// same id as the actual sender. A null sender is dropped too.
					if(sender == null || player.Id() != sender.Id())
					{
						return;
					}
					
					string type = data.GetString("type");
					
					string key = data.GetString("key");
					
					string[] args = data.GetStringArray("args");
					
					ReceivedMessage(player, type, key, args);
				}
			}
		}
		catch(System.Exception e)
		{
			DebugConsole.LogException(e);
		}
	}

	#endregion

	#region Public methods

	public void Send (CobraPlayer player, QuickChatType type, string key, params string[] args)
	{
		switch (type)
		{
		case QuickChatType.PERSONAL_MESSAGE:

			ReceivedMessage (player, "manual", key, args);

			break;

		// Broadcast variants show the message locally first and then send it to the room. The
		// local display happens even when SendToRoom skips an offline room.
		case QuickChatType.PERSONAL_MESSAGE_BROADCAST:		

			ReceivedMessage (player, "manual", key, args);
			SendToRoom (player, "manual", key, args);

			break;

		case QuickChatType.QUICKCHAT:

			// This is a sliding window. Five quick chats sent at seconds 0 to 4 fill the list, so
			// a sixth at second 10 is refused. At second 60 the first timer removes one entry, and
			// one more quick chat is allowed.
			if (_previousQuickChats.Count < MAX_QUICKCHATS_PER_MINUTE)
			{
				ReceivedMessage (player, "quickchat", key, args);
				SendToRoom (player, "quickchat", key, args);

				
				//Saving sent quickchat
				GeneralUtil.PushBack<string> (_previousQuickChats, key);

				//Setting a timer to remove the first quickchat after one minute
				base.Invoke ("RemoveFirstQuickChat", 60);

				AnalyticsUtil.TrackEvent("Quick chat", GameManager.Singleton.CurrentGame.GameScene, key);
			}
			else
			{
				// The refusal is shown only on the local player's avatar and is not sent to the
				// room.
				ReceivedMessage (player, "automated", "quickChatIShouldBeQuiet");
			}

			break;

		case QuickChatType.AUTOMATED_MESSAGE:

			ReceivedMessage (player, "automated", key, args);

			break;

		case QuickChatType.AUTOMATED_MESSAGE_BROADCAST:

			ReceivedMessage (player, "automated", key, args);
			SendToRoom (player, "automated", key, args);

			break;
		}
	}

	#endregion

	#region Private methods
	/// <summary>
	/// Called by name through Invoke after 60 seconds, so renaming it stops the list from ever
	/// shrinking.
	/// </summary>
	private void RemoveFirstQuickChat()
	{
		GeneralUtil.PopFront<string> (_previousQuickChats);
	}
	
	private void SendToRoom (CobraPlayer player, string type, string key, params string[] args)
	{
		try
		{
			// Sending happens only in an online room. Any exception from building or sending the
			// payload is logged rather than thrown.
			if(GameManager.Singleton.CurrentRoom != null && GameManager.Singleton.CurrentRoom.IsOffline == false)
			{
				CobraObject cobraObject = new CobraObject();
				cobraObject.Put("cmd", "QuickChat");
				cobraObject.Put("player", player.ToCobraObject());
				cobraObject.Put("type", type);
				cobraObject.Put("key", key);
				cobraObject.Put("args", args);
				
				BulldogAppManager.Singleton.Service.Services.Multiplayer.SendMessageToRoom(GameManager.Singleton.CurrentRoom, cobraObject);
			}
		}
		catch(System.Exception e)
		{
			DebugConsole.LogException(e);
		}
	}

	#endregion

	#region Game callbacks

	public void ReceivedMessage (CobraPlayer player, string type, string key, params string[] args)
	{
		if (OnReceivedMessageEvent != null)
		{
			OnReceivedMessageEvent(player, type, key, args);
		}

		// If the player has no cached avatar, or its avatar was destroyed, the stale entry is
		// dropped. All Avatars in the scene are then scanned, and every unseen player id is added.
		// Players without a found avatar get the event but no speech bubble.
		if(_avatarDictionary.ContainsKey(player.Id()) == false || (_avatarDictionary.ContainsKey(player.Id()) == true && _avatarDictionary[player.Id()] == null))
		{
			if(_avatarDictionary.ContainsKey(player.Id()) == true && _avatarDictionary[player.Id()] == null)
			{
				_avatarDictionary.Remove(player.Id());
			}

			Avatar[] avatars = FindObjectsOfType<Avatar>();

			foreach(Avatar avatar in avatars)
			{
				if(avatar.GetPlayer() != null && _avatarDictionary.ContainsKey(avatar.GetPlayer().Id()) == false)
				{
					_avatarDictionary.Add(avatar.GetPlayer().Id(), avatar);
				}
			}
		}

		if(_avatarDictionary.ContainsKey(player.Id()) == true && _avatarDictionary[player.Id()] != null)
		{
			Avatar avatar = _avatarDictionary[player.Id()];

			avatar.Say(key, args);

			// The received-message sound plays only for other players' messages.
			if(!player.IsMe())
			{
				MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play("Sounds/game/message_received", null);
			}
		}
	}
	#endregion
	
	#region Called by Avatar:bubble
	/// <summary>
	/// Uses the same avatar lookup as ReceivedMessage but raises no event. When broadcasting, the
	/// payload carries cmd, player, key and args, but no type.
	/// </summary>
	public void Say (CobraPlayer player, bool broadcast, string key, params string[] args)
	{
		if (_avatarDictionary.ContainsKey(player.Id()) == false || (_avatarDictionary.ContainsKey(player.Id()) == true && _avatarDictionary[player.Id()] == null))
		{
			if(_avatarDictionary.ContainsKey(player.Id()) == true && _avatarDictionary[player.Id()] == null)
			{
				_avatarDictionary.Remove(player.Id());
			}

			Avatar[] avatars = FindObjectsOfType<Avatar>();
			
			foreach(Avatar avatar in avatars)
			{
				if(avatar.GetPlayer() != null && _avatarDictionary.ContainsKey(avatar.GetPlayer().Id()) == false)
				{
					_avatarDictionary.Add(avatar.GetPlayer().Id(), avatar);
				}
			}
		}

		if(_avatarDictionary.ContainsKey(player.Id()) == true && _avatarDictionary[player.Id()] != null)
		{
			Avatar avatar = _avatarDictionary[player.Id()];

			avatar.Say(key, args);
		
			if(broadcast == true)
			{
				try
				{
					if(GameManager.Singleton.CurrentRoom != null && GameManager.Singleton.CurrentRoom.IsOffline == false)
					{
						CobraObject cobraObject = new CobraObject();
						cobraObject.Put("cmd", "QuickChat");
						cobraObject.Put("player", player.ToCobraObject());
						cobraObject.Put("key", key);
						cobraObject.Put("args", args);
						
						BulldogAppManager.Singleton.Service.Services.Multiplayer.SendMessageToRoom(GameManager.Singleton.CurrentRoom, cobraObject);
					}
				}
				catch(System.Exception e)
				{
					DebugConsole.LogException(e);
				}
			}
		}
	}
	#endregion
}
