using System;
using System.Collections;
using System.Net;
using System.Xml;
using System.Collections.Generic;

using Facebook.Unity;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;

namespace JalvaNor.Cobra.Core.Service
{
	/// <summary>
	/// Any exception raised inside a worker's try is passed through Invoker.WrapServiceException
	/// and rethrown. Blocking callers therefore see the wrapped form, and so do async callers whose
	/// request fails before it is sent. Once the request has been sent, failures reach the caller
	/// only through the error delegate, called from the wrapper's Complete method.
	/// </summary>
	public class UserService : ServiceBase
	{
		#region Constant Fields
		
        /// <summary>
        /// Sent as the type argument by both VerifyUserEmail methods. These constants are public
        /// static fields that are neither const nor readonly, so assigning one elsewhere changes
        /// what every later request sends.
        /// </summary>
        public static string VERIFY_USER_TYPE_EMAIL = "email";

        /// <summary>
        /// Type values for the user/notify endpoint. Verification requests carry either a username
        /// or a type/external pair; push requests carry the payload built by
        /// NotifyUserPushNotification.
        /// </summary>
        public static string NOTIFY_USER_TYPE_VERIFICATION_EMAIL = "verification_email";
		public static string NOTIFY_USER_TYPE_PUSH_NOTIFICATION = "push_notification";
      
		/// <summary>
		/// Login type values. LoginUser compares the type with the literal "username", which equals
		/// this field, so only this value takes the username/password branch. The Facebook and
		/// token values both send an access string instead.
		/// </summary>
		public static string LOGIN_TYPE_USERNAME = "username";
		public static string LOGIN_TYPE_FACEBOOK = "facebook";
		public static string LOGIN_TYPE_TOKEN = "token";

		/// <summary>
		/// Change-password types. ChangePassword tests only for the ticket value, so any other
		/// type, including this one, sends password-old.
		/// </summary>
		public static string CHANGE_PASSWORD_TYPE_OLDPASSWORD = "old-password";
        public static string CHANGE_PASSWORD_TYPE_TICKET= "ticket";

		#endregion
		
		#region Private Fields
		
		/// <summary>
		/// Static, so once any instance's init callback has run, every UserService reports Facebook
		/// as initialised. It is set only from that callback, not when InitFacebook is called, so a
		/// call made before the SDK answers still sees false.
		/// </summary>
		private static bool isFacebookInited;

		/// <summary>
		/// Caller handlers kept per instance. The private callbacks handed to the Facebook SDK
		/// forward to these and add services as the first argument; each one is replaced when its
		/// setter method is called again.
		/// </summary>
		private FacebookInitSuccesHandler facebookSuccesHandler;
		private FacebookOnHideUnityHandler facebookOnHideUnity;
		private FacebookTryLoginHandler facebookTryLoginHandler;
		
		#endregion
		
		#region C'tors
		
		/// <summary>
		/// Passes services on to ServiceBase; the services and Invoker members that every method
		/// below relies on come from there.
		/// </summary>
		public UserService(Services services) : base(services)
		{}
		
		#endregion


		#region Remote Notification

        /// <summary>
        /// The numeric values match the int status that UpdateUserStatus sends, so callers cast.
        /// For example, (int)UserStatus.Online is sent as the string "1".
        /// </summary>
        public enum UserStatus
        {
            Offline = 0,
            Online = 1
        }

        /// <summary>
        /// Returns false for every payload without reading it.
        /// </summary>
        public bool HandleRemoteNotification(IDictionary userInfo)
        {
            return false;
        }

		/// <summary>
		/// Blocking variant. It passes alertForConnectivityCheck as false, whereas the shorter
		/// async overload passes true.
		/// </summary>
		public void UpdateUserStatus(int status, int lifetimeInSeconds)
		{
			UpdateUserStatus(status, lifetimeInSeconds, false, true, null, null);
		}

		public void UpdateUserStatusAsync(int status, int lifetimeInSeconds, UpdateUserStatusSuccessHandler success, UpdateUserStatusErrorHandler error)
		{
			UpdateUserStatusAsync(status, lifetimeInSeconds, true, success, error);
		}

		public void UpdateUserStatusAsync(int status, int lifetimeInSeconds, bool alertForConnectivityCheck, UpdateUserStatusSuccessHandler success, UpdateUserStatusErrorHandler error)
		{
			UpdateUserStatus(status, lifetimeInSeconds, alertForConnectivityCheck, false, success, error);
		}

		/// <summary>
		/// Status and lifetime are sent as decimal strings; for example, status 1 and a lifetime of
		/// 300 are sent as "1" and "300". With no CurrentUser the method returns before anything is
		/// sent, and in the async case neither handler is ever called, so a caller waiting on a
		/// callback gets none.
		/// </summary>
		private void UpdateUserStatus(int status, int lifetimeInSeconds, bool alertForConnectivityCheck, bool sync, UpdateUserStatusSuccessHandler success, UpdateUserStatusErrorHandler error) 
		{
			try
			{
				if (services.CurrentUser == null) 
					return;

				Dictionary<string, string> args = GetDefaultArgs ();
				args.Add ("status", status + string.Empty);
				args.Add("lifetime", lifetimeInSeconds + string.Empty);
				args.Add ("user-key", services.CurrentUser.Key);

				// The response bytes are not inspected. Success is signalled only by InvokeService
				// returning without throwing.
				if (sync) {
					byte[] response = Invoker.InvokeService ("user/status/update", args);
				} else {
					// Handlers are checked only on the async path, since the sync path never calls
					// them.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					UpdateUserStatusHandlerWrapper wrapper = new UpdateUserStatusHandlerWrapper (success, error);
					// invoker and services must be set before the request starts, because Complete
					// uses both and may run as soon as the upload finishes.
					wrapper.invoker = Invoker;
					wrapper.services = services;

					// This is the only call in this class that forwards the connectivity-check
					// flag; the other async requests use the five-argument overload.
					Invoker.InvokeServiceAsync ("user/status/update", args, null, wrapper.Complete, null, alertForConnectivityCheck);
				}
			} 
			catch (Exception e) 
			{
				throw Invoker.WrapServiceException (e);
			}
		}
		
		public void RegisterUser(string username, string password, ProfileData profile)
		{
			RegisterUser(username, password, profile, true, null, null);
		}

		public void RegisterUserAsync(string username, string password, ProfileData profile, RegisterUserSuccessHandler success, RegisterUserErrorHandler error)
		{
			RegisterUser(username, password, profile, false, success, error);
		}

