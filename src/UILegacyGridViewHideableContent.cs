/*
 * Lets other code subscribe to load and unload notifications; Load and Unload raise them, doing
 * nothing when nobody has subscribed.
 */
using UnityEngine;

public class UILegacyGridViewHideableContent : MonoBehaviour
{
	public event LoadDelegate OnLoad;
	public event UnloadDelegate OnUnload;

	public void Load()
	{
		if (OnLoad != null)
		{
			OnLoad();
		}
	}

	public void Unload()
	{
		if (OnUnload != null)
		{
			OnUnload();
		}
	}

	public delegate void LoadDelegate();
	public delegate void UnloadDelegate();
}
