/*
 * Runs the trumps variant of the card game and keeps two values in step across a multiplayer room:
 * the active property index and a game-done flag. Writing either property stores the value and,
 * when a Room is set, sends a room message tagged with internal_cobra_command.
 * OnInternalRoomMessage reads those messages and updates the same fields. The constructor sets up
 * a deck of TrumpsCard and a TrumpsCardGame, and LoadGameConfig then gives the game's cards the
 * faces of their matching deck cards.
 */
using UnityEngine;
using System;
using System.Xml;

using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Trumps;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Game.Manager.Trumps
{
    public class TrumpsCardGameManager : CardGameManager
    {
        #region Game Constants

        public const String GAME_TRUMPS = "trumps";
        public const String GAME_DATA_TRUMPS = "tuning_data";
        public const String DECK_LAYOUT_CARS = "tuning";

        #endregion

        #region Delegates

        /// <summary>
        /// Carries no value; handlers read ActiveProperty to get the new index.
        /// </summary>
        public delegate void ActivePropertyChanged();

        #endregion

        #region Event Handlers

        /// <summary>
        /// Event Handler fired if the active property of the game changed
        /// </summary>
        public event ActivePropertyChanged OnActivePropertyChanged;

        #endregion

        #region Attributes

        // Private Fields
        private int _activeUnit = -1;
        /// <summary>
        /// Starts true and is changed only by the GameIsDone setter or a GameIsDoneChanged message.
        /// </summary>
        private bool _gameIsDone = true;

        #endregion

        #region Constructor

        public TrumpsCardGameManager()
        {
            // Init Deck
            deck = new DeckBase();
            deck.CardType = typeof(TrumpsCard);

            // Init Game
            game = new TrumpsCardGame();
        }

        #endregion

        #region Static Methods

        public static TrumpsCardGameManager Init()
        {
            GameObject go = new GameObject("TrumpsCardGameManager");
            return go.AddComponent<TrumpsCardGameManager>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// None of the five parameters is read here. Each card in game.CardList takes Front and
        /// Back from the deck's equal card, and cards without one keep their own faces.
        /// </summary>
        public override void LoadGameConfig(XmlDocument gameData, XmlDocument deckData, XmlDocument deckLayout, String regionPrefabLocation, String cardPrefabLocation)
        {
            foreach (JalvaNor.Cobra.Game.Model.RegionObject.RegionObjectBase data in game.CardList)
            {
                var equalCard = deck.GetEqualCard(data);

                if (equalCard != null)
                {
                    data.Front = equalCard.Front;
                    data.Back = equalCard.Back;
                }
            }
        }

        #endregion

        override protected void OnInternalRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {

            // The base handling runs first for every message; the trumps commands below are
            // applied after it.
            base.OnInternalRoomMessage(services, room, player, data);

            if (data.ContainsKey("internal_cobra_command"))
            {
                string command = data.GetString("internal_cobra_command");

                if (command.Equals("ActivePropertyChanged"))
                {
                    try
                    {
                        // The received value is stored as is, without the toggle the setter
                        // applies, and the event fires only when it differs, so a repeated message
                        // does not notify listeners again.
                        if (_activeUnit != data.GetInt("ActiveProperty"))
                        {
                            _activeUnit = data.GetInt("ActiveProperty");

                            if (OnActivePropertyChanged != null)
                            {
                                OnActivePropertyChanged();
                            }
                        }
                    }

                    catch (Exception ex)
                    {
                        // Exceptions here, including ones thrown by event handlers, are logged and
                        // not passed on to the caller.
                        Debug.LogException(ex);
                    }
                }
                else if (command.Equals("GameIsDoneChanged"))
                {
                    try
                    {
                        // No event is raised for this flag, so listeners have to read GameIsDone
                        // themselves.
                        _gameIsDone = data.GetBool("GameIsDone");
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        public int ActiveProperty
        {
            get
            {
                return _activeUnit;
            }

            set
            {
                // Setting the current value again toggles it off to -1: with 3 active, setting 3
                // gives -1 and setting 5 gives 5.
                if (_activeUnit == value)
                {
                    _activeUnit = -1;
                }
                else
                {
                    _activeUnit = value;
                }

                // Local listeners are notified on every set, including setting -1 while -1 is
                // stored, which leaves the value at -1.
                if (OnActivePropertyChanged != null)
                {
                    OnActivePropertyChanged();
                }

                if (this.Room != null)
                {
                    CobraObject messageData = new CobraObject();
                    messageData.Put("internal_cobra_command", "ActivePropertyChanged");
                    // The stored result is sent rather than the requested value, so other players
                    // receive -1 after a toggle-off and apply it directly.
                    messageData.Put("ActiveProperty", this._activeUnit);
                    this.Service.Services.Multiplayer.SendMessageToRoom(this.Room, messageData);
                }
            }
        }

        public bool GameIsDone
        {
            get
            {
                return _gameIsDone;
            }

            set
            {
                // The flag is sent on every set even when it is unchanged, and no local event is
                // raised.
                _gameIsDone = value;

                if (this.Room != null)
                {
                    CobraObject messageData = new CobraObject();
                    messageData.Put("internal_cobra_command", "GameIsDoneChanged");
                    messageData.Put("GameIsDone", value);
                    this.Service.Services.Multiplayer.SendMessageToRoom(this.Room, messageData);
                }
            }
        }
    }
}
