using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using Jalvanor.Thylacine.Commons.View;
using System;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View.RegionObject
{
  /// <summary>
  /// Carries no arguments and returns nothing, so a handler must capture any card, region or state
  /// it needs when it is created. The call itself cannot tell the handler which object finished
  /// moving.
  /// </summary>
  public delegate void CardMoveComplete();

  /// <summary>
  /// Defines the contract for an object that can be controlled by a Region,
  /// </summary>
  /// <remarks>Used by Regions to manage the contained IRegionObjects.</remarks>
	public interface IRegionObject : ICardManageable, ICardInput
	{
		/// <summary>
		/// Occurs when a texture requested with <see cref="SetData"/> has finished loading.
		/// </summary>
		/// <remarks>
		/// <para>Event will immediately be dispatched after adding a listener if the texture was previously loaded.</para>
		/// </remarks>
		event OnTextureLoadedHandler OnTextureLoaded;
    /// <summary>
    /// Sets the RegionObjects properties based on the provided RegionObjectData.
    /// </summary>
    /// <param name="data">The RegionObjectData used to set the objects properties.</param>
    void SetData (RegionObjectBase data);

    /// <summary>
    /// Gets the RegionObjectBase on which this object is based.
    /// </summary>
    RegionObjectBase GetData ();

    /// <summary>
    /// Enables this instance.
    /// </summary>
    void Enable ();

    /// <summary>
    /// Disables this instance.
    /// </summary>
    void Disable ();

    /// <summary>
    /// Determines whether this instance is enabled.
    /// </summary>
    /// <returns></returns>
    bool IsEnabled ();

    /// <summary>
    /// Stops any movement this instance is performing.
    /// </summary>
    void StopMovement ();

		/// <summary>
		/// Returns the dimensions of this instance as Collider bounds.
		/// </summary>
		/// <returns></returns>
		Bounds GetBounds();

		/// <summary>
		/// Sets the Z position of this instance.
		/// </summary>
		/// <param name="pos">Position.</param>
		void SetZpos(float pos);

    /// <summary>
    /// Returns the current Z position of this instance.
    /// </summary>
    /// <returns></returns>
    float GetZpos ();

    /// <summary>
    /// Increments the Z position by the specified amount.
    /// </summary>
    /// <param name="offset">The amount to move the object in Z space.</param>
    void IncrementZpos (float offset);

    /// <summary>
    /// Returns the calculated Z position for the specified index.
    /// </summary>
    /// <param name="index">The position of the card in a stack from 0.</param>
    float GetCardZPosForIndex(int index);

    /// <summary>
    /// Returns the calculated Z position for the specified index.
    /// <remarks>Required for Multiple IRegionObjects per position grouping. EG Crib Games</remarks>  
    /// </summary>
    /// <param name="index">The position of the card in a stack from 0.</param>
    float GetCardZPosForIndex(IRegionObject obj, int index);

    /// <summary>
    /// Sets the queued position and rotation for the next layout.
    /// </summary>
    void SetQueuedPosition (Vector3 position);
		/// <summary>
		/// Counterpart of SetQueuedPosition: the stored rotation waits for the next layout rather
		/// than applying now. HasQueuedLayout reports whether one is pending and GetQueuedRotation
		/// reads it back. ResetQueuedLayout clears position and rotation together, so calling it
		/// drops a queued position too. StopiTweenMoveTo belongs to the same flow, so that a placed
		/// object does not animate from a stale position.
		/// </summary>
		void SetQueuedRotation (Vector3 rotation);

    /// <summary>
    /// Indicates whether there is a queued position/rotation that will be applied during the next layout.
    /// </summary>
    /// <returns>True if there is a queued position/rotation.</returns>
    bool HasQueuedLayout ();

    /// <summary>
    /// Resets the queued position/rotation.
    /// </summary>
    void ResetQueuedLayout ();

    /// <summary>
    /// Gets the queued position.
    /// </summary>
    /// <returns></returns>
    Vector3 GetQueuedPosition ();

    /// <summary>
    /// Gets the queued rotation.
    /// </summary>
    /// <returns></returns>
    Vector3 GetQueuedRotation ();

    /// <summary>
    /// Sets the base scale for the object. Scaling on a per region basis is managed as a combination of this base scale and then the regions own layout scaling.
    /// </summary>
    /// <param name="baseScale"></param>
    void SetBaseScale (float baseScale);

    /// <summary>
    /// Gets the current position.
    /// </summary>
    Vector3 GetPos ();

    /// <summary>
    /// Sets the current position.
    /// </summary>
    /// <param name="pos">The position.</param>
    void SetPos (Vector3 pos);

    /// <summary>
    /// Get the current rotation.
    /// </summary>
    Vector3 GetRot ();

    /// <summary>
    /// Sets the scale.
    /// </summary>
    void SetScale (float scale);

    /// <summary>
    /// Perform a visual drop onto a grid.
    /// </summary>
    void Drop ();

    /// <summary>
    /// Moves the RegionObject from its previous position and rotation to a new absolute position and rotation from any depth
    /// </summary>
    void Place (Vector3 pos, Vector3 rot);

    /// <summary>
    /// Stops the Itween Move To And Resets the Object.
    /// To be used to manage queued layout and then during place objects are stopped from animating from incorrect positions.
    /// </summary>
    void StopiTweenMoveTo ();

    /// <summary>
    /// Rotates this instance and dispatches a multiplayer event notifying of rotation.
    /// </summary>
    void Rotate ();
    /// <summary>
    /// Rotates this instance and optionally dispatches a multiplayer event notifying of rotation.
    /// </summary>
    /// <param name="dispatchMultiplayerEvent">if set to <c>true</c> will dispatch notification for multiplayer events.</param>
    void Rotate (bool dispatchMultiplayerEvent);

    /// <summary>
    /// Sets the RegionObject to be rotatable or not rotatable.
    /// </summary>
    /// <param name="rotatable">if set to <c>true</c> will be set to rotatable.</param>
    void SetRotatable (bool rotatable);

    /// <summary>
    /// Shows the front of the card (used for card games).
    /// </summary>
    void FaceUp ();

    /// <summary>
    /// Shows the back of the card (used for card games).
    /// </summary>
    void FaceDown ();

    /// <summary>
    /// Determines whether the the front of the card is displayed (used for card games).
    /// </summary>
    /// <returns>True if the front of the card is displayed.</returns>
    bool IsFaceUp ();

    /// <summary>
    /// Sets the current Region that this RegionObject currently resides within.
    /// </summary>
    /// <param name="region">The current Region.</param>
    void SetCurrentRegion (IRegion region);

    /// <summary>
    /// Gets the current Region that this RegionObject currently resides within.
    /// </summary>
    IRegion GetCurrentRegion();

    /// <summary>
    /// Gets the previous Region that this RegionObject was in before entering the current Region.
    /// </summary>
    IRegion GetPreviousRegion ();

    /// <summary>
    /// Sets the current owner of this region object.
    /// NOTE:: Only used in multiplayer. for single player use SetCurrentRegion and SetRegionCache
    /// </summary>
    /// <param name="owner">Owner.</param>
    void SetOwner(CobraPlayer owner);
   
    /// <summary>
    /// Gets the current owner of this region object.
    /// NOTE:: Only used in multiplayer. for single player use GetCurrentRegion and GetRegionCache
    /// </summary>
    /// <returns>The owner.</returns>
    CobraPlayer GetOwner();

    /// <summary>
    /// UnityEngine.Color channels run from 0 to 1, not 0 to 255, so a half-grey tint is new
    /// Color(0.5f, 0.5f, 0.5f). With that three-argument constructor, alpha defaults to 1.
    /// </summary>
    void SetFrontColor(Color c);

    /// <summary>
    /// Hands back a Unity GameObject for access this interface does not cover. A destroyed Unity
    /// object compares equal to null through Unity's overloaded == while the reference still
    /// exists. Callers keeping it across frames or scene loads should test it before use, and the
    /// ?. operator bypasses that overload.
    /// </summary>
    GameObject GetGameObject();    
  }

	/// <summary>
	/// Fired when Texture is finished Loading
	/// </summary>
	public delegate void OnTextureLoadedHandler(IRegionObject obj, bool success);
		
}
