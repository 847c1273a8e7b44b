/*
 * Shows one indicator image per page, cloned from IndicatorPrefab under this transform. The
 * indicator for the current page gets the active colour and all others get the inactive colour.
 * NumPages adds or removes clones at the end of the list. Every setter that changes the page
 * count, the current page or a colour recolours all indicators through ReorderIndicators.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Util;

namespace Jalvanor.Thylacine.Commons.View {
	public class PagingIndicator : MonoBehaviour {
	
		public HorizontalLayoutGroup LayoutGroup;
		public Image IndicatorPrefab;
		[SerializeField, HideInInspector]
		int _numPages;
		[SerializeField, HideInInspector]
		int _currentPage;
		
		[SerializeField, HideInInspector]
		Color _activeColor = Color.white;
		[SerializeField, HideInInspector]
		Color _inactiveColor = new Color(1,1,1,0.5f);
		
		[SerializeField, HideInInspector]
		List<GameObject> _indicators = new List<GameObject>();
		
		public void CreateIndicator() { 
			GameObject indicator = GameObject.Instantiate(IndicatorPrefab.gameObject);
			
			indicator.SetActive(true);
			indicator.transform.parent = this.transform;
			// Setting the parent keeps the world scale, so the prefab's local scale is applied
			// again to the clone.
			indicator.transform.localScale = IndicatorPrefab.transform.localScale;
			indicator.transform.localPosition = Vector3.zero;
			
			_indicators.Add(indicator);
		}
		
		public void RemoveIndicator() { 
			
			
			GameObject.Destroy(GeneralUtil.PopBack(_indicators));
		}
		
		public void ReorderIndicators() { 
			for (int i = 0; i < _indicators.Count; i++) {
				// CurrentPage counts from 1: CurrentPage 2 lights index 1, while 0 or any value
				// beyond the count leaves every indicator inactive.
				if (i == _currentPage - 1) {
					_indicators[i].GetComponent<Image>().color = _activeColor;
				} else {
					_indicators[i].GetComponent<Image>().color = _inactiveColor;
				}
			}
		}
		
		public float Spacing { 
			get { 
				return LayoutGroup.spacing;
			} set {
				LayoutGroup.spacing = value;
			}
		}
		
		public int NumPages {
			get {
				return _numPages;
			} set {
				if (_numPages != value) {
					_numPages = value;
					
					if (_numPages < _indicators.Count) {
						// The Count > 0 check ends the loop once the list is empty, for example
						// with a negative NumPages. Going from 5 pages to 2 removes the last three
						// indicators.
						while (_indicators.Count > _numPages && _indicators.Count > 0) { 
							RemoveIndicator();
						}
						ReorderIndicators();
					} else if (_numPages > _indicators.Count) {
						for (int i = _indicators.Count; i < _numPages; i++) {
							CreateIndicator();
						}
						ReorderIndicators();
					}
				}
			}
		}
		
		public int CurrentPage { 
			get { 
				return _currentPage;
			} set {
				if (_currentPage != value) {
					_currentPage = value;
					
					ReorderIndicators();
				}
			}
		}
		public Color ActiveColor { 
			get { 
				return _activeColor;
			} set {
				if (_activeColor != value) {
					_activeColor = value;
					ReorderIndicators();
				}
			}
		}
		public Color InactiveColor { 
			get { 
				return _inactiveColor;
			} set {
				if (_inactiveColor != value) {
					_inactiveColor = value;
					ReorderIndicators();
				}
			}
		}
	}
}
