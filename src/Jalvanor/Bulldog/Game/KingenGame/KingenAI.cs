/*
 * Meets the AI behaviour interface without acting on anything. Reset, deck and thrown-card
 * notifications do nothing, and GetCardToPlay returns null for any player and region.
 */
using UnityEngine;
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.KingenGame
{
    public class KingenAI : IAIBehaviour
    {
        public void ResetAI ()
        {
        }

        public void SetDeck (List<IRegionObject> deck)
        {
        }

		public void CardThrownByPlayer (IRegionObject card, CobraPlayer player, IRegion region)
		{
		}

		public IRegionObject GetCardToPlay (CobraPlayer player, IRegion region)
        {
            return null;
        }
    }
}
