/*
 * Sizes two sliced-sprite lines on either side of a title so that lines, title and gaps together
 * span _width. Every frame it measures the title, computes each line's width in pixels and changes
 * the sprites only when that width differs from the last one applied. The Width and Offset setters
 * recompute right away instead of waiting for the next frame.
 */
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

public class TitleWithLine : MonoBehaviour
{
    [SerializeField, HideInInspector]
    private float _offset = 0;
    
    public tk2dSlicedSprite left;
    public tk2dSlicedSprite right;

    private float _previousWidthInPixels = 0;

    [SerializeField, HideInInspector]
    private float _width = 1;

    private void Update()
    {
        InternalUpdate();
    }

    private void InternalUpdate()
    {
        if (right != null || left != null)
        {
            Vector4 dataRect = GeneralUtil.GetDataRect(gameObject, false);
            float titleWidth = dataRect.z - dataRect.x;
            // With _width 10, a title 4 units wide and _offset 0.5, each side gets (10 - 5) / 2 =
            // 2.5 units; a title wider than the space gives a negative result, which becomes 0
            // pixels.
            float width = (_width - (_offset + titleWidth + _offset)) / 2;
            float widthInPixels = Mathf.Max(0, GeneralUtil.UnitsToPixels(width));
            
            // Skipping unchanged widths avoids re-anchoring and resizing the sprites every frame.
            if (widthInPixels != _previousWidthInPixels)
            {
                if (right != null)
                {
                    // The right line is anchored at +_offset and the left at -_offset, so the gaps
                    // mirror each other; ForceUpdate applies the anchor before resizing, and each
                    // sprite needs an AnchorControl component.
                    right.gameObject.GetComponent<AnchorControl>().otherAnchor.AnchorOffset = new Vector2(_offset, 0);
                    right.gameObject.GetComponent<AnchorControl>().ForceUpdate();

                    right.dimensions = new Vector2(widthInPixels, right.dimensions.y);
                }
                if (left != null)
                {
                    left.gameObject.GetComponent<AnchorControl>().otherAnchor.AnchorOffset = new Vector2(-_offset, 0);
                    left.gameObject.GetComponent<AnchorControl>().ForceUpdate();

                    left.dimensions = new Vector2(widthInPixels, left.dimensions.y);
                }
                
                _previousWidthInPixels = widthInPixels;
            }
        }
    }

    public float Width
    {
        get
        {
            return _width;
        }
        set
        {
            _width = value;
            InternalUpdate();
        }
    }

    public float Offset
    {
        get
        {
            return _offset;
        }
        set
        {
            _offset = value;
            InternalUpdate();
        }
    }
}
