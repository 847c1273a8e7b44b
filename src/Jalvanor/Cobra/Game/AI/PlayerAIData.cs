/*
 * Stores an id and two region-object lists for one player, created empty in the constructor and
 * filled by callers.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model.RegionObject;

namespace JalvaNor.Cobra.Game.AI{
	public class PlayerAIData {
		private int id;
		private List<RegionObjectBase> certainCards = new List<RegionObjectBase>();
		private List<RegionObjectBase> certainNotCards = new List<RegionObjectBase>();
		
		public PlayerAIData(int pID){
			id = pID;
			certainCards = new List<RegionObjectBase>();
			certainNotCards = new List<RegionObjectBase>();
		}
		
		/// <summary>
		/// Returns the live list rather than a copy, so changes callers make are kept here.
		/// </summary>
		public List<RegionObjectBase> CertainCards{
			get{return certainCards;}
		}
		
		public List<RegionObjectBase> CertainNotCards{
			get{return certainNotCards;}
		}
		
		public int ID{
			get{return this.id;}
		}
		
	}
}
