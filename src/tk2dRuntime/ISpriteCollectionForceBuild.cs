/*
 * Declares objects that report whether they use a sprite collection and can be rebuilt on demand.
 */
using UnityEngine;

namespace tk2dRuntime
{
  public interface ISpriteCollectionForceBuild
  {
      bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
      void ForceBuild();    
  }
}
