using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Util
{
	/// <summary>
	/// Margins around an object's data rect: x left, y top, z right, w bottom, in the object's own
	/// units. The Margin properties give them in world units (times the object's scale).
	/// </summary>
	public class GameObjectMargins : MonoBehaviour
	{
		public Vector4 Margins = Vector4.zero;

		public float MarginLeft { get { return Margins.x * transform.lossyScale.x; } }
		public float MarginTop { get { return Margins.y * transform.lossyScale.y; } }
		public float MarginRight { get { return Margins.z * transform.lossyScale.x; } }
		public float MarginBottom { get { return Margins.w * transform.lossyScale.y; } }

		public float RawMarginWidth { get { return Margins.x + Margins.z; } }
		public float RawMarginHeight { get { return Margins.y + Margins.w; } }
	}
}
