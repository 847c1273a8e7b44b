/*
 * A CardView subclass that keeps the same physics and collider requirements and passes Start and
 * SetData straight to the base class.
 */
using UnityEngine;

namespace JalvaNor.Cobra.Game.View.RegionObject.Classic
{
	[RequireComponent (typeof (Rigidbody2D))]
	[RequireComponent (typeof (BoxCollider2D))]
	public class ClassicCardView : CardView
	{

		protected override void Start ()
		{
			base.Start ();
		}

		public override void SetData (JalvaNor.Cobra.Game.Model.RegionObject.RegionObjectBase data)
		{
			base.SetData (data);

		}

	}
}
