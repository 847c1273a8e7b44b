/*
 * Wraps a Services instance for connection setup, login, connect and disconnect, leaving quickplay
 * rooms, and room-wide team and active-player messages. Init is the setup step that fills in the
 * services' configuration. It tries an online setup first and may repeat it against the host that
 * the returned ApplicationInfo reports. If there is no internet connection or any exception
 * occurs, it falls back to an offline ApplicationInfo built locally. Room messages are
 * CobraObjects tagged with "internal_cobra_command" and sent through services.Multiplayer.
 * Subclasses reach the same instance through the protected field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;

namespace JalvaNor.Cobra.Game.Service
{
	public class GameService
	{
		/// <summary>
		/// Created once in the constructor and shared with subclasses; the Services property
		/// returns this same instance.
		/// </summary>
		protected Services services;

		public GameService()
		{
			services = new Services(true);
		}

		public void Init(string hostname, string hostservices, string hostprotocol, string applicationKey, string applicationVersion, string installationKey, string userKey, string locale, string language, string extra)
		{
			try
			{
				if (Jalvanor.Thylacine.Commons.Util.MonoSingleton<Jalvanor.Thylacine.Commons.Managers.ConnectivityManager>.Instance.HasInternetConnection)
				{
					// The first online setup combines hostname and hostservices into one address
					// string.
					services.Init(hostname + hostservices, hostprotocol, applicationKey, applicationVersion, installationKey, userKey, locale, language, extra);
					ApplicationInfo applicationInfo = services.ApplicationInfo;
					// If the server-reported CobraHost differs from the hostname passed in, setup
					// runs a second time with the reported host, services path and protocol. Only
					// the host part is compared, not the services path.
					if (!applicationInfo.CobraHost.Equals(hostname))
					{
						services.Init(applicationInfo.CobraHost + applicationInfo.CobraServices, applicationInfo.CobraProtocol, applicationKey, applicationVersion, installationKey, userKey, locale, language, extra);
					}
				}
				else
				{
					Debug.LogWarning("No active internet connection: subservices of Services are not instantiated");
					// With no connection, setup goes offline straight away and skips every network
					// call.
					FakeInit(hostname, hostservices, hostprotocol, applicationKey, applicationVersion, installationKey);
				}
			}
			catch (Exception exception)
			{
				// Any exception from either online setup is logged and then handled the same way
				// as having no connection.
				Debug.LogException(exception);
				FakeInit(hostname, hostservices, hostprotocol, applicationKey, applicationVersion, installationKey);
			}
		}

		/// <summary>
		/// Builds ApplicationInfo from a local dictionary instead of the server. Status is set to
		/// "offline" and the policy and EULA versions are filled with fixed values.
		/// </summary>
		private void FakeInit(string hostname, string hostservices, string hostprotocol, string applicationKey, string applicationVersion, string installationKey)
		{
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"cobra_host",
					hostname
				},
				{
					"cobra_services",
					hostservices
				},
				{
					"cobra_protocol",
					hostprotocol
				},
				{
					"cobra_status",
					"offline"
				},
				{
					"privacypolicy_version",
					"0.0.0.0"
				},
				{
					"eula_version",
					"0.0.0.0"
				}
			};
			ApplicationInfo applicationInfo = new ApplicationInfo(data);
			services.Init(applicationInfo, applicationKey, applicationVersion, installationKey);
		}

		public void Login(string username, string password, UserService.LoginUserSuccessHandler success, UserService.LoginUserErrorHandler error)
		{
			if (error == null)
			{
				// A missing error callback is replaced by DefaultErrorHandler, so login failures
				// are at least logged.
				error = DefaultErrorHandler;
			}
			services.User.LoginUserWithCredentialsAsync(username, password, success, error);
		}

		public void ConnectAsGuest(string username, MultiplayerService.ConnectSuccessHandler success, MultiplayerService.ConnectErrorHandler error)
		{
			// When already connected, success is invoked at once with the current services and no
			// new connection is attempted. Connect behaves the same way.
			if (services.Multiplayer.IsConnected)
			{
				success(services);
			}
			else
			{
				services.Multiplayer.ConnectOnlineAsGuest(username, success, error);
			}
		}

		public void Connect(CobraUser user, MultiplayerService.ConnectSuccessHandler success, MultiplayerService.ConnectErrorHandler error)
		{
			if (services.Multiplayer.IsConnected)
			{
				success(services);
			}
			else
			{
				services.Multiplayer.ConnectOnline(user, success, error);
			}
		}

		public void Disconnect()
		{
			// Calling Disconnect while not connected does nothing.
			if (services.Multiplayer.IsConnected)
			{
				services.Multiplayer.Disconnect();
			}
		}

		public void Quickplay(string roomName, int numPlayers, MultiplayerService.UserEnterQuickplayRoomHandler joined, MultiplayerService.UserExitQuickplayRoomHandler quit, MultiplayerService.QuickplayRoomCompleteHandler complete, MultiplayerService.JoinQuickplayRoomErrorHandler error)
		{
		}

		public void UnregisterQuickplay(MultiplayerService.UserEnterQuickplayRoomHandler joined, MultiplayerService.UserExitQuickplayRoomHandler quit, MultiplayerService.QuickplayRoomCompleteHandler complete, MultiplayerService.JoinQuickplayRoomErrorHandler error)
		{
		}

		public void LeaveQuickplay(CobraRoom room)
		{
			// Null or offline rooms skip leaving, since there is no server room to leave.
			if (room == null || room.IsOffline)
			{
				return;
			}
			services.Multiplayer.LeaveQuickplayRoom(room);
		}

		public void UpdateQuickplay(CobraRoom room, string roomName, int numPlayers)
		{
			services.Multiplayer.UpdateQuickplayRoom(room, roomName, numPlayers);
		}

		public void RegisterTeams(CobraRoom room, List<Team> teamList, bool updateRegions)
		{
			if (room == null)
			{
				return;
			}
			services.Multiplayer.SendMessageToRoom(room, ParseRegisterTeamData(teamList, updateRegions), true);
		}

		/// <summary>
		/// Serializes teams in list order into an array, together with the updateRegions flag. It
		/// sends nothing itself.
		/// </summary>
		public CobraObject ParseRegisterTeamData(List<Team> teamList, bool updateRegions)
		{
			CobraObject cobraObject = new CobraObject();
			CobraObject[] array = new CobraObject[teamList.Count];
			for (int i = 0; i < teamList.Count; i++)
			{
				array[i] = teamList[i].ToCobraObject();
			}
			cobraObject.Put("internal_cobra_command", "RegisterTeams");
			cobraObject.Put("teamList", array);
			cobraObject.Put("updateRegions", updateRegions);
			return cobraObject;
		}

		/// <summary>
		/// A null player is allowed: the "player" key is then left out while action and time are
		/// still sent. The float time is widened to double.
		/// </summary>
		public void ActivatePlayer(CobraRoom room, CobraPlayer player, string action, float time)
		{
			if (room == null)
			{
				return;
			}
			CobraObject cobraObject = new CobraObject();
			cobraObject.Put("internal_cobra_command", "ActivatePlayer");
			if (player != null)
			{
				cobraObject.Put("player", player.ToCobraObject());
			}
			cobraObject.Put("action", action);
			cobraObject.Put("time", (double)time);
			services.Multiplayer.SendMessageToRoom(room, cobraObject, true);
		}

		/// <summary>
		/// As in ActivatePlayer, a null player leaves out the "player" key and still sends the
		/// command.
		/// </summary>
		public void DeactivatePlayer(CobraRoom room, CobraPlayer player)
		{
			if (room == null)
			{
				return;
			}
			CobraObject cobraObject = new CobraObject();
			cobraObject.Put("internal_cobra_command", "DeactivatePlayer");
			if (player != null)
			{
				cobraObject.Put("player", player.ToCobraObject());
			}
			services.Multiplayer.SendMessageToRoom(room, cobraObject, true);
		}

		/// <summary>
		/// Both players are serialized unconditionally, so neither may be null. The message is
		/// skipped for null or offline rooms.
		/// </summary>
		public void ReplaceActivePlayer(CobraRoom room, CobraPlayer oldActivePlayer, CobraPlayer newActivePlayer)
		{
			if (room == null || room.IsOffline)
			{
				return;
			}
			CobraObject cobraObject = new CobraObject();
			cobraObject.Put("internal_cobra_command", "ReplaceActivePlayer");
			cobraObject.Put("oldActivePlayer", oldActivePlayer.ToCobraObject());
			cobraObject.Put("newActivePlayer", newActivePlayer.ToCobraObject());
			services.Multiplayer.SendMessageToRoom(room, cobraObject);
		}

		/// <summary>
		/// Pause state goes through a dedicated Multiplayer call rather than a CobraObject command.
		/// </summary>
		public void PausePlayer(CobraRoom room, CobraPlayer player, bool pauseStatus)
		{
			if (room == null || room.IsOffline)
			{
				return;
			}
			services.Multiplayer.UpdatePlayerPauseStatus(room, player, pauseStatus);
		}

		public Services Services => services;

		/// <summary>
		/// Writes the error message, exception message and stack trace to the Unity log as separate
		/// entries.
		/// </summary>
		protected void DefaultErrorHandler(Services sender, ServiceException e)
		{
			Debug.Log("ServiceException:");
			Debug.Log(e.Error.Message);
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
		}
	}
}
