/*
 * Turns a path into a tk2d sprite by prefixing the active theme's URL prefix, loading the texture
 * from the shared cache or downloading it, then passing the sprite to the caller's callback. The
 * public method builds the full path, and the private method checks that ResourceManager's sizes
 * are set before subscribing error and success handlers to the download. On a download error or a
 * null texture, the callback still gets an empty GameObject instead of a sprite.
 */
using System;
using UnityEngine;
using JalvaNor.Cobra.Core.Manager;

using Jalvanor.Thylacine.Commons.Managers;

/// <summary>
/// Shells external access to resources, prefixing paths with the active theme's URL prefix.
/// </summary>
public class BulldogResourceLoader : IResourceLoader
{
	public BulldogResourceLoader ()
	{
	}

	public void GetTk2SpriteFromPath(string path, CobraResourceManager.ResourceLoadedHandler complete){
		InternalGetTk2SpriteFromPath (ThemeManager.Singleton.ActiveTheme.GetUrlPrefix() + path, complete);
	}

	private void InternalGetTk2SpriteFromPath(string path, CobraResourceManager.ResourceLoadedHandler complete){

		//Small guard and reminder, don't drive yourself completely insane looking for this.
		if (ResourceManager.ORTHO_SIZE == 0 || ResourceManager.TARGET_HEIGHT == 0) {
			// Either size left at zero would give the explicit collection size below a zero
			// dimension.
			throw new Exception ("Initialize ResourceManager before usage.");
		}
		
		
		tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
		
		tk2dSpriteCollectionSize size = tk2dSpriteCollectionSize.Explicit(ResourceManager.ORTHO_SIZE, ResourceManager.TARGET_HEIGHT);

		var downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(path, 
		                                                                            1, SharedCachingType.TEXTURE);
		
		downloadObject.Subscribe (null, null, delegate(string error) {			
			DebugConsole.LogError(error);
			complete(new GameObject());
			return;
			
		}, delegate(WWW www) {
			
			Texture2D texture = www.texture;
			if (texture != null) {
				var area = new Rect (0, 0, texture.width, texture.height);
				// Offset for the MiddleCenter anchor, computed from the texture's own width and
				// height.
				var center = tk2dSpriteGeomGen.GetAnchorOffset (anchor, texture.width, texture.height);
				
				complete(tk2dSprite.CreateFromTexture<tk2dSprite>(texture, size, area, center));
			} else {
				complete(new GameObject());
			}			
		});

	}




}
