/*
 * Tracks cached downloads keyed by a file path derived from URL and version, and caps how many run
 * at once. LoadFromCacheOrDownload returns the running object for a path, starts a new one while
 * fewer than MaxSimultaneousDownloads are active, or else queues it; FinishDownload frees a slot
 * and starts one queued entry. Static helpers compute cache paths, check for cached files and
 * clear the cache directory.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Linq;
using System;
using JsonFull = JSONObject;

namespace Jalvanor.Thylacine.Commons.Managers
{
	public class SharedCachingManager
	{
		private static SharedCachingManager _singleton;
		private Dictionary<string, string> header;
		
		private SharedCachingManager()
		{
		
		}
		
		public static SharedCachingManager Singleton
		{
			get
			{
				if (_singleton == null)
				{
					_singleton = new SharedCachingManager();
					
					Debug.Log("Caching files at " + Application.temporaryCachePath);
				}
				return _singleton;
			}
		}
		
		/// <summary>
		/// Limit on entries in _currentDownloads, checked when a download is requested and when one
		/// finishes.
		/// </summary>
		public int MaxSimultaneousDownloads = 10;
		
		/// <summary>
		/// Both maps are keyed by the hashed cache path, so repeated requests for the same URL and
		/// version share one object.
		/// </summary>
		private Dictionary<string, DownloadObject> _currentDownloads = new Dictionary<string, DownloadObject>();
		private Dictionary<string, DownloadObject> _queuedDownloads = new Dictionary<string, DownloadObject>();
		
		public DownloadObject LoadFromCacheOrDownload(string url, int version, SharedCachingType cachingType)
		{
			string cachepath = GetHashedCachePath(url, version);
			
			DownloadObject resobj = null;
			_currentDownloads.TryGetValue(cachepath, out resobj);
			
			if (resobj == null)
			{
				resobj = new DownloadObject(url, version, cachingType);
				
				if (_currentDownloads.Count < MaxSimultaneousDownloads)
				{
					_currentDownloads.Add(cachepath, resobj);
					resobj.Start();
				}
				else
				{
					// At the limit, an existing queued object for this path is reused; otherwise a
					// new one is queued without being started.
					_queuedDownloads.TryGetValue(cachepath, out resobj);
					if (resobj == null)
					{
						resobj = new DownloadObject(url, version, cachingType);
						
						_queuedDownloads.Add(cachepath, resobj);
					}
				}
			}
			
			return resobj;
		}
		
		/// <summary>
		/// Returns a new object on each call, untracked, not counted against the limit and not
		/// started here.
		/// </summary>
		public DownloadObject LoadFromCacheOrDownloadSync(string url, int version, SharedCachingType cachingType)
		{
			return new DownloadObject(url, version, cachingType);
		}
		
		public void StopDownload(string url, int version)
		{
			string cachepath = GetHashedCachePath(url, version);
			
			DownloadObject resobj = null;
			_currentDownloads.TryGetValue(cachepath, out resobj);
			if (resobj != null)
			{
				resobj.Stop();
			}
			
			// Only current downloads are stopped and removed; a queued entry for the same path
			// stays queued.
			_currentDownloads.Remove(cachepath);
		}
		
		private static string GetHashString(string s)
		{
			byte[] asciiBytes = Encoding.Default.GetBytes(s ?? string.Empty);
			asciiBytes = SHA1.Create().ComputeHash(asciiBytes);
			
			var sb = new StringBuilder(50);
			for(int i = 0, n = asciiBytes.Length;i < n;i++)
			{
				sb.Append(asciiBytes[i].ToString("x2"));
			}
			return sb.ToString();
		}
		
		public static string GetHashedCachePath(string url, int version)
		{
			// The file name is the SHA-1 hex of the url followed by the version, plus the URL's
			// extension; e.g. "img/a.png" with version 3 hashes "img/a.png3", giving 40 hex
			// characters then ".png".
			return Application.temporaryCachePath + "/" + GetHashString(url + version) + Path.GetExtension(url);
		}
		
		public static string CachePath()
		{
			return Application.temporaryCachePath;
		}
		
		/// <summary>
		/// Despite the parameter name, this expects a full path such as one from
		/// GetHashedCachePath.
		/// </summary>
		public static bool DoesFileExistInCache(string hash)
		{
			return File.Exists(hash);
		}
		
		public static bool DoesFileExistInCache(string url, int version)
		{
			return DoesFileExistInCache(GetHashedCachePath(url, version));
		}
		
		public static bool ClearCache(params string[] args)
		{
			try
			{
				List<string> al = new List<string>(args);
				
				DirectoryInfo di = new DirectoryInfo(CachePath());
				
				int delCntr = 0;
				int totCntr = 0;
				
				FileInfo[] fi = di.GetFiles();
				foreach (FileInfo fr in fi)
				{
					totCntr ++;
					// With no arguments, every top-level file is deleted; otherwise only files
					// whose extension, dot included as in ".png", is listed. Returns false after
					// logging if a file operation throws.
					if (al.Count == 0)
					{
						fr.Delete();
						delCntr ++;
					}
					else
					{
						if (al.Contains(fr.Extension))
						{
							fr.Delete();
							delCntr ++;
						}
					}
				}
				
				Debug.Log("SharedCachingManager::ClearCache(" + string.Join(",", args) + ") -> Deleted " + delCntr + "/" + totCntr + " files");
				return true;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return false;
		}
		
		public Dictionary<string, DownloadObject> CurrentDownloads
		{
			get { return _currentDownloads; }
		}

		public void FinishDownload(DownloadObject dl)
		{
			SharedCachingManager.Singleton.CurrentDownloads.Remove(dl.CachePath);

			if (_queuedDownloads.Count > 0 && _currentDownloads.Count < MaxSimultaneousDownloads)
			{
				// Promotes the first entry the dictionary enumerates and starts it, filling the
				// slot just freed.
				var i1 = _queuedDownloads.First();
				DownloadObject resobj = i1.Value;
				_queuedDownloads.Remove(resobj.CachePath);
				_currentDownloads.Add(resobj.CachePath, resobj);
				resobj.Start();
			}
		}

		public Dictionary<string, string> RequestHeader
		{
			get { return header; }
			set { header = value; }
		}
	}
}
