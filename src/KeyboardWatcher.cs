/*
 * Each frame it checks the on-screen keyboard area and shifts this transform up when the keyboard
 * appears or changes size. It moves only if the focused legacy or TMP input field would otherwise
 * be hidden, and it resets the offset when the keyboard disappears. The geometry is worked out in
 * world units using the canvas's x scale.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KeyboardWatcher : MonoBehaviour 
{

	/// <summary>
	/// Starting at zero means a frame with no keyboard causes no change.
	/// </summary>
	Vector2 _keyboardDimensions = Vector2.zero;

	void Update() 
	{
		// The layout is recomputed only when the keyboard size changes, not every frame.
		if (_keyboardDimensions != TouchScreenKeyboard.area.size) {
						_keyboardDimensions = TouchScreenKeyboard.area.size; 
						
						if (_keyboardDimensions == Vector2.zero) {
							RevertView();
						} else {
							UpdateView();
						}
				}
	}
	
	void RevertView() {
		transform.localPosition = Vector3.zero;
	}
	
	void UpdateView() {

		Canvas canvas = GetComponentInParent<Canvas>();
		
		// The keyboard's pixel aspect ratio is used to scale its height to the canvas width. For
		// example, 1080x540 gives a ratio of 2, so a canvas 10 wide gets a keyboard 5 high.
		float ratio = 1.0f * _keyboardDimensions.x / _keyboardDimensions.y;

		Rect canvasDimensions = default(Rect);
		
		Rect keyboardDimensions = default(Rect);
		
		Rect remainingDimensions = default(Rect);

		canvasDimensions.size = canvas.GetComponent<RectTransform>().rect.size * canvas.transform.localScale.x;
		canvasDimensions.center = (Vector2)canvas.transform.position;
		
		keyboardDimensions.size = new Vector2(canvasDimensions.size.x, canvasDimensions.size.x / ratio);
		// The keyboard rectangle sits on the canvas's bottom edge.
		keyboardDimensions.center = new Vector2 (canvasDimensions.center.x, (canvasDimensions.center.y - canvasDimensions.size.y / 2.0f) + keyboardDimensions.size.y / 2.0f);

		remainingDimensions.size = new Vector2(canvasDimensions.size.x, canvasDimensions.size.y - keyboardDimensions.height);
		// The remaining rectangle fills the canvas above the keyboard.
		remainingDimensions.center = new Vector2 (canvasDimensions.center.x, canvasDimensions.center.y + canvasDimensions.size.y / 2.0f - remainingDimensions.size.y / 2.0f);
		
		GameObject focussedField = null;
		
		foreach (InputField input in GetComponentsInChildren<InputField>()) {
			if (input.isFocused) {
				focussedField = input.gameObject;
			}
		}

		// TMP fields are checked last, so a focused TMP field wins over a focused legacy one.
		foreach (TMP_InputField input in GetComponentsInChildren<TMP_InputField>())
		{
			if (input.isFocused) {
				focussedField = input.gameObject;
			}
		}
		
		if (focussedField != null){
			
			Rect fieldDimensions = default(Rect);
			
			fieldDimensions.size = focussedField.GetComponent<RectTransform>().rect.size * canvas.transform.localScale.x;
			
			fieldDimensions.center = focussedField.transform.position;
			
			// Nothing moves when both corners of the field already lie in the visible area.
			if (!(remainingDimensions.Contains (fieldDimensions.min) && remainingDimensions.Contains (fieldDimensions.max))) {

				// This offset centres the field in the visible area and is divided by the scale to
				// turn it into local units.
				float delta = (remainingDimensions.center.y - fieldDimensions.center.y) / canvas.transform.localScale.x;

				// If the field's bottom is less than half the visible height above the canvas
				// bottom, the view moves by the full keyboard height instead. With a visible
				// height of 6 and a field bottom 2 above the canvas bottom, 3 > 2 applies.
				if ((remainingDimensions.size.y / 2.0f) > (fieldDimensions.yMin - canvasDimensions.yMin)) { 
					delta = keyboardDimensions.size.y / canvas.transform.localScale.x;
				}
				
				transform.localPosition = new Vector3(0.0f, delta, 0.0f);
				
			}

		}
	}
}
