// Stand-in for TextMesh Pro (namespace TMPro): TMP_Text and its 3D and UI forms, TMP_InputField,
// TMP_FontAsset and TextAlignmentOptions. Nothing is drawn: texts keep their strings, and their
// bounds are measured from the string, the font size and the line count, so code that fits text
// to a box gets sizes that grow with the text. The project's own TMPro file holds the other enums.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TMP_FontAsset font;

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }

        /// <summary>The overflow mode (a TextOverflowModes value of the project's TMPro enums).</summary>
        public Enum OverflowMode { get; set; }

        /// <summary>Height of a line per point of font size, in the text's local units.</summary>
        protected abstract float UnitsPerPoint { get; }

        /// <summary>The box the characters fill, in local units: half the font size a character,
        /// the font size a line; empty text has empty bounds.</summary>
        public Bounds bounds
        {
            get
            {
                string[] lines = m_text.Split('\n');
                int longest = 0;
                foreach (string l in lines) longest = Math.Max(longest, l.Length);
                if (longest == 0) return new Bounds(Vector3.zero, Vector3.zero);
                float line = fontSize * UnitsPerPoint;
                return new Bounds(Vector3.zero, new Vector3(longest * line * 0.5f, lines.Length * line, 0f));
            }
        }
    }

    /// <summary>The 3D text: a line of font size 10 is one world unit tall.</summary>
    public class TextMeshPro : TMP_Text
    {
        protected override float UnitsPerPoint { get { return 0.1f; } }
    }

    /// <summary>The UI text: a line is its font size in canvas units.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
        protected override float UnitsPerPoint { get { return 1f; } }
    }

    /// <summary>The text field: the UI InputField's text, events and typing through Type().</summary>
    public class TMP_InputField : UnityEngine.UI.InputField { }
}
