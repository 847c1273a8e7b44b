/*
 * A lazily created singleton that forwards share requests to a Java class through
 * AndroidJavaObject on Android; on every other platform each share method does nothing.
 */
using UnityEngine;

public class SocialSharing 
{
	private static SocialSharing _singleton;
	/// <summary>
	/// Stays null off Android, which is why every share method checks the platform before using it.
	/// </summary>
	private static AndroidJavaObject _androidController;
	
	private SocialSharing()
	{
		
	}
	
	
	
	public static SocialSharing Singleton
	{
		get 
		{ 
			if (_singleton == null)
			{
				_singleton 				= new SocialSharing();
				// On Android the Java object is created once, with the singleton, and reused for every call.
				if (Application.platform == RuntimePlatform.Android)
					_androidController 	= new AndroidJavaObject("com.jalvanor.social.Sharing");
			}
			
			return _singleton;
		}
	}
	
	
	
	public void ShareText(string text)
	{
		if (Application.platform == RuntimePlatform.Android)
			_androidController.Call("InternalShareText", text);
	}
	
	
	
	public void ShareURL(string url)
	{
		if (Application.platform == RuntimePlatform.Android)
			_androidController.Call("InternalShareURL", url);
	}
	
	
	
	public void ShareImage(string path)
	{
		if (Application.platform == RuntimePlatform.Android)
			_androidController.Call("InternalShareImage", path);
	}
	
	
	
	/// <summary>
	/// Sends text, url and image path together in one call to the Java side.
	/// </summary>
	public void Share(string text, string url, string path)
	{
		if (Application.platform == RuntimePlatform.Android)
			_androidController.Call("InternalShare", text, url, path);
	}
}
