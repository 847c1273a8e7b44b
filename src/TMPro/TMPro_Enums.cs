/*
 * Defines shared enums, small structs and internal interfaces for text rendering: caret side,
 * masking and overflow options, tag parsing records, page and sprite bookkeeping, regular and
 * italic font pairs, and contracts for tweening and for rebuildable text elements. The structs
 * hold only indices, lengths, hash codes and metrics, and have no behaviour of their own.
 */
namespace TMPro
{
    public enum CaretPosition
    {
        None, Left, Right
    };

    // Mask Options
    public enum MaskingTypes { MaskOff, MaskHard, MaskSoft };

    // Mask Offset Mode
    public enum MaskingOffsetMode { Percentage, Pixel };

    // Vertex Sorting Modes
    public enum VertexSortingOrder { Normal, Reverse, Depth };

    // Text Overflow Modes
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page };

    public enum TextureMappingOptions
    {
        Character, Line, Paragraph, MatchAspect
    };



    // Text Rendering Flags
    public enum TextRenderFlags
    {
        DontRender = 0x0,
        /// <summary>
        /// DontRender is zero and Render is 0xFF, so all eight low bits are set.
        /// </summary>
        Render = 0xFF
    };

    public enum TagUnits { Pixels, FontUnits, Percentage }

    /// <summary>
    /// Each value other than None is a distinct power of two, so the values occupy separate bits.
    /// </summary>
    public enum TagType { None = 0, NumericalValue = 1, StringValue = 2, ColorValue = 4 }

    // Event Type when Callback is triggered
    public enum Compute_DistanceTransform_EventTypes { Processing, Completed };


    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }

    /// <summary>
    /// A parsed tag attribute keeps its name only as a hash, while its value is located by start
    /// index and length and typed by TagType.
    /// </summary>
    public struct XML_TagAttribute
    {
        public int nameHashCode;
        public TagType valueType;
        public int valueStartIndex;
        public int valueDecimalIndex;
        public int valueLength;
        public int valueHashCode;
    };



    /// <summary>
    /// Holds one page's first and last character indices together with its ascender, baseline and
    /// descender.
    /// </summary>
    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    };


    public enum TMP_TextElementType { Character, Sprite };


    // Structure to hold Sprite Information
    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    };


    [System.Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }

    // Internal classes used by the Text Event Interface
    interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }
        float duration { get; }

        bool ValidTarget();
    }

  public interface ITextElement {
      UnityEngine.Material sharedMaterial { get; }

      void Rebuild(UnityEngine.UI.CanvasUpdate update);

      int GetInstanceID();
  }
}
