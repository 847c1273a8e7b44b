/*
 * Abstract base for multiplayer lobby scenes that ties their lifetime to GameManager's event
 * registration and game session. Start registers events before the base start, and OnDestroy
 * unregisters them. Pausing the app pauses the game, while quitting or going back stops it.
 * Subclasses must handle player joins and exits; the other room events do nothing by default, and
 * a lost connection goes back.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using UnityEngine.UI;

public abstract class Lobby : BaseScene
{

	protected Lobby ()
	{
	}

	protected override void Start ()
	{
		GameManager.Singleton.RegisterEvents ();
		base.Start ();
		
	}

	// Pause and restore music 
	protected virtual void OnApplicationPause (bool pauseStatus)
	{
		if (pauseStatus) {
			GameManager.Singleton.PauseGame ();
		} else {			
			GameManager.Singleton.UnPauseGame ();
		}
	}

	protected virtual void OnApplicationQuit ()
	{
		GameManager.Singleton.StopGame ();
	}

	public abstract void HandlePlayerJoined (CobraPlayer player);
	
	public abstract void HandlePlayerExited (CobraPlayer player);
	
	public virtual void HandleInvitationDeclined (CobraBuddy buddy, string reason)
	{
	}
	
	public virtual void HandleRoomMessage (string cmd, CobraObject data)
	{
	}
	
	public virtual void HandlePlayerReplaced (Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
	{
	}
	
	public virtual void HandleMasterChange (Services services, CobraRoom room, CobraPlayer player)
	{
	}
	
	public virtual void HandleConnectionLost ()
	{
		BackClick ();
	}
	
	public override void BackClick ()
	{
		GameManager.Singleton.StopGame ();
		base.BackClick ();
	}
	
	
	
	protected override void OnDestroy ()
	{
		// Pairs with RegisterEvents in Start, so events stop reaching this scene once it is
		// destroyed.
		GameManager.Singleton.UnregisterEvents ();
	}
}
