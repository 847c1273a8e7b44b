/*
 * Lays out selectable buttons, one per entry in _names, cloned from a hidden template item and
 * placed in columns inside this object's sliced sprite, whose height grows to fit the rows. _names
 * and _buttons are parallel lists kept in step by index, and _selectedItem indexes both. A click
 * on an item goes through SelectedItem into SelectedItemId. That setter updates every item's
 * Selected flag, stores the index in PlayerPrefs when _saveKey is set, and raises
 * OnSelectedItemChange. Changes to items, spacing or columns re-run RepositionButtons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Jalvanor.Thylacine.Commons.Util;

namespace Jalvanor.Thylacine.Commons.View {
	public class SelectionGrid : MonoBehaviour {
		
		[SerializeField, HideInInspector]
		SelectionGridItem _defaultSelectionGridItem;	
		[SerializeField, HideInInspector]
		float horizontalSpacing = 5f;
		[SerializeField, HideInInspector]
		float verticalSpacing = 5f;
		[SerializeField, HideInInspector]
		int columns = 2;
		
		[SerializeField]
		string _saveKey = string.Empty;
		private int rows;
		
		private tk2dSlicedSprite _background;

		public List<string> _names = new List<string>();
		private List<SelectionGridItem> _buttons = new List<SelectionGridItem>();
		
		private int _selectedItem = -1;
		
		public delegate void SelectedItemChanged(int selectedItem);
		public event SelectedItemChanged OnSelectedItemChange; 
		
		private void Awake() {
			// The template is deactivated first so that clones start inactive. Their Awake then
			// runs at SetActive(true), before this grid assigns SelectionGrid or Selected.
			_defaultSelectionGridItem.gameObject.SetActive(false);
			MakeButtonList();		
			RepositionButtons();
			
			if (SelectedItemId < 0) {
				SelectedItemId = PlayerPrefs.GetInt(_saveKey, -1);	
			}
			
			for (int i = 0; i < _buttons.Count; i++) { 
				_buttons[i].Selected = _selectedItem == i;
			}
		}
		
		public void RemakeButtonList() { 
			_names.Clear();
			for (int i = 0; i < _buttons.Count; i++) { 
				GameObject.Destroy(_buttons[i].gameObject);
			}
			_buttons.Clear();
			MakeButtonList();
			RepositionButtons();
		}
		
		private void MakeButtonList() { 
			foreach (var name in _names) {
				GameObject spawned = GameObject.Instantiate(_defaultSelectionGridItem.gameObject, Vector3.zero, Quaternion.identity);
				spawned.SetActive(true);
				SelectionGridItem sgi = spawned.GetComponent<SelectionGridItem>();
				sgi.SelectionGrid = this;
				_buttons.Add(sgi);
				spawned.transform.parent = this.transform;
				LocalizedTextMeshProButton textButton= spawned.GetComponent<LocalizedTextMeshProButton>();
				textButton.Key = name;		
			}
		}
		
		public void AddItem(string s) { 
			_names.Add(s);
			GameObject spawned = GameObject.Instantiate(_defaultSelectionGridItem.gameObject, Vector3.zero, Quaternion.identity);
			spawned.SetActive(true);
			SelectionGridItem sgi = spawned.GetComponent<SelectionGridItem>();
			sgi.SelectionGrid = this;
			
			_buttons.Add(sgi);
			spawned.transform.parent = this.transform;
			LocalizedTextMeshProButton textButton= spawned.GetComponent<LocalizedTextMeshProButton>();
			textButton.Key = s;	
			
			RepositionButtons();
		}
		
		public bool RemoveItem(SelectionGridItem sgi) { 
			int index = _buttons.IndexOf(sgi);
			
			return RemoveItem(index);
		}
		public bool RemoveItem(string s) { 
			int index = _names.IndexOf(s);
			
			return RemoveItem(index);
		}
		/// <summary>
		/// Keeps the selection on the same item. With item 3 selected, removing 1 moves it to 2,
		/// removing 3 clears it to -1, and removing 5 leaves it as is. An index of -1 from a failed
		/// IndexOf returns false.
		/// </summary>
		public bool RemoveItem(int index) { 
			if (index >= 0 && index < _buttons.Count) { 
				_names.RemoveAt(index);
				GameObject.Destroy(_buttons[index].gameObject);
				_buttons.RemoveAt(index);
				if (index < _selectedItem) {
					SelectedItemId = _selectedItem - 1;
				} else if (index == _selectedItem) {
					SelectedItemId = -1;
				}
				RepositionButtons();
				return true;
			}
			return false;
		}
		
		private void RepositionButtons() { 
			
			if (_defaultSelectionGridItem == null || _defaultSelectionGridItem.GetComponent<tk2dSlicedSprite>() == null) { 
					return;
			}
			
			// The layout is row-major: button j sits in row j / columns and column j % columns.
			// For example, 5 names in 2 columns give 3 rows.
			rows = Mathf.CeilToInt((float)_names.Count / (float)columns);
			
			Vector2 itemDimension;
			float y;
			
			itemDimension = _defaultSelectionGridItem.GetComponent<tk2dSlicedSprite>().dimensions;
			
			y = itemDimension.y;
			_background = GetComponent<tk2dSlicedSprite>();
			
			Vector2 backgroundDimension = _background.dimensions;
			// Only the background height changes. With a template height of 40 and spacing 5,
			// three rows give 3*40 + 4*5 = 140 pixels.
			backgroundDimension.y = (rows * y) + ((rows + 1) * verticalSpacing);	
			_background.dimensions = backgroundDimension;
				
			// The pivot offsets are the fraction of the background from its left and top edges to
			// its anchor: 0 for left or upper, 0.5 for centre or middle, and the default 1 for
			// right or lower.
			float pivotXOffset = 1f;
			float pivotYOffset = 1f;
			
			switch (_background.anchor) { 
				case tk2dBaseSprite.Anchor.LowerLeft:
				case tk2dBaseSprite.Anchor.MiddleLeft:
				case tk2dBaseSprite.Anchor.UpperLeft:
					pivotXOffset = 0;
					break;
				case tk2dBaseSprite.Anchor.LowerCenter:
				case tk2dBaseSprite.Anchor.MiddleCenter:
				case tk2dBaseSprite.Anchor.UpperCenter:
					pivotXOffset = 0.5f;
					break;
			}
			
			switch (_background.anchor) { 
				case tk2dBaseSprite.Anchor.UpperLeft:
				case tk2dBaseSprite.Anchor.UpperCenter:
				case tk2dBaseSprite.Anchor.UpperRight:
					pivotYOffset = 0;
					break;
				case tk2dBaseSprite.Anchor.MiddleLeft:
				case tk2dBaseSprite.Anchor.MiddleCenter:
				case tk2dBaseSprite.Anchor.MiddleRight:
					pivotYOffset = 0.5f;
					break;
			}
			
			for (int i = 0, j = 0; i <= rows && j < _buttons.Count; i++) { 
				for (int l = 0; l < columns && j < _buttons.Count; l++, j++) { 
					Vector2 thisItemDimension = _buttons[j].GetComponent<tk2dSlicedSprite>().dimensions;
					
					Vector2 projectedDimensions = _background.dimensions;
						
					// Each button gets an equal share of the background width left after the gaps.
					// A width of 200 with 2 columns and spacing 5 gives (200 - 15) / 2 = 92.5.
					thisItemDimension.x = (projectedDimensions.x - ((columns + 1) * horizontalSpacing)) / columns;
					
					_buttons[j].GetComponent<tk2dSlicedSprite>().dimensions = thisItemDimension;
					
					// X is the button centre in pixels from the left edge, made relative to the
					// anchor and then converted to units. Column 1 of the example is 10 + 92.5 +
					// 46.25 = 148.75, and subtracting 100 for a centre anchor gives 48.75.
					float buttonPositionX = GeneralUtil.PixelsToUnits((l+1) * horizontalSpacing + (l * thisItemDimension.x) + (thisItemDimension.x / 2) - (_background.dimensions.x * pivotXOffset));
				
					// Y works the same way, measured downward from the top edge using this
					// button's own height, and the negative z sets the button apart from the
					// background.
					float buttonPositionY = GeneralUtil.PixelsToUnits(((i+1)* -verticalSpacing) - (i * thisItemDimension.y) - (thisItemDimension.y / 2) + (_background.dimensions.y * pivotYOffset));
					
					_buttons[j].gameObject.transform.localPosition = new Vector3(buttonPositionX, buttonPositionY, -0.1f);
				}
			}
		}
		
		public SelectionGridItem SelectedItem {
			get {
				// Returns null while nothing is selected or while the index is out of range.
				if (_selectedItem >= 0 && _selectedItem < (_buttons.Count)) { 
					return _buttons[_selectedItem];
				} 
				return null;
			} set {
				// An item that is not in the grid gives -1, which clears the selection.
				SelectedItemId = _buttons.IndexOf(value);
			}
		}
		
		public int SelectedItemId {
			get { 
				return _selectedItem;
			} 
			set {
				// There is no range check and no change check, so every assignment saves the
				// index, refreshes all Selected flags and raises OnSelectedItemChange.
				_selectedItem = value;
				if (GeneralUtil.IsNullOrEmpty(_saveKey) == false) { 
					PlayerPrefs.SetInt(_saveKey, _selectedItem);
				}
				
				for (int i = 0; i < _buttons.Count; i++) { 
					_buttons[i].Selected = _selectedItem == i;
				}
				
				if (OnSelectedItemChange != null) {
					OnSelectedItemChange(_selectedItem);
				}
				
			}
		}
		#region Properties
		public SelectionGridItem DefaultSelectionGridItem {
			get { 
				return _defaultSelectionGridItem;
			} set {
				_defaultSelectionGridItem = value;
			}
		}
		
		public float HorizontalSpacing {
			get {
				return horizontalSpacing;	
			} set {
				horizontalSpacing = value;	
				RepositionButtons();
			}
		}
		
		public float VerticalSpacing {
			get {
				return verticalSpacing;	
			} set {
				verticalSpacing = value;	
				RepositionButtons();
			}
		}
			
		
		public int Columns {
			get {
				return columns;	
			} set {
				columns = value;	
				RepositionButtons();
			}
		}
		#endregion
	}
}
