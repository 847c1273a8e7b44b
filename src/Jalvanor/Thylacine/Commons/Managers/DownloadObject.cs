/*
 * Fetches one URL as a download that several subscribers share, trying a local cache file first
 * and then the network. Subscribe adds a set of callbacks and counts one subscriber. Start runs
 * the work as a coroutine on the CoroutineManager singleton, which reports progress each frame and
 * then raises the cancel, error or complete events. A version above zero reads the cache first;
 * zero goes to the network and falls back to the cache file on error; a successful network read is
 * saved unless the version is negative. SharedCachingManager.FinishDownload is called when the
 * coroutine ends or the last subscriber leaves, and GetFileSync does the same stages as a blocking
 * call.
 */
using System.Collections;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Managers
{
    public class DownloadObject
	{
	
	
		public delegate void ProgressUpdate (float progress);
		public delegate void DownloadCancelled ();
		/// <summary>
		/// There are two callback families: the plain ones also get this DownloadObject, the Simple
		/// ones only the WWW or the error text. Each Subscribe overload takes one family, and both
		/// families are raised on every outcome.
		/// </summary>
		public delegate void DownloadError (DownloadObject dl, string error);
		public delegate void DownloadErrorSimple (string error);
		public delegate void DownloadComplete (DownloadObject dl, WWW www);
		public delegate void DownloadCompleteSimple (WWW www);
	
	
		/// <summary>
		/// Holds the request of the current stage and is replaced for the cache, network and
		/// fallback reads. The using blocks dispose it, so complete handlers must read the data
		/// before they return.
		/// </summary>
		private WWW _www;
		private string _url = string.Empty;
		/// <summary>
		/// Picks the path: above zero reads the cache first, zero tries the network and then the
		/// cache, and a negative value uses the network only and skips the cache write. It is also
		/// part of CachePath.
		/// </summary>
		private int _version;
		private SharedCachingType _cachingType;
	
		/// <summary>
		/// Subscribe adds one to this count and DestroyInstance takes one away; reaching zero
		/// cancels the download.
		/// </summary>
		private int _instances;
		/// <summary>
		/// Set only by DestroyInstance. The polling loops check it every frame and raise
		/// OnDownloadCancel instead of a result.
		/// </summary>
		private bool _cancelled;
	
		
		
		public DownloadObject (string url, int version, SharedCachingType cachingType)
		{
			_url 		= url;
			_version 	= version;
			_cachingType = cachingType;
		}
		
		
		
		/// <summary>
		/// These events are private, so callbacks can be attached only through Subscribe and
		/// removed only through Unsubscribe.
		/// </summary>
		event ProgressUpdate OnProgressUpdate;
		event DownloadCancelled OnDownloadCancel;
		event DownloadError OnDownloadError;
		event DownloadErrorSimple OnDownloadErrorSimple;
		event DownloadComplete OnDownloadComplete;
		event DownloadCompleteSimple OnDownloadCompleteSimple;
		
		
		
		public void Start ()
		{
			// The download itself runs frame by frame inside the CoroutineManager singleton's
			// coroutine.
			MonoSingleton<CoroutineManager>.Instance.StartCoroutine (StartCoroutine ());
		}
	
	
	
		IEnumerator StartCoroutine () 
		{
			//esperar un frame para que si la descarga ya la hizo alguien más(se le subscribió justo después del start) le pueda anexar sus delegates
			yield return null;
		
			// directDownload is set when the cache read is skipped or fails. localDownload is set
			// only when version is 0 and the network read fails.
			bool directDownload = false;
			bool localDownload = false;
		
			//primero tratamos de bajar el archivo del cache
			if (_version > 0)
			{
				using (_www = new WWW("file://" + CachePath))
				{
					while (!_cancelled && !_www.isDone) 
					{
						if (OnProgressUpdate != null) OnProgressUpdate(_www.progress);
						yield return null;
					}
		
					yield return null;
		
					// Cancel is checked before error, so a cancelled cache read skips both the
					// network and the fallback stages and goes straight to FinishDownload.
					if (_cancelled)
					{
						if (OnDownloadCancel != null) OnDownloadCancel();
					}
					else if (_www.error.IsNotNullOrEmpty())
					{
						DebugConsole.Log("Didn't find file in the cache. Proceeding to download from url (" + _url + ").\n" + _www.error + "\nfile://" + CachePath);
						directDownload = true;
					}
					else
					{
						// Progress is forced to 1 because the last value polled came from a frame
						// before isDone was true.
						if (OnProgressUpdate != null) OnProgressUpdate(1);
						if (OnDownloadComplete != null) OnDownloadComplete(this, _www);
						if (OnDownloadCompleteSimple != null) OnDownloadCompleteSimple (_www);
					}
				}	
			}
			else
			{
				directDownload = true;
			}
	
			//direct download
			if (directDownload)
			{
				// This request sends the shared RequestHeader, which may hold a cookie taken from
				// an earlier response below.
				using (_www = new WWW(_url, null, SharedCachingManager.Singleton.RequestHeader))
				{
					while (!_cancelled && !_www.isDone) 
					{
						if (OnProgressUpdate != null) OnProgressUpdate(_www.progress);
						yield return null;
					}			
		
					yield return null;
		
					if (_cancelled)
					{
						if (OnDownloadCancel != null) OnDownloadCancel();
					}
					else if (_www.error.IsNotNullOrEmpty())
					{
						// With version 0 a failed network read falls back to whatever file is at
						// CachePath. Any other version reports the error text plus the request URL
						// to both error events.
						if (_version == 0) 
						{
							localDownload = true;
						}
						else
						{
							if (OnDownloadErrorSimple != null) OnDownloadErrorSimple(_www.error + "\n" + _www.url);
							if (OnDownloadError != null) OnDownloadError(this, _www.error + "\n" + _www.url);
						}
					}
					else
					{
						//guarda el archivo en cache
						if (_version >= 0)
							SaveFile();
				
						// This runs only while no shared header exists. The part of Set-Cookie
						// before the first ';' becomes a Cookie header for later requests, so
						// "id=42; Path=/" gives Cookie: id=42.
						if(SharedCachingManager.Singleton.RequestHeader == null && _www.responseHeaders.ContainsKey("SET-COOKIE")) 		      			
						{
							Dictionary<string, string> h = new Dictionary<string, string>();
			                string[] cookies = System.Text.RegularExpressions.Regex.Split(_www.responseHeaders["SET-COOKIE"], ";");

							if(cookies != null && cookies.Length > 0) {
								h.Add("Cookie", cookies[0]);					
								SharedCachingManager.Singleton.RequestHeader = h;
							}
						}
		
						if (OnProgressUpdate != null) OnProgressUpdate(1);
						if (OnDownloadComplete != null) OnDownloadComplete(this, _www);
						if (OnDownloadCompleteSimple != null) OnDownloadCompleteSimple (_www);
					}
				}
			}
	
			if (localDownload)
			{
				using (_www = new WWW("file://" + CachePath))
				{
					while (!_cancelled && !_www.isDone) 
					{
						if (OnProgressUpdate != null) OnProgressUpdate(_www.progress);
						yield return null;
					}		
		
					yield return null;
		
					if (_cancelled)
					{
						if (OnDownloadCancel != null) OnDownloadCancel();
					}
					else if (_www.error.IsNotNullOrEmpty())
					{
						if (OnDownloadErrorSimple != null) OnDownloadErrorSimple(_www.error + "\n" + _www.url);
						if (OnDownloadError != null) OnDownloadError(this, _www.error + "\n" + _www.url);
					}
					else
					{
						if (OnProgressUpdate != null) OnProgressUpdate(1);
						if (OnDownloadComplete != null) OnDownloadComplete(this, _www);
						if (OnDownloadCompleteSimple != null) OnDownloadCompleteSimple (_www);
					}
				}
			}
	
			// FinishDownload is called here for every outcome. After a cancel it has already been
			// called once from DestroyInstance.
			SharedCachingManager.Singleton.FinishDownload(this);
		}
	
	
	
		/// <summary>
		/// Gets the web file sync.
		/// </summary>
		/// <returns>bool, true if successful</returns>
		public bool GetFileSync() 
		{
			// Same stage order as the coroutine, but blocking: each request is spun on isDone
			// without yielding. No events are raised, no RequestHeader is sent, and the requests
			// are not disposed.
			if (_version > 0)
			{
				_www = new WWW("file://" + CachePath);
				while (!_www.isDone) { }
				if (!_www.error.IsNotNullOrEmpty())
					return true;
			}
	
			//direct download
			_www = new WWW(_url);
			while (!_www.isDone) { }
			if (_www.error.IsNotNullOrEmpty()) 
			{
				// A network error returns false unless version is 0; with version 0, control falls
				// through to the cache read below.
				if (_version != 0) 
				{
					return false;
				}
			}
			else
			{
				if (_version >= 0)
				{
					SaveFile();
				}
				
				return true;
			}
	
			// Reached only for version 0 after a failed network read.
			_www = new WWW("file://" + CachePath);
			while (!_www.isDone) { }
			if (_www.error.IsNotNullOrEmpty()) 
			{
				return false;
			}
	
			return true;
		}
	
	
	
		/// <summary>
		/// Stop this instance (including children)
		/// </summary>
		public void Stop ()
		{
			//mata todos los que esten subscritos a esta descarga
			while (_instances > 0)
			{
				// Each call lowers the count by one. The call that reaches zero sets the cancel
				// flag and notifies the manager, which ends the loop; at zero the loop never runs.
				DestroyInstance();
			}
		}
	
	
	
		/// <summary>
		/// Subscribe to this download and start it.
		/// </summary>
		/// <param name="progressUpdate">Progress update.</param>
		/// <param name="downloadCancelled">Download cancelled.</param>
		/// <param name="downloadError">Download error.</param>
		/// <param name="downloadComplete">Download complete.</param>
		public DownloadObject Subscribe (ProgressUpdate progressUpdate, DownloadCancelled downloadCancelled, DownloadError downloadError, DownloadComplete downloadComplete)
		{
			// Each call counts as one subscriber even when the same callbacks are passed again.
			// The download is cancelled only after a matching number of Unsubscribe calls, or a
			// Stop.
			_instances ++;
	
			OnProgressUpdate    += progressUpdate;
			OnDownloadCancel    += downloadCancelled;
			OnDownloadError     += downloadError;
			OnDownloadComplete  += downloadComplete;
	
			return this;
		}
	
	
	
		public DownloadObject Subscribe (ProgressUpdate progressUpdate, DownloadCancelled downloadCancelled, DownloadErrorSimple downloadErrorSimple, DownloadCompleteSimple downloadCompleteSimple)
		{
			_instances ++;
	
			OnProgressUpdate    += progressUpdate;
			OnDownloadCancel    += downloadCancelled;
			OnDownloadErrorSimple += downloadErrorSimple;
			OnDownloadCompleteSimple  += downloadCompleteSimple;
	
			return this;
		}
	
	
	
		/// <summary>
		/// Unsubscribe.
		/// </summary>
		/// <param name="progressUpdate">Progress update.</param>
		/// <param name="downloadCancelled">Download cancelled.</param>
		/// <param name="downloadError">Download error.</param>
		/// <param name="downloadComplete">Download complete.</param>
		public void Unsubscribe (ProgressUpdate progressUpdate, DownloadCancelled downloadCancelled, DownloadError downloadError, DownloadComplete downloadComplete)
		{
			OnProgressUpdate    -= progressUpdate;
			OnDownloadCancel    -= downloadCancelled;
			OnDownloadError     -= downloadError;
			OnDownloadComplete  -= downloadComplete;
	
		
			// Removing a callback that was never added does nothing to the event, but
			// DestroyInstance still runs. So every Unsubscribe lowers the count, even one with no
			// matching Subscribe.
			DestroyInstance();
		}
	
	
	
		public void Unsubscribe (ProgressUpdate progressUpdate, DownloadCancelled downloadCancelled, DownloadErrorSimple downloadErrorSimple, DownloadCompleteSimple downloadCompleteSimple)
		{
			OnProgressUpdate    -= progressUpdate;
			OnDownloadCancel    -= downloadCancelled;
			OnDownloadErrorSimple -= downloadErrorSimple;
			OnDownloadCompleteSimple  -= downloadCompleteSimple;
		
			DestroyInstance();
		}
	
	
	
		/// <summary>
		/// Writes the finished response to CachePath and overwrites any file already there.
		/// TEXTASSET is written from _www.text; the other three types are written as raw bytes. Any
		/// exception, including one for an unknown type, is logged and turns into false, which both
		/// callers ignore.
		/// </summary>
		bool SaveFile ()
		{
	
    		try
    		{
   				switch (_cachingType)
   				{
					case SharedCachingType.TEXTURE:
	                    System.IO.FileStream fs = System.IO.File.Open(CachePath, System.IO.FileMode.Create);
	                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
	                    bw.Write(_www.bytes);
	                    fs.Close();
	                    
						break;
					case SharedCachingType.TEXTASSET:

	                    System.IO.FileStream fs2 = System.IO.File.Open(CachePath, System.IO.FileMode.Create);
						System.IO.StreamWriter sw = new System.IO.StreamWriter(fs2);
						sw.Write(_www.text);
						sw.Close();
						
						fs2.Close();

						break;
					case SharedCachingType.VIDEO:

	                    System.IO.FileStream fs3 = System.IO.File.Open(CachePath, System.IO.FileMode.Create);
	                    System.IO.BinaryWriter bw3 = new System.IO.BinaryWriter(fs3);
	                    bw3.Write(_www.bytes);
	                    fs3.Close();

						break;
					case SharedCachingType.AUDIO:

						System.IO.FileStream fs4 = System.IO.File.Open(CachePath, System.IO.FileMode.Create);
						System.IO.BinaryWriter bw4 = new System.IO.BinaryWriter(fs4);
						bw4.Write(_www.bytes);
						fs4.Close();

						break;
					default:
						throw new System.Exception("Trying to save unknown file type.");
						
				}
			}
    		catch (System.Exception e)
			{ 
				DebugConsole.LogException(e);
				return false;
			}
		
			return true;
		}
	
	
	
		void DestroyInstance()
		{
			_instances --;
	
			// At zero or below the download is marked cancelled, and the coroutine sees this on
			// its next poll; the manager is told to finish right away.
			if (_instances <= 0)
			{
				_cancelled = true;
			
				SharedCachingManager.Singleton.FinishDownload(this);
			}
		}


		/// <summary>
		/// Returns the last request built; once the coroutine's using blocks have finished, it has
		/// been disposed.
		/// </summary>
		public WWW WWW
		{
			get { return _www; }
		}


		public int Instances
		{
			get { return _instances; }
		}


		public bool Cancelled
		{
			get { return _cancelled; }
		}

		public string URL
		{
			get { return _url; }
		}


		public string CachePath
		{ 
			// Recomputed from the url and version by the manager on every read, not stored.
			get { return SharedCachingManager.GetHashedCachePath(_url, _version); }
		}
	}
}
