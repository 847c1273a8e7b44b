/*
 * Fulfils the AI behaviour contract with no logic: resetting, receiving a deck and hearing about
 * thrown cards change no state. GetCardToPlay returns null for every player and region.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Sample
{
    public class SampleAI : IAIBehaviour
    {

        public SampleAI()
        {
        }

        public void ResetAI()
        {
        }

        public void SetDeck(List<IRegionObject> deck)
        {
        }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {
        }

        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            return null;
        }

    }
}
