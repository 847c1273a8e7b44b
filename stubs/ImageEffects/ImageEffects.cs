// Stand-in for the standard assets' camera image effects (UnityStandardAssets.ImageEffects): Blur
// and Grayscale as plain components; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour
    {
        public Shader blurShader;
    }

    public class Grayscale : MonoBehaviour { }
}
