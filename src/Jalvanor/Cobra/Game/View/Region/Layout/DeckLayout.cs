/*
 * Lays a deck out as a pile through PileLayout, then disables every object and re-enables only the
 * last one, so only the top card stays active.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View.Region.Layout
{
	public class DeckLayout : PileLayout
	{
		public DeckLayout()
		{
		}
		
		#region ILayoutBehaviour implementation
		
		public override void Layout (CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties)
		{	
			base.Layout (cgManager, objList, region, properties);
			
			int i = 0;
			
			foreach(IRegionObject o in objList)
			{
				o.Disable();
				++i;
			}
			
			// The count check keeps an empty deck from indexing position -1.
			if(objList.Count >= 1)
			{
				objList[objList.Count-1].Enable();
			}
		}
		
		#endregion
	}
}
