/*
 * Creates and holds one `WizardAI` per player id and sends bidding, trump choice and trump updates
 * to them. All AIs receive the same `game.playerBids` dictionary reference, so bids the game
 * records later are seen by every AI. A player with no AI gets bid 0 or `SUIT.NONE`.
 */
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Bulldog.Game.Rummy;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.Game.Wizard
{
    public class WizardAIContainer : BaseAIContainer<WizardAI>
    {
        WizardGame game;

        public WizardAIContainer(WizardGame game)
        {
            this.game = game;
        }

        public override BaseGame Game
        {
            get
            {
                return game;
            }
        }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (CobraPlayer player in players)
            {
                // Replaces any AI already stored for the same player id.
                aiBehaviours[player.Id()] = new WizardAI(game, game.playerBids);
            }
        }

        public void SetTrump(SUIT s)
        {
            foreach (var ai in aiBehaviours.Values)
            {
                // Pushes the trump to every AI; each one needs it before it bids or plays.
                ai.SetTrump(s);
            }
        }

        public int GetBid(CobraPlayer player)
        {
            WizardAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.GetBid(player);
            }
            return 0;
        }

        public SUIT ChooseTrumps(CobraPlayer player, List<IRegionObject> pCards)
        {
            WizardAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.ChooseTrumps(pCards);
            }
            return SUIT.NONE;
        }
    }
}
