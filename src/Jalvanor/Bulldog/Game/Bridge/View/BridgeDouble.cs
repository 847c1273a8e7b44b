/*
 * A double button in the bid box that switches places with a disabled counterpart object. Both
 * CobraObject conversions throw NotSupportedException, so a double is never serialized this way.
 */
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Bridge.View
{
	using Jalvanor.Thylacine.Commons.View;
	using JalvaNor.Cobra.Core.Model;
    using JalvaNor.Cobra.Core.Service;

    public class BridgeDouble : IBridgeBid
    {
        private const string KEY = "game.bridge.bidbox.double";

        public string ButtonText;
        CobraPlayer player;
        public GameObject DisabledButton;
        public LocalizedTextMeshProButton LTMPButton;

        public BridgeDouble()
        {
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

        public override CobraObject ToCobraObject()
        {
            throw new System.NotSupportedException();
        }

        public override void FromCobraObject(CobraObject o, Services services)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Enabling resets the label to the double key, shows this button and hides DisabledButton.
        /// Disabling shows DisabledButton and hides this object.
        /// </summary>
        public void MakeButtonActive(bool activate)
        {
            if (activate == true)
            {
                LTMPButton.Key = KEY;
                gameObject.SetActive(true);
                DisabledButton.SetActive(false);
                
            }
            else
            {
                DisabledButton.SetActive(true);
                gameObject.SetActive(false);
            }
        }
    }
}
