using System;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Util
{
	/// <summary>
	/// A point of an object's data rect (see GeneralUtil.GetDataRect) that AnchorControl places.
	/// </summary>
	[Serializable]
	public class Anchor
	{
		public GameObject GameObject;
		public TextAnchor AnchorPoint = TextAnchor.MiddleCenter;
		public Vector2 AnchorOffset = Vector2.zero;
		public bool Recursive = true;
		public bool UseInactiveObjects = true;
	}
}
