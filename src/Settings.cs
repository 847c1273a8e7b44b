/*
 * Binds three sliders to the audio manager's channel volumes and shows the product key and app
 * version through localized texts. Awake loads each slider from its channel, and each change
 * handler writes a slider value back to one channel. Every audio access is skipped when no
 * AudioManager exists, so the sliders keep their scene values and changes are dropped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class Settings : BaseScene {

	[Header("Settings properties")]
	public Slider _sliderAudioGameInterface;
	public Slider _sliderAudioGameEngine;
	public Slider _sliderAudioInterface;

	[Header("Info properties")]
	public LocalizedUIText _productKey;
	public LocalizedUIText _appVersion;

    #region Unity lifecycle
    protected override void Awake()
	{
		base.Awake();

		// Init sliders
		if (MonoSingleton<AudioManager>.Exists) {
			// Game Interface
			if(_sliderAudioGameInterface != null) { 
				// Null checks let a scene leave out any slider without breaking the others.
				_sliderAudioGameInterface.value = MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Volume;
			}

			// Game Engine
			if(_sliderAudioGameEngine != null) {
				_sliderAudioGameEngine.value = MonoSingleton<AudioManager>.Instance.ChannelGameEngine.Volume;
			}

			// Interface
			if(_sliderAudioInterface != null) {
				_sliderAudioInterface.value = MonoSingleton<AudioManager>.Instance.ChannelInterface.Volume;
			}
		}

		// Info
		if(_productKey != null) {
			// The constants are assigned as localization keys, not as preformatted text.
			_productKey.Key = BulldogAppManager.COBRA_INSTALLATION_KEY;
		}
		if(_appVersion != null) {
			_appVersion.Key = BulldogAppManager.COBRA_APPLICATION_VERSION;
		}
    }
	#endregion

	#region public API
	/// <summary>
	/// The value is written as received with no clamping, so the slider's own range bounds the
	/// volume.
	/// </summary>
	public void AudioGameInterfaceVolumeChanged(float value) {
		if (MonoSingleton<AudioManager>.Exists) {
			MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Volume = value;
		}
	}

	public void AudioGameEngineVolumeChanged(float value) {
		if (MonoSingleton<AudioManager>.Exists) {
			MonoSingleton<AudioManager>.Instance.ChannelGameEngine.Volume = value;
		}
	}

	public void AudioInterfaceVolumeChanged(float value) {
		if (MonoSingleton<AudioManager>.Exists) {
			MonoSingleton<AudioManager>.Instance.ChannelInterface.Volume = value;
		}
    }
	#endregion
}
