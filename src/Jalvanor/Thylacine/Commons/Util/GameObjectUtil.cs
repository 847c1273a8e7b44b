/*
 * Two static helpers for scene hierarchies: one destroys an object's direct children, the other
 * searches every descendant by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Util
{
    public class GameObjectUtil
    {
		
		public static void RemoveAllChildren (GameObject obj)
		{
			List<GameObject> children = new List<GameObject>();
			foreach (Transform child in obj.transform) {
				children.Add (child.gameObject);
			}
			
			// Unity defers Destroy to the end of the frame, so the children are still present
			// right after this returns.
			children.ForEach(child => GameObject.Destroy(child));
		}



		/// <summary>
		/// Finds the child possibly with recursivity
		/// </summary>
		/// <returns>The child.</returns>
		/// <param name="parent">Parent.</param>
		/// <param name="childName">Child name.</param>
		public static GameObject FindChild (GameObject parent, string childName)
		{
			// The list includes inactive objects and the parent itself, so the parent is returned
			// if its own name matches. The first match in the list wins, and null means none was
			// found.
			Component[] children = parent.GetComponentsInChildren(typeof(Transform), true);
	
			foreach (Component comp in children)
			{
				if (comp.gameObject.name == childName)
				{
					return comp.gameObject;
				}
			}
	
			return null;
		}
    }
}
