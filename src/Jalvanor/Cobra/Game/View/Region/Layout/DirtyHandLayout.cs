/*
 * Adds random per-card jitter to the offsets and rotations HandLayout produces, so the hand looks
 * loosely held. Each object keeps its own x, y and angle values across layouts in three
 * dictionaries. The dictionaries are reconciled with the current list whenever an offset or
 * rotation is requested, and cleared when the hand is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Layout
{
	public class DirtyHandLayout : HandLayout
	{
		private Dictionary<IRegionObject,int> rotationValuesPerCard = new Dictionary<IRegionObject, int>();
		private Dictionary<IRegionObject,int> xVariationsPerCard = new Dictionary<IRegionObject, int>();
		private Dictionary<IRegionObject,int> yVariationsPerCard = new Dictionary<IRegionObject, int>();
		
		public DirtyHandLayout()
		{
		}
		
		public override void Layout (CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties)
		{
			// Clearing on an empty hand lets later cards draw new jitter; the base layout still
			// runs afterward.
			if(objList.Count == 0)
			{
				rotationValuesPerCard = new Dictionary<IRegionObject, int>();
				xVariationsPerCard = new Dictionary<IRegionObject, int>();
				yVariationsPerCard = new Dictionary<IRegionObject, int>();
			}
			base.Layout (cgManager, objList, region, properties);
		}
		
		
		/// <summary>
		/// The x and y variations are whole numbers passed through TransformCenterPosition, the
		/// same conversion used for configured offsets, and then added to the base offset.
		/// </summary>
		protected override Vector3 GetOffset(PropertyBasedData properties, CardGameManager cgManager, List<IRegionObject> objList, int index)
		{			
			Vector3 offset = base.GetOffset (properties, cgManager, objList, index);
			
			int xVariation = properties.GetInt("xVariation", 0);
			int yVariation = properties.GetInt("yVariation", 0);			
			AddOrRemoveVariations(xVariationsPerCard, objList, xVariation);
			AddOrRemoveVariations(yVariationsPerCard, objList, yVariation);
			
			Vector3 variationOffset = cgManager.TransformCenterPosition(xVariationsPerCard[objList[index]], yVariationsPerCard[objList[index]]);
			
			return variationOffset + offset;				
		}
		
		/// <summary>
		/// The base angle for the index is combined with this object's stored rotation variation on
		/// Z.
		/// </summary>
		protected override Vector3 GetRotation(PropertyBasedData properties, List<IRegionObject> objList, int index)
		{
			Vector3 rotation = base.GetRotation(properties, index);
			
			int rotationVariation = properties.GetInt("rotationVariation", 0);
			AddOrRemoveVariations(rotationValuesPerCard, objList, rotationVariation);
			
			Vector3 variation = Vector3.zero;
			variation.z = rotationValuesPerCard[objList[index]];
			return variation + rotation;
		}
		
		/// <summary>
		/// Stale keys are removed and new objects draw Random.Range(-variation, variation), while
		/// existing values stay. objList must hold distinct objects for the fill walk to stop
		/// inside the list.
		/// </summary>
		private void AddOrRemoveVariations(Dictionary<IRegionObject,int>  variationsPerCard, List<IRegionObject> objList, int variation)
		{
			List<IRegionObject> staleKeys = new List<IRegionObject>(variationsPerCard.Keys);
			foreach(IRegionObject key in staleKeys)
			{
				if(!objList.Contains(key))
				{
					variationsPerCard.Remove(key);
				}
			}
			
			if(variationsPerCard.Count < objList.Count)
			{
				int i = 0;
				while(variationsPerCard.Count < objList.Count)
				{
					if(!variationsPerCard.ContainsKey(objList[i]))
					{
						variationsPerCard.Add(objList[i],UnityEngine.Random.Range(-variation,variation));
					}
					
					i++;
				}
			}
			else if (variationsPerCard.Count > objList.Count)
			{
				int i = 0;
				List<IRegionObject> keys = new List<IRegionObject>(variationsPerCard.Keys);
				while(variationsPerCard.Count > objList.Count)
				{
					
					if(!objList.Contains(keys[i]))
					{						
						variationsPerCard.Remove(keys[i]);
					}
					
					i++;
				}
			}
		}
	}
}
