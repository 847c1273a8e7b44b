using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Snaps the horizontal ScrollRect on the same object to one of itemCount columns. OnSnapTo is
/// raised when a move to a column starts, OnSnapped once the ScrollRect stands on it.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class DragSnapper : MonoBehaviour
{
	public int itemCount = 1;

	public event Action<int> OnSnapTo;
	public event Action<int> OnSnapped;

	private int index;

	public int Index
	{
		get { return index; }
		set
		{
			index = Mathf.Clamp(value, 0, Mathf.Max(itemCount - 1, 0));
			if (OnSnapTo != null) OnSnapTo(index);
			GetComponent<ScrollRect>().horizontalNormalizedPosition = itemCount > 1 ? (float)index / (itemCount - 1) : 0f;
			if (OnSnapped != null) OnSnapped(index);
		}
	}

	public void SelectNext()
	{
		Index = index + 1;
	}

	public void SelectPrevious()
	{
		Index = index - 1;
	}
}
