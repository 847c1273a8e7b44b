/*
 * Stacks played cards into a crossed pile, each card turned 90 degrees from the one before it and
 * shifted toward a side chosen by the player id of the region it came from. A position is computed
 * once per object and kept in originalLocationPerCard, so later layouts only refresh depth or
 * apply a queued move. Random position and angle jitter is also kept per object, in dictionaries
 * that AddOrRemoveVariations keeps in step with the list. An empty list clears all four
 * dictionaries, and the CardRegionView overload is not supported.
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
	public class CrossLayout : ILayoutBehaviour
	{
		/// <summary>
		/// Per-object random values kept between layouts so a card's jitter does not change.
		/// Objects that leave the list are dropped and new objects draw fresh values.
		/// </summary>
		private Dictionary<IRegionObject,int> rotationValuesPerCard = new Dictionary<IRegionObject, int>();
		private Dictionary<IRegionObject,int> xVariationsPerCard = new Dictionary<IRegionObject, int>();
		private Dictionary<IRegionObject,int> yVariationsPerCard = new Dictionary<IRegionObject, int>();
		/// <summary>
		/// Holds the position computed the first time an object is laid out; the next object in the
		/// list builds on it.
		/// </summary>
		private Dictionary<IRegionObject , Vector3> originalLocationPerCard = new Dictionary<IRegionObject, Vector3>();
		/// <summary>
		/// Optional region whose position decides which way the first card's base is randomly
		/// nudged.
		/// </summary>
		private IRegion dummyRegion;
		/// <summary>
		/// Only read by GetRegionOffSets, which logs them.
		/// </summary>
		public List<IRegion> HandRegions;
		
		public CrossLayout()
		{
		}

		#region ILayoutBehaviour implementation
		
		public IRegion DummyRegion{
			get{return dummyRegion;}
			set{dummyRegion= value;}
		}
		public void Layout (CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties)
		{
			DebugConsole.Log("CrossLayout :: Layout : objList : "+objList.Count);
			if(objList.Count == 0)
			{
				// Clearing on empty means the next cards to arrive get fresh positions and jitter.
				rotationValuesPerCard = new Dictionary<IRegionObject, int>();
				xVariationsPerCard = new Dictionary<IRegionObject, int>();
				yVariationsPerCard = new Dictionary<IRegionObject, int>();
				originalLocationPerCard = new Dictionary<IRegionObject, Vector3>();
				return;
			}
			
			
			Vector3 regionCenter = region.Position;
			GetRegionOffSets();

			for(int i = 0;i < objList.Count; ++i)
			{
				float zPos = objList[i].GetCardZPosForIndex(i);

				
				// A queued move is applied with the current index depth and then cleared.
				// Otherwise only depth is refreshed and the position stays as it is.
				if (objList[i].HasQueuedLayout())
				{
					Vector3 targetPosition = objList[i].GetQueuedPosition();
					targetPosition.z = zPos;	

					objList[i].Place(targetPosition, objList[i].GetQueuedRotation());
					objList[i].ResetQueuedLayout();
				}
				else
				{
					objList[i].SetZpos(zPos);
				}

				// Objects that already have a stored position skip the rest of the loop, so only
				// new arrivals are positioned.
				if(originalLocationPerCard.ContainsKey(objList[i]))
				{
					continue;
				}

				if(i>0)
				{
					// Each new card builds on the stored position of the card before it. The loop
					// has already recorded or found that position, so the pile grows outward from
					// the first card.
					regionCenter = originalLocationPerCard[objList [i-1]];
				}
				else if(i == 0 && dummyRegion != null)
				{
					Vector3 dummyPosition =dummyRegion.Position;
					// The first card's base is nudged away from the dummy region: down when the
					// dummy is above y 0.5 and up when it is below -0.5, otherwise left or right
					// when its x is beyond 1 or -1. With none of these conditions met, the base
					// stays at the region center.
					if(dummyPosition.y > 0.5f)
					{
						regionCenter.y -=UnityEngine.Random.Range(0.1f, 0.24f);
						regionCenter.x +=UnityEngine.Random.Range(-0.3f, 0.3f);
					}
					else if (dummyPosition.y < -0.5f)
					{
						regionCenter.y +=UnityEngine.Random.Range(0.1f, 0.24f);
						regionCenter.x +=UnityEngine.Random.Range(-0.3f, 0.3f);
					}
					else if(dummyPosition.x > 1f)
					{
						regionCenter.x -=UnityEngine.Random.Range(0.0001f, 0.3f);
					}
					else if(dummyPosition.x < -1f)
					{
						regionCenter.x +=UnityEngine.Random.Range(0.0001f, 0.3f);
					}
					DebugConsole.Log("CrossLayout :: Layout : regPos = x: "+regionCenter.x+ " y : "+regionCenter.y+" z: "+ regionCenter.z);
				}
			
				Vector3 pos = regionCenter + GetOffset(properties, cgManager, objList, i);
				pos.z = objList[i].GetCardZPosForIndex(i);
				originalLocationPerCard.Add(objList[i],pos);
				objList[i].Place(pos, GetRotation(properties, objList, i));
			}
		}

		#endregion
		
		/// <summary>
		/// From the second card on, the offset is a quarter or a sixth of the previous card's width
		/// and height, with the direction set by the player id of that card's previous region. This
		/// card's stored variation, converted by TransformCenterPosition, is added on top. Ids
		/// outside 0 to 3 add no shift. Example: id 1 with a 0.6 by 0.9 card gives x 0.1 and y
		/// 0.225.
		/// </summary>
		private Vector3 GetOffset(PropertyBasedData properties, CardGameManager cgManager, List<IRegionObject> objList, int index)
		{
			DebugConsole.Log("CrossLayout :: GetOffSet : objList : "+objList.Count + " index : "+index);
			Vector3 offset;
			offset = new Vector3();
			
			int xVariation = properties.GetInt("xVariation", 0);
			int yVariation = properties.GetInt("yVariation", 0);
			AddOrRemoveVariations(xVariationsPerCard, objList, xVariation);
			AddOrRemoveVariations(yVariationsPerCard, objList, yVariation);
			
			if(objList.Count > 1 && index > 0)
			{
				IRegionObject cardCurrentlyInRegion = objList[index - 1];
				
				float cardHeight = cardCurrentlyInRegion.GetBounds().size.y;
				float cardWidth = cardCurrentlyInRegion.GetBounds().size.x;
				switch(objList[index - 1].GetPreviousRegion().GetData().PlayerId)
				{
				case 0:
					offset.x = -(cardWidth / 4f);
					offset.y = cardHeight / 6f;
					break;
				case 1:
					offset.x = cardWidth / 6f;
					offset.y = cardHeight / 4f;
					break;
				case 2:
					offset.x = cardWidth / 4f;
					offset.y = -(cardHeight / 6f);
					break;
				case 3:
					offset.x = -(cardWidth / 6f);
					offset.y = -(cardHeight / 4f);
					break;
				}
			}
			
			Vector3 cardOffset = cgManager.TransformCenterPosition(xVariationsPerCard[objList[index]], yVariationsPerCard[objList[index]]);
			
			offset = offset + cardOffset;
			
			return offset;
		}
		
		/// <summary>
		/// The first card gets a random angle by the player id of its previous region, near 0, 90,
		/// 180 or -90; integer Random.Range excludes its upper bound. Every later card takes the
		/// previous card's rotation plus 90 on Z, which forms the cross. The stored rotation
		/// variation is added in both cases.
		/// </summary>
		private Vector3 GetRotation(PropertyBasedData properties, List<IRegionObject> objList, int i)
		{
			IRegion previousRegion = objList[i].GetPreviousRegion();
			float zRotation = 0;
			int rotationVariation = properties.GetInt("rotationVariation", 0);

			AddOrRemoveVariations(rotationValuesPerCard, objList, rotationVariation);
			int playerPosition = previousRegion.GetData().PlayerId;
			switch(playerPosition)
			{
			case 0: // BOTTOM PI
				zRotation = UnityEngine.Random.Range(-5,5);
				break;
			case 1: // LEFT PI
				zRotation = UnityEngine.Random.Range(86,95);
				break;
			case 2: // TOP PI
				zRotation = UnityEngine.Random.Range(176,189);
				break;
			case 3: // RIGHT PI
				zRotation = UnityEngine.Random.Range(-96,-86);
				break;
			}

			Vector3 rotation = Vector3.zero;
			rotation.z = zRotation;

			if(objList.Count > 1 && i > 0)
			{
				rotation.z = 90f;
				rotation += objList[i-1].GetRot();
			}

			rotation.z+= rotationValuesPerCard[objList[i]];
			return rotation;
		}
		
		/// <summary>
		/// Removes keys that are not in objList, then gives each list object without a value
		/// Random.Range(-variation, variation), which is 0 when variation is 0. Existing values are
		/// kept. The fill walk needs distinct objects: a repeated object keeps the count short and
		/// the walk runs past the end of the list.
		/// </summary>
		private void AddOrRemoveVariations(Dictionary<IRegionObject,int>  variationsPerCard, List<IRegionObject> objList, int variation)
		{
			foreach(IRegionObject key in new List<IRegionObject>(variationsPerCard.Keys))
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
				while(variationsPerCard.Count > objList.Count)
				{
					List<IRegionObject> keys = new List<IRegionObject>(variationsPerCard.Keys);
					if(!objList.Contains(keys[i]))
					{
						variationsPerCard.Remove(keys[i]);
					}
					i++;
				}
			}
		}
		
		/// <summary>
		/// Only writes each hand region's data, id and position to the debug log; nothing is
		/// computed or returned.
		/// </summary>
		private void GetRegionOffSets()
		{
			if(HandRegions!=null)
			{
				HandRegions.ForEach(h=> {DebugConsole.Log("CrossLayout :: GetRegionsOffSets : " + h.GetData().ToString()+"\n"+h.GetData().Id+" x "
					                  	+h.Position.x+ " y "+h.Position.y+" z "+h.Position.z);} );
			}
		}


		#region ILayoutBehaviour implementation

		/// <summary>
		/// Card views are not handled by this layout; calling this overload always throws.
		/// </summary>
		public void Layout (CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			throw new NotSupportedException ();
		}

		#endregion
}
}
