/*
 * Abstract base for one accordion item: it stores its data, has subclasses redraw whenever data is
 * assigned, and adds a box collider sized to its renderer bounds after a frame. A mouse-up on the
 * item is forwarded to the owning menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Jalvanor.Thylacine.Commons.View
{
	public abstract class AccordionMenuItemRenderer : MonoBehaviour
	{
		private AccordionMenuItemData data;
		public AccordionMenuItemData AccordionMenuItemData 
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
				// Runs on every assignment, including null or repeated values.
				OnDataUpdate(value);
			}
		}

		public TextAnchor boxColliderAnchor = TextAnchor.LowerLeft;


		private AccordionMenu menu;

		public AccordionMenu AccordionMenu 
		{
			set
			{
				menu = value;			
			}
		}

		public abstract void OnDataUpdate(AccordionMenuItemData data);
	
		protected virtual void Start()
		{
			// every item renderer has a collider, can be overriden in its subclass
			gameObject.AddComponent<BoxCollider>();
			StartCoroutine(FitBoxCollider());
		}


		private IEnumerator FitBoxCollider()
		{
			yield return new WaitForSeconds(0);

			BoxCollider collider = gameObject.GetComponent<BoxCollider>();
			// The size comes from the renderer's bounds, which are read one frame after Start.
			collider.size = gameObject.GetComponent<Renderer>().bounds.size;

			if(boxColliderAnchor == TextAnchor.LowerLeft)
			{
				// For LowerLeft the collider is shifted by half its size, so it spans up and right
				// from the object's origin. Other anchors keep the default center.
				collider.center = new Vector3(collider.size.x / 2, collider.size.y / 2, 0);
			}

		}


		void OnMouseUp()
		{
			// The owning AccordionMenu sets menu when it creates the item.
			menu.HandleItemRendererClick (this);
		}
		
	}
}
