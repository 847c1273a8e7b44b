/*
 * Entry point holding the application, version and installation keys, the invoker used for server
 * calls and one instance of each feature service. Each feature service receives this object and
 * reads the keys and invoker back from it. An Init overload must run first: it validates and
 * stores the keys, builds the invoker, and, in the host-string overload, fetches application info
 * before creating the feature services. The class also fills URL templates with the keys, routes
 * remote notifications, registers plugins by type, and fetches application info either blocking or
 * through callbacks queued on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Net;

using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service.Impl;
using JalvaNor.Cobra.Core.Service;
using Jalvanor.Thylacine.Commons.Managers;


namespace JalvaNor.Cobra.Core.Service
{
    /// <summary>
    /// Derives from ServiceBase to reuse its static checks and byteArrayToXml and to override
    /// Invoker. Its constructor does not pass itself to base, so the inherited services field stays
    /// null.
    /// </summary>
    public class Services : ServiceBase
    {
        //Variables
        bool initialized = false;

        private UserService userService = null;
        private ScoreService scoreService = null;
        private MultiplayerService multiplayerService = null;
        private DataService dataService = null;
        private ProductService productService = null;
        private GamificationService gamificationService = null;
        public string applicationKey;

        public string applicationVersion;

        public string installationKey;
    
        /// <summary>
        /// Keyed by each plugin's runtime type, so it holds one instance per concrete type. Adding
        /// a second plugin of the same type makes Dictionary.Add throw ArgumentException.
        /// </summary>
        Dictionary<Type, object> plugins = new Dictionary<Type, object> ();
		
        /// <summary>
        /// The part of a new GUID before its first hyphen, eight hex digits, used as a tag to tell
        /// apart log lines from different Services instances.
        /// </summary>
        private string uuid = Guid.NewGuid ().ToString ().Split (new char[]{'-'})[0];

        private ApplicationInfo applicationInfo = null;

        private Loom loom = null;

        protected CobraUser user;

        private ServiceInvoker invoker;
		
        public Services(bool initLoom)
        {
            // Loom.Current is read only when asked for; with false, the Loom property returns
            // null.
            if (initLoom) {
                this.loom = Loom.Current;
            }
        }
		
		
        public bool DEBUG {
            get {
                return JalvaNor.Cobra.Core.Util.Log.Debug;
            }
            set {
                JalvaNor.Cobra.Core.Util.Log.Debug = value;
            }
        }
		
		
        public void AddPlugin (object service)
        {
            plugins.Add(service.GetType(), service);
        }
		
        public T GetPlugin<T> ()
        {
            // Looks up the exact requested type. A plugin added as a subclass is not found under
            // its base type, and a type never added throws KeyNotFoundException.
            return (T)plugins[typeof(T)];
        }
		
        /// <summary>
        /// Passes reloadAppInfo true, so the call blocks while application info is fetched and
        /// throws if that request fails.
        /// </summary>
        public void Init(string hostname, string protocol, string applicationKey, string applicationVersion, string installationKey, string userKey, string locale, string language, string extra) {
			InternalInit(hostname, protocol, applicationKey, applicationVersion, installationKey, userKey, locale, language, extra, true);
		}
			
		public void Init(ApplicationInfo info, string applicationKey, string applicationVersion, string installationKey) {
			this.applicationInfo = info; 
			// CobraHost and CobraServices are joined with nothing between them, so any separator
			// must already be in one of them. No fetch happens because the info is supplied.
			InternalInit(info.CobraHost + info.CobraServices, info.CobraProtocol, applicationKey, applicationVersion, installationKey, null, null, null, null, false);
		}
		
		private void InternalInit (string hostname, string protocol, string applicationKey, string applicationVersion, string installationKey, string userKey, string locale, string language, string extra, bool reloadAppInfo)
		{
		
        	ServiceBase.checkParamNotNull ("hostname", hostname);
	        ServiceBase.checkParamNotNull ("protocol", protocol);
			
          	// None of the three keys may be null, and they are limited to 36, 12 and 36
          	// characters. A failing check throws before any field is changed.
          	ServiceBase.checkParam ("applicationKey", applicationKey, 36, false);
          	ServiceBase.checkParam ("applicationVersion", applicationVersion, 12, false);
          	ServiceBase.checkParam ("installationKey", installationKey, 36, false);

		    // Stored before the fetch below, which reads these fields into its request arguments.
		    this.applicationKey = applicationKey;
		    this.applicationVersion = applicationVersion;
		    this.installationKey = installationKey;
			
			// Built before the fetch, because the fetch sends its request through this.invoker.
			this.invoker = new ServiceInvoker(hostname, protocol);

			if(reloadAppInfo){
				// If the fetch throws, initialized stays false and the feature services below are
				// not created, so their properties remain null.
				this.applicationInfo = GetApplicationInfo (userKey, locale, language, extra);
			}
			
			this.initialized = true;

			// Created last, once keys, invoker and application info are in place; each one reaches
			// the invoker through this object's overridden Invoker.
			this.multiplayerService = new MultiplayerService ( this );
			this.scoreService = new ScoreService( this );
			this.userService = new UserService( this );
			this.dataService = new DataService( this );
			this.productService = new ProductService( this );
			this.gamificationService = new GamificationService( this );
		}
        
		
		public void SetServiceInvoker(JalvaNor.Cobra.Core.Service.Impl.ServiceInvoker invoker){
			// Invoker on this object returns the new value, and ServiceBase.Invoker of each
			// feature service reads it from here, so it returns the new value too. A later Init
			// replaces it again.
			this.invoker = invoker;
		}
		
		
		public bool HandleRemoteNotification (IDictionary userInfo)
		{
			Log ("Services::HandleOnRemoteNotification");
			
			// The multiplayer service gets the first chance, and the user service is asked only
			// when that returns false. Before Init both are null, and this throws
			// NullReferenceException.
			bool success = multiplayerService.HandleRemoteNotification (userInfo);
	
			if (!success) {
				success = userService.HandleRemoteNotification (userInfo);
			}
	
			return success;
		}
		
		public void Log (System.Object msg)
		{
			JalvaNor.Cobra.Core.Util.Log.Info("Services.cs: " + uuid + " - " + msg);
		}
    
		public void LogWarning (System.Object msg)
		{
			JalvaNor.Cobra.Core.Util.Log.Warning("Services.cs: " + uuid + " - " + msg);
		}
    
		public void LogError (System.Object msg)
		{
			JalvaNor.Cobra.Core.Util.Log.Error("Services.cs: " + uuid + " - " + msg);
        }
    
        public void LogException (Exception e)
        {
            JalvaNor.Cobra.Core.Util.Log.Error("Services.cs: " + uuid + " - " + e + "\n" + e.StackTrace);
        }
		
		public Loom Loom {
			get {
				return loom;
			}
		}
		
        public bool Initialized {
            get {
                return initialized;
            }
        }
		
		public UserService User {
			get {
				// Only User checks for application info. The other accessors return their service
				// without a check, or null before Init.
				checkAppInfo();
				return userService;
			}
		}
		
		public ScoreService Score {
			get {
				return scoreService;
			}
		}
		
		public MultiplayerService Multiplayer {
			get {
				return multiplayerService;
			}
		}
		
		public DataService Data {
			get {
				return dataService;
			}
		}
		
		public ProductService Product {
			get {
				return productService;
			}
		}
		
		public GamificationService Gamification {
			get {
				return gamificationService;
			}
		}
		
		private void checkAppInfo() {
			if(applicationInfo == null) {
				throw new ServiceException(ServiceError.INTERNAL_ERROR, "Incorrect constructor used. Please use the Services(ApplicationInfo info, string applicationKey, string applicationVersion, string installationKey) constructor.");
			}	
		}

		
		public CobraUser CurrentUser {
			get { return user; }
			set { user = value; }
		}
		
		public ApplicationInfo ApplicationInfo { 
			get {
				return applicationInfo; 
			}
		}		
		
		/// <summary>
		/// Replaces "[%name]" placeholders, first the built-in ones and then the caller's
		/// name/value pairs. For example, with applicationKey "abc", the template
		/// "[%application]/[%game]" and the pairs "game", "x y" give "abc/x%20y".
		/// </summary>
		public string FormatURL(string url, params string[] paramsToReplace) {
			
			if(url == null){
				return null;
			}
			
			url = this.FormatURLDefaultParams(url);
			
			return this.FormatURLParams(url, paramsToReplace);
		}	
		
		private string FormatURLDefaultParams(string url) {
			
			if (url == null) {
				return null;
			}

			return this.FormatURLParams(url, new string[] {
				"application", applicationKey,
				"version", applicationVersion,
				"installation", installationKey,
				"agent", "Unity-" + Application.unityVersion + "," + SystemInfo.deviceModel + "," + SystemInfo.operatingSystem,
				"locale", CurrentUser != null ? CurrentUser.Locale : LanguageManager.Singleton.DefaultLocale,
				"user", (CurrentUser != null ? CurrentUser.Token : string.Empty)
			});
		}
		
		private string FormatURLParams (string url, params string[] paramsToReplace)
		{
	
			if (url == null) {
	            return null;
	        }
	
			// Entries are read as name, value pairs; with an odd count the last name has no value
			// and is ignored.
			int times = paramsToReplace.Length / 2;
			int cnt = 0;
				
			for (int i = 0; i < times; i++) {
	        	// The first cnt++ reads the name and the second reads the value, which relies on
	        	// C# evaluating left to right. Every occurrence of a placeholder is replaced. The
	        	// value is escaped, and the "+" that EscapeURL produces for a space becomes "%20";
	        	// the name is used as given.
	        	url = url.Replace ("[%" + paramsToReplace[cnt++] + "]", WWW.EscapeURL (paramsToReplace[cnt++]).Replace ("+", "%20"));
	        }
	
	        return url;
	    }
		
		override public ServiceInvoker Invoker {
			get {
				return invoker;
			}
		}
		
		public ApplicationInfo GetApplicationInfo() {
			return GetApplicationInfo(null, null, null, null);
		}
		
		public ApplicationInfo GetApplicationInfo(string userKey, string locale, string language, string extra) {
			return GetApplicationInfo(userKey, locale, language, extra, true, null, null);
		}
		
		public void GetApplicationInfoAsync(GetApplicationInfoSuccessHandler success, GetApplicationInfoErrorHandler error) {
			this.GetApplicationInfo(null, null, null, null, false, success, error);
		}
		
		public void GetApplicationInfoAsync(string userKey, string locale, string language, string extra, GetApplicationInfoSuccessHandler success, GetApplicationInfoErrorHandler error) {
			this.GetApplicationInfo(userKey, locale, language, extra, false, success, error);
		}
		
		/// <summary>
		/// Builds the arguments from the stored keys plus each optional value that is not null,
		/// checked against its limit of 36, 10, 10 or 50 characters. With sync it posts and parses
		/// the reply. Otherwise it checks both handlers, starts the request and returns null at
		/// once. Any exception here, including a failed check, is logged and rethrown after passing
		/// through invoker.WrapServiceException.
		/// </summary>
		private ApplicationInfo GetApplicationInfo(string userKey, string locale, string language, string extra, bool sync, GetApplicationInfoSuccessHandler success, GetApplicationInfoErrorHandler error) {
			try {
				Dictionary<string,string> args = new Dictionary<string, string>();
				
				args.Add("application-key", applicationKey);
				args.Add("application-version", applicationVersion);
				args.Add("installation-key", installationKey);
				if(userKey != null){ ServiceBase.checkParamLength ("userKey", userKey, 36);args.Add("user-key", userKey); }
				if(locale != null){ ServiceBase.checkParamLength ("locale", locale, 10);args.Add("locale", locale); }
				if(language != null){ ServiceBase.checkParamLength ("language", language, 10);args.Add("language", language); }
				if(extra != null){ ServiceBase.checkParamLength ("extra", extra, 50);args.Add("extra", extra); }

				if(sync){
					byte[] result = invoker.InvokeService("application/info", args);
					return ApplicationInfo.ParseFromXml(ServiceBase.byteArrayToXml(result));
				}else{
					ServiceBase.checkHandlerNotNull("success", success);
					ServiceBase.checkHandlerNotNull("error", error);
										
					GetApplicationInfoHandlerWrapper wrapper = new GetApplicationInfoHandlerWrapper(success, error);
					// Must be set before the reply arrives, because Complete uses it both to
					// process the response and to wrap errors.
					wrapper.invoker = invoker;
					invoker.InvokeServiceAsync("application/info", args, null, new UploadValuesCompletedEventHandler(wrapper.Complete), null);
					return null;
				}
			}catch(Exception e) {
				LogException(e);
				throw invoker.WrapServiceException(e);
			}
		}
		
		
		public delegate void GetApplicationInfoSuccessHandler (object sender, ApplicationInfo info);
		public delegate void GetApplicationInfoErrorHandler (object sender, ServiceException e);
		public delegate void directDownloadPogressDelegate(downloadProgressEventArgs args);
		
		private class GetApplicationInfoHandlerWrapper : ServiceHandlerWrapper {
			//FIELDS
			public GetApplicationInfoSuccessHandler Success;
			
			public GetApplicationInfoErrorHandler Error;
			
			
			//CONSTRUCTOR
			public GetApplicationInfoHandlerWrapper (GetApplicationInfoSuccessHandler success, GetApplicationInfoErrorHandler error)
			{
				Success = success;
				Error = error;
			}

			
            /// <summary>
            /// Processes and parses the reply on whichever thread raises the event, and queues only
            /// the handler calls on the main thread through Loom.
            /// </summary>
            public void Complete (System.Object sender, UploadValuesCompletedEventArgs args)
            {			
				try{
	                byte[] response = invoker.ProcessResponse((WebClient) sender, args.Result);
	                ApplicationInfo info = ApplicationInfo.ParseFromXml(byteArrayToXml(response));
					Loom.QueueOnMainThread(()=>{
						try{
							// If the success handler throws, the error handler is then called with
							// the wrapped exception, so a caller can see both callbacks.
							Success(this, info);
						}catch(Exception e) {
							Error(sender, invoker.WrapServiceException(e));
						}
					});
				}catch(Exception e) {
					// Processing or parsing failures reach only the error handler, on the main
					// thread. These include the exception that args.Result throws when the upload
					// failed.
					Loom.QueueOnMainThread(()=>{Error(sender, invoker.WrapServiceException(e));});
				}
            }
		}
	}
}
