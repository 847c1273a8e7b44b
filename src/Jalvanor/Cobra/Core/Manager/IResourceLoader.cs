namespace JalvaNor.Cobra.Core.Manager
{
	/// <summary>
	/// Loads the card images for CobraResourceManager; the app sets its loader at start.
	/// </summary>
	public interface IResourceLoader {
		void GetTk2SpriteFromPath (string path, CobraResourceManager.ResourceLoadedHandler complete);
	}
}
