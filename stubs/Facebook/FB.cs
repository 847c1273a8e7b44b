// Stand-in for the Facebook sign-in SDK (Facebook.Unity: FB, AccessToken and the result types).
// A plain local sign-in: Init succeeds at once, a login signs in one local identity with an
// access token, and an app request answers that it went to the recipients it was given.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate ();

	public delegate void HideUnityDelegate (bool isUnityShown);

	public delegate void FacebookDelegate<T> (T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	public class AccessToken
	{
		public AccessToken (string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }
	}

	public static class FB
	{
		/// <summary>The local identity that a login signs in.</summary>
		private const string LocalUserId = "100000000000001";

		private static bool IsInitialized { get; set; }

		public static bool IsLoggedIn {
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init (InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
		{
			IsInitialized = true;
			if (onInitComplete != null) {
				onInitComplete ();
			}
		}

		public static void LogInWithReadPermissions (IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Result result = new Result ();
			if (!IsInitialized) {
				result.Error = "FB.Init has not been called";
			} else {
				AccessToken.CurrentAccessToken = new AccessToken ("local-facebook-token-" + LocalUserId, LocalUserId);
				result.AccessToken = AccessToken.CurrentAccessToken;
			}
			if (callback != null) {
				callback (result);
			}
		}

		public static void LogOut ()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void AppRequest (string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
			int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Result result = new Result ();
			if (!IsLoggedIn) {
				result.Error = "Not logged in";
			} else {
				result.RequestID = Guid.NewGuid ().ToString ("N");
				result.To = new List<string> (to ?? new string[0]);
			}
			if (callback != null) {
				callback (result);
			}
		}

		private class Result : ILoginResult, IAppRequestResult
		{
			public string Error { get; set; }
			public bool Cancelled { get; set; }
			public AccessToken AccessToken { get; set; }
			public string RequestID { get; set; }
			public IEnumerable<string> To { get; set; }
		}
	}
}
