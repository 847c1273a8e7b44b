using System;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Managers
{
	public class AudioChannel : MonoBehaviour
	{
		//CONSTANTS
		#region Constants

		//PLAYERPREFS
		private const string PLAYERPREFS_AUDIO_VOLUME = "PLAYERPREFS_AUDIO_VOLUME_";
		/// <summary>
		/// Keys get the upper-cased channel type appended, e.g. GameEngine gives
		/// "PLAYERPREFS_AUDIO_MUTED_GAMEENGINE".
		/// </summary>
		private const string PLAYERPREFS_AUDIO_MUTED = "PLAYERPREFS_AUDIO_MUTED_";
		#endregion
		//CONSTANTS

		//MODELS/ENTITIES
		#region Models

		public delegate void ChannelVolumeChanged();

		#endregion
		//MODELS/ENTITIES

		//VARIABLES
		#region Variables

		//CALLERS
		private event ChannelVolumeChanged _onChannelVolumeChanged;

		public event ChannelVolumeChanged OnChannelVolumeChanged {
			add { _onChannelVolumeChanged += value; }
			remove { _onChannelVolumeChanged -= value; }
		}

		//CONSTRUCTOR
		//From the MonoBehaviours we can't protect the constructor. However, we can build a "fake" constructor
		//for this class and call it immediately after the component gets added to a GameObject:
		// -> MyAudioChannel audioChannel = mGameObject.AddComponent<MyAudioChannel>;
		// -> audioChannel.CustomConstructor(MyAudioChannelType);
		private bool _canCallConstructor = true;
		private bool _constructorCalled;

		protected AudioChannelType _channelType;

		public void CustomConstructor(AudioChannelType type)
		{
			// Works once and only before Start. Call it right after AddComponent or the channel
			// keeps its defaults.
			if (!_constructorCalled && _canCallConstructor)
			{
				_channelType = type;
				// Falls back to full volume and unmuted when nothing is saved. A stored value
				// outside 0..1 is clamped.
				_volume = Mathf.Clamp01(PlayerPrefs.GetFloat(PLAYERPREFS_AUDIO_VOLUME + _channelType.ToString().ToUpper(), 1f));
				_muted = (PlayerPrefs.GetInt(PLAYERPREFS_AUDIO_MUTED + _channelType.ToString().ToUpper(), 0) != 0);

				_constructorCalled = true;
			}
		}

		//ENSURE THAT THE FAKE CONSTRUCTOR CAN NOT BE CALLED MORE THAN ONCE
		void Start()
		{
			_canCallConstructor = false;
		}

		//INTERNAL STATE
		protected bool _muted;
		protected float _volume = 1.0f;
		protected List<AudioTrack> _tracks = new List<AudioTrack>();
		protected AudioTrackSettings _baseTrackSettings;

		#endregion
		//VARIABLES

		//METHODS
		#region Methods

		//TRACK CREATION
		AudioTrack CreateTrack()
		{
			var track = new GameObject("AudioTrack").AddComponent<AudioTrack>();
			track.CustomConstructor(this);
			track.transform.SetParent(transform);
			_tracks.Add(track);
			return track;
		}

		//BUILT-IN TRACK RETRIEVAL
		AudioTrack GetTrack()
		{
			foreach (var track in _tracks)
			{
				// Only idle tracks are reused. Claimed, playing or paused tracks are skipped, so
				// the list grows when all are busy.
				if (!track.Claimed && !track.Playing && !track.Paused)
				{
					return track;
				}
			}
			return CreateTrack();
		}

		//PLAY
		public AudioTrack Play(string resourcesPath, AudioTrackSettings settings = null)
		{
			var track = GetTrack();
			track.Play(resourcesPath, settings);
			return track;
		}

		public AudioTrack Play(AudioClip clip, AudioTrackSettings settings = null)
		{
			var track = GetTrack();
			track.Play(clip, settings);
			return track;
		}

		//CROSSFADE
		//Will fade out the other played Audios and fade in resourcesPath (2-players usage)
		public AudioTrack CrossFade(string resourcesPath, float duration, AudioTrackSettings settings = null)
		{
			//FADE OUT THE EXISTING AUDIO
			foreach (var track in _tracks)
			{
				// Every track fades out and stops, claimed ones too. These are still playing while
				// fading, so GetTrack below normally creates a new track.
				track.FadeTo(0, duration, true);
			}

			//GETS A FREE OR NEW ONE
			var track1 = GetTrack();

			//SET THE VOLUME TO 0 FROM START
			track1.Volume = 0;

			//FADE IN THE NEW ONE
			track1.FadeTo(1, duration);

			//PLAY DIRECTLY
			track1.Play(resourcesPath, settings);

			return track1;
		}

		//Crossfade with track directly
		public AudioTrack CrossFade(AudioClip clip, float duration, AudioTrackSettings settings = null)
		{
			//FADE OUT THE EXISTING AUDIO
			foreach (var track in _tracks)
			{
				track.FadeTo(0, duration, true);
			}

			//GETS A FREE OR NEW ONE
			var track1 = GetTrack();

			//SET THE VOLUME TO 0 FROM START
			track1.Volume = 0;

			//FADE IN THE NEW ONE
			track1.FadeTo(1, duration);

			//PLAY DIRECTLY
			track1.Play(clip, settings);

			return track1;
		}

		//STOP
		public void StopAll()
		{
			foreach (var track in _tracks)
			{
				track.Stop();
			}
		}

		#endregion
		//METHODS

		//PROPERTIES
		#region Properties

		public float Volume
		{
			get { return _volume; }
			set
			{
				// Tracks listen to this event and recompute their source volume. Muted raises it
				// too.
				_volume = Mathf.Clamp(value, 0, 1);

				//SAVE TO PLAYERPREFS EVERY TIME IT IS CHANGED
				PlayerPrefs.SetFloat(PLAYERPREFS_AUDIO_VOLUME + _channelType.ToString().ToUpper(), _volume);

				//CALLERS
				if (_onChannelVolumeChanged != null)
				{
					_onChannelVolumeChanged();
				}
			}
		}

		public bool Muted
		{
			get { return _muted; }
			set
			{
				_muted = value;
				//SAVE TO PLAYERPREFS EVERY TIME IT IS CHANGED
				PlayerPrefs.SetInt(PLAYERPREFS_AUDIO_MUTED + _channelType.ToString().ToUpper(), _muted ? 1 : 0);

				//CALLERS
				if (_onChannelVolumeChanged != null)
				{
					_onChannelVolumeChanged();
				}
			}
		}

		public AudioTrackSettings BaseTrackSettings
		{
			get { return _baseTrackSettings; }
			set { _baseTrackSettings = value; }
		}

		public AudioChannelType ChannelType
		{
			get { return _channelType; }
		}

		#endregion
		//PROPERTIES
	}
}
