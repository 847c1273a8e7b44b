/*
 * Builds tk2d sprite GameObjects from textures under the Resources folder, using the ortho size
 * and target height stored by Initialize as the default collection size. Every overload funnels
 * into the four-argument version, which checks that Initialize ran, strips any file extension,
 * prefers an @2x texture when retina is on and derives the anchor offset from the texture's size.
 */
using UnityEngine;
using System.IO;

namespace Jalvanor.Thylacine.Commons.Managers
{
	public class ResourceManager
	{
		public static float ORTHO_SIZE;
		
		public static float TARGET_HEIGHT;
		
		public static bool USE_RETINA = false;
		
		public ResourceManager()
		{
		
		}
		
		public static void Initialize(float orthoSize, float targetHeight)
		{
			ORTHO_SIZE = orthoSize;
			TARGET_HEIGHT = targetHeight;
		}
		
		public static GameObject GetTk2SpriteFromResources(string path)
		{
			return GetTk2SpriteFromResources(path, tk2dBaseSprite.Anchor.MiddleCenter);
		}
		
		public static GameObject GetTk2SpriteFromResources(string path, tk2dBaseSprite.Anchor anchor)
		{
			tk2dSpriteCollectionSize size = tk2dSpriteCollectionSize.Explicit(ORTHO_SIZE, TARGET_HEIGHT);
			
			return GetTk2SpriteFromResources(path, anchor, size, USE_RETINA);
		}
		
		public static GameObject GetTk2SpriteFromResources(string path, tk2dBaseSprite.Anchor anchor, tk2dSpriteCollectionSize size)
		{
			return GetTk2SpriteFromResources(path, anchor, size, USE_RETINA);
		}
		
		public static GameObject GetTk2SpriteFromResources(string path, tk2dBaseSprite.Anchor anchor, tk2dSpriteCollectionSize size, bool useRetina)
		{
			
			// Both values start at zero, so this throws until Initialize has set non-zero values.
			if (ORTHO_SIZE == 0 || TARGET_HEIGHT == 0)
			{
				throw new System.Exception("Initialize ResourceManager before usage.");
			}
			
			string ext = Path.GetExtension(path);
			if (ext != null && ext.Length > 0)
			{
				// Resources.Load takes paths without extensions, e.g. "ui/button.png" becomes
				// "ui/button".
				path = path.Substring(0, path.Length - ext.Length);
			}
			
			Texture2D tex = null;
			if (useRetina)
			{
				tex = (Texture2D) Resources.Load(path + "@2x");
				// When the @2x texture exists, its ortho size is halved, e.g. 10 becomes 5, which
				// doubles pixels per unit so the double-resolution image keeps the same world
				// size. Otherwise the normal texture is loaded and the size stays unchanged.
				if (tex == null)
					tex = (Texture2D) Resources.Load(path);
				else
					size = tk2dSpriteCollectionSize.Explicit(size.orthoSize / 2.0f, size.targetHeight);
			}
			else
			{
				tex = (Texture2D) Resources.Load(path);
			}
			
			if (tex == null)
			{
				throw new System.Exception("ResourceManager::GetTk2dSpriteFromResources - can't find resource for path " + path);
			}
			
			Rect rect = new Rect(0, 0, tex.width, tex.height);
			Vector2 anchorOffset = tk2dSpriteGeomGen.GetAnchorOffset(anchor, tex.width, tex.height);
			
			return tk2dSprite.CreateFromTexture<tk2dSprite>(tex, size, rect, anchorOffset);
		}
	}
}
