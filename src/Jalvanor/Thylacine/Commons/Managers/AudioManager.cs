using System;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Managers
{
	//Creates the Audio channels with channel type on init. Implements references and access to them.
	public class AudioManager : MonoSingleton <AudioManager>
	{
		//VARIABLES
		#region Variables

		//INTERNAL STATE
		protected List<AudioChannel> _channels = new List<AudioChannel>();

		#endregion
		//VARIABLES

		//METHODS
		#region Methods

		//INITIALIZATION
		protected override void Init()
		{
			// Guards against creating the channels twice.
			if (!Initialized)
			{
				base.Init();

				//Ensures always running, even after reloading new levels
				DontDestroyOnLoad(gameObject);

				//Creates the known channels (that we'll use in the game).
				CreateChannel(AudioChannelType.GameInterface);
				CreateChannel(AudioChannelType.GameEngine);
				CreateChannel(AudioChannelType.Interface);
			}
		}

		private AudioChannel CreateChannel(AudioChannelType type)
		{
			// The object is named from the type, e.g. "GameEngine_channel".
			var channel = new GameObject(type + "_channel").AddComponent<AudioChannel>();
			channel.CustomConstructor(type);
			channel.transform.SetParent(transform);
			_channels.Add(channel);
			return channel;
		}

		//CHANNEL RETRIEVERS
		public AudioChannel GetChannel(AudioChannelType type)
		{
			//AudioChannelType.[ ... ]
			//Flags can be combined; returns the first channel whose type is contained in the given flags
			return _channels.Find(value => (value.ChannelType & type) == value.ChannelType);
		}

		public List<AudioChannel> GetChannels(AudioChannelType type)
		{
			//AudioChannelType.[ ... ]
			//Returns all channels whose type is contained in the given flags
			return _channels.FindAll(value => (value.ChannelType & type) == value.ChannelType);
		}

		#endregion
		//METHODS

		//PROPERTIES
		#region Properties

		public AudioChannel ChannelGameInterface
		{
			get { return GetChannel(AudioChannelType.GameInterface); }
		}

		public AudioChannel ChannelGameEngine
		{
			get { return GetChannel(AudioChannelType.GameEngine); }
		}

		public AudioChannel ChannelInterface
		{
			get { return GetChannel(AudioChannelType.Interface); }
		}

		public List<AudioChannel> ChannelsGame
		{
			get { return GetChannels(AudioChannelType.Game); }
		}

		public List<AudioChannel> ChannelsAll
		{
			get { return GetChannels(AudioChannelType.ALL); }
		}
		#endregion
		//PROPERTIES
	}
}
