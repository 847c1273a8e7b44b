/*
 * Keeps a sliced sprite sized and placed against other objects on every frame, in play mode and in
 * the editor. Each Update first sets this sprite's dimensions from a parent sliced sprite's
 * dimensions minus this object's margins. It then reads a rectangle from the anchor object through
 * GeneralUtil.GetDataRect, picks one of nine anchor points inside it and moves this transform
 * there, plus an offset. Both steps share the margins component cached in Start.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;

/// <summary>
/// Unity adds a GameObjectMargins when this component is added, so the lookup in Start normally
/// finds one.
/// </summary>
[RequireComponent(typeof(GameObjectMargins))]
[ExecuteInEditMode]
public class SlicedSpriteControl : MonoBehaviour {

    /// <summary>
    /// When set, the width follows the parent's width less the raw margin width; otherwise the
    /// sprite keeps its current width.
    /// </summary>
    public bool _autoWidth;
    public bool _autoHeight;

    /// <summary>
    /// Added in world space after the anchor position is chosen, and also applied on axes that are
    /// not anchored.
    /// </summary>
    public Vector3  _offset             = Vector3.zero;

    /// <summary>
    /// Without this, or without a sliced sprite on this object, the sizing step is skipped.
    /// </summary>
    public tk2dSlicedSprite     _parentSlicedSprite = null;

    public GameObject           _anchorTo           = null;
    
    public TextAnchor           _anchorPoint        = TextAnchor.MiddleCenter;
    public bool                 _anchorUseChildren  = true;
    public bool                 _anchorUseMargins   = true;
    public bool                 _anchorUseInactiveObjects = true;

    /// <summary>
    /// When false, that world coordinate keeps its current value and only the offset is added.
    /// </summary>
    public bool                 _anchorX            = true;
    public bool                 _anchorY            = true;

    private tk2dSlicedSprite    _thisSlicedSprite   = null;
    /// <summary>
    /// Public, but Start overwrites it with this object's own component.
    /// </summary>
    public GameObjectMargins    _margins            = null;


    // Use this for initialization
    void Start ()
    {
        // Stays null if this object has no tk2dSlicedSprite, which turns sizing off.
        _thisSlicedSprite   = GetComponent<tk2dSlicedSprite>();
        _margins            = GetComponent<GameObjectMargins>();
    }
	
	// Update is called once per frame
	void Update () 
    {
        // Control slice sprite dimensions. --- Begin
        
        if (_thisSlicedSprite != null && 
            _parentSlicedSprite != null)
        {
            float width = 0f;
            float height = 0f;

            if (_margins != null)
            {
                width = _margins       .RawMarginWidth;
                height= _margins       .RawMarginHeight;
            }

            // Example: parent 200 by 100 with raw margins 20 by 10 gives 180 by 90.
            if( _autoWidth && _autoHeight)
            {
                _thisSlicedSprite.dimensions = new Vector2(_parentSlicedSprite.dimensions.x - width, _parentSlicedSprite.dimensions.y - height);
            }
            else
            {
                // Only one flag is set here, so the other axis keeps this sprite's current value.
                if( _autoWidth)
                {
                    _thisSlicedSprite.dimensions = new Vector2(_parentSlicedSprite.dimensions.x - width, _thisSlicedSprite.dimensions.y);
                }
                else if( _autoHeight)
                {
                    _thisSlicedSprite.dimensions = new Vector2(_thisSlicedSprite.dimensions.x, _parentSlicedSprite.dimensions.y - height);
                }
            }
        }

        // Control slice sprite dimensions. --- End

        // Control sliced sprite position. --- Begin

        if( _anchorTo != null)
        {
            // Margin x, y, z and w are used below as the left, top, right and bottom insets.
            Vector4 margin = Vector4.zero;

            if (_margins != null)
            {
                margin = new Vector4(
                        _margins.Margins.x,
                        _margins.Margins.y,
                        _margins.Margins.z,
                        _margins.Margins.w);
            }

            // The cases below use x and z as the horizontal edges and y and w as the vertical
            // edges, with y above w.
            Vector4 anchorTo    = GeneralUtil.GetDataRect( _anchorTo,
                                                           _anchorUseChildren,
                                                           _anchorUseMargins,
                                                           _anchorUseInactiveObjects);

            // The z coordinate is always kept from the current position.
            Vector3 pos = Vector3.zero;

            switch (_anchorPoint)
            {
                // Edge anchors move inward by the margin on their own side: x adds the left inset
                // and y subtracts the top inset.
                case TextAnchor.UpperLeft:   pos = new Vector3( _anchorX ? anchorTo.x + margin.x : this.transform.position.x                      ,
                                                            _anchorY ? anchorTo.y - margin.y : this.transform.position.y                      ,
                                                            this.transform.position.z);
                break;

                // Center anchors use the rectangle's midpoint and ignore margins on that axis.
                case TextAnchor.UpperCenter:    pos = new Vector3( _anchorX ? anchorTo.x + (anchorTo.z- anchorTo.x) / 2f : this.transform.position.x                     ,
                                                            _anchorY ? anchorTo.y - margin.y : this.transform.position.y                      ,
                                                            this.transform.position.z);
                break;

                // Example: left 10, right 110 and right inset 5 give x = 105.
                case TextAnchor.UpperRight:   pos = new Vector3( _anchorX ? anchorTo.z - margin.z : this.transform.position.x                     ,
                                                            _anchorY ? anchorTo.y - margin.y : this.transform.position.y                      ,
                                                            this.transform.position.z);
                break;

                case TextAnchor.MiddleLeft:     pos = new Vector3( _anchorX ? anchorTo.x + margin.x : this.transform.position.x                      ,
                                                            _anchorY ? anchorTo.w + (anchorTo.y - anchorTo.w) / 2f : this.transform.position.y,
                                                            this.transform.position.z);
                break;

                case TextAnchor.MiddleCenter:   pos = new Vector3( _anchorX ? anchorTo.x + (anchorTo.z- anchorTo.x) / 2f : this.transform.position.x                     ,
                                                            _anchorY ? anchorTo.w + (anchorTo.y - anchorTo.w) / 2f : this.transform.position.y,
                                                            this.transform.position.z);
                break;

                case TextAnchor.MiddleRight:    pos = new Vector3( _anchorX ? anchorTo.z - margin.z : this.transform.position.x                     ,
                                                            _anchorY ? anchorTo.w + (anchorTo.y - anchorTo.w) / 2f : this.transform.position.y,
                                                            this.transform.position.z);
                break;

                case TextAnchor.LowerLeft:    pos = new Vector3( _anchorX ? anchorTo.x + margin.x : this.transform.position.x                     ,
                                                            _anchorY ? anchorTo.w + margin.w : this.transform.position.y                      ,
                                                            this.transform.position.z);
                break;

                case TextAnchor.LowerCenter:  pos = new Vector3( _anchorX ? anchorTo.x + (anchorTo.z- anchorTo.x) / 2f : this.transform.position.x                     ,
                                                            _anchorY ? anchorTo.w + margin.w : this.transform.position.y                      ,
                                                            this.transform.position.z);
                break;

                case TextAnchor.LowerRight:   pos = new Vector3( _anchorX ? anchorTo.z - margin.z : this.transform.position.x                     ,
                                                            _anchorY ? anchorTo.w + margin.w : this.transform.position.y                      ,
                                                            this.transform.position.z);
                break;

                // Reached only for a value outside the nine anchors; the position and offset are
                // then left untouched this frame.
                default:
                return;
            }

            // Re-adding the offset each frame does not stack, since pos is rebuilt from the
            // rectangle or the current position.
            pos             += _offset;
            this.transform  .position = pos;
        }

        // Control sliced sprite position. --- End
    }
}
