/*
 * A redouble button in the bid box that toggles between itself and a disabled counterpart. It
 * round-trips its label text and player through a CobraObject under the same text and player keys
 * as a pass.
 */
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Bridge.View
{
	using Jalvanor.Thylacine.Commons.View;
	using JalvaNor.Cobra.Core.Model;
    using JalvaNor.Cobra.Core.Service;

    public class BridgeRedoubled : IBridgeBid
    {
        private const string KEY = "game.bridge.bidbox.redouble";

        public string ButtonText;
        CobraPlayer player;
        public LocalizedTextMeshProButton LTMPButton;
        public GameObject redoubleDisabled;

        public BridgeRedoubled()
        {
        }

        /// <summary>
        /// Runs the parameterless constructor, then loads the text and the player from o.
        /// </summary>
        public BridgeRedoubled(CobraObject o,  Services services) : this()
        {
            FromCobraObject(o, services);
        }

        public override CobraPlayer Player
        {
            get
            {
                return player; 
            }
            set
            {
                player = value;
            }
        }

        /// <summary>
        /// Enabling sets the redouble label key, shows this object and hides redoubleDisabled;
        /// disabling does the reverse.
        /// </summary>
        public void MakeButtonActive(bool activate)
        {
            if (activate)
            {
                LTMPButton.Key = KEY;
                gameObject.SetActive(true);
                redoubleDisabled.SetActive(false);
            }
            else
            {
                gameObject.SetActive(false);
                redoubleDisabled.SetActive(true);
            }
        }

        public override void FromCobraObject(CobraObject o, Services services)
        {
            ButtonText = o.GetString("text");
            Player = new CobraPlayer(o.GetObject("player"), services);
        }

        public override CobraObject ToCobraObject()
        {
            CobraObject cObj = new CobraObject();

            cObj.Put("text", ButtonText);
            cObj.Put("player", player.ToCobraObject());

            return cObj;
        }
    }
}
