/*
 * Abstract Unity component that stores the PiekezotGame passed to SetRef for use by subclasses.
 */
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Piekezot
{
	public abstract class BaseReferenceObject : MonoBehaviour
	{
		protected PiekezotGame 	_game;

		public virtual void SetRef(PiekezotGame game)
		{
			_game = game;
		}
	}
}
