// Stand-in for the engine's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image, RawImage
// and Text. Nothing is drawn: they keep their sprite, texture, colour, fill and string; the
// cross-fade runs its alpha over game time on the CanvasRenderer.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        Coroutine fade;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public virtual Material material { get { return m_Material; } set { m_Material = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>Moves the renderer's alpha to the target over the duration of game time; at
        /// once when the object is inactive, as the engine's tween runner does.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer r = canvasRenderer;
            if (fade != null) StopCoroutine(fade);
            fade = null;
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                r.SetAlpha(alpha);
                return;
            }
            fade = StartCoroutine(Fade(r, r.GetAlpha(), alpha, duration));
        }

        IEnumerator Fade(CanvasRenderer r, float from, float to, float duration)
        {
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                r.SetAlpha(Mathf.Lerp(from, to, t / duration));
                yield return null;
            }
            r.SetAlpha(to);
            fade = null;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite;
        public Type type;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        /// <summary>Sprite pixels per unit over the canvas's reference pixels per unit; both are the
        /// engine's default of 100 here.</summary>
        public float pixelsPerUnit
        {
            get
            {
                CanvasScaler scaler = GetComponentInParent<CanvasScaler>();
                return 100f / (scaler != null && scaler.referencePixelsPerUnit > 0f ? scaler.referencePixelsPerUnit : 100f);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }
}
