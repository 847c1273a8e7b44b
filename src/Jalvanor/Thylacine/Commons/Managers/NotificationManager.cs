/*
 * Registers the device with Google Cloud Messaging through the SA_Singleton wrapper, passes the
 * registration id to OnTokenReceived subscribers, and then polls the service for its last message
 * once a second. The JSON object inside each loaded message is cut out and compared by its "time"
 * field with the last one handled, and a new message's "custom-dictionary" key/value pairs go to
 * OnRemoteNotification. The handled time is kept in PlayerPrefs, so the same message is not
 * delivered again after a restart. All listeners are attached in Init, so nothing arrives before
 * it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalvanor.Thylacine.Commons.Util;

namespace Jalvanor.Thylacine.Commons.Managers
{
	/// <summary>
	/// Android device token and push notification callbacks manager.
	/// </summary>
	public class NotificationManager : MonoSingleton<NotificationManager>
	{
		//CONSTANTS
		#region CONSTANTS

		//ANDROID
		private static string _androidLastMsgTimeKey = "android.last.message.time";
		/// <summary>
		/// "time" field of the last message that was passed to a subscriber; each loaded message is
		/// compared against it to drop repeats.
		/// </summary>
		private static string _androidLastMsgTime = string.Empty;

		#endregion
		//CONSTANTS
		
		//MODELS/ENTITIES
		#region MODELS

		public delegate void LocalNotificationAction( IDictionary userInfo );
		public delegate void RemoteNotificationAction( IDictionary userInfo );
		public delegate void TokenReceived( string token );

		#endregion
		//MODELS/ENTITIES

		//VARIABLES
		#region Variables

		//EVENTS
		private LocalNotificationAction _onLocalNotification;
		public event LocalNotificationAction OnLocalNotification { add{ _onLocalNotification += value; } remove { _onLocalNotification -= value; } }
		private RemoteNotificationAction _onRemoteNotification;
		public event RemoteNotificationAction OnRemoteNotification { add{ _onRemoteNotification += value; } remove { _onRemoteNotification -= value; } }
		private TokenReceived _onTokenReceived;
		public event TokenReceived OnTokenReceived { add{ _onTokenReceived += value; } remove { _onTokenReceived -= value; } }

		//INTERNAL
		private bool _tokenSent;

		#endregion
		//VARIABLES
		
		//METHODS
		#region Methods

		protected override void Init()
		{
			//PREVENT INIT MORE THAN ONCE
			if (!Initialized)
			{
				//INIT
				base.Init();
				DebugConsole.Log("NotificationManager :: Init, tokenSent: " + _tokenSent);
				DontDestroyOnLoad(gameObject);
				
				//ANDROID
				_androidLastMsgTime = PlayerPrefs.GetString(_androidLastMsgTimeKey, string.Empty);

                //REGISTER GOOGLE CLOUD MESSAGE SERVICE
                SA_Singleton<GoogleCloudMessageService>.instance.addEventListener("cloud_message_service_registration_failed", OnRegFailed);
                SA_Singleton<GoogleCloudMessageService>.instance.addEventListener("cloud_message_service_registration_recived", OnRegistered);
                SA_Singleton<GoogleCloudMessageService>.instance.addEventListener("cloud_message_loaded", OnMessageLoaded);
                SA_Singleton<GoogleCloudMessageService>.instance.RgisterDevice();
			}
		}

        private void OnRegFailed()
        {
            Debug.LogWarning( "GoogleCloudMessageService.CLOUD_MESSAGE_SERVICE_REGISTRATION_FAILED" );
        }
		
		private void OnRegistered()
		{
			Debug.Log( "ANDROIND DEVICE_ID FOR GCM: " + SA_Singleton<GoogleCloudMessageService>.instance.registrationId );
			PlayerPrefs.SetString( "DEVICE_ID", SA_Singleton<GoogleCloudMessageService>.instance.registrationId );
			
			if( _onTokenReceived != null ) _onTokenReceived.Invoke( SA_Singleton<GoogleCloudMessageService>.instance.registrationId );
			_tokenSent = true;
			// Polling starts only once registration succeeds, since loading a message before that
			// has no registration to read from.
			StartCoroutine( LastMessageLoadRoutine() );
		}

		private IEnumerator LastMessageLoadRoutine()
		{
			// Never exits by itself; it stops only when Unity stops the coroutine, and
			// DontDestroyOnLoad keeps it alive across scene loads.
			while( true )
			{
                // The result arrives through the "cloud_message_loaded" listener, OnMessageLoaded,
                // not as a return value.
                SA_Singleton<GoogleCloudMessageService>.instance.LoadLastMessage();
				yield return new WaitForSeconds( 1 );
			}
		}
		
		private void OnMessageLoaded()
		{
			try 
			{
                string msg = SA_Singleton<GoogleCloudMessageService>.instance.lastMessage;
				int iIndex = msg.IndexOf( "json={" );
				if( iIndex < 0 ) return;
				int iIndex0 = msg.IndexOf( '{', iIndex );
				if( iIndex0 < 0 ) return;
				int iIndex1 = msg.IndexOf( "}", iIndex0 );
				if( iIndex1 < 0 ) return;
				// A '}' is taken as the end of the object only when the escape-free quote count
				// before it is even and '[' and ']' are balanced. For example, in json={"a":"}"}
				// the first '}' has three quotes before it, so the search moves on to the final
				// one.
				while( GeneralUtil.Count( msg.Substring( iIndex0, iIndex1 - iIndex0 ).Replace( "\\\"", string.Empty ), '"' ) % 2 != 0 || 
				       GeneralUtil.Count( msg, '[', iIndex0, iIndex1 ) != GeneralUtil.Count( msg, ']', iIndex0, iIndex1 ) )
				{
					iIndex1 = msg.IndexOf( "}", iIndex1 + 1 );
					if( iIndex1 < 0 ) return;
				}
				
				// The +1 keeps the closing brace in the parsed text.
				JSONObject json = new JSONObject( msg.Substring( iIndex0, iIndex1 - iIndex0 + 1 ), -2, false, false );
				// Polling returns the same message every second, so a matching time means it was
				// already handled.
				if( _androidLastMsgTime.Equals( json.GetField( "time" ).str ) ) return;
				Debug.Log( "New notification msg loaded: " + msg );
				
				JSONObject dictionary = json.GetField( "custom-dictionary" );
				IDictionary customDictionary = new Dictionary<object,object>();
				foreach( JSONObject pair in dictionary.list )
				{
					customDictionary.Add( pair.GetField( "key" ).str, pair.GetField( "value" ).o );
				}
				
				// The time is saved only when someone listens, so a message that arrives with no
				// subscriber is offered again on later polls.
				if( _onRemoteNotification != null )
				{
					_onRemoteNotification.Invoke( customDictionary );
					_androidLastMsgTime = json.GetField( "time" ).str;
					PlayerPrefs.SetString( _androidLastMsgTimeKey, _androidLastMsgTime );
					PlayerPrefs.Save();
				}
			}
			catch( Exception e )
			{
				// Any exception from parsing or from a subscriber is logged and the message is
				// skipped, while polling goes on.
				Debug.LogException( e );
			}
		}
		#endregion
		//METHODS

		//PROPERTIES
		#region Properties
		
		public string DeviceToken { get { return SA_Singleton<GoogleCloudMessageService>.instance.registrationId; } }

		#region iOS compatibility
		/// <summary>
		/// These three properties always return false on this platform.
		/// </summary>
		public bool Alert { get { return false; } }
		public bool Badge { get { return false; } }
		public bool Sound { get { return false; } }
		#endregion


		#endregion
		//PROPERTIES
		
		//HANDLERS
		#region Handlers
		
		public object DeviceTokenCommand( params string[] args )
		{
			// Only args[1] is read; args[0] is ignored, and any other call returns the token
			// itself.
			if( args.Length >= 2 && args[ 1 ].Equals( "available", StringComparison.OrdinalIgnoreCase ) ) return "Token sent :: " + _tokenSent;
			return DeviceToken;
		}
		#endregion
		//HANDLERS
	}
}
