/*
 * A BaseScreen that exposes a localized text mesh, with an Init that only calls the base Init.
 */
using Jalvanor.Thylacine.Commons.View;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Screens
{
    public class SimpleInfoSreen : BaseScreen
    {
        public LocalizedTextMeshPro _textMesh;

        public override void Init(ScreenManager screens)
        {
            base.Init(screens);
        }
    }
}
