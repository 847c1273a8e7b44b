namespace Jalvanor.Thylacine.Commons.Managers
{
  /// <summary>
  /// Members take ints in declaration order, DEFAULT = 0 through AUDIO = 5. Inserting a member
  /// renumbers every later one.
  /// </summary>
  public enum SharedCachingType
  {
    // Caching...
    DEFAULT, // ...using the default caching, which is preloading game content in the game setup animation
    ASSETBUNDLE, // ...using asset bundle caching, which is streaming each game screen
    TEXTASSET, // ...using text asset caching, which is preloading all screens and the text asset
    TEXTURE, // ...using texture asset caching, which is preloading all screens and the text asset for shared textures
    VIDEO, // ...using video asset caching, which is preloading all screens and the text asset for shared videos
    AUDIO
  }

}
