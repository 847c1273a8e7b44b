/*
 * Runs one shared modal alert, found or instantiated on first use, that survives scene loads and
 * shows a title, text, spinner and up to two buttons over the main camera. The Show overloads fill
 * the parts through the Set methods and then call Show(), which positions the alert in front of
 * Camera.main, turns on blur and zeroes the tk2d UI camera's raycast mask. Close clears every
 * part, hides the canvas, disables blur and grayscale, and puts the saved raycast mask back.
 * Button presses and Escape both route through Close, and the button callbacks live in static
 * fields.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;
using UnityStandardAssets.ImageEffects;

public class UIAlertView : MonoBehaviour {
    private static UIAlertView _singleton;

    [SerializeField]
    private Canvas _canvas;
    [SerializeField]
    private GameObject _titleContainer;
    [SerializeField]
    private LocalizedUIText _titleTextField;
    [SerializeField]
    private GameObject _loadingImage;
    [SerializeField]
    private GameObject _textContainer;
    [SerializeField]
    private LocalizedUIText _textField;
    [SerializeField]
    private LocalizedUIButton _primaryButton;
    [SerializeField]
    private LocalizedUIButton _secondaryButton;
    [SerializeField]
    private UnityEngine.UI.Image _background;
    [SerializeField]
    private UnityEngine.UI.Image _coloredBackground;

    /// <summary>
    /// Static, so one pair of callbacks is shared no matter which instance set them;
    /// SetPrimaryButton and SetSecondaryButton replace them.
    /// </summary>
    private static Action _primaryCallback;
    private static Action _secondaryCallback;

    [SerializeField]
    private Shader _blurShader;
    [SerializeField]
    private float _speed = 360f;
    [SerializeField]
    private bool _showBlur = true;

    /// <summary>
    /// Holds the tk2d UI camera's raycast mask while the alert is open, so Close can restore it.
    /// </summary>
    private LayerMask _raycastLayerMask = 1; // Deafult

    public static UIAlertView Singleton
    {
        get
        {
            // First access prefers an alert already in the scene and loads the UIAlertView prefab
            // from Resources only when none exists.
            if (_singleton == null)
            {
                _singleton = FindObjectOfType<UIAlertView>();
                if (_singleton == null)
                {
                    UnityEngine.Object original = Resources.Load("UIAlertView");
                    GameObject go = Instantiate(original) as GameObject;
                    _singleton = go.GetComponent<UIAlertView>();
                }

                DontDestroyOnLoad(_singleton.gameObject);

                //In this strategy the alert is always visible, but
                // we want to show only a for a moment.
                _singleton.GetComponent<Camera>().cullingMask = 0; //show nothing
                GeneralUtil.ShowMask(_singleton.GetComponent<Camera>(), LayerMask.NameToLayer("UIAlertView"));

                // Close leaves the new instance hidden and cleared, so nothing appears until a
                // Show call.
                _singleton.Close();
            }
            return _singleton;
        }
    }

    void Update(){

        // Escape acts only while the canvas is active, and the press is deferred to the end of the
        // frame through LateClose.
        if (Input.GetKeyDown(KeyCode.Escape) && Visible) {

            StartCoroutine(LateClose());
        }

		if (_loadingImage != null){
		  _loadingImage.transform.Rotate(Vector3.back, _speed * Time.deltaTime);
		}
	}

    IEnumerator LateClose()
    {
        yield return new WaitForEndOfFrame();

        // Escape counts as the secondary button when one is shown and otherwise as the primary
        // one, so the matching callback runs as if that button were clicked.
        if (ShowSecondaryButton)
        {
            SecondaryButtonPressed();
        }
        else
        {
            PrimaryButtonPressed();
        }

    }
	
	public void Show(string text, bool showLoader){
        // Empty button texts hide both buttons, leaving a text-only alert that Escape still closes
        // through PrimaryButtonPressed.
        Show(text, showLoader, string.Empty, null, string.Empty, null);
    }

    public void ShowError( string text, string primaryButtonText)
    {
        // The error alert has a single primary button with no callback, and the error sound plays
        // as it opens.
        Show(text, false, primaryButtonText, null);
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/error", null);
    }
    
    public void Show(string text, bool showLoader, string primaryButtonText, Action primaryCallback){
        Show(text, showLoader, primaryButtonText, primaryCallback, string.Empty, null);
    }
    
    /// <summary>
    /// This path always clears the title, so a titled alert needs SetTitle followed by Show().
    /// </summary>
    public void Show(string text, bool showLoader, string primaryButtonText, Action primaryCallback, string secondaryButtonText, Action secondaryCallback = null){
        SetTitle(string.Empty);
        SetText(text);
        ShowLoader = showLoader;
        SetPrimaryButton(primaryButtonText, primaryCallback);
        SetSecondaryButton(secondaryButtonText, secondaryCallback);
        Show();
    }

    public void ShowSimpleLoader()
    {
        // With all three flags false, the spinner appears without blur or either background.
        ShowSimpleLoader(false, false, false);
    }

    public void ShowSimpleLoader(bool showBlur, bool showBackground, bool showColoredBackground)
    {
        SetTitle(string.Empty);
        SetText(string.Empty);
        ShowLoader = true;
        SetPrimaryButton(string.Empty);
        SetSecondaryButton(string.Empty);
        // These flags stay set until Clear, which Close calls and which switches all three back
        // on.
        ShowBlur = showBlur;
        ShowBackground = showBackground;
        ShowColoredBackground = showColoredBackground;
        Show();
    }

    void OnLevelWasLoaded(int level)
    {
        // Runs after a scene load; because the alert survives the load, it has to attach again to
        // the new main camera.
        if (Camera.main)
        {
            BoxCollider bc = _canvas.GetComponent<BoxCollider>();
            Vector2 size = _canvas.GetComponent<RectTransform>().sizeDelta;
            // Keeps the canvas BoxCollider the same size as the canvas rect.
            bc.size = new Vector3(size.x, size.y);

            GeneralUtil.HideMask(Camera.main, LayerMask.NameToLayer("UIAlertView"));

			Blur blur = Camera.main.GetComponent<Blur>();
			if (blur == null)
			{
				blur = Camera.main.gameObject.AddComponent<Blur>();
				blur.blurShader = _blurShader;
				// A freshly added Blur is enabled only when the alert is open and blur is wanted;
				// an existing Blur is left untouched here.
				blur.enabled = _canvas.gameObject.activeSelf && _showBlur;
			}

            tk2dUICamera uiCam = Camera.main.GetComponent<tk2dUICamera>();
            if (uiCam != null)
            {
                // The new camera's mask is recorded here, and if the alert is already open,
                // raycasts to the scene are blocked at once by zeroing it.
                _raycastLayerMask = uiCam.FilteredMask;

                if (_canvas.gameObject.activeSelf)
                {
                    uiCam.AssignRaycastLayerMask(0);
                }
            }
        }
        else
        {
            // With no main camera, the alert is placed at the world origin.
            _singleton.transform.position = Vector3.zero;
        }
    }

    public void Clear(){

        // Resets every part to its default: no title, text, spinner or buttons, a white spinner,
        // and blur and both backgrounds switched back on. Clear does not hide the canvas.
        LoaderColor = Color.white;

        SetTitle(string.Empty);
        ShowLoader = false;
        SetText(string.Empty);
        SetPrimaryButton(string.Empty);
        SetSecondaryButton(string.Empty);
        ShowBlur = true;
        ShowBackground = true;
        ShowColoredBackground = true;
    }

    public void SetTitle(string title){
        if (_titleContainer != null) {
            // An empty title or a missing text field hides the title container, while a missing
            // container only logs a warning and changes nothing.
            if (title.IsNullOrEmpty() || _titleTextField == null) {
                ShowTitle = false;
            }
            else if (_titleTextField != null) {
                _titleTextField.Key = title;
                ShowTitle = true;
            }
        } else {
            DebugConsole.LogWarning ("Trying to set title, but the title container is null", this.gameObject);
        }
    }
    
    public void SetText(string text){
        if (_textContainer != null) {
            if (text.IsNullOrEmpty() || _textField == null) {
                ShowText = false;
            }
            else if (_textField != null) {
                _textField.Key = text;
                ShowText = true;
            }
        } else {
            DebugConsole.LogWarning("Trying to set text, but the text container is null", this.gameObject);
        }
    }

    public void SetSecondaryButtonText(string text)
    {
        if (_secondaryButton != null)
        {
            // Changes only the label; the button's visibility and callback are left as they are.
            _secondaryButton.UIText.Key = text;
        }
        else
        {
            DebugConsole.LogWarning("Trying to set secondary button, but the secondary button is null", this.gameObject);
        }
    }

    public void SetPrimaryButton(string text){
        SetPrimaryButton(text, null);
    }
    
    /// <summary>
    /// An empty text hides the button and clears the callback. Callbacks are static, so
    /// they are shared by every instance.
    /// </summary>
    public void SetPrimaryButton(string text, Action callback){
        if (_primaryButton != null) {
            if (text.IsNullOrEmpty()) {
                ShowPrimaryButton = false;
                _primaryCallback = null;
            } else {
                _primaryButton.UIText.Key = text;
                _primaryCallback = callback;
                ShowPrimaryButton = true;
            }
        } else {
            DebugConsole.LogWarning("Trying to set primary button, but the primary button is null", this.gameObject);
        }
    }

    public void SetSecondaryButton(string text){
        SetSecondaryButton(text, null);
    }

    public void SetSecondaryButton(string text, Action callback){
        if (_secondaryButton != null) {
            if (text.IsNullOrEmpty()) {
                ShowSecondaryButton = false;
            } else {
                _secondaryButton.UIText.Key = text;
                _secondaryCallback = callback;
                ShowSecondaryButton = true;
            }
        } else {
            DebugConsole.LogWarning("Trying to set secondary button, but the secondary button is null", this.gameObject);
        }
    }

    public void AutoCloseAfterTime(float seconds){
        // Close is called by name after the delay. Because Close cancels any pending call, closing
        // earlier also drops the timer.
        Invoke("Close", seconds);
    }

    public void ShowSimple(string text){
        // Works on Singleton rather than this instance: it clears all parts, then shows the text
        // with one OK button and no callback.
        Singleton.Clear();
        Singleton.SetText (text);
        Singleton.SetPrimaryButton ("general.popup.ok");
        Singleton.Show();
    }

    public void Show(){

        if (Camera.main)
        {
            // The alert sits at the camera's position, moved along world z by the near clip
            // distance.
            _singleton.transform.position = new Vector3(Camera.main.transform.position.x,
                                                        Camera.main.transform.position.y,
                                                        Camera.main.transform.position.z + Camera.main.nearClipPlane);

            Blur blur = Camera.main.GetComponent<Blur>();
            if (blur != null)
            {
                blur.enabled = _showBlur;
            }
            else
            {
                blur = Camera.main.gameObject.AddComponent<Blur>();
                blur.blurShader = _blurShader;
                blur.enabled = _showBlur;
            }

            tk2dUICamera uiCam = Camera.main.GetComponent<tk2dUICamera>();
            // The mask is saved and zeroed only when the alert was hidden, so calling Show on an
            // open alert does not overwrite the saved mask with 0.
            if (uiCam != null && !_canvas.gameObject.activeSelf)
            {
                _raycastLayerMask = uiCam.FilteredMask;
                uiCam.AssignRaycastLayerMask(0);
            }

        }
        else
        {
            _singleton.transform.position = Vector3.zero;
        }

        // Activating the canvas makes Visible true, which in turn enables Escape handling in
        // Update.
        _canvas.gameObject.SetActive (true);
    }

    public void Close(){
        // Cancels a pending AutoCloseAfterTime so it cannot close a later alert.
        CancelInvoke("Close");
        Clear ();
        _canvas.gameObject.SetActive (false);

        if (Camera.main)
        {
            Blur blur = Camera.main.GetComponent<Blur>();
            if (blur != null)
            {
                blur.enabled = false;
            }

            Grayscale gray = Camera.main.GetComponent<Grayscale>();
            if (gray != null)
            {
                gray.enabled = false;
            }

            tk2dUICamera uiCam = Camera.main.GetComponent<tk2dUICamera>();
            if (uiCam != null)
            {
                // Restores the mask saved by Show or OnLevelWasLoaded; before any save, this is
                // the initial value 1.
                uiCam.AssignRaycastLayerMask(_raycastLayerMask);
            }
        }

    }

    /// <summary>
    /// Reports the canvas's active state, the same check Show, ShowBlur and OnLevelWasLoaded use to
    /// tell whether the alert is open.
    /// </summary>
    public bool Visible {
        get { 
            return _canvas.gameObject.activeSelf;
        }
    }

    public bool ShowTitle {
        get { 
            return _titleContainer.activeSelf;
        }
        set {
            _titleContainer.SetActive(value);
        }
    }

    public bool ShowLoader {
        get { 
            return _loadingImage.activeSelf;
        }
        set {
            _loadingImage.SetActive(value);
        }
    }

    public bool ShowText {
        get { 
            return _textContainer.activeSelf;
        }
        set {
            _textContainer.SetActive(value);
        }
    }

    public bool ShowPrimaryButton {
        get { 
            return _primaryButton.gameObject.activeSelf;
        }
        set {
            _primaryButton.gameObject.SetActive(value);
        }
    }

    public bool ShowSecondaryButton {
        get { 
            return _secondaryButton.gameObject.activeSelf;
        }
        set {
            _secondaryButton.gameObject.SetActive(value);
        }
    }

    public void PrimaryButtonPressed(){
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/button_click", null);
        // The callback runs after Close, so it may show a new alert; Close has already cleared the
        // texts and buttons.
        Action callback = _primaryCallback;
        Close ();
        if (callback != null) {
            callback ();
        }
    }
    
    public void SecondaryButtonPressed(){
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/button_click", null);
        // Unlike the primary path, the secondary callback runs before Close, so Close then clears
        // and hides whatever the alert shows at that point.
        if (_secondaryCallback != null) {
            _secondaryCallback ();
        }
        Close ();
    }

    public bool ShowBlur{
        get {
            return _showBlur;
        }
        set {
            _showBlur = value;

            if (Camera.main)
            {
                Blur blur = Camera.main.GetComponent<Blur>();
                if (blur != null)
                {
                    // Blur turns on only while the canvas is active; if the flag is set while the
                    // alert is hidden, it takes effect at the next Show.
                    blur.enabled = _canvas.gameObject.activeSelf && _showBlur;
                }
            }
        }
    }

    public bool ShowBackground
    {
        get
        {
            return _background.enabled;
        }
        set
        {
            _background.enabled = value;
        }
    }

    public bool ShowColoredBackground
    {
        get
        {
            return _coloredBackground.enabled;
        }
        set
        {
            _coloredBackground.enabled = value;
        }
    }

    public Color LoaderColor{
        get {
            // Inactive children are searched too. The getter reads only the first Image and falls
            // back to white when there is none, while the setter tints all of them.
            UnityEngine.UI.Image[] imgs = _loadingImage.GetComponentsInChildren<UnityEngine.UI.Image>(true);
            if (imgs.Length > 0)
            {
                return imgs[0].color;
            }
            return Color.white;
        }
        set {
            UnityEngine.UI.Image[] imgs = _loadingImage.GetComponentsInChildren<UnityEngine.UI.Image>(true);
            foreach (UnityEngine.UI.Image img in imgs)
            {
                img.color = value;
            }
        }
    }
}
