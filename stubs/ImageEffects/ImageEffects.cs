// Stand-in for the standard assets' camera image effects (UnityStandardAssets.ImageEffects): Blur
// and Grayscale as plain components; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour
    {
        public int iterations = 3;
        public float blurSpread = 0.6f;
        public Shader blurShader;
    }

    public class Grayscale : MonoBehaviour
    {
        public Texture textureRamp;
        public float rampOffset;
    }
}
