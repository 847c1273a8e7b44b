/*
 * Shows a card's data properties, other than front and back, as one "key= value" line each on an
 * optional text mesh. SetData fills the text at once, rewrites it on every later property change
 * of the data, and moves the mesh under the front face when a texture load ends.
 */
using UnityEngine;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
using System.Text;
using TMPro;

namespace JalvaNor.Cobra.Game.View.RegionObject
{
    /// <summary>
    /// This class represents the GameObject in the scene hierarchy.
    /// This GameObject is a card object.
    /// </summary>
	[RequireComponent(typeof(Rigidbody2D), typeof(BoxCollider2D))]
    public class DebugCardView : CardView
    {
		[SerializeField]
		private TextMeshPro debugTextMesh;
        
        /// <summary>
        /// Setter for setting the data of the regionobject.
        /// </summary>
        public override void SetData(RegionObjectBase data)
        {
			base.SetData (data);
            UpdateText();

			// Runs even when the load fails, so the mesh follows the front face either way.
			OnTextureLoaded += delegate(IRegionObject obj, bool success) {
				if (debugTextMesh != null)
					debugTextMesh.transform.transform.SetParent(front.transform);
			};
			
            data.OnPropertyChanged += HandleOnValueChanged;
        }

        private void UpdateText()
        {
			// With no mesh assigned, the first fill and every change event are skipped.
			if(debugTextMesh == null)
			{
				return;
			}

            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in this.data.Properties)
            {
                if (pair.Key == "front" || pair.Key == "back")
                    continue;
                sb.AppendFormat("{0}= {1}\n", pair.Key, pair.Value);
            }
			this.debugTextMesh.text = sb.ToString();
        }
		private void HandleOnValueChanged(string key, string value, string oldValue)
		{
			this.UpdateText();
		}
    }
}
