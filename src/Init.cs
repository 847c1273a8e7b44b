using System;
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

/// <summary>
/// Sets up the application services at startup and loads the preloader scene.
/// </summary>
public class Init: MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key counting how many times the app has started.
	/// </summary>
	public const string NUM_STARTUPS = "NUM_STARTUPS";

	void Start ()
	{
		AudioTrackSettings settings = new AudioTrackSettings ();
		// All three audio channels share one settings object.
		MonoSingleton<AudioManager>.Instance.ChannelGameEngine.BaseTrackSettings = settings;
		MonoSingleton<AudioManager>.Instance.ChannelGameInterface.BaseTrackSettings = settings;
		MonoSingleton<AudioManager>.Instance.ChannelInterface.BaseTrackSettings = settings;
		// Set more simultaneous downloads as we load a lot
		SharedCachingManager.Singleton.MaxSimultaneousDownloads = 20;

		BulldogAppManager.Singleton.Init ();
		BulldogAppManager.Singleton.Service.Services.DEBUG = false;
		BulldogServiceInvoker.ServiceInvokerObject.TMP_DEBUGGING = BulldogAppManager.Singleton.Service.Services.DEBUG;
		ThemeManager.Singleton.Init ();
		// Pick a random background for loading
		MonoSingleton<BackgroundManager>.Instance.StartRandomBackgroundSelection (true);
		// Hide all alerts in case they are still visible
		UIAlertView.Singleton.Close ();

		DebugConsole.Log ("UTC Offset :: " + TimeZone.CurrentTimeZone.GetUtcOffset (System.DateTime.Now).TotalMinutes);
		DebugConsole.Log ("Platform :: " + tk2dSystem.CurrentPlatform);

		// Tracking start application
		JalvaNor.Cobra.Core.Util.AnalyticsUtil.SetBundleVersion (BulldogAppManager.COBRA_APPLICATION_VERSION);
		// The start event reports the count before this launch, so the first launch sends 0, then
		// the stored count goes up by one.
		JalvaNor.Cobra.Core.Util.AnalyticsUtil.TrackEvent ("App", "Start", Application.platform.ToString (), PlayerPrefs.GetInt (NUM_STARTUPS, 0));
		PlayerPrefs.SetInt (NUM_STARTUPS, PlayerPrefs.GetInt (NUM_STARTUPS, 0) + 1);
		MonoSingleton<NotificationManager>.Instance.OnTokenReceived += new NotificationManager.TokenReceived (BulldogAppManager.Singleton.OnTokenReceived);
		// Address the connectivity manager uses for its checks.
		MonoSingleton<ConnectivityManager>.Instance.ConnectivityUrl = BulldogAppManager.COBRA_HOST_PROTOCOL + "://" + BulldogAppManager.COBRA_HOST_NAME + BulldogAppManager.COBRA_HOST_CONNECTIVITY_CHECK;
		// Every service is set up before the preloader scene is loaded.
		BulldogAppManager.Singleton.LoadScene ("Preloader");
	}
}
