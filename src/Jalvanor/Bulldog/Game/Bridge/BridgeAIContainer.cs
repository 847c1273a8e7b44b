/*
 * Keeps one BridgeAI per player, keyed by player id, and relays shared deal state (leader, current
 * bid, vulnerability) to every one of them. Bid requests go only to the asking player's own AI.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;

using JalvaNor.Bulldog.Game.Bridge.View;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Bridge
{
/// <summary>
/// Pairs a point total with a count of cards in one suit.
/// </summary>
internal class BidSelection {

    public int Points;
    public int CountSuitCards;

    public BidSelection(int point, int countSuit) {
        Points = point;
        CountSuitCards = countSuit;
    }
}

//This class is instanced once per game and has AI instances inside of it.
public class BridgeAIContainer : BaseAIContainer<BridgeAI> {

    BridgeGame game;
    public BridgeAIContainer(BridgeGame game) {
        this.game = game;
    }
    public override BaseGame Game {
        get {
            return game;
        }
    }

    public override void AssignPlayers(List<CobraPlayer> players)
    {
        foreach(CobraPlayer p in players) {

            // Indexer assignment means a repeated id replaces its earlier AI, while AIs for ids
            // not in this list stay.
            this.aiBehaviours[p.Id()] = new BridgeAI(this.game);
        }
    }

    //Update the AI for leader
    public void SetLeader(CobraPlayer p) {

        // Broadcast so every AI sees the same leader, not just the one about to act.
        foreach(BridgeAI ai in this.aiBehaviours.Values) {
            ai.SetLeader(p);
        }
    }

    public void SetBridgeBid(BridgeBid b) {

        foreach(BridgeAI ai in this.aiBehaviours.Values) {
            ai.SetBridgeBid(b);
        }
    }

    public void SetVulnerableStatus(int status) {

        foreach(BridgeAI ai in this.aiBehaviours.Values) {
            ai.SetVulnerableStatus(status);
        }
    }

    public IBridgeBid GetBidSelection(BridgeBid highestBid, CobraPlayer player, List<IRegionObject> pHand, List<IBridgeBid> availableBids, List<IBridgeBid> chosenBids)
    {
            
        BridgeAI pAI = null;

        if (aiBehaviours.TryGetValue(player.Id(), out pAI)) {

            return pAI.GetBidSelection(highestBid, player, pHand, availableBids, chosenBids);
        }

        // A player never given an AI through AssignPlayers simply passes instead of failing the
        // lookup.
        return new BridgePass();
    }
}
}
