/*
 * An IAIBehaviour for Piekezot whose notification methods do nothing and whose GetCardToPlay
 * returns null for every player and region.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Core.Manager;

namespace JalvaNor.Bulldog.Game.Piekezot
{
	public class PiekezotAI : IAIBehaviour
	{
		public void ResetAI()
		{
		}

		public void SetDeck(List<IRegionObject> deck)
		{
		}

		public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
		{
		}

		
		/// <summary>
		/// Always returns null, whatever player and region are given.
		/// </summary>
		public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
		{
			return null;
		}
	}
	
}
