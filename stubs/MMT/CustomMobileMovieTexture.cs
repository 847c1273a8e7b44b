// Stand-in for the Mobile Movie Texture plug-in (namespace MMT): a movie component that decodes
// nothing. A started movie plays for its duration of game time, then stops and fires onFinished.
using UnityEngine;

namespace MMT
{
    public class CustomMobileMovieTexture : MonoBehaviour
    {
        public delegate void OnFinished(CustomMobileMovieTexture sender);

        /// <summary>Length given to every movie, which is not read from the file.</summary>
        public static double DefaultDuration = 3.0;

        public string Path;
        public bool Pause;
        double position;
        bool playing;

        public event OnFinished onFinished;

        public double Duration { get { return DefaultDuration; } }

        public float AspectRatio { get { return 16f / 9f; } }

        public bool IsPlaying { get { return playing; } }

        public void Init() { }

        public void Play()
        {
            position = 0.0;
            playing = true;
            Pause = false;
        }

        public void Stop() { playing = false; }

        void Update()
        {
            if (!playing || Pause) return;
            position += Time.deltaTime;
            if (position < Duration) return;
            playing = false;
            if (onFinished != null) onFinished(this);
        }
    }
}
