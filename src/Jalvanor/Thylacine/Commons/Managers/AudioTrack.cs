using System;
using System.Collections;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Managers
{
	//RequireComponent auto-adds required components to GameObject and prevents their deletion.
	[RequireComponent(typeof (AudioSource))]
	public class AudioTrack : MonoBehaviour
	{
		//VARIABLES
		#region Variables

		//CONSTRUCTOR
		//From the MonoBehaviours we can't protect the constructor. However, we can build a "fake" constructor
		//for this class and call it immediately after the component gets added to a GameObject:
		// -> MyAudioTrack audioTrack1 = mGameObject.AddComponent<MyAudioTrack>;
		// -> audioTrack.CustomConstructor(mAudioChannel);
		private bool _canCallConstructor = true;
		private bool _constructorCalled;

		public void CustomConstructor(AudioChannel channel)
		{
			if (!_constructorCalled && _canCallConstructor)
			{
				_channel = channel;
				_channel.OnChannelVolumeChanged += HandleOnChannelVolumeChanged;

				_constructorCalled = true;
			}
		}

		//ENSURE THAT THE FAKE CONSTRUCTOR CAN NOT BE CALLED MORE THAN ONCE
		void Start()
		{
			_canCallConstructor = false;
		}

		//UNREGISTER CALLERS
		void OnDestroy()
		{
			// Unsubscribe only when the constructor ran. Otherwise Channel is null and was never
			// subscribed.
			if (_constructorCalled)
			{
				Channel.OnChannelVolumeChanged -= HandleOnChannelVolumeChanged;
			}
		}

		//HANDLERS
		void HandleOnChannelVolumeChanged()
		{
			AdjustVolumeIfNeeded();
		}

		//INTERNAL STATE
		protected bool _muted;
		protected float _volume = 1.0f;
		protected AudioChannel _channel;
		protected bool _claimed;
		protected AudioClaimObject _claimObject;
		protected bool _paused;
		protected Coroutine _fadingCoroutine;

		#endregion
		//VARIABLES

		//METHODS
		#region Methods

		void AdjustVolumeIfNeeded()
		{
			if (Channel.Muted || Muted)
			{
				Source.volume = 0;
			}
			else
			{
				// Effective volume is channel × track, e.g. 0.5 × 0.8 = 0.4. Muting either one
				// gives 0.
				Source.volume = Channel.Volume*Volume;
			}
		}

		//LOADING
		public bool Load(string resourcesPath, AudioTrackSettings settings = null)
		{
			if (string.IsNullOrEmpty(resourcesPath))
			{
				Debug.LogError("AudioTrack::Load() resourcesPath is empty.");
				return false;
			}
			var clip = Resources.Load<AudioClip>(resourcesPath);
			if (clip == null)
			{
				Debug.LogError("AudioTrack::Load() clip is null for resource: " + resourcesPath);
				return false;
			}
			return Load(clip, settings);
		}

		public bool Load(AudioClip clip, AudioTrackSettings settings = null)
		{
			if (clip == null)
			{
				Debug.LogError("AudioTrack::Load() clip is null.");
				return false;
			}

			// Without a channel there is no volume or base settings to apply.
			if (Channel == null)
			{
				Debug.LogError("AudioTrack::Load() channel is null.");
				return false;
			}

			Source.clip = clip;

			//APPLY BASE TRACK SETTINGS
			ApplySettings(Channel.BaseTrackSettings);

			//OVERRIDE SETTINGS IF GIVEN
			ApplySettings(settings);

			return true;
		}

		//PLAYING
		public void Play(string resourcesPath, AudioTrackSettings settings = null)
		{
			if (Load(resourcesPath, settings))
			{
				Play();
			}
		}

		public void Play(AudioClip clip, AudioTrackSettings settings = null)
		{
			if (Load(clip, settings))
			{
				Play();
			}
		}

		public void Play()
		{
			// Stop first, so Play always restarts from the beginning and clears the paused flag.
			Stop();
			Source.Play();
		}

		public void Pause()
		{
			// Only a playing track can be paused. Unpause acts only after Pause, and Stop clears
			// the flag.
			if (!Paused && Playing)
			{
				_paused = true;
				Source.Pause();
			}
		}

		public void Unpause()
		{
			if (Paused)
			{
				_paused = false;
				Source.Play();
			}
		}

		public void Stop()
		{
			_paused = false;
			Source.Stop();
		}

		//CLAIM/RELEASE
		public bool Claim()
		{
			if (!_claimed)
			{
				_claimed = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool Claim(ref AudioClaimObject claimObject)
		{
			// The caller gets null when the track is already claimed.
			claimObject = null;
			if (!_claimed)
			{
				_claimObject = new AudioClaimObject();
				claimObject = _claimObject;
				_claimed = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool Release()
		{
			_claimed = false;
			return true;
		}

		public bool Release(ref AudioClaimObject claimObject)
		{
			// A claim made with plain Claim has no claim object, so any object releases it.
			if (_claimObject != null && _claimObject != claimObject)
			{
				return false;
			}
			_claimed = false;
			_claimObject = null;
			claimObject = null;
			return true;
		}

		//SOUND FADER
		public void FadeTo(float targetVolume, float duration, bool stopAfterFade = false)
		{
			// Starting a fade cancels the running one, including its pending stop.
			if (_fadingCoroutine != null)
			{
				StopCoroutine(_fadingCoroutine);
			}
			_fadingCoroutine = StartCoroutine(FadeToInternal(targetVolume, duration, stopAfterFade));
		}

		//FADE INTERNAL, COROUTINE.
		IEnumerator FadeToInternal(float targetVolume, float duration, bool stopAfterFade)
		{
			//SOUND STARTING VOLUME VALUE
			float originalVolume = Volume;

			//CLAMP TARGETVOLUME TO BE SURE 
			targetVolume = Mathf.Clamp(targetVolume, 0, 1);

			// With duration 0 or less, the loop is skipped and the target is set at once. With
			// duration 2 and 0.5 s elapsed, the volume is a quarter of the way to the target.
			for (float i = 0f; i < duration; i += Time.deltaTime)
			{
				//Lerp returns the expected value between two values, depending on a time passed, 0 to 1 (10% = 0.1, 20% = 0.2)
				Volume = Mathf.Lerp(originalVolume, targetVolume, i/duration);
				yield return null;
			}

			// The loop ends before i/duration reaches 1, so the exact target is set here.
			Volume = (targetVolume);
			if (stopAfterFade)
			{
				Stop();
			}

			_fadingCoroutine = null;
		}

		//APPLY SETTINGS
		public void ApplySettings(AudioTrackSettings settings)
		{
			if (settings != null)
			{
				//PLAY/LOOP
				Source.playOnAwake = settings.PlayOnAwake;
				Source.loop = settings.Loop;

				//VOLUME/PITCH
				Volume = settings.Volume;
				Source.pitch = settings.Pitch;
				//These are three dimensional audio settings that will only take effect if your AudioClip is tagged as 3D.
                //panLevel = How much the 3d engine has an effect on the channel. Lets you blend between 2d and fully 3d panning.
                //(2D panning = sound can be played right or left, no more. 3D Panning: sound can be played right, left, ahead...) 
				Source.spatialBlend = settings.PanLevel;

				//PAN
                //A pseudo pan property. However, this won't be an exact pan since our sound is two dimensional, so the max and min value is -1, 1...
				Source.panStereo = settings.Pan;

				//Apply volume adjustments
				AdjustVolumeIfNeeded();
			}
		}

		#endregion
		//METHODS

		//PROPERTIES
		#region Properties

		public AudioSource Source
		{
			// RequireComponent keeps the AudioSource present. It is looked up on every access.
			get { return GetComponent<AudioSource>(); }
		}

		public float Volume
		{
			get { return _volume; }
			set
			{
				_volume = Mathf.Clamp(value, 0, 1);
				AdjustVolumeIfNeeded();
			}
		}

		public bool Muted
		{
			get { return _muted; }
			set
			{
				_muted = value;
				AdjustVolumeIfNeeded();
			}
		}

		public bool Playing
		{
			get { return Source.isPlaying; }
		}

		public bool Paused
		{
			get { return _paused; }
		}

		public bool Claimed
		{
			get { return _claimed; }
		}

		public AudioChannel Channel
		{
			get { return _channel; }
		}
		#endregion
		//PROPERTIES
	}

	//TRACK SETTINGS
	public class AudioTrackSettings
	{
		public bool PlayOnAwake;
		public bool Loop;
		[Range(-1.0f, 1.0f)] public float Pan;
		[Range(0.0f, 1.0f)] public float Volume = 1f;
		[Range(-3.0f, 3.0f)] public float Pitch = 1.0f;
		[Range(0.0f, 1.0f)] public float PanLevel = 1.0f;
	}

	//OBJECT THAT ENABLES CLAIM/RELEASE PROCEDURE
	public class AudioClaimObject
	{
		//NOTE: AudioClaimObject is a completely custom object that we can use to verify that we are releasing a
		//previously claimed track. We can make this as complex as we want and pass it around through coroutines, etc.
	}
}
