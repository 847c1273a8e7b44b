using System;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Util
{
	/// <summary>
	/// The point that AnchorControl moves its own anchor onto.
	/// </summary>
	[Serializable]
	public class OtherAnchor : Anchor
	{
		public OtherAnchor()
		{
		}

		public OtherAnchor(GameObject gameObject)
		{
			GameObject = gameObject;
		}
	}
}
