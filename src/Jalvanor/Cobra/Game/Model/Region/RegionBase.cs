/*
 * Holds one table region's layout and card rules, which ParseFromXmlElement fills from an XML
 * element. It must run before any other member is used, because it creates the three behaviour
 * lists; until then the list getters return null and the lookup methods throw
 * NullReferenceException. Each pair of opposite edges is resolved separately against the game's
 * reference size. Behaviours are then looked up by trigger, layouts by type and sorts by type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Game.Model.Region
{
	public class RegionBase	{
		/// <summary>
		/// Taken from the id attribute; empty when the attribute is missing, since
		/// XmlElement.GetAttribute returns an empty string.
		/// </summary>
		private string id;

		/// <summary>
		/// Filled only when the element also carries player-id or team-id; otherwise it stays null.
		/// </summary>
		private string name;
		/// <summary>
		/// -1 means no owner; each id changes only when its attribute is present together with
		/// name.
		/// </summary>
		private int playerId = -1;
		private int teamId = -1;

		/// <summary>
		/// All three lists are created by ParseFromXmlElement, so they are null before it runs.
		/// </summary>
		private List<LayoutBehaviour> layoutBehaviourList;
		private List<SortBehaviour> sortBehaviourList;
		private List<RegionBehaviour> behaviourList;
		
		/// <summary>
		/// Edge distances in reference-size units: top is measured from the top edge and bottom
		/// from the bottom edge, and likewise left and right, so top + height + bottom equals
		/// ReferenceHeight.
		/// </summary>
		private int top;
		private int left;
		private int bottom;
		private int right;
		private float zIndex;

		/// <summary>
		/// False unless the matching attribute sets them; CanTakeCards and CanDropCards can also be
		/// changed later through their setters.
		/// </summary>
		private bool canTakeCards;
		private bool canDropCards;
		private bool canRearrangeCards;
		/// <summary>
		/// Stays true unless a dispatch-multiplayer attribute is present.
		/// </summary>
		private bool needDispatchMultiplayer = true;

		public RegionBase()
		{
		}
		
		/// <summary>
		/// Each axis needs both edges, or one edge plus height or width; anything less throws.
		/// </summary>
		public void ParseFromXmlElement(XmlElement element, CardGameBase cgBase)
		{
			id = element.GetAttribute("id");

			// Nullable, so that an absent attribute can be told apart from a value of 0.
			int? tTop = null;
			int? tLeft = null;
			int? tBottom = null;
			int? tRight = null;

			if (element.HasAttribute("top"))
			{
				tTop = XmlUtil.GetAttributeAsInt(element, "top");
			}
			
			if (element.HasAttribute("left"))
			{
				tLeft = XmlUtil.GetAttributeAsInt(element, "left");
			}
			
			if (element.HasAttribute("bottom"))
			{
				tBottom = XmlUtil.GetAttributeAsInt(element, "bottom");
			}
			
			if (element.HasAttribute("right"))
			{
				tRight = XmlUtil.GetAttributeAsInt(element, "right");
			}
			
			// && binds tighter than ||, so this throws when top and bottom are both missing or
			// when left and right are both missing.
			if (tTop == null && tBottom == null || tLeft == null && tRight == null)
			{
				throw new System.Exception("At least the left or right and top or bottom should be defined for the regions: " + id);
			}
			else if (tTop == null || tBottom == null)
			{
				// Only one vertical edge is given, so the other is derived from the height.
				if (!element.HasAttribute("height"))
				{
					throw new System.Exception("A height should be defined for the regions if you're not ussing the top or bottom");
				}
				
				int tHeight = XmlUtil.GetAttributeAsInt(element, "height");
				
				if (tTop == null)
				{
					bottom = (int)tBottom;
					// Example: ReferenceHeight 768, bottom 100 and height 200 give top = 768 - 100
					// - 200 = 468.
					top = cgBase.ReferenceHeight - bottom - tHeight;
				}
				
				if (tBottom == null)
				{
					top = (int)tTop;
					// Example: ReferenceHeight 768, top 50 and height 200 give bottom = 768 - 50 -
					// 200 = 518.
					bottom = cgBase.ReferenceHeight - top - tHeight;
				}
			}
			else
			{
				top = (int) tTop;
				bottom = (int) tBottom;
			}
			
			if (tLeft == null || tRight == null)
			{
				if (!element.HasAttribute("width"))
				{
					throw new System.Exception("A width should be defined for the regions if you're not ussing the left or right");
				}
				
				int tWidth = XmlUtil.GetAttributeAsInt(element, "width");
				if (tLeft == null)
				{
					right = (int)tRight;
					// Example: ReferenceWidth 1024, right 50 and width 100 give left = 1024 - 50 -
					// 100 = 874.
					left = cgBase.ReferenceWidth - right - tWidth;
				}

				if (tRight == null)
				{
					left = (int)tLeft;
					right = cgBase.ReferenceWidth - left - tWidth;
				}
			}
			else
			{
				left = (int) tLeft;
				right = (int) tRight;
			}

			zIndex = XmlUtil.GetAttributeAsFloat(element, "z");

			// player-id and name are read only together; a name without either id attribute is
			// ignored.
			if (element.HasAttribute("player-id") && element.HasAttribute("name"))
			{
				playerId = XmlUtil.GetAttributeAsInt(element, "player-id");
				name = element.GetAttribute("name");		
			}

			// A region with both ids gets both set; name is read again from the same attribute, so
			// its value does not change.
			if (element.HasAttribute("team-id") && element.HasAttribute("name"))
			{
				teamId = XmlUtil.GetAttributeAsInt(element, "team-id");
				name = element.GetAttribute("name");		
			}
			
			if (element.HasAttribute("can-take-cards"))
			{
				canTakeCards = XmlUtil.GetAttributeAsBool(element, "can-take-cards");
			}
			
			if (element.HasAttribute("can-drop-cards"))
			{
				canDropCards = XmlUtil.GetAttributeAsBool(element, "can-drop-cards");
			}
			
			if (element.HasAttribute("can-rearrange-cards"))
			{
				canRearrangeCards = XmlUtil.GetAttributeAsBool(element, "can-rearrange-cards");
			}

			if (element.HasAttribute("dispatch-multiplayer"))
			{
				needDispatchMultiplayer = XmlUtil.GetAttributeAsBool(element, "dispatch-multiplayer");
			}
			
			// GetElementsByTagName searches all descendants, so layout elements nested at any
			// depth under the region are collected in document order; the same holds for sort and
			// behaviour elements.
			layoutBehaviourList = new List<LayoutBehaviour>();
			
			XmlNodeList layoutBehaviours = element.GetElementsByTagName("layout");
			for (int l = 0; l < layoutBehaviours.Count; l++)
			{
				XmlElement layoutBehaviourElement = (XmlElement) layoutBehaviours[l];
				
				LayoutBehaviour lb = new LayoutBehaviour();
				lb.ParseFromElement(layoutBehaviourElement);
				layoutBehaviourList.Add(lb);
			}
			
			sortBehaviourList = new List<SortBehaviour>();
			
			XmlNodeList sortBehaviours = element.GetElementsByTagName("sort");
			for (int l = 0; l < sortBehaviours.Count; l++)
			{
				XmlElement sortBehaviourElement = (XmlElement) sortBehaviours[l];
				
				SortBehaviour sb = new SortBehaviour();
				sb.ParseFromElement(sortBehaviourElement);
				sortBehaviourList.Add(sb);
			}
			
			behaviourList = new List<RegionBehaviour>();
			
			XmlNodeList behaviours = element.GetElementsByTagName("behaviour");
			for (int l = 0; l < behaviours.Count; l++)
			{
				XmlElement behaviourElement = (XmlElement) behaviours[l];

				// Value stays null when the attribute is absent, while a missing trigger or action
				// becomes an empty string.
				string behaviourValue = null;
				if (behaviourElement.HasAttribute("value"))
				{
					behaviourValue = behaviourElement.GetAttribute("value");
				}
				
				behaviourList.Add(new RegionBehaviour(behaviourElement.GetAttribute("trigger"), behaviourElement.GetAttribute("action"), behaviourValue));
			}
		}

		/// <summary>
		/// Builds a new list in stored order, empty when nothing matches, so changing it leaves the
		/// region's behaviours untouched.
		/// </summary>
		public List<RegionBehaviour> GetBehaviourListByTrigger(string trigger)
		{
			List<RegionBehaviour> behaviourlist = new List<RegionBehaviour>();
			
			foreach(RegionBehaviour b in behaviourList)
			{
				if (b.Trigger == trigger)
				{
					behaviourlist.Add(b);
				}
			}
			return behaviourlist;
		}
			
		public string Id
		{
			get { return id; }
		}


		public int Top
		{
			get { return top; }
		}

		public int Left
		{
			get { return left; }
		}

		public int Bottom
		{
			get { return bottom; }
		}

		public int Right
		{
			get { return right; }
		}

		public float ZIndex
		{
			get { return zIndex; }
		}

		public int PlayerId
		{
			get { return playerId; }
		}

		public int TeamId
		{
			get { return teamId; }
		}

		public string Name
		{
			get { return name; }
		}

		public bool CanTakeCards
		{
			get { return canTakeCards; }
			set { canTakeCards = value; }
		}

		public bool CanDropCards
		{
			get { return canDropCards; }
			set { canDropCards = value; }
		}

		public bool CanRearrangeCards
		{
			get { return canRearrangeCards; }
		}

		public bool DispatchMultiplayer
		{
			get { return needDispatchMultiplayer; }
		}
		
		public List<LayoutBehaviour> LayoutBehaviourList
		{
			get { return layoutBehaviourList; }
		}
		
		public List<SortBehaviour> SortBehaviourList
		{
			get { return sortBehaviourList; }
		}

		/// <summary>
		/// Creates a behaviour with a null value. If the list already reports it as contained, a
		/// warning is logged and nothing is added.
		/// </summary>
		public void AddBehaviour(string trigger, string action)
		{
			RegionBehaviour rb = new RegionBehaviour(trigger, action);
			if (behaviourList.Contains(rb))
			{
				Debug.LogWarning("You're trying to add a behaviour that allready is in the behaviourlist.");
			}
			else
			{				
				behaviourList.Add(rb);
			}
		}
		
		/// <summary>
		/// Removes only the first behaviour that matches both trigger and action, whatever its
		/// value; when nothing matches, the list is unchanged.
		/// </summary>
		public void RemoveBehaviour(string trigger, string action)
		{
			foreach(RegionBehaviour b in behaviourList)
			{
				if (b.Action == action && b.trigger == trigger)
				{
					behaviourList.Remove(b);
					// Leaving the loop right after Remove is required, because continuing a
					// foreach over a modified List throws InvalidOperationException.
					break;
				}
			}
		}
		
		/// <summary>
		/// The first layout flagged as default wins; returns null when none is flagged.
		/// </summary>
		public LayoutBehaviour GetDefaultLayout()
		{
			for (int i = 0; i < layoutBehaviourList.Count; i++)
			{
				if (layoutBehaviourList[i].IsDefault)
				{
					return layoutBehaviourList[i];
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// A null type falls back to the default layout; an unknown type returns null instead of
		/// throwing, unlike GetSort.
		/// </summary>
		public LayoutBehaviour GetLayout(string type)
		{
			if (type == null)
			{
				return GetDefaultLayout();
			}
			
			for (int i = 0; i < layoutBehaviourList.Count; i++)
			{
				if (layoutBehaviourList[i].Type == type)
				{
					return layoutBehaviourList[i];
				}
			}

			return null;
		}
		
		public SortBehaviour GetDefaultSort()
		{
			for (int i = 0; i < sortBehaviourList.Count; i++)
			{
				if (sortBehaviourList[i].IsDefault)
				{
					return sortBehaviourList[i];
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// SortBehaviour stores types lowercased and this comparison is exact, so a mixed-case type
		/// such as "Rank" finds nothing and throws.
		/// </summary>
		public SortBehaviour GetSort(string type)		
		{
			if (type == null)
			{
				return GetDefaultSort();
			}
			
			for (int i = 0; i < sortBehaviourList.Count; i++)
			{
				if (sortBehaviourList[i].Type == type)
				{
					return sortBehaviourList[i];
				}
			}
			
			// Unlike GetLayout, a sort type that is not found is treated as a configuration error.
			throw new System.Exception("Invalid parameters: No sortbehaviour found for type: " + type + " and name: " + name + ". Have you defined the requested sortbehaviour in your game XML?");
		}
	}
}
