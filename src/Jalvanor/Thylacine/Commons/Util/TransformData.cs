using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Util
{
	/// <summary>
	/// A snapshot of a transform's values, taken by GeneralUtil.ToData and put back by FromData.
	/// </summary>
	public struct TransformData
	{
		public Vector3 position;
		public Vector3 lossyScale;
		public Quaternion rotation;
		public Vector3 localPosition;
		public Vector3 localScale;
		public Quaternion localRotation;
		public Transform parent;
	}
}
