using UnityEngine;

namespace Jalvanor.Thylacine.Commons.View
{
	/// <summary>
	/// An object that spans the screen up to the camera's upper right anchor.
	/// </summary>
	public class FullScreenBorder : MonoBehaviour
	{
		[SerializeField]
		private tk2dCameraAnchor upperRightAnchor;

		protected virtual void Start()
		{
		}

		protected tk2dCameraAnchor GetUpperRightAnchor()
		{
			return upperRightAnchor;
		}
	}
}
