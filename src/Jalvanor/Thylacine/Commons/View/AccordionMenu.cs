/*
 * Builds a tree of item renderer objects from a nested list of item data and stacks them
 * vertically, showing an item's children only while its data is expanded. Setting the renderer
 * prefab or the data list destroys all children, rebuilds the object tree in Render, and then
 * schedules a layout pass. Layout runs one frame later in a coroutine so renderer bounds are
 * available, and walks the top-level children while carrying a running y offset. Item clicks
 * toggle Expanded, notify subscribers and run the layout again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Jalvanor.Thylacine.Commons.View
{
	[ExecuteInEditMode]
	public class AccordionMenu : MonoBehaviour
	{
		public event ItemRendererClickHandler ItemRendererClickHandler;

		[SerializeField]
		private List<AccordionMenuItemData> dataProvider;
		[SerializeField]
		private float verticalGap;

		public float VerticalGap
		{
			get { return verticalGap; }
			set 
			{
				verticalGap = value;
				// Only the layout is redone here, because the gap changes positions but not which
				// objects exist.
				UpdateDataProvider ();
			}
		}

		[SerializeField]
		private AccordionMenuItemRenderer itemRenderer;

		public AccordionMenuItemRenderer ItemRenderer
		{
			get { return itemRenderer; }
			set 
			{
				itemRenderer = value;
				Render ();
				UpdateDataProvider ();
			}
		}

		public List<AccordionMenuItemData> DataProvider 
		{
			get { return dataProvider; }
			set 
			{
				dataProvider = value;
				Render ();
				UpdateDataProvider ();
			}
		}

		private void Render()
		{
			if (itemRenderer == null) 
			{
				return;
			}

			// Clearing first means each assignment produces exactly one object per data entry
			// instead of adding to the previous set.
			RemoveAllChildren (this.gameObject);

			if (dataProvider != null)
			foreach (AccordionMenuItemData data in dataProvider) 
			{
				RenderAccordionMenuItem (data, this.gameObject);
			}
		}

		private void RemoveAllChildren(GameObject obj)
		{
			// Children are collected before any are destroyed, so the transform being enumerated
			// is not changed during the loop.
			List<GameObject> childrenList = new List<GameObject>();
			if (obj != null)
			{
				foreach (Transform child in obj.transform)
				{
					childrenList.Add(child.gameObject);
				}


				childrenList.ForEach(child => DestroyImmediate(child));
			}
		}

		private void RenderAccordionMenuItem(AccordionMenuItemData data, GameObject parent)
		{
			AccordionMenuItemRenderer itemRendererObj = CreateItem (data, parent);
		
			// The object tree mirrors the data tree, because each child item is parented under its
			// parent's renderer. The loop needs Children to be non-null.
			foreach(AccordionMenuItemData childData in data.Children)
			{
				RenderAccordionMenuItem (childData, itemRendererObj.gameObject);
			}
		}

		public void UpdateDataProvider()
		{
			if (itemRenderer == null || dataProvider == null) 
			{
				return;
			}
		
			// wait a frame so the lengths can be calculated
			StartCoroutine (UpdateDataProvider_Part2 ());
		}

		private IEnumerator UpdateDataProvider_Part2()
		{
			yield return new WaitForSeconds (0);

			float tempY = 0.0f;
			foreach (Transform child in this.gameObject.transform) 
			{
				tempY = UpdateItemRenderer (child.gameObject.GetComponent<AccordionMenuItemRenderer> (), tempY);
			}
		}

		/// <summary>
		/// Places the renderer at local y and returns the y for its next sibling. Children are laid
		/// out in the renderer's own local space, starting at -(height + gap).
		/// </summary>
		private float UpdateItemRenderer(AccordionMenuItemRenderer renderer, float y)
		{
			renderer.transform.localPosition = new Vector3 (0, y, 0);
		
			float itemHeight = 0;

			Bounds bounds = renderer.gameObject.GetComponent<Renderer> ().bounds;
			itemHeight = bounds.size.y;
			
			y -= itemHeight + verticalGap;
			
			float childItemHeight = 0 - (itemHeight + verticalGap);

			foreach (Transform child in renderer.transform) 
			{
				// A collapsed item hides all of its children and leaves childItemHeight at
				// -(height + gap), so the item takes up only its own slot.
				if (renderer.AccordionMenuItemData.Expanded) 
				{
					child.gameObject.SetActive(true);
					childItemHeight = UpdateItemRenderer (child.gameObject.GetComponent<AccordionMenuItemRenderer> (), childItemHeight);  
				}
				else
				{
					child.gameObject.SetActive(false);
				}
			}

			// The result equals the input y plus childItemHeight. With height 1 and gap 0.5, a
			// collapsed item at 0 returns -1.5. If it is expanded with one childless child of
			// height 1, the child sits at local -1.5 and returns -3, so the next sibling goes to
			// -3.
			return y + childItemHeight + itemHeight + verticalGap;
		}

		private AccordionMenuItemRenderer CreateItem(AccordionMenuItemData data, GameObject parent)
		{
			AccordionMenuItemRenderer itemRendererObj = Instantiate (itemRenderer);
			// The data is assigned before parenting, which triggers the renderer's OnDataUpdate.
			// The back-reference set below is how the item's clicks reach HandleItemRendererClick.
			itemRendererObj.AccordionMenuItemData = data;
			itemRendererObj.transform.parent = parent.transform;
			itemRendererObj.AccordionMenu = this;
		
			return itemRendererObj;		
		}

		public void HandleItemRendererClick(AccordionMenuItemRenderer renderer)
		{
			// The flag is toggled before the event fires, so subscribers see the new state. The
			// layout that follows shows or hides this item's children.
			renderer.AccordionMenuItemData.Expanded = !renderer.AccordionMenuItemData.Expanded;

			if (ItemRendererClickHandler != null)
			{
				ItemRendererClickHandler(this, renderer);
			}

			UpdateDataProvider ();
		}
	}
}
