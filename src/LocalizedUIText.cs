/*
 * Keeps a TextMeshProUGUI's text equal to LanguageManager's value for a key and argument list.
 * Setting Key or Args, or calling SetKey, rewrites the text at once. While the component is
 * enabled it also rewrites the text on each LanguageManager.OnChange event. ExecuteInEditMode lets
 * OnEnable run in the editor as well.
 */
using TMPro;
using Jalvanor.Thylacine.Commons.Managers;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedUIText : MonoBehaviour
{
    [SerializeField]
    protected string _key = string.Empty;

    [SerializeField]
    protected string[] _args = null;

    protected TextMeshProUGUI _textmesh = null;

    public string Key
    {
        get { return _key; }
        set
        {
            _key = value;
            UpdateText();
        }
    }

    public string[] Args
    {
        get { return _args; }
        set
        {
            _args = value;
            UpdateText();
        }
    }

    public string LocalizedText
    {
        get { return LanguageManager.Singleton.GetValue(Key, Args); }
    }

    public TextMeshProUGUI Textmesh
    {
        get
        {
            // The lookup is cached after the first call; RequireComponent keeps the
            // TextMeshProUGUI present.
            if(_textmesh == null)
            {
                _textmesh = GetComponent<TextMeshProUGUI>();
            }
            return _textmesh;
        }
    }

    protected void OnEnable()
    {
        UpdateText();
        // Paired with the removal in OnDisable, so repeated enabling never leaves two handlers,
        // and disabled objects are not updated.
        LanguageManager.OnChange += HandleOnChange;
        UpdateText();
    }

    protected void OnDisable()
    {
        LanguageManager.OnChange -= HandleOnChange;
    }

    void HandleOnChange()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        if(Textmesh != null)
        {
            Textmesh.text = LocalizedText;
        }

    }

    /// <summary>
    /// Sets both values before a single update; setting Key and then Args through the properties
    /// would redraw twice.
    /// </summary>
    public void SetKey(string key, params string[] args)
    {
        _key = key;
        _args = args;
        UpdateText();
    }
}
