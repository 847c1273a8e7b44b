using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Util
{
	/// <summary>
	/// Moves this object so its anchor point lands on otherAnchor's point. ExecuteInEditMode makes
	/// this happen in the editor too, while a scene is edited.
	/// </summary>
	[ExecuteInEditMode]
	public class AnchorControl : MonoBehaviour
	{
		public bool 						lockXAxis;
		public bool 						lockYAxis;

		private bool 						_useCollider;
	
	
		public Anchor 						anchor = new Anchor();
		public OtherAnchor 					otherAnchor = new OtherAnchor();
	
		/// <summary>
		/// Serialized so the last applied positions survive a reload and an unchanged layout is not
		/// moved again.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		Vector3 							_previousThisPos = Vector3.zero;

		[SerializeField]
		[HideInInspector]
		Vector3 							_previousOtherPos = Vector3.zero;
	
		void Awake()
		{
			anchor.GameObject = gameObject;
		}


		void Update()
		{
			InternalUpdate();
		}
	
	
	
		/// <summary>
		/// Shortit works is by: when one object that was already anchored with another AnchorControl it will also reanchor it.
		/// 
		/// But it will fail if it's not in the dependency order, meaning you have to go thorugh the tree of anchored parents in order.
		/// </summary>
		public void ForceUpdate ()
		{
			//para forzarlo a moverce primero tambien hay que mover todos aquellos que se estan anclando o moviendo con el otro.
			if (otherAnchor.GameObject != null)
			{
				// Recursion follows the anchor chain, so the chain must not loop back to this
				// object or it never ends.
				AnchorControl [] ancs = otherAnchor.GameObject.GetComponents<AnchorControl>();
		
				foreach (AnchorControl ac in ancs)
				{
					ac.ForceUpdate ();
				}
			}
		
			//forzar actualizacion
			InternalUpdate();
		}
	
	
	
	
	
		void InternalUpdate ()
		{
			//para garantizar siempre que haya un root
			if (anchor.GameObject == null)
			{
				anchor.GameObject = gameObject;
			}
	
	
			if (otherAnchor.GameObject != null)
			{
				if (!_useCollider)
				{
					Vector3 thispos = GetAnchorPosition();
					Vector3 otherpos = GetOtherAnchorPosition();
				
					if (lockXAxis)
					{
						// Zeroing both sides makes the offset hold the current coordinate. A
						// locked axis keeps its value, and changes on it never trigger a move.
						thispos.x = 0;
						otherpos.x = 0;
					}
				
					if (lockYAxis)
					{
						thispos.y = 0;
						otherpos.y = 0;
					}
				
					// Moves only when either anchor point changed since the last move. The offset
					// is kept: transform (2,0) with anchor (3,1) and other anchor (10,5) gives
					// offset (-1,-1) and a new position of (9,4).
					if (thispos != _previousThisPos || otherpos!=_previousOtherPos)
					{
						_previousThisPos = thispos;
						_previousOtherPos = otherpos;
					
						Vector3 offsetpos = gameObject.transform.position - thispos;
						{
							gameObject.transform.position = otherpos + offsetpos;
						}
					}
				}
			}
		}
	
		private Vector3 GetAnchorPosition ()
		{
			return GetAnchorPosition(anchor.GameObject, anchor.AnchorPoint, anchor.AnchorOffset, anchor.Recursive, anchor.UseInactiveObjects);
		}
	
	
		private Vector3 GetOtherAnchorPosition()
		{
			return GetAnchorPosition(otherAnchor.GameObject, otherAnchor.AnchorPoint, otherAnchor.AnchorOffset, otherAnchor.Recursive, otherAnchor.UseInactiveObjects);
		}
	
	
	
		private  Vector3 GetAnchorPosition(GameObject go, TextAnchor ta, Vector2 offset, bool recursive, bool useInactiveObjects)
		{
			// The box holds left in x, top in y, right in z and bottom in w. An all-zero box
			// collapses to the transform's point. For example, box (0,4,2,1) with MiddleCenter
			// gives (1, 2.5).
			Vector4 box = GeneralUtil.GetDataRect(go, recursive, false, useInactiveObjects);
			if (box == Vector4.zero)
			{
				box.z = box.x = go.transform.position.x;
				box.w = box.y = go.transform.position.y;
			}
		
			Vector3 centerOfRect = Vector3.zero;
		
		
			if (ta == TextAnchor.UpperLeft || ta == TextAnchor.UpperCenter || ta == TextAnchor.UpperRight)
				centerOfRect.y = box.y;
			else if (ta == TextAnchor.MiddleLeft || ta == TextAnchor.MiddleCenter || ta == TextAnchor.MiddleRight)
				centerOfRect.y = box.w + (box.y - box.w) / 2f;
			else if (ta == TextAnchor.LowerLeft || ta == TextAnchor.LowerCenter || ta == TextAnchor.LowerRight)
				centerOfRect.y = box.w;
		
		
			if (ta == TextAnchor.UpperLeft || ta == TextAnchor.MiddleLeft || ta == TextAnchor.LowerLeft)
				centerOfRect.x = box.x;
			else if (ta == TextAnchor.UpperCenter || ta == TextAnchor.MiddleCenter || ta == TextAnchor.LowerCenter)
				centerOfRect.x = box.x + (box.z - box.x) / 2f;
			else if (ta == TextAnchor.UpperRight || ta == TextAnchor.MiddleRight || ta == TextAnchor.LowerRight)
				centerOfRect.x = box.z;
		
			// The returned z is always 0, so a moved object keeps its own z.
			centerOfRect += new Vector3 (offset.x, offset.y);
		
			return centerOfRect;
		}
	}
}
