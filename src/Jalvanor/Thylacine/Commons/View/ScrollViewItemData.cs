/*
 * Pairs a view to spawn with a Key set to a fresh GUID by every constructor, so a copy shares
 * ViewToSpawn but gets its own Key.
 */
using UnityEngine;
using System;

namespace Jalvanor.Thylacine.Commons.View {
	public class ScrollViewItemData {
		public ScrollViewItemBase ViewToSpawn;
		public string Key = string.Empty;
		public ScrollViewItemData() { 
			Key = Guid.NewGuid().ToString();
		}
		public ScrollViewItemData(ScrollViewItemBase viewToSpawn) : this() { 
			ViewToSpawn = viewToSpawn;
		}
		public ScrollViewItemData(ScrollViewItemData data) : this() { 
			ViewToSpawn = data.ViewToSpawn;
		}
	}
}
