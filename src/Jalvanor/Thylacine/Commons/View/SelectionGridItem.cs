/*
 * A single grid button. Awake caches its UI item, background sprite and child label, records the
 * label's starting colour, and routes clicks to its SelectionGrid, which then sets Selected on
 * every item.
 */
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.View {
	public class SelectionGridItem : MonoBehaviour {
		
		private tk2dUIItem _uiItem;
		private tk2dBaseSprite _background;
		private SelectionGrid _selectionGrid;
		
		private bool _selected;
		private LocalizedTextMeshPro _localizedTextMesh;
		
		private Color _defaultTextColor = Color.white;
		
		
		private void Awake() {
			_uiItem = GetComponent<tk2dUIItem>();	
			_uiItem.OnClick += HandleOnClick;
			_background = GetComponent<tk2dBaseSprite>();
			_localizedTextMesh = GetComponentInChildren<LocalizedTextMeshPro>();
			_defaultTextColor = _localizedTextMesh.TextMeshObj.color;
		}
		
		private void HandleOnClick ()
		{
			_selectionGrid.SelectedItem = this;
		}
		
		public SelectionGrid SelectionGrid {
			get { 
				return _selectionGrid;
			} set {
				_selectionGrid = value;
			}
		}
		
		public bool Selected {
			get { 
				return _selected;
			} set {
				_selected = value;
				if (_selected) {
					// A selected item hides its background renderer and paints the label in the
					// background sprite's colour. Deselecting shows the background again and
					// restores the text colour recorded in Awake.
					_background.GetComponent<Renderer>().enabled = false;
					_localizedTextMesh.TextMeshObj.color = _background.color;
				} else {
					_background.GetComponent<Renderer>().enabled = true;
					_localizedTextMesh.TextMeshObj.color = _defaultTextColor;
				}
			}
		}
	}
}
