/*
 * Records Big Two game events as JSON nodes using the base class helpers: each Add method builds a
 * node with CreateNode, optionally appends card children, then passes it to AddNode.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.Game.BigTwo
{
    public class BigTwoStateUtil : GameStateUtil
    {

        public BigTwoStateUtil(string version) : base("bigtwo", version) { }

        public void AddCardsNode(List<IRegionObject> cards, int trick, CobraPlayer player)
        {
            // Concatenating with the empty string turns the trick number into text, so trick 3
            // becomes "3".
            JSONObject eventNode = CreateNode("trick", trick + string.Empty, "throw-cards", player);

            foreach (IRegionObject card in cards)
            {
                eventNode.Add(CreateCardNode(card));
            }

            AddNode(eventNode);
        }
        public void AddRoundFinishedNode(CobraPlayer player, int trick)
        {
            JSONObject eventNode = CreateNode("endround", trick + string.Empty, "end-round", player);
            AddNode(eventNode);
        }

        public void AddPassOnTurnNode(CobraPlayer player)
        {
            // A pass carries no trick number, so null goes where the other nodes put the trick.
            JSONObject eventNode = CreateNode("passTurn", null, "pass-turn", player);
            AddNode(eventNode);
        }

    }
}