		/// <summary>
		/// The username may be at most 100 characters and the password at most 255.
		/// profile.ValuesAsStrings is read inside the try, so a null profile surfaces as a wrapped
		/// service exception rather than a bare NullReferenceException.
		/// </summary>
		private void RegisterUser(string username, string password,ProfileData profile, bool sync, RegisterUserSuccessHandler success, RegisterUserErrorHandler error)
		{
			try {
				checkParam("username", username, 100, false);
				checkParam("password", password, 255, false);

				Dictionary<string, string> args = GetDefaultArgs ();
				args.Add("username", username);
				args.Add("password", password);
                // Profile values are merged into the same argument dictionary that carries
                // username and password, so the server receives them all as one flat form.
                addDataToDictionary(profile.ValuesAsStrings, args);

				if (sync) {
					byte[] response = Invoker.InvokeService ("user/register", args);
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					RegisterUserHandlerWrapper wrapper = new RegisterUserHandlerWrapper (success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync ("user/register", args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
		}

        #endregion

        #region VerifyUser

        /// <summary>
        /// Blocking email verification. Any failure arrives as a wrapped exception; nothing is
        /// returned.
        /// </summary>
        public void VerifyUserEmail(string code)
        {
            VerifyUser(VERIFY_USER_TYPE_EMAIL, code, true, null, null);
        }

        public void VerifyUserEmailAsync(string code, VerifyUserSuccessHandler success, VerifyUserErrorHandler error)
        {
            VerifyUser(VERIFY_USER_TYPE_EMAIL, code, false, success, error);
        }

        /// <summary>
        /// The code may be at most 36 characters. The type argument comes only from the public
        /// wrappers, which currently always pass the email constant.
        /// </summary>
        private void VerifyUser(string type, string code, bool sync, VerifyUserSuccessHandler success, VerifyUserErrorHandler error)
        {
            try
            {
                checkParam("code", code, 36, false);

                Dictionary<string, string> args = GetDefaultArgs();
                args.Add("type", type);
                args.Add("code", code);

                if (sync)
                {
                    byte[] response = Invoker.InvokeService("user/verify", args);
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);

                    VerifyUserHandlerWrapper wrapper = new VerifyUserHandlerWrapper(success, error);
                    wrapper.invoker = Invoker;
                    wrapper.services = services;

                    Invoker.InvokeServiceAsync("user/verify", args, null, wrapper.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        #endregion

        #region ModifyUserdata

        /// <summary>
        /// The void overloads pass returnUser as false. The sync worker still parses the response
        /// as a CobraUser and returns it, and these overloads drop that value.
        /// </summary>
        public void ModifyUserdata(ProfileData profile)
        {
            ModifyUserdata(profile, false, true, null, null);
        }

        public CobraUser ModifyUserdata(ProfileData profile, bool returnUser)
        {
            return ModifyUserdata(profile, returnUser, true, null, null);
        }

        public void ModifyUserdataAsync(ProfileData profile, ModifyUserdataSuccessHandler success, ModifyUserdataErrorHandler error)
        {
            ModifyUserdata(profile, false, false, success, error);
        }

        public void ModifyUserdataAsync(ProfileData profile, bool returnUser, ModifyUserdataSuccessHandler success, ModifyUserdataErrorHandler error)
        {
            ModifyUserdata(profile, returnUser, false, success, error);
        }

        /// <summary>
        /// Needs services.CurrentUser. If there is none, reading its Key throws inside the try, and
        /// the caller receives a wrapped exception.
        /// </summary>
        private CobraUser ModifyUserdata(ProfileData profile, bool returnUser, bool sync, ModifyUserdataSuccessHandler success, ModifyUserdataErrorHandler error)
        {
            try
            {
                var args = GetDefaultArgs();
                addDataToDictionary(profile.ValuesAsStrings, args);
                // Drops the data-email-email entry if the profile produced one, so this request
                // never carries that field. Dictionary.Remove simply returns false when the key is
                // absent.
                args.Remove("data-email-email");
                args.Add("user-key", services.CurrentUser.Key);
                if (returnUser)
                {
                    // The current token is sent only when a user object is wanted back.
                    args.Add("token", services.CurrentUser.Token);
                }

                if (sync)
                {
                    byte[] response = Invoker.InvokeService("user/userdata/modify", args);
                    // The sync path parses the response as a user whatever returnUser was, so the
                    // response must be valid user XML even when the caller did not ask for it.
                    return CobraUser.ParseFromXml(ServiceBase.byteArrayToXml(response));
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);

                    // The async wrapper parses a user only when returnUser is true and the current
                    // user has a token; otherwise success receives null. For example, returnUser
                    // true with a null Token gives success(services, null).
                    ModifyUserdataHandlerWrapper wrapper = new ModifyUserdataHandlerWrapper(success, error, 
                        services.CurrentUser.Token == null ? false : returnUser);
                    wrapper.invoker = Invoker;
                    wrapper.services = services;

                    Invoker.InvokeServiceAsync("user/userdata/modify", args, null, wrapper.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }

            // Reached only after the async request has been dispatched; the real result arrives
            // through the success handler.
            return null;
        }

        #endregion

        #region NOTIFY USER

        /// <summary>
        /// Sends the username under data-string-username. NotifyUser merges these entries into the
        /// default arguments and then adds the type.
        /// </summary>
        public void NotifyUserVerificationEmail(string username)
        {
            var data = new Dictionary<string, string>();
            data.Add("data-string-username", username);
            NotifyUser(NOTIFY_USER_TYPE_VERIFICATION_EMAIL, data , true, null, null);
        }

        /// <summary>
        /// Identifies the recipient by a type and an external id instead of a username.
        /// </summary>
        public void NotifyUserVerificationEmail(string type, string external)
        {
            var data = new Dictionary<string, string>();
            data.Add("data-string-type", type);
            data.Add("data-string-external", external);
            NotifyUser(NOTIFY_USER_TYPE_VERIFICATION_EMAIL, data, true, null, null);
        }

        public void NotifyUserVerificationEmailAsync(string username, NotifyUserSuccessHandler success, NotifyUserErrorHandler error)
        {
            var data = new Dictionary<string, string>();
            data.Add("data-string-username", username);
            NotifyUser(NOTIFY_USER_TYPE_VERIFICATION_EMAIL, data, false, success, error);
        }

        /// <summary>
        /// Adds data-string-locale next to the username. This locale form exists only as an async
        /// method.
        /// </summary>
        public void NotifyUserVerificationEmailWithLocaleAsync(string username, string locale, NotifyUserSuccessHandler success, NotifyUserErrorHandler error)
        {
            var data = new Dictionary<string, string>();
            data.Add("data-string-username", username);
            data.Add("data-string-locale", locale);
            NotifyUser(NOTIFY_USER_TYPE_VERIFICATION_EMAIL, data, false, success, error);
        }

        public void NotifyUserVerificationEmailAsync(string type, string external, NotifyUserSuccessHandler success, NotifyUserErrorHandler error)
        {
            var data = new Dictionary<string, string>();
            data.Add("data-string-type", type);
            data.Add("data-string-external", external);
            NotifyUser(NOTIFY_USER_TYPE_VERIFICATION_EMAIL, data, false, success, error);
        }

        /// <summary>
        /// buddy.Key is read here, outside any try, so a null buddy throws an unwrapped
        /// NullReferenceException.
        /// </summary>
        public void NotifyUserPushNotification(CobraBuddy buddy, string actionLocKey, string alertLocKey, string[] alertLocArgs, Dictionary<string, string> data, int badge, string sound)
        {
            NotifyUserPushNotification(buddy.Key, actionLocKey, alertLocKey, alertLocArgs, data, badge, sound, true, null, null);
        }

        public void NotifyUserPushNotificationAsync(CobraBuddy buddy, string actionLocKey, string alertLocKey, string[] alertLocArgs, Dictionary<string, string> data, int badge, string sound, NotifyUserSuccessHandler success, NotifyUserErrorHandler error)
        {
            NotifyUserPushNotification(buddy.Key, actionLocKey, alertLocKey, alertLocArgs, data, badge, sound, false, success, error);
        }

        /// <summary>
        /// Same as the CobraBuddy overload, but the recipient is given directly by its key.
        /// </summary>
        public void NotifyUserPushNotificationAsync(string userKey, string actionLocKey, string alertLocKey, string[] alertLocArgs, Dictionary<string, string> data, int badge, string sound, NotifyUserSuccessHandler success, NotifyUserErrorHandler error)
        {
            NotifyUserPushNotification(userKey, actionLocKey, alertLocKey, alertLocArgs, data, badge, sound, false, success, error);
        }

        /// <summary>
        /// Turns the push fields into string arguments and passes them to NotifyUser with the push
        /// type. This method has no try of its own: alertLocArgs must not be null, because its
        /// Length is read here, and exceptions raised here reach the caller unwrapped.
        /// </summary>
        private void NotifyUserPushNotification(string buddy, string actionLocKey, string alertLocKey, string[] alertLocArgs, Dictionary<string, string> data, int badge, string sound, bool sync, NotifyUserSuccessHandler success, NotifyUserErrorHandler error)
        {
            // stringData stays null when no dictionary is given, and then no custom-dictionary
            // argument is sent at all.
            string stringData = null;
            if (data != null)
            {
                stringData = "[";
                // Each pair becomes one JSON-like object, in the dictionary's enumeration order.
                // For example, {a:1, b:2} builds
                // [{"key":"a","value":"1"},{"key":"b","value":"2"}], with keys and values inserted
                // verbatim.
                foreach (string key in data.Keys)
                {
                    stringData = stringData + "{\"key\":\"" + key + "\",\"value\":\"" + data[key] + "\"},";
                }

                // Strips the comma left after the last object. An empty dictionary skips this step
                // and yields "[]".
                if (data.Count > 0)
                {
                    stringData = stringData.Substring(0, stringData.Length - 1);
                }
                stringData = stringData + "]";
            }

			// An empty args array is sent as "[]". Otherwise every element is quoted and joined,
			// so {"x","3"} gives ["x","3"].
			string locArgsData = "[]";
			if (alertLocArgs.Length > 0) {
				locArgsData = "[\"" + string.Join ("\",\"", alertLocArgs) + "\"]";
			}

			// A plain dictionary rather than GetDefaultArgs, because NotifyUser starts from the
			// default arguments itself and merges these entries into them.
			var args = new Dictionary<string, string>();
			args.Add("data-string-user-key", buddy);
            // The badge is sent as a decimal string. Sound and the two localisation keys are added
            // without checks.
            args.Add("data-int-badge", badge + string.Empty);
            args.Add("data-string-sound", sound);
			args.Add ("data-string-action-loc-key", actionLocKey);
			args.Add ("data-string-alert-loc-key", alertLocKey);
			args.Add ("data-string-alert-loc-args", locArgsData);

            if (stringData != null)
            {
                args.Add("data-string-custom-dictionary", stringData);
            }

            NotifyUser(NOTIFY_USER_TYPE_PUSH_NOTIFICATION, args, sync, success, error);
        }

        /// <summary>
        /// Every notification request goes through here. The async branch does not check the
        /// handlers; instead NotifyUserHandlerWrapper tests each delegate for null before calling
        /// it, so either one may be omitted.
        /// </summary>
        private void NotifyUser(string type, Dictionary<string, string> data, bool sync, NotifyUserSuccessHandler success, NotifyUserErrorHandler error)
        {
            try
            {
                var args = GetDefaultArgs();
                addDataToDictionary(data, args);
                args.Add("type", type);

                if (sync)
                {
                    byte[] response = Invoker.InvokeService("user/notify", args);	
                }
                else
                {
                   NotifyUserHandlerWrapper wrapper = new NotifyUserHandlerWrapper(success, error);
                   wrapper.invoker = Invoker;
                   wrapper.services = services;

                    Invoker.InvokeServiceAsync("user/notify", args, null, wrapper.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }
		
		#endregion


		#region Login with Credentials

		/// <summary>
		/// Blocking login. On success, services.CurrentUser is replaced with the parsed user before
		/// that user is returned.
		/// </summary>
		public CobraUser LoginUserWithCredentials(string username, string password)
		{
			return LoginUser(LOGIN_TYPE_USERNAME, username, password, null);
		}
	
		#endregion

		#region Login with Facebook

		/// <summary>
		/// Does nothing once initialisation has completed, so handlers passed in later calls are
		/// never stored. Before the first completion, each call stores its own handlers,
		/// overwriting earlier ones, and calls FB.Init again.
		/// </summary>
		public void InitFacebook(FacebookInitSuccesHandler success, FacebookOnHideUnityHandler onHideUnity)
		{
			if(!isFacebookInited){
				facebookSuccesHandler = success;
				facebookOnHideUnity = onHideUnity;
				FB.Init(InternalFacebookInitSuccesHandler, InternalFacebookOnHideUnity, null);
			}
		}
		
		/// <summary>
		/// Runs when the SDK reports that init has finished. The flag is set before the caller's
		/// handler runs, so that handler can already call TryLoginWithFacebook.
		/// </summary>
		private void InternalFacebookInitSuccesHandler() 
		{
			isFacebookInited = true;
			facebookSuccesHandler(services);
		}

		/// <summary>
		/// Forwards the SDK's visibility change, adding services as the first argument.
		/// </summary>
		private void InternalFacebookOnHideUnity(bool isUnityShown) 
		{
			facebookOnHideUnity(services, isUnityShown);
		}

		public bool IsFacebookInited 
		{
			get
			{
				return isFacebookInited;
			}
		}

		/// <summary>
		/// Requires completed initialisation; otherwise it throws a ServiceException with
		/// FACEBOOK_SERVICES_FAILED directly, not through WrapServiceException. The stored handler
		/// is replaced on every call, so only the latest caller receives a login result.
		/// </summary>
		public void TryLoginWithFacebook(IEnumerable<string> scope, FacebookTryLoginHandler tryLoginHandler)
		{
			if(isFacebookInited){
				facebookTryLoginHandler = tryLoginHandler;
				FB.LogInWithReadPermissions(scope, InternalFacebookTryLogin);
			} else {
				throw new ServiceException(ServiceError.FACEBOOK_SERVICES_FAILED, "Init FB first with InitFacebook");
			}
		}

		/// <summary>
		/// Passes the SDK login result through unchanged. It does not log in to the user service;
		/// callers do that next with LoginUserWithFacebook or its async form.
		/// </summary>
		private void InternalFacebookTryLogin(ILoginResult fbResult) 
		{
			facebookTryLoginHandler(services, fbResult);
		}

		/// <summary>
		/// Sends the Facebook access string with the facebook type. It must pass the 255-character
		/// check in LoginUser.
		/// </summary>
		public CobraUser LoginUserWithFacebook(string access)
		{
			return LoginUser(LOGIN_TYPE_FACEBOOK, null, null, access);
		}
		
		public CobraUser LoginUserWithToken(string access)
		{
			return LoginUser(LOGIN_TYPE_TOKEN, null, null, access);
		}

		/// <summary>
		/// Sync entry point shared by the three blocking login methods.
		/// </summary>
		private CobraUser LoginUser(string type, string username, string password, string access)
		{
			return LoginUser(type, username, password, access, true, null, null);
		}
		
		public void LoginUserWithCredentialsAsync(string username, string password, LoginUserSuccessHandler success, LoginUserErrorHandler error)
		{
			LoginUserAsync(LOGIN_TYPE_USERNAME, username, password, null, success, error);
		}

		/// <summary>
		/// Takes the SDK AccessToken and sends its TokenString. The token is read before any try,
		/// so a null token throws unwrapped.
		/// </summary>
		public void LoginUserWithFacebookAsync(AccessToken access, LoginUserSuccessHandler success, LoginUserErrorHandler error)
		{
			LoginUserAsync(LOGIN_TYPE_FACEBOOK, null, null, access.TokenString, success, error);
		}

        /// <summary>
        /// Builds its own request instead of going through LoginUser so that it can add a locale.
        /// It accepts an access string of up to 512 characters, against 255 in LoginUser, and
        /// requires a locale of at most 50. LoginUserHandlerWrapper still sets services.CurrentUser
        /// on success.
        /// </summary>
        public void LoginUserWithFacebookAsync(string access, string locale, LoginUserSuccessHandler success, LoginUserErrorHandler error)
        {
            try
            {
                checkParam("access", access, 512, false);
                checkParam("locale", locale, 50, false);

                checkHandlerNotNull("success", success);
                checkHandlerNotNull("error", error);

                var args = GetDefaultArgs();
                args.Add("type", LOGIN_TYPE_FACEBOOK);
                args.Add("access", access);
                args.Add("locale", locale);
                
                var wrapper = new LoginUserHandlerWrapper(success, error);
                wrapper.invoker = Invoker;
                wrapper.services = services;

                Invoker.InvokeServiceAsync("user/login", args, null, wrapper.Complete, null);
            } 
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

		public void LoginUserWithTokenAsync(string access, LoginUserSuccessHandler success, LoginUserErrorHandler error)
		{
			LoginUserAsync(LOGIN_TYPE_TOKEN, null, null, access, success, error);
		}

		private  void LoginUserAsync (string type, string username, string password, string access, LoginUserSuccessHandler success, LoginUserErrorHandler error)
		{
			LoginUser(type, username, password, access, false, success, error);
		}

		/// <summary>
		/// Validates only the fields its branch sends: username and password for the username type,
		/// and access for every other type. The sync path sets services.CurrentUser before
		/// returning; on the async path LoginUserHandlerWrapper does it.
		/// </summary>
		private CobraUser LoginUser(string type, string username, string password, string access, bool sync, LoginUserSuccessHandler success, LoginUserErrorHandler error)
		{
			try
			{
				var args = GetDefaultArgs();
				args.Add("type", type);
				// Compared with the literal, which has the same value as LOGIN_TYPE_USERNAME.
				if(type == "username"){
					checkParam("username", username, 100, false);
					checkParam("password", password, 255, false);
					args.Add("username", username);
					args.Add("password", password);
				} else {
					checkParam("access", access, 255, false);
					args.Add("access", access);
				}

				if(sync) 
				{
					byte[] response = Invoker.InvokeService("user/login", args);
					CobraUser user = CobraUser.ParseFromXml(byteArrayToXml(response));
					services.CurrentUser = user;

					return user;
				} 
				else 
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					var wrapper = new LoginUserHandlerWrapper(success, error);
                    wrapper.invoker = Invoker;
                    wrapper.services = services;
					
					Invoker.InvokeServiceAsync("user/login", args, null, wrapper.Complete, null);
				}
			} 
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			// Returned only on the async path; the user arrives through the success handler.
			return null;
		}
		#endregion Login
		
		#region Device Token

		/// <summary>
		/// Registers an iOS push token for the given user. The iOS and Android methods differ only
		/// in the type string they pass.
		/// </summary>
		public void SetIosDeviceToken(CobraUser user, string deviceToken) 
		{	
			SetDeviceToken(user, deviceToken, "ios", true, null, null);
		}
		
		public void SetIosDeviceTokenAsync(CobraUser user, string deviceToken, UpdateDeviceTokenSuccessHandler success, UpdateDeviceTokenErrorHandler error) 
		{	
			SetDeviceToken(user, deviceToken, "ios", false, success, error);
		}
		
		public void SetAndroidDeviceToken(CobraUser user, string deviceToken) 
		{	
			SetDeviceToken(user, deviceToken, "android", true, null, null);
		}
		
		public void SetAndroidDeviceTokenAsync(CobraUser user, string deviceToken, UpdateDeviceTokenSuccessHandler success, UpdateDeviceTokenErrorHandler error) 
		{	
			SetDeviceToken(user, deviceToken, "android", false, success, error);
		}

		/// <summary>
		/// user.Key goes through checkParam with -1 as the length argument, and the device token is
		/// checked only for null. The platform string is fixed by the public wrapper, either ios or
		/// android.
		/// </summary>
		private void SetDeviceToken(CobraUser user, string deviceToken, string type, bool sync, UpdateDeviceTokenSuccessHandler success, UpdateDeviceTokenErrorHandler error)
		{
			try
			{
				checkParam("user.Key", user.Key, -1, false);
				checkParamNotNull("device-token", deviceToken);
				
				var args = GetDefaultArgs();
				args.Add("user-key", user.Key);
				args.Add("type", type);
				args.Add ("device-token", deviceToken);
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("user/devicetoken/set", args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					UpdateDeviceTokenHandlerWrapper wrapper = new UpdateDeviceTokenHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync ("user/devicetoken/set", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}

		/// <summary>
		/// A null token is treated as nothing to clear: the method returns without sending a
		/// request.
		/// </summary>
		public void ClearIosDeviceToken(CobraUser user, string deviceToken) 
		{	
			if(deviceToken == null)
				return;

			ClearDeviceToken(user, deviceToken, "ios", true, null, null);
		}
		
		public void ClearIosDeviceTokenAsync(CobraUser user, string deviceToken, UpdateDeviceTokenSuccessHandler success , UpdateDeviceTokenErrorHandler error) 
		{	
			// With a null token the success handler is called at once on the calling thread, not
			// queued through Loom, and error is never called.
			if(deviceToken == null) {
				success(services);
				return;
			}

			ClearDeviceToken(user, deviceToken, "ios", false, success, error);
		}
		
		public void ClearAndroidDeviceToken(CobraUser user, string deviceToken) 
		{	
			if(deviceToken == null)
				return;

			ClearDeviceToken(user, deviceToken, "android", true, null, null);
		}
		
		public void ClearAndroidDeviceTokenAsync(CobraUser user, string deviceToken, UpdateDeviceTokenSuccessHandler success, UpdateDeviceTokenErrorHandler error) 
		{	
			if(deviceToken == null) {
				success(services);
				return;
			}

			ClearDeviceToken(user, deviceToken, "android", false, success, error);
		}

		/// <summary>
		/// Same arguments and checks as SetDeviceToken, but posted to the clear endpoint; both
		/// share UpdateDeviceTokenHandlerWrapper.
		/// </summary>
		private void ClearDeviceToken(CobraUser user, string deviceToken, string type, bool sync, UpdateDeviceTokenSuccessHandler success, UpdateDeviceTokenErrorHandler error)
		{
			try
			{
				checkParam("user.Key", user.Key, -1, false);
				checkParamNotNull("device-token", deviceToken);
				
				var args = GetDefaultArgs();
				args.Add("user-key", user.Key);
				args.Add("type", type);
				args.Add ("device-token", deviceToken);
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("user/devicetoken/clear", args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					UpdateDeviceTokenHandlerWrapper wrapper = new UpdateDeviceTokenHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("user/devicetoken/clear", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}

		#endregion
		
		#region External Friends by Facebook

		public void ConvertExternalFriendsByFacebookToken(CobraUser user, string accessToken)
		{
			ConvertExternalFriends("facebook", user, accessToken, true, null, null);
		}
		
		public void ConvertExternalFriendsByFacebookTokenAsync(CobraUser user, AccessToken accessToken, ConvertExternalFriendsSuccessHandler success, ConvertExternalFriendsErrorHandler error)
		{
			ConvertExternalFriends("facebook", user, accessToken.TokenString, false, success, error);
		}

		/// <summary>
		/// The access token is validated only when the type is facebook, which every caller here
		/// passes; it is sent as the access argument in either case.
		/// </summary>
		private void ConvertExternalFriends(string type, CobraUser user, string accessToken, bool sync, ConvertExternalFriendsSuccessHandler success, ConvertExternalFriendsErrorHandler error)
		{
			try
			{
				checkParam("user.Key", user.Key, -1, false);
				if(type == "facebook"){
					checkParam("access", accessToken, -1, false);
				}
				
				var args = GetDefaultArgs();
				args.Add("user-key", user.Key);
				args.Add ("type", type);
				args.Add ("access", accessToken);
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("user/convertexternalfriends", args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					ConvertExternalFriendsHandlerWrapper wrapper = new ConvertExternalFriendsHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
				    
					Invoker.InvokeServiceAsync("user/convertexternalfriends", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}
		
		/// <summary>
		/// The blocking form returns the parsed buddy list; the async form passes the list to its
		/// success handler.
		/// </summary>
		public List<CobraBuddy> GetExternalFriendsByFacebookToken(CobraUser user, string accessToken)
		{
			return GetExternalFriends("facebook", user, accessToken, true, null, null);
		}
		
		public void GetExternalFriendsByFacebookTokenAsync(CobraUser user, AccessToken accessToken, GetExternalFriendsSuccessHandler success, GetExternalFriendsErrorHandler error)
		{
			GetExternalFriends("facebook", user, accessToken.TokenString, false, success, error);
		}

		/// <summary>
		/// Same checks and arguments as ConvertExternalFriends, but this endpoint's response is
		/// parsed as a buddy list.
		/// </summary>
		private List<CobraBuddy> GetExternalFriends(string type, CobraUser user, string accessToken, bool sync, GetExternalFriendsSuccessHandler success, GetExternalFriendsErrorHandler error)
		{
			try
			{
				checkParam("user.Key", user.Key, -1, false);
				if(type == "facebook"){
					checkParam("access", accessToken, -1, false);
				}

				var args = GetDefaultArgs();
				args.Add("user-key", user.Key);
				args.Add ("type", type);
				args.Add ("access", accessToken);
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("user/externalfriends", args);
					return CobraBuddy.ParseBuddyListFromXml(byteArrayToXml(response));
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetExternalFriendsHandlerWrapper wrapper = new GetExternalFriendsHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("user/externalfriends", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			// Returned only on the async path.
			return  null;
		}
		#endregion
		
		#region -- RESET PASSWORD --

		public void ResetPassword(string username) 
		{	
			ResetPassword(username, true, null, null);
		}
		
		public void ResetPasswordAsync(string username, ResetPasswordSuccessHandler success, ResetPasswordErrorHandler error) 
		{	
			ResetPassword(username, false, success, error);
		}

		/// <summary>
		/// The username may be at most 36 characters here, whereas registration and password change
		/// accept up to 100.
		/// </summary>
		private void ResetPassword(string username, bool sync, ResetPasswordSuccessHandler success, ResetPasswordErrorHandler error)
		{
			try
			{
				checkParam("username", username, 36, false);
				
				var args = GetDefaultArgs();
				args.Add ("username", username);
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("password/reset", args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					ResetPasswordHandlerWrapper wrapper = new ResetPasswordHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("password/reset", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}
		
		#endregion // of Reset Password
		
		#region -- CHANGE PASSWORD --

		public void ChangePasswordWithOldPassword(string username, string newPassword, string oldPassword) 
		{	
            ChangePassword(CHANGE_PASSWORD_TYPE_OLDPASSWORD, username, newPassword, oldPassword, null, true, null, null);
		}

        /// <summary>
        /// Like the async variant, the sync ticket variant takes the username the ticket was sent
        /// to.
        /// </summary>
        public void ChangePasswordWithTicket(string username, string newPassword, string ticket)
        {
            ChangePassword(CHANGE_PASSWORD_TYPE_TICKET, username, newPassword, null, ticket, true, null, null);
        }

        public void ChangePasswordWithOldPasswordAsync(string username, string newPassword, string oldPassword, ChangePasswordSuccessHandler success, ChangePasswordErrorHandler error) 
		{	
			ChangePassword(CHANGE_PASSWORD_TYPE_OLDPASSWORD, username, newPassword, oldPassword, null, false, success, error);
		}

        public void ChangePasswordWithTicketAsync(string username, string newPassword, string ticket, ChangePasswordSuccessHandler success, ChangePasswordErrorHandler error)
        {
            ChangePassword(CHANGE_PASSWORD_TYPE_TICKET, username, newPassword, null, ticket, false, success, error);
        }

        /// <summary>
        /// Checks username (up to 100 characters) and new password (up to 255), then exactly one of
        /// ticket or old password (up to 255), depending on the type. Only the chosen branch's
        /// extra field is validated, so a null oldPassword is accepted for ticket changes and a
        /// null ticket for old-password changes.
        /// </summary>
        private void ChangePassword(string type, string username, string newPassword, string oldPassword, string ticket, bool sync, ChangePasswordSuccessHandler success, ChangePasswordErrorHandler error)
		{
			try
			{
				checkParam("username", username, 100, false);
				checkParam("password-new", newPassword, 255, false);
				
				var args = GetDefaultArgs();
				args.Add ("username", username);
				args.Add ("password-new", newPassword);
		       
                // Any type other than the ticket value takes the old-password branch.
                if(type == CHANGE_PASSWORD_TYPE_TICKET)
                {
                    checkParam("ticket", ticket, 255, false);
                    args.Add("ticket", ticket);
                }
                else 
                {
                    checkParam("oldPassword", oldPassword, 255, false);
                    args.Add("password-old", oldPassword);
                }

				if (sync) 
				{
					byte[] response = Invoker.InvokeService("password/change", args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					ChangePasswordHandlerWrapper wrapper = new ChangePasswordHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("password/change", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}
		#endregion // of Change Password
		
		#region -- GET USER --
		
		/// <summary>
		/// Fetches a user by a token of at most 40 characters. Unlike login, it does not touch
		/// services.CurrentUser.
		/// </summary>
		public CobraUser GetUser(string token) 
		{	
			return GetUser(token, true, null, null);
		}
		
		public void GetUserAsync(string token, GetUserSuccessHandler success, GetUserErrorHandler error) 
		{	
			GetUser(token, false, success, error);
		}
	
		private CobraUser GetUser(string token, bool sync, GetUserSuccessHandler success, GetUserErrorHandler error)
		{
			try
			{
				checkParam("token", token, 40, false);
				
				var args = GetDefaultArgs();
				args.Add ("token", token);
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("user/get", args);
					return CobraUser.ParseFromXml(byteArrayToXml(response));
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetUserHandlerWrapper wrapper = new GetUserHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("user/get", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
			return null;
		}
		
		#endregion // of Get User
		
		#region GetUserGroups

        public void GetUserGroups(CobraUser user) 
		{	
			GetUserGroups(user, true, null, null);
		}
		
        public void GetUserGroupsAsync(CobraUser user, GetUserGroupsSuccessHandler success, GetUserGroupsErrorHandler error) 
		{	
			GetUserGroups(user, false, success, error);
		}
		
        /// <summary>
        /// Unlike most workers, this one performs no parameter check. A null user throws when Key
        /// is read, and the caller receives a wrapped exception.
        /// </summary>
        private List<CobraGroup> GetUserGroups(CobraUser user, bool sync, GetUserGroupsSuccessHandler success, GetUserGroupsErrorHandler error)
		{
			try
			{
				Dictionary<string, string> args = GetDefaultArgs();
				args.Add("user-key", user.Key);

				if (sync) 
				{
					var response = Invoker.InvokeService("user/group/get", args);
					// The sync path returns the parsed group list; the async path returns null
					// below and delivers the list through the success handler.
					return CobraGroup.ParseListFromXML(byteArrayToXml(response));
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetUserGroupsHandlerWrapper wrapper = new GetUserGroupsHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("user/group/get", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
			return null;
		}
		#endregion
		
		#region -- USERVALUES --

		
		
		#region -- SET USERVALUE --
		
		/// <summary>
		/// Overloads without a user act on services.CurrentUser. set and modify differ only in the
		/// type argument they send to the same endpoint.
		/// </summary>
		public void SetUservalue(string key, int value, string context, string comment)
		{
			ModifyUservalue("set", services.CurrentUser, key, value, context, comment);
		}
		
		public void SetUservalue(CobraUser user, string key, int value, string context, string comment)
		{
			ModifyUservalue("set", user, key, value, context, comment);
		}
		#endregion
		#region -- MODIFY USERVALUE --
		
		public void ModifyUservalue(CobraUser user, string key, int value, string context, string comment)
		{
			ModifyUservalue("modify", user, key, value, context, comment);
		}

		public void ModifyUservalue(string key, int value, string context, string comment) 
		{	
			ModifyUservalue("modify", services.CurrentUser, key, value, context, comment);
		}

		/// <summary>
		/// Shared blocking entry point for the set and modify overloads.
		/// </summary>
		private void ModifyUservalue(string type, CobraUser user, string key, int value, string context, string comment) 
		{	
			ModifyUservalue(type, user, key, value, context, comment, true, null, null);
		}
		#endregion

		#region -- MODIFY USERVALUE ASYNC --

		/// <summary>
		/// Async counterparts, same split: the user defaults to services.CurrentUser, and the type
		/// chooses set or modify.
		/// </summary>
		public void SetUservalueAsync(string key, int value, string context, string comment, ModifyUservalueSuccessHandler success, ModifyUservalueErrorHandler error)
		{	
			ModifyUservalueAsync("set", services.CurrentUser, key, value, context, comment, success, error);
		}
		
		public void SetUservalueAsync(CobraUser user, string key, int value, string context, string comment, ModifyUservalueSuccessHandler success, ModifyUservalueErrorHandler error)
		{	
			ModifyUservalueAsync("set", user, key, value, context, comment, success, error);
		}

		public void ModifyUservalueAsync(string key, int value, string context, string comment, ModifyUservalueSuccessHandler success, ModifyUservalueErrorHandler error) 
		{	
			ModifyUservalueAsync("modify", services.CurrentUser, key, value, context, comment, success, error);
		}
		
		public void ModifyUservalueAsync(CobraUser user, string key, int value, string context, string comment, ModifyUservalueSuccessHandler success, ModifyUservalueErrorHandler error)
		{	
			ModifyUservalueAsync("modify", user, key, value, context, comment, success, error);
		}

		private void ModifyUservalueAsync(string type, CobraUser user, string key, int value, string context, string comment, ModifyUservalueSuccessHandler success, ModifyUservalueErrorHandler error) 
		{	
			ModifyUservalue(type, user, key, value, context, comment, false, success, error);
		}

		/// <summary>
		/// The value is sent as a decimal string, so -5 becomes "-5". key, context and comment are
		/// added without checks, and a null user throws when Key is read, surfacing as a wrapped
		/// exception.
		/// </summary>
		private void ModifyUservalue(string type, CobraUser user, string key, int value, string context, string comment, bool sync, ModifyUservalueSuccessHandler success, ModifyUservalueErrorHandler error)
		{
			try
			{
				var args = GetDefaultArgs();
				args.Add ("type", type);
				args.Add ("user-key", user.Key);
				args.Add ("value-key", key);
				args.Add ("value", value + string.Empty);
				args.Add("context", context);
				args.Add("comment", comment);
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("user/uservalue/modify", args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					ModifyUservalueHandlerWrapper wrapper = new ModifyUservalueHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("user/uservalue/modify", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}
		#endregion

		#region -- GET USERVALUE --

		/// <summary>
		/// Blocking read for the current user. It returns the integer parsed from the response by
		/// ParseUserValue.
		/// </summary>
		public int GetUservalue(string key)
		{
			return GetUservalue(services.CurrentUser, key, true, null, null);
		}
		
		public int GetUservalue(CobraUser user, string key){	
			return GetUservalue(user, key, true, null, null);
		}

		/// <summary>
		/// There is no async overload that takes only a key; the user must always be given.
		/// </summary>
		public void GetUservalueAsync(CobraUser user, string key, GetUservalueSuccessHandler success, GetUservalueErrorHandler error)
		{	
			GetUservalue(user, key, false, success, error);
		}

		private int GetUservalue(CobraUser user, string key, bool sync, GetUservalueSuccessHandler success, GetUservalueErrorHandler error)
		{
			try
			{
				Dictionary<string,string> args = GetDefaultArgs ();
				args.Add("user-key", user.Key);
				args.Add ("value-key", key);
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("user/uservalue/get", args);
					return ParseUserValue(response);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetUservalueHandlerWrapper wrapper = new GetUservalueHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("user/uservalue/get", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
			// Returned only on the async path, so 0 here does not mean the stored value is 0.
			return 0;
		}
		
		#endregion

		/// <summary>
		/// Reads the text of the response's root element as an int; for example, a root whose text
		/// is "42" gives 42. Empty or non-numeric text makes int.Parse throw, and both callers do
		/// this inside a try. GetUservalueHandlerWrapper reaches this method through services.User.
		/// </summary>
		private int ParseUserValue(byte[] response)
		{
			XmlDocument doc = byteArrayToXml (response);
			XmlElement value = doc.DocumentElement;
			return int.Parse(value.InnerText);
		}
		
		#endregion // of -- USERVALUES --

		
		#region -- USERSTORAGES --

		#region -- UPDATE USERSTORAGE --

		/// <summary>
		/// Only the async form is public; the protected worker also has a sync path for subclasses.
		/// </summary>
		public void UpdateUserStorageAsync(CobraUserStorage storage, UserStoragePolicy policy, ModifyUserStorageSuccessHandler success, ModifyUserStorageErrorHandler error) 
		{
			UpdateUserStorage(storage, policy, false, success, error);
		}
		
		/// <summary>
		/// Fields are copied from the storage object without checks. The policy is sent as its
		/// numeric value, so Replace sends "1" and NONE sends "-1".
		/// </summary>
		protected void UpdateUserStorage(CobraUserStorage storage, UserStoragePolicy policy, bool sync, ModifyUserStorageSuccessHandler success, ModifyUserStorageErrorHandler error) 
		{	
			string url = "user/userstorage/update";
			
			try 
			{
				Dictionary<string, string> args = GetDefaultArgs ();
				args.Add("user-key", storage.User);
				args.Add ("name", storage.Name);
				args.Add ("type", storage.Type);
				args.Add ("content", storage.Content);
				args.Add ("policy", string.Empty + (int)policy);

				if (sync) 
				{
					// The sync path ignores the response; success means only that no exception was
					// thrown.
					Invoker.InvokeService (url, args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					UpdateUserStorageHandlerWrapper wrapper = new UpdateUserStorageHandlerWrapper (success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync (url, args, null, wrapper.Complete, null);
				}
			} 
			catch (Exception e) 
			{
				throw Invoker.WrapServiceException(e);
			}
		}
		#endregion
		#endregion

		#region -- FEEDBACK --

		public void SendFeedback(string type, string content, string gameKey, string gameentryKey)
		{
            this.SendFeedback(type, content, gameKey, gameentryKey, true, null, null);
		}

        public void SendFeedbackAsync(string type, string content, string gameKey, string gameentryKey, SendFeedbackSuccessHandler success, SendFeedbackErrorHandler error)
		{	
            this.SendFeedback(type, content, gameKey, gameentryKey, false, success, error);
		}

        /// <summary>
        /// type may be at most 20 characters; the game and game-entry keys at most 36. checkParam
        /// receives true for those two keys only, and each is left out of the request when it is
        /// null. content is sent without a check.
        /// </summary>
        private void SendFeedback(string type, string content, string gameKey, string gameentryKey, bool sync, SendFeedbackSuccessHandler success, SendFeedbackErrorHandler error)
		{
			try
			{
				checkParam("type", type, 20, false);
				checkParam("game-key", gameKey, 36, true);
				checkParam("gameentry-key", gameentryKey, 36, true);
				
                var args = GetDefaultArgs();
				args.Add ("type", type);

				args.Add ("content", content);
				if (gameKey != null) {
					args.Add ("game-key", gameKey);
				}
				if (gameentryKey != null) {
					args.Add ("gameentry-key", gameentryKey);
				}
				// The current user's key is attached when someone is logged in; otherwise the
				// feedback is sent with no user key.
				if (services.CurrentUser != null)
				{
					args.Add ("user-key", services.CurrentUser.Key);
				}
				
				if (sync) 
				{
					byte[] response = Invoker.InvokeService("user/feedback/send", args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					SendFeedbackHandlerWrapper wrapper = new SendFeedbackHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync("user/feedback/send", args, null, wrapper.Complete, null);
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}

		#endregion // of -- FEEDBACK --
		
		#region -- USERSTORAGES --
		
		/// <summary>
		/// Sent by name through ToString, so Newest sends the text "Newest", not a number.
		/// </summary>
		public enum UserStorageAge
		{
			NONE,
			Newest,
			Oldest
		}
		
		/// <summary>
		/// Sent as its integer: NONE is -1, InsertNew 0, Replace 1 and ReplaceBackup 2, because
		/// only NONE has an explicit value and the rest count up from it.
		/// </summary>
		public enum UserStoragePolicy
		{	
			NONE = -1,
			InsertNew,
			Replace,
			ReplaceBackup
		};
		
		
		#region select
		#region select async
		
		/// <summary>
		/// Wraps the single name in a list so that both overloads share the comma-joined form.
		/// </summary>
		public void SelectUserStorageAsync(string userKey, string name, UserStorageAge age, GetUserStorageSuccessHandler success, GetUserStorageErrorHandler error)
		{
			List<string> names = new List<string>();
			names.Add(name);
			SelectUserStorage(userKey, names, age, false, success, error);
		}
		
		public void SelectUserStorageAsync(string userKey, List<string> names, UserStorageAge age, GetUserStorageSuccessHandler success, GetUserStorageErrorHandler error)
		{
			SelectUserStorage(userKey, names, age, false, success, error);
		}

		/// <summary>
		/// The names argument must contain at least one entry. The last name is appended after the
		/// loop, so an empty list throws ArgumentOutOfRangeException, which comes back wrapped.
		/// </summary>
		protected void SelectUserStorage(string userKey, List<string> names, UserStorageAge age, bool sync, GetUserStorageSuccessHandler success, GetUserStorageErrorHandler error)
		{
			string url = "user/userstorage/get";
			try 
			{
				string namesString = string.Empty;
				// Appends every name except the last, each followed by a comma. For example, [a,
				// b, c] gives "a,b," here and "a,b,c" after the next line; a single name gives
				// just that name.
				for (int i = 0; i < names.Count - 1; i++)
				{
					namesString = namesString + names[i] + ",";
				}

				namesString = namesString + names[names.Count - 1];

				Dictionary<string, string> args = GetDefaultArgs ();
				args.Add("user-key", userKey);
				args.Add("names", namesString);
				// age goes out by enum name, for example "Oldest".
				args.Add ("age", age.ToString());
				if (sync) 
				{
					// The sync path is reachable only from subclasses and ignores the response.
					Invoker.InvokeService(url, args);
				} 
				else
				{
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					
					SelectUserStorageHandlerWrapper wrapper = new SelectUserStorageHandlerWrapper (success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;
					
					Invoker.InvokeServiceAsync (url, args, null, wrapper.Complete, null);
				}
			} 
			catch (Exception e) 
			{
				throw Invoker.WrapServiceException(e);
			}
		}
		#endregion
		#endregion
		#endregion
        #region -- GET RANDOM USERS --

        /// <summary>
        /// Sent by name through ToString, so the server receives "Buddies", "NonBuddies", "All" or
        /// "NONE", not the numbers 1 to 3.
        /// </summary>
        public enum RandomUserSelection
        {
            NONE = -1,
            Buddies = 1,
            NonBuddies = 2,
            All = 3
        }

        /// <summary>
        /// Declared next to their operation rather than in the block of delegates below;
        /// SelectRandomUsersHandlerWrapper uses them.
        /// </summary>
        public delegate void GetRandomUsersSuccessHandler(Services services, List<CobraSimpleUser> users);
        public delegate void GetRandomUsersErrorHandler(Services services, ServiceException exception);

        public void GetRandomUsersAsync(int count, RandomUserSelection include, string userKey, GetRandomUsersSuccessHandler success, GetRandomUsersErrorHandler error)
        {
            GetRandomUsers(count, include, userKey, false, success, error);
        }

        /// <summary>
        /// count and userKey are sent without checks, the count as a decimal string.
        /// </summary>
        protected void GetRandomUsers(int count, RandomUserSelection include, string userKey, bool sync, GetRandomUsersSuccessHandler success, GetRandomUsersErrorHandler error)
        {
            string url = "user/getrandom";
            try
            {
                Dictionary<string, string> args = GetDefaultArgs();
                args.Add("user-key", userKey);
                args.Add("count", string.Empty + count);
                args.Add("include", include.ToString());
                if (sync)
                {
                    Invoker.InvokeService(url, args);
                }
                else
                {
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);

                    SelectRandomUsersHandlerWrapper wrapper = new SelectRandomUsersHandlerWrapper(success, error);
                    wrapper.invoker = Invoker;
                    wrapper.services = services;

                    Invoker.InvokeServiceAsync(url, args, null, wrapper.Complete, null);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }
        #endregion

		#region Wrappers for services

        /// <summary>
        /// Every handler receives the services object first. Error handlers receive an exception
        /// that has already been passed through WrapServiceException.
        /// </summary>
        public delegate void ModifyUserStorageSuccessHandler(Services services);
        public delegate void ModifyUserStorageErrorHandler(Services services, ServiceException e);
        public delegate void RegisterUserSuccessHandler(Services services);
        public delegate void RegisterUserErrorHandler(Services services, ServiceException e);
        public delegate void FacebookInitSuccesHandler(Services services);
        public delegate void FacebookOnHideUnityHandler(Services services, bool isUnityShown);
        public delegate void FacebookTryLoginHandler(Services services, ILoginResult result);
        public delegate void LoginUserSuccessHandler(Services services, CobraUser user);
        public delegate void LoginUserErrorHandler(Services services, ServiceException e);
        public delegate void ModifyUservalueSuccessHandler(Services services);
        public delegate void ModifyUservalueErrorHandler(Services services, ServiceException e);
        public delegate void GetUservalueSuccessHandler(Services services, int value);
        public delegate void GetUservalueErrorHandler(Services services, ServiceException e);
        public delegate void SendFeedbackSuccessHandler(Services services);
        public delegate void SendFeedbackErrorHandler(Services services, ServiceException e);
        public delegate void ModifyUserdataSuccessHandler(Services services, CobraUser user);
        public delegate void ModifyUserdataErrorHandler(Services services, ServiceException e);
        public delegate void VerifyUserSuccessHandler(Services services);
        public delegate void VerifyUserErrorHandler(Services services, ServiceException e);
        public delegate void NotifyUserSuccessHandler(Services services);
        public delegate void NotifyUserErrorHandler(Services services, ServiceException e);
        public delegate void ConvertExternalFriendsSuccessHandler(Services services);
        public delegate void ConvertExternalFriendsErrorHandler(Services services, ServiceException e);
        public delegate void GetExternalFriendsSuccessHandler(Services services, List<CobraBuddy> friendList);
        public delegate void GetExternalFriendsErrorHandler(Services services, ServiceException e);
        public delegate void UpdateUserStatusSuccessHandler(Services services);
        public delegate void UpdateUserStatusErrorHandler(Services services, ServiceException e);
        public delegate void UpdateDeviceTokenSuccessHandler(Services services);
        public delegate void UpdateDeviceTokenErrorHandler(Services services, ServiceException e);
        public delegate void ResetPasswordSuccessHandler(Services services);
        public delegate void ResetPasswordErrorHandler(Services services, ServiceException e);
        public delegate void ChangePasswordSuccessHandler(Services services);
        public delegate void ChangePasswordErrorHandler(Services services, ServiceException e);
        public delegate void GetUserSuccessHandler(Services services, CobraUser user);
        public delegate void GetUserErrorHandler(Services services, ServiceException e);
        public delegate void GetUserGroupsSuccessHandler(Services services, List<CobraGroup> groupList);
        public delegate void GetUserGroupsErrorHandler(Services services, ServiceException exception);
        public delegate void GetUserStorageSuccessHandler(Services services, List<CobraUserStorage> storage);
        public delegate void GetUserStorageErrorHandler(Services services, ServiceException e);

        /// <summary>
        /// The wrappers below follow this pattern. Complete runs from the web client's completion
        /// callback, lets invoker.ProcessResponse handle the result, and queues the success call
        /// through Loom.QueueOnMainThread. An exception thrown by the success handler itself is
        /// caught inside the queued action and becomes an error callback. A failure while
        /// processing the response queues only the error callback.
        /// </summary>
        private class RegisterUserHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public RegisterUserSuccessHandler Success;
            public RegisterUserErrorHandler Error;

            public RegisterUserHandlerWrapper(RegisterUserSuccessHandler success, RegisterUserErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    // args.Result is read inside the try. For a failed or cancelled upload,
                    // reading Result throws, so the error path runs instead of success.
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    // Success is queued rather than called here, so the caller's handler does not
                    // run on the network callback thread.
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }


        /// <summary>
        /// No response data is parsed: ProcessResponse returning without an exception counts as
        /// verification success.
        /// </summary>
        private class VerifyUserHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public VerifyUserSuccessHandler Success;
            public VerifyUserErrorHandler Error;

            public VerifyUserHandlerWrapper(VerifyUserSuccessHandler success, VerifyUserErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        private class ModifyUserdataHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public ModifyUserdataSuccessHandler Success;
            public ModifyUserdataErrorHandler Error;
            /// <summary>
            /// Fixed at construction. It decides whether the response is parsed into a user; when
            /// it is false, success receives null.
            /// </summary>
            private bool shouldReturnUser;

            public ModifyUserdataHandlerWrapper(ModifyUserdataSuccessHandler success, ModifyUserdataErrorHandler error, bool shouldReturnUser)
            {
                this.Success = success;
                this.Error = error;
                this.shouldReturnUser = shouldReturnUser;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var buffer = invoker.ProcessResponse((WebClient)(sender), args.Result);
                    CobraUser user = null;

                    if (shouldReturnUser)
                    {
                        // Parsing happens before anything is queued, so a malformed response goes
                        // to the error handler and success is never queued.
                        user = CobraUser.ParseFromXml(byteArrayToXml(buffer));
                    }

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, user);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// Carries no payload back. The set and modify requests both end here, and the caller
        /// cannot tell from the callback which type was sent.
        /// </summary>
        private class ModifyUservalueHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public ModifyUservalueSuccessHandler Success;
            public ModifyUservalueErrorHandler Error;

            public ModifyUservalueHandlerWrapper(ModifyUservalueSuccessHandler success, ModifyUservalueErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        private class GetUservalueHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public GetUservalueSuccessHandler Success;
            public GetUservalueErrorHandler Error;

            public GetUservalueHandlerWrapper(GetUservalueSuccessHandler success, GetUservalueErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var buffer = invoker.ProcessResponse((WebClient)(sender), args.Result);
                    // services.User gives access to the UserService's ParseUserValue, which is
                    // private but can be called from this nested class; the value is parsed on the
                    // callback thread before queueing.
                    var user = services.User;
                    var value = user.ParseUserValue(buffer);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, value);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// Used only by UpdateUserStorage's async path; it has the same shape as the other
        /// payload-free wrappers.
        /// </summary>
        private class UpdateUserStorageHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {

            public ModifyUserStorageSuccessHandler Success;
            public ModifyUserStorageErrorHandler Error;

            public UpdateUserStorageHandlerWrapper(ModifyUserStorageSuccessHandler success, ModifyUserStorageErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }

        }

        /// <summary>
        /// Only completion without an exception is reported; the feedback response is not read.
        /// </summary>
        private class SendFeedbackHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {

            public SendFeedbackSuccessHandler Success;
            public SendFeedbackErrorHandler Error;

            public SendFeedbackHandlerWrapper(SendFeedbackSuccessHandler success, SendFeedbackErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }

        }

        /// <summary>
        /// Unlike most wrappers, this one also logs through services.LogException in both failure
        /// paths before the error handler runs.
        /// </summary>
        private class SelectUserStorageHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {

            public GetUserStorageSuccessHandler Success;
            public GetUserStorageErrorHandler Error;

            public SelectUserStorageHandlerWrapper(GetUserStorageSuccessHandler success, GetUserStorageErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var response = invoker.ProcessResponse((WebClient)(sender), args.Result);
                    // Parsed on the callback thread, so a malformed storage list is logged and
                    // reported as an error and success is never queued.
                    var storageList = CobraUserStorage.ParseStorageListFromXml(byteArrayToXml(response));

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, storageList);
                        }
                        catch (Exception e)
                        {
                            services.LogException(e);
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                	// Logged immediately on the callback thread, while the error handler itself is
                	// queued.
                	services.LogException(e);

                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }

        }

        /// <summary>
        /// Same logging behaviour as SelectUserStorageHandlerWrapper, with the response parsed as a
        /// list of simple users.
        /// </summary>
        private class SelectRandomUsersHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {

            public GetRandomUsersSuccessHandler Success;
            public GetRandomUsersErrorHandler Error;

            public SelectRandomUsersHandlerWrapper(GetRandomUsersSuccessHandler success, GetRandomUsersErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var response = invoker.ProcessResponse((WebClient)(sender), args.Result);
                    // Parsed before queueing, so a parse failure runs the logging and error path
                    // instead of success.
                    var userList = CobraSimpleUser.ParseUserListFromXml(byteArrayToXml(response));

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, userList);
                        }
                        catch (Exception e)
                        {
                            services.LogException(e);
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                	services.LogException(e);

                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// Receives no payload. It is created only when UpdateUserStatus actually sends a request,
        /// since a missing current user returns before this point.
        /// </summary>
        private class UpdateUserStatusHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public UpdateUserStatusSuccessHandler Success;
            public UpdateUserStatusErrorHandler Error;

            public UpdateUserStatusHandlerWrapper(UpdateUserStatusSuccessHandler success, UpdateUserStatusErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// The only wrapper that tolerates null handlers, matching NotifyUser, which skips the
        /// handler checks.
        /// </summary>
        private class NotifyUserHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public NotifyUserSuccessHandler Success;
            public NotifyUserErrorHandler Error;

            public NotifyUserHandlerWrapper(NotifyUserSuccessHandler success, NotifyUserErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            if (Success != null)
                            {
                                Success(services);
                            }
                        }
                        catch (Exception e)
                        {
                            if (Error != null)
                            {
                                Error(services, invoker.WrapServiceException(e));
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    // With no error handler, a failure is dropped: nothing is queued and nothing
                    // is rethrown.
                    if (Error != null)
                    {
                        Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                    }
                }
            }
        }

        private class LoginUserHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public LoginUserSuccessHandler Success;
            public LoginUserErrorHandler Error;

            public LoginUserHandlerWrapper(LoginUserSuccessHandler success, LoginUserErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var buffer = invoker.ProcessResponse((WebClient)(sender), args.Result);
                    var user = CobraUser.ParseFromXml(byteArrayToXml(buffer));
                    // CurrentUser is set on the callback thread before success is queued, so other
                    // main-thread code may see the new user before the success handler runs.
                    services.CurrentUser = user;

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, user);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// Success is called without its own try, so an exception from the success handler is not
        /// turned into an error callback as it is in the other wrappers.
        /// </summary>
        private class ResetPasswordHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public ResetPasswordSuccessHandler Success;
            public ResetPasswordErrorHandler Error;
            public ResetPasswordHandlerWrapper(ResetPasswordSuccessHandler success, ResetPasswordErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        Success(services);
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// Shared by the old-password and ticket variants; neither returns data.
        /// </summary>
        private class ChangePasswordHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public ChangePasswordSuccessHandler Success;
            public ChangePasswordErrorHandler Error;
            public ChangePasswordHandlerWrapper(ChangePasswordSuccessHandler success, ChangePasswordErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// Shared by the set and clear device-token requests, including both platforms.
        /// </summary>
        private class UpdateDeviceTokenHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public UpdateDeviceTokenSuccessHandler Success;
            public UpdateDeviceTokenErrorHandler Error;
            public UpdateDeviceTokenHandlerWrapper(UpdateDeviceTokenSuccessHandler success, UpdateDeviceTokenErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }
            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// Reports only completion; the converted friends are not returned.
        /// </summary>
        private class ConvertExternalFriendsHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public ConvertExternalFriendsSuccessHandler Success;
            public ConvertExternalFriendsErrorHandler Error;
            public ConvertExternalFriendsHandlerWrapper(ConvertExternalFriendsSuccessHandler success, ConvertExternalFriendsErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }
            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    invoker.ProcessResponse((WebClient)(sender), args.Result);

                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

        /// <summary>
        /// Used by the async form of GetExternalFriends; the blocking form parses the same XML
        /// itself.
        /// </summary>
        private class GetExternalFriendsHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public GetExternalFriendsSuccessHandler Success;
            public GetExternalFriendsErrorHandler Error;

            public GetExternalFriendsHandlerWrapper(GetExternalFriendsSuccessHandler success, GetExternalFriendsErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var response = invoker.ProcessResponse((WebClient)(sender), args.Result);

                    // Parsed before queueing, so a malformed list reaches the error handler.
                    var friendList = CobraBuddy.ParseBuddyListFromXml(byteArrayToXml(response));
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, friendList);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }

        }

        /// <summary>
        /// Unlike LoginUserHandlerWrapper, this wrapper does not store the parsed user in
        /// services.CurrentUser.
        /// </summary>
        private class GetUserHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public GetUserSuccessHandler Success;
            public GetUserErrorHandler Error;

            public GetUserHandlerWrapper(GetUserSuccessHandler success, GetUserErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var response = invoker.ProcessResponse((WebClient)(sender), args.Result);
                    var user = CobraUser.ParseFromXml(byteArrayToXml(response));
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, user);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }

        }

        /// <summary>
        /// Parses the same group XML as the blocking path of GetUserGroups and delivers the list on
        /// the queued callback.
        /// </summary>
        private class GetUserGroupsHandlerWrapper : ServiceBase.ServiceHandlerWrapper
        {
            public GetUserGroupsSuccessHandler Success;
            public GetUserGroupsErrorHandler Error;

            public GetUserGroupsHandlerWrapper(GetUserGroupsSuccessHandler success, GetUserGroupsErrorHandler error)
            {
                this.Success = success;
                this.Error = error;
            }

            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    var response = invoker.ProcessResponse((WebClient)(sender), args.Result);
                    var groups = CobraGroup.ParseListFromXML(byteArrayToXml(response));
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services, groups);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }
			
		#endregion
	}
}
