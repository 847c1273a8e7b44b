/*
 * Unity component holding the left and right localized text fields of one cribbage row.
 */
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Cribbage
{
	public class CribbageRow : MonoBehaviour
	{
		public LocalizedUIText left;
		public LocalizedUIText right;
	}
}
