/*
 * Forwards sprite requests by path to the static Loader, which must be set before any call; the
 * result arrives through the callback.
 */
using UnityEngine;

namespace JalvaNor.Cobra.Core.Manager
{
	public class CobraResourceManager {
		public delegate void ResourceLoadedHandler (GameObject resource);	
		
		public static IResourceLoader Loader;
			
		public static void GetTk2SpriteFromPath (string path, ResourceLoadedHandler complete) {
			Loader.GetTk2SpriteFromPath (path, complete);
		}
	}
}
