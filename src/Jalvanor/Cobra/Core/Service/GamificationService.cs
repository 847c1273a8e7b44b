/*
 * Wraps the server's gamification calls (game entries, user and leaderboard stats, badges,
 * competitions, leaderboards, daily bonus, achievement groups, server time), each as a blocking
 * method paired with a callback method. Every public call method forwards to one private worker
 * that builds a string argument dictionary starting from GetDefaultArgs. In blocking mode the
 * worker calls Invoker.InvokeService and parses the returned bytes at once. In async mode it
 * checks both handlers, builds a private wrapper holding them, and starts
 * Invoker.InvokeServiceAsync with the wrapper's Complete as callback; Complete reads the reply and
 * queues success or error through Loom.QueueOnMainThread. Worker failures are rethrown after
 * Invoker.WrapServiceException in both modes, except JoinCompetition, which hands them to a
 * non-null error handler in async mode.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Xml;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;

namespace JalvaNor.Cobra.Core.Service
{
	/// <summary>
	/// The services and Invoker members used throughout are inherited from ServiceBase; the nested
	/// wrappers get both assigned explicitly, since a nested class has no access to an outer
	/// instance's members.
	/// </summary>
	public class GamificationService : ServiceBase
	{
		/// <summary>
		/// Only hands the shared Services instance to ServiceBase; the nested wrappers later reach
		/// back into this service through services.Gamification, for example to call ParseStats.
		/// </summary>
		public GamificationService( Services services ) : base(services)
		{
		}
		
		/// <summary>
		/// Blocking form: returns the key that GameEntry.ParseKeyFromXml reads from the service's
		/// XML reply.
		/// </summary>
		public string UpdateGameEntry( GameEntry gameEntry )
		{
			return UpdateGameEntry(gameEntry, true, null, null);
		}
		
		/// <summary>
		/// Returns at once; the key reaches success later, or error receives the wrapped exception.
		/// A null handler makes checkHandlerNotNull throw before any request is sent, and that
		/// exception is rethrown wrapped to this caller.
		/// </summary>
		public void UpdateGameEntryAsync( GameEntry gameEntry, UpdateGameEntrySuccessHandler success, UpdateGameEntryErrorHandler error )
		{
			UpdateGameEntry(gameEntry, false, success, error);
		}
		
		/// <summary>
		/// The sync flag picks between returning the parsed key and returning null after starting
		/// the request; the async public overload discards that null.
		/// </summary>
		private string UpdateGameEntry( GameEntry gameEntry, bool sync, UpdateGameEntrySuccessHandler success, UpdateGameEntryErrorHandler error )
		{
			try
			{
				Dictionary<string, string > args = GetDefaultArgs();
				
				// Serialized inside the try, so a null gameEntry or a serialization failure
				// surfaces as the wrapped service exception rather than a raw
				// NullReferenceException.
				string gameEntryJSON = gameEntry.ToJSONString();
				args.Add("gameentry-data", gameEntryJSON);
				
			    // The user key is optional here: without a current user the entry is sent with
			    // only the default arguments and gameentry-data.
			    if (services.CurrentUser != null)
					args.Add("user-key", services.CurrentUser.Key);
				
				if (sync)
				{
					// Any transport or server error escapes InvokeService and is converted by the
					// catch below before reaching the caller.
					byte[] response = Invoker.InvokeService("gamification/gameentry/update", args);
					return GameEntry.ParseKeyFromXml(byteArrayToXml(response));
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					// Both handlers are checked before the wrapper exists, so Complete can call
					// Success and Error without testing them for null.
					checkHandlerNotNull("error", error);

					UpdateGameEntryDataHandlerWrapper wrapper = new UpdateGameEntryDataHandlerWrapper(success, error);
					// invoker and services must be set before InvokeServiceAsync starts the
					// request, because Complete reads both as soon as the upload finishes.
					wrapper.invoker = Invoker;
					wrapper.services = services;

					// wrapper.Complete becomes the completion callback and the third argument is
					// passed as null; control returns to the caller before any reply arrives.
					Invoker.InvokeServiceAsync( "gamification/gameentry/update", args, null, wrapper.Complete );
				}
			}
			catch (Exception e)
			{
				// Every failure here, including a null argument or a missing handler in async
				// mode, is rethrown after Invoker.WrapServiceException, so async callers see these
				// early errors as exceptions, not through error.
				throw Invoker.WrapServiceException(e);
			}

			// Reached only on the async path.
			return null;
		}

		// ----------------------------------------------------------------
		// ## GetUserStats ##

		public IDictionary<string, object> GetUserStats(string userKey)
		{
			// With both filter keys null, the request carries only the default arguments and
			// user-key.
			return GetUserStats(userKey, null, null, true, null, null);
		}
		
		public void GetUserStatsAsync(string userKey, GetUserStatsSuccessHandler success, GetUserStatsErrorHandler error)
		{
			GetUserStats(userKey, null, null, false, success, error);
		}

		public IDictionary<string, object> GetUserStats(string userKey, string gameKey)
		{
			return GetUserStats(userKey, gameKey, null, true, null, null);
		}
		
		public void GetUserStatsAsync(string userKey, string gameKey, GetUserStatsSuccessHandler success, GetUserStatsErrorHandler error)
		{
			GetUserStats(userKey, gameKey, null, false, success, error);
		}

		/// <summary>
		/// competition.Key is read in this public overload, outside the worker's try, so a null
		/// competition throws a NullReferenceException that is not wrapped.
		/// </summary>
		public IDictionary<string, object> GetUserStats(string userKey, CobraCompetition competition)
		{
			return GetUserStats(userKey, null, competition.Key, true, null, null);
		}
		
		public void GetUserStatsAsync(string userKey, CobraCompetition competition, GetUserStatsSuccessHandler success, GetUserStatsErrorHandler error)
		{
			GetUserStats(userKey, null, competition.Key, false, success, error);
		}

		/// <summary>
		/// Game and competition keys are each optional and sent only when non-null; the public
		/// overloads set at most one of them and leave the other null.
		/// </summary>
		private IDictionary<string, object> GetUserStats(string userKey, string gameKey, string competitionKey, bool sync, GetUserStatsSuccessHandler success, GetUserStatsErrorHandler error)
		{
			try
			{
				Dictionary<string, string > args = GetDefaultArgs();
				args.Add("user-key", userKey);

				if (gameKey != null)
					args.Add("game-key", gameKey);
				
				if (competitionKey != null)
					args.Add("competition-key", competitionKey);

				if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/user/stats", args);
					// ParseStats turns the XML reply into a dictionary; the same helper serves the
					// leaderboard stats calls and both stats wrappers.
					return ParseStats(response);
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					// Same wrapper set-up as every async path: handlers through the constructor,
					// invoker and services assigned before the request starts.
					GetUserStatsHandlerWrapper wrapper = new GetUserStatsHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/user/stats", args, null, wrapper.Complete );
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}

		// ----------------------------------------------------------------
		// ## GetBadges ##

		public List<CobraBadge> GetBadges()
		{
			// Requires services.CurrentUser: its Key is read here, outside the worker's try, so a
			// missing user throws directly rather than as a wrapped service exception.
			return GetBadges(services.CurrentUser.Key, true, null, null);
		}
		
		public List<CobraBadge> GetBadges(string userKey)
		{
			return GetBadges(userKey, true, null, null);
		}

		public void GetBadgesAsync(GetBadgesSuccessHandler success, GetBadgesErrorHandler error)
		{
			GetBadges(services.CurrentUser.Key, false, success, error);
		}
		
		public void GetBadgesAsync(string userKey, GetBadgesSuccessHandler success, GetBadgesErrorHandler error)
		{
			GetBadges(userKey, false, success, error);
		}
		
		private List<CobraBadge> GetBadges(string userKey, bool sync, GetBadgesSuccessHandler success, GetBadgesErrorHandler error)
		{
			try
			{
				// A null key is rejected before any request; checkParamNotNull's exception is
				// caught below and wrapped like a server failure.
				checkParamNotNull("userKey", userKey);
				
				Dictionary<string, string > args = GetDefaultArgs();
				args.Add("user-key", userKey);

				if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/user/badges", args);
					// CobraBadge.ParseListFromXML builds the list from the XML document that
					// byteArrayToXml makes of the raw reply bytes.
					return CobraBadge.ParseListFromXML(byteArrayToXml(response));
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetBadgesHandlerWrapper wrapper = new GetBadgesHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/user/badges", args, null, wrapper.Complete );
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}

		// ----------------------------------------------------------------
		// ## SetCurrentBadge ##

		public void SetCurrentBadge(string badgeKey)
		{
			// Uses the current user's key, read here outside the worker's try, so
			// services.CurrentUser must be set.
			SetCurrentBadge(services.CurrentUser.Key, badgeKey, true, null, null);
		}
		
		public void SetCurrentBadgeAsync(string badgeKey, SetCurrentBadgeSuccessHandler success, SetCurrentBadgeErrorHandler error)
		{
			SetCurrentBadge(services.CurrentUser.Key, badgeKey, false, success, error);
		}
		
		/// <summary>
		/// Parameter order differs: this overload takes badgeKey first while the worker takes
		/// userKey first, and the call swaps them to match.
		/// </summary>
		public void SetCurrentBadge(string badgeKey, string userKey)
		{
			SetCurrentBadge(userKey, badgeKey, true, null, null);
		}
		
		public void SetCurrentBadgeAsync(string badgeKey, string userKey, SetCurrentBadgeSuccessHandler success, SetCurrentBadgeErrorHandler error)
		{
			SetCurrentBadge(userKey, badgeKey, false, success, error);
		}
		
		/// <summary>
		/// Returns nothing in either mode; the blocking path discards the response bytes, so
		/// success means only that InvokeService did not throw.
		/// </summary>
		private void SetCurrentBadge(string userKey, string badgeKey, bool sync, SetCurrentBadgeSuccessHandler success, SetCurrentBadgeErrorHandler error)
		{
			try
			{
				checkParamNotNull("userKey", userKey);
				// Both keys must be non-null, checked before args are built so no partial request
				// is ever sent.
				checkParamNotNull("badgeKey", badgeKey);

				Dictionary<string, string > args = GetDefaultArgs();
				args.Add("user-key", userKey);
				args.Add("badge-key", badgeKey);

				if (sync)
				{
					Invoker.InvokeService("gamification/user/setbadge", args);
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					SetCurrentBadgeHandlerWrapper wrapper = new SetCurrentBadgeHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/user/setbadge", args, null, wrapper.Complete );
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}

		// ----------------------------------------------------------------
		// ## GetCompetitions ##

		public List<CobraCompetition> GetCompetitions(string userKey, string locale, string language, string extra, string gameKey, string campaignKey, bool joinedOnly)
		{
			// Every filter argument may be null and is then left out of the request; joinedOnly is
			// always sent.
			return GetCompetitions(userKey, locale, language, extra, gameKey, campaignKey, joinedOnly, true, null, null);
		}

		public void GetCompetitionsAsync(string userKey, string locale, string language, string extra, string gameKey, string campaignKey, bool joinedOnly, GetCompetitionsSuccessHandler success, GetCompetitionsErrorHandler error)
		{
			GetCompetitions(userKey, locale, language, extra, gameKey, campaignKey, joinedOnly, false, success, error);
		}

		private List<CobraCompetition> GetCompetitions(string userKey, string locale, string language, string extra, string gameKey, string campaignKey, bool joinedOnly, bool sync, GetCompetitionsSuccessHandler success, GetCompetitionsErrorHandler error)
		{
			try
			{
				Dictionary<string, string > args = GetDefaultArgs();
				
				// bool + "" goes through Boolean.ToString, so the value is sent capitalised as
				// "True" or "False".
				args.Add("joined-only", joinedOnly + "");
				
			    // Each filter is added only when non-null, so an empty-string filter is still sent
			    // while null omits the key entirely.
			    if (userKey != null)
					args.Add("user-key", userKey);
				
				if (locale != null)
					args.Add("locale", locale);
				
				if (language != null)
					args.Add("language", language);
				
				if (extra != null)
					args.Add("extra", extra);
				
				if (gameKey != null)
					args.Add("game-key", gameKey);
				
				if (campaignKey != null)
					args.Add("campaign-key", campaignKey);

				if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/competition/list", args);
					// Parsed as a list of competitions; an empty reply gives whatever
					// ParseListFromXML returns for no entries.
					return CobraCompetition.ParseListFromXML(byteArrayToXml(response));
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetCompetitionsHandlerWrapper wrapper = new GetCompetitionsHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/competition/list", args, null, wrapper.Complete );
				}

			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}

		// ----------------------------------------------------------------
		// ## GetCompetition ##

		public CobraCompetition GetCompetition(string competitionKey)
		{
			return GetCompetition(competitionKey, null, true, null, null);
		}

		public void GetCompetitionAsync(string competitionKey, GetCompetitionSuccessHandler success, GetCompetitionErrorHandler error)
		{
			GetCompetition(competitionKey, null, false, success, error);
		}

		/// <summary>
		/// Without this userKey overload no user-key is sent at all.
		/// </summary>
		public CobraCompetition GetCompetition(string competitionKey, string userKey)
		{
			return GetCompetition(competitionKey, userKey, true, null, null);
		}

		public void GetCompetitionAsync(string competitionKey, string userKey, GetCompetitionSuccessHandler success, GetCompetitionErrorHandler error)
		{
			GetCompetition(competitionKey, userKey, false, success, error);
		}

		/// <summary>
		/// competitionKey is required; userKey is optional and, when given, is sent as user-key.
		/// </summary>
		private CobraCompetition GetCompetition(string competitionKey, string userKey, bool sync, GetCompetitionSuccessHandler success, GetCompetitionErrorHandler error)
		{
			try
			{
				checkParamNotNull("competitionKey", competitionKey);
				
				Dictionary<string, string > args = GetDefaultArgs();
							
				args.Add("competition-key", competitionKey);
				
			    if (userKey != null)
					args.Add("user-key", userKey);

				if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/competition/get", args);
					IList<CobraCompetition> competitionList = CobraCompetition.ParseListFromXML(byteArrayToXml(response));
					// The reply goes through the list parser and its first element is returned; an
					// empty list makes the indexer throw ArgumentOutOfRangeException, which the
					// catch wraps.
					return competitionList[0];
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetCompetitionHandlerWrapper wrapper = new GetCompetitionHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/competition/get", args, null, wrapper.Complete );
				}

			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}

		// ----------------------------------------------------------------
		// ## JoinCompetition ##

		public CobraCompetition JoinCompetition(CobraCompetition competition, IDictionary<string, object> extraUserInfo)
		{
			// Blocking join; returns the competition as fetched again after the join, not the
			// object passed in.
			return JoinCompetition(competition, extraUserInfo, true, null, null);
		}

		public void JoinCompetitionAsync(CobraCompetition competition, IDictionary<string, object> extraUserInfo, JoinCompetitionSuccessHandler success, JoinCompetitionErrorHandler error)
		{
			JoinCompetition(competition, extraUserInfo, false, success, error);
		}

		/// <summary>
		/// Validates, flattens extraUserInfo into typed form fields, then posts the join; unlike
		/// the other workers its catch sends failures to error in async mode instead of throwing.
		/// </summary>
		private CobraCompetition JoinCompetition(CobraCompetition competition, IDictionary<string, object> extraUserInfo, bool sync, JoinCompetitionSuccessHandler success, JoinCompetitionErrorHandler error)
		{
			try
			{
				// competition.Key and the current user's key must be non-null; a null competition
				// or CurrentUser throws NullReferenceException here, inside the try, so it is
				// wrapped too.
				checkParamNotNull("competition", competition.Key);
				checkParamNotNull("userKey", services.CurrentUser.Key);

				Dictionary<string, string > args = GetDefaultArgs();
							
				args.Add("user-key", services.CurrentUser.Key);
				args.Add("competition-key", competition.Key);

				// Only competitions flagged with RequiresExtraUserInfo are validated; others
				// accept any dictionary or none.
				if (competition.RequiresExtraUserInfo)
				{
					if (extraUserInfo == null)
						throw new Exception("The competition requires extra user info but none was given.");
					
					// Each required entry must be present and non-null; optional entries are not
					// checked. A required field named age that is absent throws "Required user
					// info 'age' not found".
					foreach (CobraExtraUserInfo extra in competition.ExtraUserInfo)
					{
						if (extra.Required)
						{
							if (!extraUserInfo.ContainsKey(extra.Name))
								throw new Exception("Required user info '" + extra.Name + "' not found");

							if (extraUserInfo[extra.Name] == null)
								throw new Exception("Required user info '" + extra.Name + "' is null");
						}
					}
				}

				// Values are sent whenever a dictionary is given, whether or not the competition
				// asked for them.
				if (extraUserInfo != null)
				{
					string argType = null;
					foreach (KeyValuePair<string,object> userInfo in extraUserInfo)
					{
						object value = userInfo.Value;
						if (value != null)
						{
							// Determine arg name suffix for this value type.
							argType = null;
							// Only these six runtime types map to a suffix; a boxed long, decimal
							// or any other type leaves argType null and the entry is skipped
							// without error.
							if (value is string)
								argType = "string";
							else if (value is int)
								argType = "int";
							else if (value is float)
								argType = "float";
							else if (value is double)
								argType = "double";
							else if (value is DateTime)
								argType = "datetime";
							else if (value is bool)
								argType = "bool";

							// The field name joins prefix, type and key, and the value is its
							// ToString text: the entry ("age", 30) becomes data-int-age = "30",
							// and true becomes "True". DateTime, float and double text follows the
							// current culture.
							if (argType != null)
								args.Add("data-" + argType + "-" + userInfo.Key, userInfo.Value + "");
						}
					}
				}

				if (sync)
				{
					Invoker.InvokeService("gamification/competition/join", args);
					// The join reply is ignored; a second blocking request through
					// services.Gamification.GetCompetition fetches the competition with this
					// user's key, so the caller gets the server's copy after the join rather than
					// its own.
					return services.Gamification.GetCompetition(competition.Key, services.CurrentUser.Key);
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					
					// The wrapper keeps the competition so Complete can refetch it by key once the
					// join reply arrives.
					JoinCompetitionHandlerWrapper wrapper = new JoinCompetitionHandlerWrapper(competition, success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/competition/join", args, null, wrapper.Complete );
				}
			}
			catch (Exception e)
			{
				// In async mode with a non-null error handler the wrapped exception goes straight
				// to it and the method returns null; the handler runs synchronously here, not
				// queued through Loom. If error is null, the exception is thrown instead.
				if (!sync && error != null) {
					error(services, Invoker.WrapServiceException(e));
					return null;
				}

				throw Invoker.WrapServiceException(e);
			}

			return null;
		}
		
		// ----------------------------------------------------------------
		// ## UpdateUserCompetitionStatus ##
		
		public void UpdateUserCompetitionStatus(CobraCompetition competition, CobraCompetition.UserStatus status)
		{
			UpdateUserCompetitionStatus(competition, status, true, null, null);
		}

		public void UpdateUserCompetitionStatusAsync(CobraCompetition competition, CobraCompetition.UserStatus status, UpdateUserCompetitionStatusSuccessHandler success, UpdateUserCompetitionStatusErrorHandler error)
		{
			UpdateUserCompetitionStatus(competition, status, false, success, error);
		}

		private void UpdateUserCompetitionStatus(CobraCompetition competition, CobraCompetition.UserStatus status, bool sync, UpdateUserCompetitionStatusSuccessHandler success, UpdateUserCompetitionStatusErrorHandler error)
		{
			try
			{
				// UNKNOWN is refused before any other check, so this message wins even when the
				// competition or user is also missing.
				if (status == CobraCompetition.UserStatus.UNKNOWN)
					throw new Exception("Unable to update UserStatus to unknown");

				checkParamNotNull("competition", competition.Key);
				checkParamNotNull("userKey", services.CurrentUser.Key);

				Dictionary<string, string > args = GetDefaultArgs();
							
				args.Add("user-key", services.CurrentUser.Key);
				args.Add("competition-key", competition.Key);
				// The enum is sent as its underlying integer: a member whose value is 2 goes out
				// as "2".
				args.Add("status", ((int)status) + "");
				
				if (sync)
				{
					Invoker.InvokeService("gamification/competition/updatestatus", args);
					// The blocking path ends here, so the handler checks below run only in async
					// mode.
					return;
				}

				// Shortcut error handling for response and scope problems.
				checkHandlerNotNull("success", success);
				checkHandlerNotNull("error", error);
				
				// The wrapper holds the competition only to hand the same object back to success;
				// nothing in this code changes its status.
				UpdateUserCompetitionStatusHandlerWrapper wrapper = new UpdateUserCompetitionStatusHandlerWrapper(competition, success, error);
				wrapper.invoker = Invoker;
				wrapper.services = services;

				Invoker.InvokeServiceAsync( "gamification/competition/updatestatus", args, null, wrapper.Complete );
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}
		}

		// ----------------------------------------------------------------
		// ## GetLeaderboards ##

		public List<CobraLeaderboard> GetLeaderboards()
		{
			// No filter at all: only the default arguments are sent.
			return GetLeaderboards(null, null, true, null, null);
		}

        public void GetLeaderboardsAsync( GetLeaderboardsSuccessHandler success, GetLeaderboardsErrorHandler error )
        {
            GetLeaderboards(null, null, false, success, error);
        }

        public List<CobraLeaderboard> GetLeaderboards(CobraCompetition competition)
		{
			return GetLeaderboards(null, competition, true, null, null);
		}

		public void GetLeaderboardsAsync(CobraCompetition competition, GetLeaderboardsSuccessHandler success, GetLeaderboardsErrorHandler error)
		{
			GetLeaderboards(null, competition, false, success, error);
		}

		public List<CobraLeaderboard> GetLeaderboards(string gameKey)
		{
			return GetLeaderboards(gameKey, null, true, null, null);
		}

		public void GetLeaderboardsAsync(string gameKey, GetLeaderboardsSuccessHandler success, GetLeaderboardsErrorHandler error)
		{
			GetLeaderboards(gameKey, null, false, success, error);
		}

		/// <summary>
		/// competition and gameKey are each optional; the public overloads set at most one and
		/// leave the other null.
		/// </summary>
		private List<CobraLeaderboard> GetLeaderboards(string gameKey, CobraCompetition competition, bool sync, GetLeaderboardsSuccessHandler success, GetLeaderboardsErrorHandler error)
		{
			try
			{
				Dictionary<string, string > args = GetDefaultArgs();

				// Only competition.Key is sent; the rest of the object is not used.
				if (competition != null)
					args.Add("competition-key", competition.Key);

				if (gameKey != null)
					args.Add("game-key", gameKey);
				
			    if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/leaderboard/list", args);
					return CobraLeaderboard.ParseListFromXML(byteArrayToXml(response));
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetLeaderboardsHandlerWrapper wrapper = new GetLeaderboardsHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/leaderboard/list", args, null, wrapper.Complete );
				}

			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}

		// ----------------------------------------------------------------
		// ## GetLeaderboard ##

		public CobraLeaderboard GetLeaderboard(string key)
		{
			// Defaults are offset 0, count -1 and no buddies, sent as "0", "-1" and "False".
			return GetLeaderboard(key, 0, -1, false, true, null, null);
		}

		public void GetLeaderboardAsync(string key, GetLeaderboardSuccessHandler success, GetLeaderboardErrorHandler error)
		{
			GetLeaderboard(key, 0, -1, false, false, success, error);
		}

		public CobraLeaderboard GetLeaderboard(string key, int offset, int count, bool includeBuddies)
		{
			return GetLeaderboard(key, offset, count, includeBuddies, true, null, null);
		}

		public void GetLeaderboardAsync(string key, int offset, int count, bool includeBuddies, GetLeaderboardSuccessHandler success, GetLeaderboardErrorHandler error)
		{
			GetLeaderboard(key, offset, count, includeBuddies, false, success, error);
		}

		private CobraLeaderboard GetLeaderboard(string key, int offset, int count, bool includeBuddies, bool sync, GetLeaderboardSuccessHandler success, GetLeaderboardErrorHandler error)
		{
			try
			{
				// The leaderboard key is required; offset and count are sent exactly as given,
				// with no range check in this code.
				checkParamNotNull("key", key);
				
				Dictionary<string, string > args = GetDefaultArgs();
							
				args.Add("leaderboard-key", key);
				args.Add("offset", offset + "");
				args.Add("count", count + "");
				args.Add("include-buddies", includeBuddies + "");

				// The current user's key is attached whenever one is set, so the same leaderboard
				// request differs between a signed-in and an anonymous session.
				if (services.CurrentUser != null)
					args.Add("user-key", services.CurrentUser.Key);

			    if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/leaderboard/get", args);
					IList<CobraLeaderboard> leaderboardList = CobraLeaderboard.ParseListFromXML(byteArrayToXml(response));
					// Same first-element rule as GetCompetition: the reply is parsed as a list,
					// and an empty list throws ArgumentOutOfRangeException, which is wrapped.
					return leaderboardList[0];
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetLeaderboardHandlerWrapper wrapper = new GetLeaderboardHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/leaderboard/get", args, null, wrapper.Complete );
				}

			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}
		
		// ----------------------------------------------------------------
		// ## GetLeaderboardStats ##

		public IDictionary<string, object> GetLeaderboardStats(string leaderboardKey)
		{
			return GetLeaderboardStats(leaderboardKey, null, true, null, null);
		}

		public void GetLeaderboardStatsAsync(string leaderboardKey, GetLeaderboardStatsSuccessHandler success, GetLeaderboardStatsErrorHandler error)
		{
			GetLeaderboardStats(leaderboardKey, null, false, success, error);
		}

		public IDictionary<string, object> GetLeaderboardStats(string leaderboardKey, string userKey)
		{
			return GetLeaderboardStats(leaderboardKey, userKey, true, null, null);
		}

		public void GetLeaderboardStatsAsync(string leaderboardKey, string userKey, GetLeaderboardStatsSuccessHandler success, GetLeaderboardStatsErrorHandler error)
		{
			GetLeaderboardStats(leaderboardKey, userKey, false, success, error);
		}

		/// <summary>
		/// Same request shape as GetUserStats with leaderboard-key instead of the filters, and the
		/// same ParseStats handling of the reply.
		/// </summary>
		private IDictionary<string, object> GetLeaderboardStats(string leaderboardKey, string userKey, bool sync, GetLeaderboardStatsSuccessHandler success, GetLeaderboardStatsErrorHandler error)
		{
			try
			{
				Dictionary<string, string > args = GetDefaultArgs();
							
				args.Add("leaderboard-key", leaderboardKey);

				if (userKey != null)
					args.Add("user-key", userKey);

				if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/leaderboard/stats", args);
					return ParseStats(response);
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetLeaderboardStatsHandlerWrapper wrapper = new GetLeaderboardStatsHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/leaderboard/stats", args, null, wrapper.Complete );
				}
			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}

		// ----------------------------------------------------------------
		// ## GetDailyBonus ##

		public CobraDailyBonus GetDailyBonus()
		{
			return GetDailyBonus(true, null, null);
		}

		public void GetDailyBonusAsync(GetDailyBonusSuccessHandler success, GetDailyBonusErrorHandler error)
		{
			GetDailyBonus(false, success, error);
		}

		/// <summary>
		/// Takes no key from the caller: the request always uses the current user's key, which must
		/// be set.
		/// </summary>
		private CobraDailyBonus GetDailyBonus(bool sync, GetDailyBonusSuccessHandler success, GetDailyBonusErrorHandler error)
		{
			try
			{
				checkParamNotNull("userKey", services.CurrentUser.Key);
				
				Dictionary<string, string > args = GetDefaultArgs();
							
				args.Add("user-key", services.CurrentUser.Key);

			    if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/dailybonus/get", args);
					// The reply holds a single bonus and is parsed with ParseFromXML rather than a
					// list parser.
					return CobraDailyBonus.ParseFromXML(byteArrayToXml(response));
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					
					GetDailyBonusHandlerWrapper wrapper = new GetDailyBonusHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/dailybonus/get", args, null, wrapper.Complete );
				}

			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}

		// ----------------------------------------------------------------
		// ## GetAchievementGroups ##

		public List<CobraAchievementGroup> GetAchievementGroups(string userKey, bool includeAchievements)
		{
			return GetAchievementGroups(userKey, includeAchievements, null, true, null, null);
		}

		public void GetAchievementGroupsAsync(string userKey, bool includeAchievements, GetAchievementGroupsSuccessHandler success, GetAchievementGroupsErrorHandler error)
		{
			GetAchievementGroups(userKey, includeAchievements, null, false, success, error);
		}

		public List<CobraAchievementGroup> GetAchievementGroups(string userKey, bool includeAchievements, string achievementGroupKey)
		{
			return GetAchievementGroups(userKey, includeAchievements, achievementGroupKey, true, null, null);
		}

		public void GetAchievementGroupsAsync(string userKey, bool includeAchievements, string achievementGroupKey, GetAchievementGroupsSuccessHandler success, GetAchievementGroupsErrorHandler error)
		{
			GetAchievementGroups(userKey, includeAchievements, achievementGroupKey, false, success, error);
		}

		private List<CobraAchievementGroup> GetAchievementGroups(string userKey, bool includeAchievements, string achievementGroupKey, bool sync, GetAchievementGroupsSuccessHandler success, GetAchievementGroupsErrorHandler error)
		{
			try
			{
				checkParamNotNull("userKey", userKey);
							
				Dictionary<string, string > args = GetDefaultArgs();

				args.Add("user-key", userKey);
				// Sent as "True" or "False" through Boolean.ToString.
				args.Add("include-achievements", includeAchievements + "");
				
				// Optional group filter, left out when null.
				if (achievementGroupKey != null)
					args.Add("achievementgroup-key", achievementGroupKey);

			    if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/achievementgroup/list", args);
					return CobraAchievementGroup.ParseListFromXML(byteArrayToXml(response));
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetAchievementGroupsHandlerWrapper wrapper = new GetAchievementGroupsHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/achievementgroup/list", args, null, wrapper.Complete );
				}

			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			return null;
		}
		
		// ----------------------------------------------------------------
		// ## GetTime ##

		public DateTime GetTime()
		{
			return GetTime(true, null, null);
		}

		public void GetTimeAsync(GetTimeSuccessHandler success, GetTimeErrorHandler error)
		{
			GetTime(false, success, error);
		}

		/// <summary>
		/// No arguments beyond the defaults are sent.
		/// </summary>
		private DateTime GetTime(bool sync, GetTimeSuccessHandler success, GetTimeErrorHandler error)
		{
			try
			{
				Dictionary<string, string > args = GetDefaultArgs();
							
			    if (sync)
				{
					byte[] response = Invoker.InvokeService("gamification/time/utc", args);
					// The reply is plain text, not XML: its bytes are decoded as UTF-8 and given
					// to DateTime.Parse, which uses the current culture's formats; unparsable text
					// throws FormatException, wrapped below.
					return DateTime.Parse(Encoding.UTF8.GetString(response));
				}
				else
				{
					// Shortcut error handling for response and scope problems.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);

					GetTimeHandlerWrapper wrapper = new GetTimeHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
					wrapper.services = services;

					Invoker.InvokeServiceAsync( "gamification/time/utc", args, null, wrapper.Complete );
				}

			}
			catch (Exception e)
			{
				throw Invoker.WrapServiceException(e);
			}

			// Async callers get default(DateTime), which is DateTime.MinValue; the server's time
			// arrives only through success.
			return new DateTime();
		}

		// ################################################################

		private IDictionary<string, object> ParseStats(byte[] response)
		{
			// Shared by the blocking stats calls and by the two stats wrappers, which reach this
			// private method through services.Gamification because a nested class has no outer
			// instance.
			XmlDocument doc = byteArrayToXml(response);

			XmlElement docElement = doc.DocumentElement;
			// Hands the root element and the element names stats-list and stats to
			// XmlUtil.ParseDictionary; the value types in the result are whatever that helper
			// produces.
			return XmlUtil.ParseDictionary(docElement, "stats-list", "stats");
		}

		// ################################################################
		// * Wrapper and handler for UpdateGameEntry service *

		private class UpdateGameEntryDataHandlerWrapper : ServiceHandlerWrapper
		{
			/// <summary>
			/// Handler fields are filled by the constructor; the worker's checkHandlerNotNull calls
			/// run before construction, so both are non-null here.
			/// </summary>
			public UpdateGameEntrySuccessHandler Success = null;
			public UpdateGameEntryErrorHandler Error = null;
			
			public UpdateGameEntryDataHandlerWrapper(UpdateGameEntrySuccessHandler success, UpdateGameEntryErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			/// <summary>
			/// Runs as the async request's completion callback. Parsing happens here and only the
			/// handler call is queued through Loom.QueueOnMainThread, so caller code does not run
			/// inside the callback that delivered the bytes.
			/// </summary>
			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					// Reading args.Result throws when the upload failed or was cancelled, so
					// network errors land in the outer catch just as ProcessResponse's own
					// failures do.
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// The key is parsed before queuing, so a malformed reply reaches Error through
					// the outer catch and Success is never queued.
					string gameEntryUUID = GameEntry.ParseKeyFromXml(byteArrayToXml(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, gameEntryUUID);
						}
						catch ( Exception e )
						{
							// If Success itself throws, Error is called with the wrapped
							// exception, so both handlers can run for one request.
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						// Failures before queuing skip Success entirely; only Error is queued.
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for GetUserStats service *

		private class GetUserStatsHandlerWrapper : ServiceHandlerWrapper
		{
			public GetUserStatsSuccessHandler Success = null;
			public GetUserStatsErrorHandler Error = null;

			public GetUserStatsHandlerWrapper(GetUserStatsSuccessHandler success, GetUserStatsErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			/// <summary>
			/// Same two-stage pattern as the UpdateGameEntry wrapper, with the reply parsed into a
			/// stats dictionary.
			/// </summary>
			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// Called through services.Gamification since this nested class has no
					// enclosing instance to call ParseStats on.
					IDictionary<string, object> stats = services.Gamification.ParseStats(response);

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, stats);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for GetBadges service *

		private class GetBadgesHandlerWrapper : ServiceHandlerWrapper
		{
			public GetBadgesSuccessHandler Success = null;
			public GetBadgesErrorHandler Error = null;

			public GetBadgesHandlerWrapper(GetBadgesSuccessHandler success, GetBadgesErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// The badge list is built before queuing, so parse failures go to Error
					// through the outer catch.
					List<CobraBadge> badgeList = CobraBadge.ParseListFromXML(byteArrayToXml(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, badgeList);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for SetCurrentBadge service *

		private class SetCurrentBadgeHandlerWrapper : ServiceHandlerWrapper
		{
			public SetCurrentBadgeSuccessHandler Success = null;
			public SetCurrentBadgeErrorHandler Error = null;

			public SetCurrentBadgeHandlerWrapper(SetCurrentBadgeSuccessHandler success, SetCurrentBadgeErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					// The response is processed only for its error checking; its bytes are
					// discarded.
					invoker.ProcessResponse( (WebClient)sender, args.Result );

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							// Success takes no result value, matching the blocking
							// SetCurrentBadge, which returns nothing.
							Success(services);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

        // ################################################################
		// * Wrapper and handler for GetCompetitions service *

		private class GetCompetitionsHandlerWrapper : ServiceHandlerWrapper
		{
			public GetCompetitionsSuccessHandler Success = null;
			public GetCompetitionsErrorHandler Error = null;

			public GetCompetitionsHandlerWrapper(GetCompetitionsSuccessHandler success, GetCompetitionsErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// The whole list is handed to Success unchanged, including an empty one.
					List<CobraCompetition> competitionList = CobraCompetition.ParseListFromXML(byteArrayToXml(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, competitionList);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for GetCompetition service *

		private class GetCompetitionHandlerWrapper : ServiceHandlerWrapper
		{
			public GetCompetitionSuccessHandler Success = null;
			public GetCompetitionErrorHandler Error = null;

			public GetCompetitionHandlerWrapper(GetCompetitionSuccessHandler success, GetCompetitionErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					List<CobraCompetition> competitionList = CobraCompetition.ParseListFromXML(byteArrayToXml(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							// The first element is taken inside the queued lambda, so an empty
							// list throws ArgumentOutOfRangeException there and the inner catch
							// sends it to Error.
							Success(services, competitionList[0]);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for JoinCompetition service *

		private class JoinCompetitionHandlerWrapper : ServiceHandlerWrapper
		{
			public JoinCompetitionSuccessHandler Success = null;
			public JoinCompetitionErrorHandler Error = null;
			/// <summary>
			/// The competition passed to JoinCompetitionAsync, kept only for its Key when
			/// refetching.
			/// </summary>
			private CobraCompetition competition;

			public JoinCompetitionHandlerWrapper(CobraCompetition competition, JoinCompetitionSuccessHandler success, JoinCompetitionErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
				this.competition = competition;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					// Only checked for errors; the join reply itself carries nothing that is
					// passed on.
					invoker.ProcessResponse( (WebClient)sender, args.Result );
				 
					// Request the CobraCompetition object again, so that the UserStatus is updated.
					services.Gamification.GetCompetitionAsync(competition.Key, services.CurrentUser.Key, delegate(Services services, CobraCompetition competition)
					{		
						// The delegate's competition parameter shadows the field, so Success
						// receives the refetched object, not the one that was joined. The nested
						// GetCompetitionAsync already queues its handlers, so this adds a second
						// queue step before Success runs.
						Loom.QueueOnMainThread(() =>
						{
							Success(services, competition);
						});
					}, delegate(Services services, ServiceException e) 
					{
						// Failures of the refetch reach Error after passing through
						// WrapServiceException once more.
						Loom.QueueOnMainThread(() =>
						{
							Error(services, invoker.WrapServiceException(e));
						});
					});					
				}
				catch (Exception e)
				{
					// Errors from the join reply, or from starting the refetch, are queued to
					// Error here.
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for UpdateUserCompetitionStatus service *

		private class UpdateUserCompetitionStatusHandlerWrapper : ServiceHandlerWrapper
		{
			public UpdateUserCompetitionStatusSuccessHandler Success = null;
			public UpdateUserCompetitionStatusErrorHandler Error = null;
			/// <summary>
			/// The competition given to UpdateUserCompetitionStatusAsync, returned unchanged to
			/// Success.
			/// </summary>
			private CobraCompetition competition;

			public UpdateUserCompetitionStatusHandlerWrapper(CobraCompetition competition, UpdateUserCompetitionStatusSuccessHandler success, UpdateUserCompetitionStatusErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
				this.competition = competition;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					invoker.ProcessResponse( (WebClient)sender, args.Result );

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							// Success gets back the caller's own object; the status the server
							// stored is not read back.
							Success(services, competition);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for GetLeaderboards service *

		private class GetLeaderboardsHandlerWrapper : ServiceHandlerWrapper
		{
			public GetLeaderboardsSuccessHandler Success = null;
			public GetLeaderboardsErrorHandler Error = null;

			public GetLeaderboardsHandlerWrapper(GetLeaderboardsSuccessHandler success, GetLeaderboardsErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// Parsed before queuing; the full list goes to Success.
					List<CobraLeaderboard> leaderboardList = CobraLeaderboard.ParseListFromXML(byteArrayToXml(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, leaderboardList);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}
		
		// ################################################################
		// * Wrapper and handler for GetLeaderboard service *

		private class GetLeaderboardHandlerWrapper : ServiceHandlerWrapper
		{
			public GetLeaderboardSuccessHandler Success = null;
			public GetLeaderboardErrorHandler Error = null;

			public GetLeaderboardHandlerWrapper(GetLeaderboardSuccessHandler success, GetLeaderboardErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					List<CobraLeaderboard> leaderboardList = CobraLeaderboard.ParseListFromXML(byteArrayToXml(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							// Same first-element rule as the GetCompetition wrapper: an empty list
							// throws inside the queued lambda and reaches Error.
							Success(services, leaderboardList[0]);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for GetLeaderboardStats service *

		private class GetLeaderboardStatsHandlerWrapper : ServiceHandlerWrapper
		{
			public GetLeaderboardStatsSuccessHandler Success = null;
			public GetLeaderboardStatsErrorHandler Error = null;

			public GetLeaderboardStatsHandlerWrapper(GetLeaderboardStatsSuccessHandler success, GetLeaderboardStatsErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// Reached through services.Gamification, as in the user stats wrapper.
					IDictionary<string, object> stats = services.Gamification.ParseStats(response);

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, stats);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for GetDailyBonus service *

		private class GetDailyBonusHandlerWrapper : ServiceHandlerWrapper
		{
			public GetDailyBonusSuccessHandler Success = null;
			public GetDailyBonusErrorHandler Error = null;

			public GetDailyBonusHandlerWrapper(GetDailyBonusSuccessHandler success, GetDailyBonusErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// A single bonus, parsed before queuing so a bad reply goes to Error.
					CobraDailyBonus bonus = CobraDailyBonus.ParseFromXML(byteArrayToXml(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, bonus);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for GetAchievementGroups service *

		private class GetAchievementGroupsHandlerWrapper : ServiceHandlerWrapper
		{
			public GetAchievementGroupsSuccessHandler Success = null;
			public GetAchievementGroupsErrorHandler Error = null;

			public GetAchievementGroupsHandlerWrapper(GetAchievementGroupsSuccessHandler success, GetAchievementGroupsErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// The variable holds achievement groups despite its name; the whole list goes
					// to Success.
					List<CobraAchievementGroup> leaderboardList = CobraAchievementGroup.ParseListFromXML(byteArrayToXml(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, leaderboardList);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// * Wrapper and handler for GetTime service *

		private class GetTimeHandlerWrapper : ServiceHandlerWrapper
		{
			public GetTimeSuccessHandler Success = null;
			public GetTimeErrorHandler Error = null;

			public GetTimeHandlerWrapper(GetTimeSuccessHandler success, GetTimeErrorHandler error)
			{
				this.Success = success;
				this.Error = error;
			}

			public void Complete( object sender, UploadValuesCompletedEventArgs args )
			{
				try
				{
					byte[] response = invoker.ProcessResponse( (WebClient)sender, args.Result );
					// Decoded and parsed with DateTime.Parse exactly as in the blocking path; a
					// FormatException lands in the outer catch and reaches Error.
					DateTime date = DateTime.Parse(Encoding.UTF8.GetString(response));

					Loom.QueueOnMainThread(() =>
					{
						try
						{
							Success(services, date);
						}
						catch ( Exception e )
						{
							Error(services, invoker.WrapServiceException(e));
						}
					});
				}
				catch (Exception e)
				{
					Loom.QueueOnMainThread(() =>
					{
						Error(services, invoker.WrapServiceException(e));
					});
				}
			}
		}

		// ################################################################
		// Delegates
		// ################################################################

		public delegate void UpdateGameEntrySuccessHandler(Services services, string updateGameEntryUUID);

		/// <summary>
		/// Each error delegate in this list receives the Services instance and the exception
		/// already passed through WrapServiceException; in async mode they are the only route for
		/// failures reported after the request starts.
		/// </summary>
		public delegate void UpdateGameEntryErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void GetUserStatsSuccessHandler(Services services, IDictionary<string, object> stats);

		public delegate void GetUserStatsErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void GetBadgesSuccessHandler(Services services, List<CobraBadge> badgeList);

		public delegate void GetBadgesErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void SetCurrentBadgeSuccessHandler(Services services);

		/// <summary>
		/// The matching success delegate takes no result, since the setbadge reply is discarded.
		/// </summary>
		public delegate void SetCurrentBadgeErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void GetCompetitionsSuccessHandler(Services services, List<CobraCompetition> competitionList);

		public delegate void GetCompetitionsErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void GetCompetitionSuccessHandler(Services services, CobraCompetition competition);

		/// <summary>
		/// Also invoked for an empty reply, through the inner catch of
		/// GetCompetitionHandlerWrapper.
		/// </summary>
		public delegate void GetCompetitionErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void JoinCompetitionSuccessHandler(Services services, CobraCompetition competition);

		/// <summary>
		/// May be called synchronously from the worker's catch as well as queued from the wrapper.
		/// </summary>
		public delegate void JoinCompetitionErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void UpdateUserCompetitionStatusSuccessHandler(Services services, CobraCompetition competition);

		/// <summary>
		/// The matching success delegate receives the competition object the caller passed in.
		/// </summary>
		public delegate void UpdateUserCompetitionStatusErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void GetLeaderboardsSuccessHandler(Services services, List<CobraLeaderboard> leaderboardList);

		public delegate void GetLeaderboardsErrorHandler(Services services, ServiceException e);
		
		// ----------------------------------------------------------------
		
		public delegate void GetLeaderboardSuccessHandler(Services services, CobraLeaderboard leaderboard);

		/// <summary>
		/// Also invoked for an empty reply, through the inner catch of
		/// GetLeaderboardHandlerWrapper.
		/// </summary>
		public delegate void GetLeaderboardErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------
		
		public delegate void GetLeaderboardStatsSuccessHandler(Services services, IDictionary<string, object> stats);

		public delegate void GetLeaderboardStatsErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void GetDailyBonusSuccessHandler(Services services, CobraDailyBonus bonus);

		public delegate void GetDailyBonusErrorHandler(Services services, ServiceException e);

		// ----------------------------------------------------------------

		public delegate void GetAchievementGroupsSuccessHandler(Services services, List<CobraAchievementGroup> achievementGroupList);

		public delegate void GetAchievementGroupsErrorHandler(Services services, ServiceException e);
		
		// ----------------------------------------------------------------
		
		public delegate void GetTimeSuccessHandler(Services services, DateTime time);

		/// <summary>
		/// The matching success delegate receives the value DateTime.Parse read from the plain-text
		/// reply.
		/// </summary>
		public delegate void GetTimeErrorHandler(Services services, ServiceException e);
	}
}
