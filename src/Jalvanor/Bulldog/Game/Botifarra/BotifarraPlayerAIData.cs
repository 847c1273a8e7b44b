/*
 * Stores what is known about one player's hand, keyed by an id: cards the player surely holds and
 * cards they surely lack. Both lists start empty, and the getters return the lists themselves, so
 * callers fill and read them directly.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Botifarra
{
	public class BotifarraPlayerAIData
	{
		private int id;
		
		private List<IRegionObject> certainCards;
		private List<IRegionObject> certainNotCards;

		/// <summary>
		/// Initializes a new instance of the <see cref="JalvaNor.Bulldog.Game.Botifarra.BotifarraPlayerAIData"/> class.
		/// </summary>
		public BotifarraPlayerAIData (int pID)
		{
			id = pID;	
			certainCards = new List<IRegionObject>();
			certainNotCards = new List<IRegionObject>();
		}

		public List<IRegionObject> CertainCards {
			get {
				return certainCards;
			}
		}

		public List<IRegionObject> CertainNotCards {
			get {
				return certainNotCards;
			}
		}

		public int ID {
			get {
				return id;
			}
		}
	}
}
