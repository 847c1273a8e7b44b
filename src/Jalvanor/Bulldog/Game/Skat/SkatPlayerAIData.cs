/*
 * Holds the per-player data for a computer skat opponent: an id set at construction, a random
 * pessimism value, and two card lists that start empty and are filled through their getters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Skat
{
	/// <summary>
	/// Holds properties for a skat artificial intelligence player
	/// </summary>
	public class SkatPlayerAIData
	{
		private int id;
		private int pessimismFactor;
		private List<IRegionObject> certainCards;
		private List<IRegionObject> certainNotCards;

		public SkatPlayerAIData (int pID)
		{
			this.id = pID;
			// UnityEngine.Random.Range excludes the upper bound for ints, so the value is 1 to 100
			// inclusive.
			this.pessimismFactor = UnityEngine.Random.Range(1, 101);
			this.certainCards = new List<IRegionObject>();
			this.certainNotCards = new List<IRegionObject>();
		}

		/// <summary>
		/// Returns the list itself, so callers add to it directly.
		/// </summary>
		public List<IRegionObject> CertainCards
		{
			get { return this.certainCards; }
		}

		public List<IRegionObject> CertainNotCards
		{
			get { return this.certainNotCards; }
		}

		public int ID
		{
			get { return this.id; }
		}

		public int PessimismFactor
		{
			get { return this.pessimismFactor; }
		}
	}
}
