/*
 * A pass bid that holds its label text and the passing player. It writes them to a CobraObject and
 * reads them back under the keys text and player.
 */
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Bridge.View
{
    using JalvaNor.Cobra.Core.Model;
    using JalvaNor.Cobra.Core.Service;

    public class BridgePass : IBridgeBid
    {
        public string ButtonText;
        CobraPlayer player;

        public BridgePass()
        {
        }

        /// <summary>
        /// Logs after FromCobraObject, so the text and player id in the log come from the loaded
        /// data.
        /// </summary>
        public BridgePass(CobraObject ob, Services services) : this()
        {
            FromCobraObject(ob, services);
            DebugConsole.Log("BridgePass :: Constructor : "+ButtonText+" "+player.Id());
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
            CobraObject cObj = new CobraObject();
            cObj.Put("text", ButtonText);
            cObj.Put("player", player.ToCobraObject());
            
            DebugConsole.Log("BridgePass :: ToCobraObject "+cObj.GetString("text")+" should be pass ");
            return cObj;
        }
        
        public override void FromCobraObject(CobraObject o, Services services)
        {
            ButtonText = o.GetString("text");
            // A new CobraPlayer is constructed from the nested player object.
            Player = new CobraPlayer(o.GetObject("player"), services);
        }
    }
}
