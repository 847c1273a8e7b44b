/*
 * Turns game events into room messages tagged with an internal_cobra_command key, and turns
 * incoming room messages back into C# events. Each send method builds a CobraObject and passes it
 * to SendMessageToRoom. That method hands it to the multiplayer service with receiveOnThisClient
 * set to true. When no service was given, it feeds the message straight into HandleRoomMessage as
 * if room.Me had sent it, so listeners run the same decoding path offline. The constructor
 * subscribes to three service events, and Destroy must be called to remove them.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.Service
{
	public class StateGameService
	{

		public delegate void SetInitialStateHandler(GameState initialState);
		public event SetInitialStateHandler OnSetInitialState;

		public delegate void SetDealerHandler(GamePlayer dealer);
		public event SetDealerHandler OnSetDealer;

		public delegate void PlayerReadyHandler(GamePlayer player, string competition);
		public event PlayerReadyHandler OnPlayerReady;


		public delegate void CardsShuffledHandler(CardRegion region, List<Card> cardList);
		public event CardsShuffledHandler OnCardsShuffled;

		public delegate void RequestActionHandler(GamePlayer player, GameAction action);
		public event RequestActionHandler OnRequestAction;

		public delegate void ActionHandler(GamePlayer player, GameAction action);
		public event ActionHandler OnAction;

		public delegate void PlayerReplacedHandler(GamePlayer updatedPlayer);
		public event PlayerReplacedHandler OnPlayerReplaced;

		public delegate void DefaultRoomMessageHandler(GamePlayer player, string command, CobraObject data);
		public event DefaultRoomMessageHandler OnDefaultRoomMessage;



		/// <summary>
		/// Null when playing without a multiplayer service; messages then loop back locally and no
		/// service events are subscribed.
		/// </summary>
		private MultiplayerService service;
		private CobraRoom room;
		private CardGame game;

		public StateGameService (MultiplayerService service, CobraRoom room, CardGame game)
		{
			this.service = service;
			this.room = room;
			this.game = game;

			if (service != null) {
				service.RoomMessage += HandleRoomMessage;
				service.UserExitQuickplayRoom += HandleUserExitQuickplayRoom;
				service.PlayerReplaced += HandlePlayerReplaced;
			}
		}

		/// <summary>
		/// Removes the three handlers added by the constructor; until it is called, the service
		/// still holds this instance and keeps invoking its handlers.
		/// </summary>
		public void Destroy ()
		{
			if (service != null) {
				service.RoomMessage -= HandleRoomMessage;
				service.UserExitQuickplayRoom -= HandleUserExitQuickplayRoom;
				service.PlayerReplaced -= HandlePlayerReplaced;
			}
		}


		/// <summary>
		/// Every listener, on this client too, receives the state as rebuilt by
		/// GameState.CreateFromCobraObject from its serialized form.
		/// </summary>
		public void SetInitialState (GameState state)
		{
			CobraObject data = new CobraObject ();
			data.Put ("internal_cobra_command", "set_initial_state");
			data.Put ("state", state.ToCobraObject ());
            SendMessageToRoom(room, data, true);
		}

		public void SetDealer (GamePlayer dealer)
		{
			CobraObject data = new CobraObject ();
			data.Put ("internal_cobra_command", "set_dealer");
			// The receiver resolves this id against game.Players; an id with no matching player
			// yields a null dealer.
			data.Put ("player-id", dealer.Data.Id ());
            SendMessageToRoom(room, data, true);
        }

		/// <summary>
		/// No player id is sent; receivers take the ready player from the message sender instead.
		/// Without a competition the key is left out and listeners get null.
		/// </summary>
		public void SetPlayerReady (CobraCompetition competition)
		{
            CobraObject data = new CobraObject();
            data.Put("internal_cobra_command", "set_player_ready");
			if (competition != null) {
				data.Put ("competition_key", competition.Key);
			}
            SendMessageToRoom(room, data, true);
        }

		public void CardsShuffled (CardRegion region)
		{

			// Ids are copied in the region's current order, which is the shuffled order receivers
			// rebuild; three cards give a three-element id array.
			string[] cardIdList = new string[region.Cards.Count];
			int i = 0;
			foreach (Card c in region.Cards) {
				cardIdList [i] = c.Data.Id;
				i++;
			}

			CobraObject data = new CobraObject ();
			data.Put ("internal_cobra_command", "cards_shuffled");
			data.Put ("region", region.ToCobraObject ());
			data.Put ("card-list", cardIdList);
            SendMessageToRoom(room, data, true);
		}

		/// <summary>
		/// Only the room master raises OnRequestAction for this message, so other clients ignore
		/// it. A null player sends no id and arrives as null.
		/// </summary>
		public void RequestAction (GamePlayer player, GameAction action)
		{
			CobraObject data = new CobraObject ();
			data.Put ("internal_cobra_command", "request_action");
			data.Put ("action", action.ToCobraObject ());
			if (player != null) {
				data.Put ("player-id", player.Data.Id ());
			}
            SendMessageToRoom(room, data, true);
        }

		public void Action (GamePlayer player, GameAction action)
		{
			CobraObject data = new CobraObject ();
			data.Put ("internal_cobra_command", "action");
			data.Put ("action", action.ToCobraObject ());
			if (player != null) {
				data.Put ("player-id", player.Data.Id ());
			}
            SendMessageToRoom(room, data, true);
        }

		/// <summary>
		/// The command shares its key with the built-in commands: a name such as set_dealer is
		/// handled as that command, and any other name reaches OnDefaultRoomMessage with the sender
		/// as player.
		/// </summary>
		public void SendCustomMessage (GamePlayer player, string command)
		{
			CobraObject data = new CobraObject ();
			data.Put ("internal_cobra_command", command);
			if (player != null) {
				data.Put ("player-id", player.Data.Id ());
			}
            SendMessageToRoom(room, data, true);
        }


		private void SendMessageToRoom (CobraRoom room, CobraObject data, bool receiveOnThisClient)
		{
            if (service != null)
                service.SendMessageToRoom(room, data, receiveOnThisClient);
            else if (receiveOnThisClient)
                HandleRoomMessage(null, room, room.Me, data);
        }
        

		/// <summary>
		/// Messages without the internal_cobra_command key are ignored. Any exception while
		/// decoding or inside a listener is caught here and logged, through services when present
		/// or DebugConsole on the local path where services is null.
		/// </summary>
		private void HandleRoomMessage (Services services, CobraRoom room, CobraPlayer cobraPlayer, CobraObject data)
		{
			try {
				if (data.ContainsKey ("internal_cobra_command")) {
					string command = data.GetString ("internal_cobra_command");
					// The sender's player, used only by set_player_ready and unknown commands; the
					// other commands read player-id from the payload.
					GamePlayer player = GetPlayerById (cobraPlayer.Id ());

					if (command != null) {
						switch (command) {
						case "set_initial_state":
							{
								CobraObject stateData = data.GetObject ("state");
								GameState state = GameState.CreateFromCobraObject (stateData, game);
								if (OnSetInitialState != null)
									OnSetInitialState (state);
							}
							break;

						case "set_dealer":
							{
								GamePlayer dealer = GetPlayerById (data);
								if (OnSetDealer != null)
									OnSetDealer (dealer);
							}
							break;

						case "set_player_ready":
							if (OnPlayerReady != null) {
								string competition = null;
								if (data.ContainsKey ("competition_key")) {
									competition = data.GetString ("competition_key");
								}
								OnPlayerReady (player, competition);
							}
							break;

						case "cards_shuffled":
							{

								CardRegion region = CardRegion.FromCobraObject (data.GetObject ("region"), game);
								string[] cardIdList = data.GetStringArray ("card-list");

								List<Card> cardList = new List<Card> ();
								foreach (string cardId in cardIdList) {
									cardList.Add (region.GetCard (cardId));
								}


								if (OnCardsShuffled != null) {
									OnCardsShuffled (region, cardList);
								}
							}
							break;

						case "request_action":
							if (room.Master.IsMe ()) {
								GamePlayer p = GetPlayerById (data);
								CobraObject actionData = data.GetObject ("action");
								GameAction action = GameAction.CreateFromCobraObject (actionData, game);

								if (OnRequestAction != null) {
									OnRequestAction (p, action);
								}
							}
							break;

						case "action":
							{
								GamePlayer p = GetPlayerById (data);
								CobraObject actionData = data.GetObject ("action");
								GameAction action = GameAction.CreateFromCobraObject (actionData, game);
								if (OnAction != null) {
									OnAction (p, action);
								}
							}
							break;

						default:
							if (OnDefaultRoomMessage != null) {
								OnDefaultRoomMessage (player, command, data);
							}
							break;
						}
					}

				}
			} catch (Exception e) {
				if (services != null) {
					services.LogException (e);
				} else {
					DebugConsole.LogError (e.Message + "\n" + e.StackTrace);
				}
			}
		}
			
		private void HandleUserExitQuickplayRoom (Services services, CobraRoom room, CobraPlayer player)
		{
			// Only the master replaces a leaving player, using an AI player with the same name and
			// profile picture; other clients do nothing here.
			if (room.Master.IsMe ()) {
				CobraPlayer newPlayer = CobraPlayer.CreateAIPlayer (player.Name());
				newPlayer.SetStringVariable("picture", player.User.ProfileData.GetString("picture"));
				room.ReplacePlayer (player, newPlayer);
			}
		}

		private void HandlePlayerReplaced (Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
		{
			// The existing GamePlayer object is kept and only its data is swapped, so references
			// held by the game stay valid; later lookups match the new player's id.
			GamePlayer gamePlayer = GetPlayerById (oldPlayer.Id ());
			gamePlayer.ReplaceData (newPlayer);
		
			if (OnPlayerReplaced != null) {
				OnPlayerReplaced (gamePlayer);
			}
		}

		/// <summary>
		/// Linear search over game.Players that returns the first id match, or null.
		/// </summary>
		private GamePlayer GetPlayerById (int playerId)
		{
			foreach (GamePlayer p in game.Players) {
				if (p.Data.Id () == playerId)
					return p;
			}
			return null;
		}

		/// <summary>
		/// Returns null when the payload has no player-id, as when a null player was passed to a
		/// send method.
		/// </summary>
		private GamePlayer GetPlayerById (CobraObject data)
		{
			if (data.ContainsKey ("player-id")) {
				int playerId = data.GetInt ("player-id");
				return GetPlayerById (playerId);
			}
			return null;
		}
	}
}
