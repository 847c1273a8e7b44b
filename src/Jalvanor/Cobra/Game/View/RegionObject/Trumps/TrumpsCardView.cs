using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;

using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Game.Model.RegionObject.Trumps;
using JalvaNor.Cobra.Game.Manager.Trumps;

namespace JalvaNor.Cobra.Game.View.RegionObject.Trumps
{
	/// <summary>
	/// This class extends the CardView. Which extends the RegionObjectView and represents a GameObject in the scene.
	/// This GameObject is a card object.
	/// </summary>
	[RequireComponent(typeof(Rigidbody2D), typeof(BoxCollider2D))]
	public class TrumpsCardView : CardView
	{
		/// <summary>
		/// The tk2dTextMesh that represents the field for the collection and number.
		/// </summary>
		public tk2dTextMesh _collectionAndNumberTextMesh;
	
		/// <summary>
		/// The tk2dTextMesh that represents the field for the name.
		/// </summary>
		public tk2dTextMesh _nameTextMesh;
		
		/// <summary>
		/// The tk2dTextMesh that represents the field for the info.
		/// </summary>
		public tk2dTextMesh _infoTextMesh;
		
		/// <summary>
		/// The tk2dTextMesh that represents the field for the copyright.
		/// </summary>
		public tk2dTextMesh _copyrightTextMesh;
	
		/// <summary>
		/// The tk2dSpriteFromTexture that represents the field for the image.
		/// </summary>
		public tk2dSpriteFromTexture _image;

        /// <summary>
        /// The list containing all the unit buttons and their children.
        /// </summary>
        public List<GameObject> _unitButtonList = new List<GameObject>();
		
		/// <summary>
		/// The Start method will be called on the frame the script instance is being enabled, just before any of the Update methods is called the first time.
		/// </summary>
		protected override void Start()
		{
			// cgManager must be a TrumpsCardGameManager here and in OnDestroy, or the cast throws
			// InvalidCastException. The subscription made here is removed in OnDestroy.
			base.Start();
            ((TrumpsCardGameManager)cgManager).OnActivePropertyChanged += HandleOnActivePropertyChanged;
		}

        /// <summary>
        /// This function is called when the MonoBehaviour will be destroyed. 
        /// It is also called when an object is destroyed in the editor.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            ((TrumpsCardGameManager)cgManager).OnActivePropertyChanged -= HandleOnActivePropertyChanged;
        }

		/// <summary>
		/// Setter for setting the data of the regionobject.
		/// </summary>
		/// <param name="data">The data that has to be set.</param>
		public override void SetData(RegionObjectBase data)
		{
			base.SetData(data);

            // Find returns null when there is no child named "FrontChild", and this line then
            // throws.
            gameObject.transform.Find("FrontChild").transform.parent = front.transform;

            // Units and buttons are paired by index, up to the shorter list. Extra units get no
            // text meshes, and extra buttons are left unbound.
            for (int i = 0; i < ((TrumpsCard)data).Units.Count && i < _unitButtonList.Count; i++)
            {
                TrumpsCard card = (TrumpsCard)data;

                Transform amountTransform = _unitButtonList[i].transform.Find("Amount");
                // A button without an "Amount" or "Name" child is skipped, not treated as an
                // error.
                if (amountTransform != null)
                    card.Units[i].AmountTextMesh = amountTransform.GetComponent<tk2dTextMesh>();

                Transform nameTransform = _unitButtonList[i].transform.Find("Name");
                if (nameTransform != null)
                    card.Units[i].NameTextMesh = nameTransform.GetComponent<tk2dTextMesh>();
            }
            
			if(_collectionAndNumberTextMesh != null)
			{
				// The two values are joined with no separator, e.g. "A" and 12 give "A12".
				_collectionAndNumberTextMesh.text = ((TrumpsCard)data).Collection + ((TrumpsCard)data).Number;
			}
			if(_nameTextMesh != null)
			{
				_nameTextMesh.text = ((TrumpsCard)data).Name;
			}
			if(_infoTextMesh != null)
			{
				_infoTextMesh.text = ((TrumpsCard)data).Info;
			}
			if(_copyrightTextMesh != null)
			{
				_copyrightTextMesh.text = ((TrumpsCard)data).Copyright;
			}
			if(_image != null)
			{
                tk2dSpriteCollectionSize explicitVector = tk2dSpriteCollectionSize.Explicit (ResourceManager.ORTHO_SIZE, ResourceManager.TARGET_HEIGHT);
                // Image is used as a Resources path. Resources.Load returns null when nothing is
                // found at that path.
                _image.Create(explicitVector, Resources.Load<Texture2D>(((TrumpsCard)data).Image), tk2dBaseSprite.Anchor.MiddleCenter);
			}
		}
		
		/// <summary>
		/// Fires when the user clicks on the buttons that represents the properties
		/// </summary>
		/// <param name="sender">The object that triggered the event</param>
		public void ClickedAProperty (tk2dUIItem sender)
		{
			// A property can only be picked when Dealer.IsMe() is true and the "compare-me" region
			// is still empty. A sender outside _unitButtonList gives index -1.
			if(((TrumpsCardGameManager)cgManager).Dealer.IsMe() && ((TrumpsCardGameManager)cgManager).GetRegion("compare-me").GetRegionObjectList().Count == 0)
			{
				((TrumpsCardGameManager)cgManager).ActiveProperty = _unitButtonList.IndexOf(sender.gameObject);
			}
		}

        /// <summary>
        /// Handles the OnActivePropertyChanged event of the CGManager.
        /// </summary>
        private void HandleOnActivePropertyChanged()
        {
            for (int i = 0; i < _unitButtonList.Count; i++)
            {
                // Unlike SetData, this assumes every button has an "Amount" child. The active
                // index is shown green and all others white; Commit applies the colour.
                _unitButtonList[i].transform.Find("Amount").GetComponent<tk2dTextMesh>().color = i == ((TrumpsCardGameManager)cgManager).ActiveProperty ? Color.green : Color.white;
                _unitButtonList[i].transform.Find("Amount").GetComponent<tk2dTextMesh>().Commit();
            }
        }
	}
}
