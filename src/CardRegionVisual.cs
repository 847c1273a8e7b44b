/*
 * Fits a localized text label inside this card region, shrinking it by margins and turning it in
 * 90-degree steps. Each setter stores its value and calls UpdateVisual. UpdateVisual rebuilds the
 * label's size, offset and rotation from the stored values and from the position the label had on
 * the first update.
 */
using UnityEngine;

public class CardRegionVisual:MonoBehaviour
{
	[SerializeField] LocalizedUIText _uiText;
	float _rotation = 0;
	/// <summary>
	/// Stored as left, top, right and bottom in x, y, z and w.
	/// </summary>
	Vector4 _margins = Vector4.zero;
	/// <summary>
	/// Captured once, so margin offsets are applied from the original position instead of piling up
	/// across updates.
	/// </summary>
	Vector3? _basePosition;

	void OnEnable ()
	{
		UpdateVisual();
	}

	public void SetText(string key, params string[] args)
	{
		_uiText.SetKey(key, args);
		UpdateVisual();
	}

	/// <summary>
	/// Only changes the TextMeshPro alignment; size and position are left as they are.
	/// </summary>
	public void SetAlignment(TextAnchor alignment)
	{
		switch (alignment)
		{
			case TextAnchor.MiddleCenter:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.Center;
			break;
			
			case TextAnchor.MiddleLeft:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.Left;
			break;
			
			case TextAnchor.UpperCenter:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.Top;
			break;
			
			case TextAnchor.MiddleRight:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.Right;
			break;
			
			case TextAnchor.LowerCenter:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.Bottom;
			break;
			
			case TextAnchor.UpperLeft:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.TopLeft;
			break;
			
			case TextAnchor.UpperRight:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.TopRight;
			break;
			
			case TextAnchor.LowerRight:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.BottomRight;
			break;
			
			case TextAnchor.LowerLeft:
				_uiText.Textmesh.alignment = TMPro.TextAlignmentOptions.BottomLeft;
			break;
			
			default:
			break;
		}
	}

	public void SetMargin(float margin)
	{
		SetMargin(margin, margin, margin, margin);
	}

	/// <summary>
	/// Horizontal sets left and right, and vertical sets top and bottom.
	/// </summary>
	public void SetMargin(float horizontal, float vertical)
	{
		SetMargin(horizontal, vertical, horizontal, vertical);
	}

	public void SetMargin(float left, float top, float right, float bottom)
	{
		_margins = new Vector4(left, top, right, bottom);
		UpdateVisual();
	}

	public void SetRotation(float rotation)
	{
		// Snaps to the nearest quarter turn; for example, 100 becomes 90.
		_rotation = Mathf.RoundToInt(rotation / 90f) * 90f;
		UpdateVisual();
	}

	private void UpdateVisual()
	{
		Vector2 rect = new Vector2(GetComponent<RectTransform>().rect.width, GetComponent<RectTransform>().rect.height);
		
		RectTransform rt = _uiText.GetComponent<RectTransform>();
		if (_basePosition == null) _basePosition = rt.localPosition;
		Vector3 basePos = _basePosition.Value;
		
		if (_rotation % 180 == 0)
		{
			// Margins shrink the label, so a 200 by 100 region with 10 on every side gives 180 by
			// 80. The label is then shifted by half of left minus right and half of bottom minus
			// top, so 20 on the left and 0 on the right moves it 10 to the right.
			rt.sizeDelta = new Vector2(rect.x - (_margins.x + _margins.z), rect.y - (_margins.y + _margins.w));
			
			// to handle rotated text, we try to line up the labels text from left to right
			rt.localPosition = new Vector3(basePos.x + (_margins.x - _margins.z)/2f, 
				basePos.y + (_margins.w - _margins.y)/2f, basePos.z);
			
			rt.localEulerAngles = new Vector3(0,0,_rotation);
		}
		else
		{
			// At 90 or 270 degrees the label's own axes lie across the region's, so width and
			// height swap; the same 200 by 100 region with margins of 10 gives 80 by 180.
			rt.sizeDelta = new Vector2(rect.y - (_margins.y + _margins.w), rect.x - (_margins.x + _margins.z)); // flip for odd steps (1,3)
			
			rt.localPosition = new Vector3(basePos.x + (_margins.x - _margins.z)/2f, 
				basePos.y + (_margins.w - _margins.y)/2f, basePos.z);
			
			rt.localEulerAngles = new Vector3(0,0,_rotation);		
		}
	}

	
}
