/*
 * Base component for scroll view items, with empty virtual Unity hooks for subclasses and a
 * virtual Data property holding the item's ScrollViewItemData.
 */
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.View {
	public class ScrollViewItemBase : MonoBehaviour {		
		protected ScrollViewItemData _data;
		
		protected virtual void Awake() {
		}
	
		protected virtual void Start() {
		}
		
		protected virtual void OnEnable () { 
		}
		protected virtual void OnDisable () { 
		}
		
		protected virtual void OnDestroy () { 
		}
		
		protected virtual void Update() {
		}
		
		public virtual	ScrollViewItemData Data { 
			get {
				return _data;
			} set {
				_data = value;
			}
		}
	}
}
