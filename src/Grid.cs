/*
 * Fills a content panel with a delegate-driven number of cells and reuses its existing children.
 * LoadData gathers the children not in the ignore list and instantiates prefab copies until the
 * count from NumberDelegate is reached. It then activates only the first count cells and passes
 * each active one, with its index, to CellDelegate.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Grid : MonoBehaviour 
{
	public delegate int NumberOfCellsForGrid(Grid grid);
	public delegate void CellInGridAtIndex(Grid grid, GameObject cell, int index);

	public List<GameObject> GridItems 
    {
        get
        {
            return gridItems;
        }
    }

    public List<GameObject> IgnoreItems
    {
        get
        {
            return ignoreItems;
        }
    }

	public NumberOfCellsForGrid NumberDelegate { get; set; }
	public CellInGridAtIndex CellDelegate { get; set; }

	[SerializeField]
	private GameObject contentPanel;

	[SerializeField]
	private GameObject prefabObject;

	private List<GameObject> gridItems = new List<GameObject>();

	[SerializeField]
	private List<GameObject> ignoreItems = new List<GameObject>();

	public void LoadData()
	{
		gridItems.Clear();

		foreach (Transform child in contentPanel.transform)
		{
			if (!ignoreItems.Contains(child.gameObject))
			{
				gridItems.Add(child.gameObject);
			}
		}

		// Without an assigned prefab, the first collected child serves as the template.
		if (prefabObject == null)
		{
			prefabObject = gridItems.FirstOrDefault();
		}

		int requiredItemCount = 0;

		if (NumberDelegate != null)
		{
			requiredItemCount = NumberDelegate(this);
		}

		// Cells are only added, never destroyed. Example: 3 children and a count of 5 create 2
		// copies, and a later count of 2 hides the third, fourth and fifth. Without a
		// NumberDelegate the count is 0, so every cell is hidden.
		for (int i = gridItems.Count; i < requiredItemCount; i++ )
		{
			GameObject item = GameObject.Instantiate(prefabObject);
			item.transform.SetParent(contentPanel.transform);
            item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.zero;
			gridItems.Add(item);
		}
		
		for (int i = 0; i < gridItems.Count; i++)
		{
			GameObject item = gridItems[i];
			bool active = i < requiredItemCount;
			item.SetActive(active);

			if (active && CellDelegate != null)
			{
				CellDelegate(this, item, i);
			}
		}
	}
}
