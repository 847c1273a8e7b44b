/*
 * Screen whose localized text changes with a shrink-and-grow effect. ChangeText stores the new key
 * and scales the text to zero over 0.2 s; iTween then calls ChangeTextContinued by name, which
 * applies the key and scales the text back to one. Initialize applies the stored key before the
 * base step.
 */
using Jalvanor.Thylacine.Commons.View;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Piekezot.Screens
{
    public class ScreenInfo : ScreenBase
    {
        public LocalizedTextMeshPro Text;

        private string _message = string.Empty;

        #region Lifetime

        public ScreenInfo() : base()
        {
        }

        #endregion Lifetime

        #region ScreenBase override

        public override void Initialize(ScreenManager screenManager)
        {
            this.Text.Key = this._message;

            base.Initialize(screenManager);
        }

        #endregion ScreenBase override

        #region Action methods

        public void ChangeText(string message)
        {
            // Repeating the current message, or calling while the screen is inactive, does
            // nothing, and that message is not kept.
            if (this._message != message && this.gameObject.activeSelf == true)
            {
                this._message = message;

                iTween.ScaleTo(this.Text.gameObject, iTween.Hash("time", 0.2f, "easetype", iTween.EaseType.easeInOutCubic, "scale", Vector3.zero, "oncomplete", "ChangeTextContinued", "oncompletetarget", this.gameObject));
            }
        }

        public void ChangeTextContinued()
        {
            this.Text.Key = this._message;

            iTween.ScaleTo(this.Text.gameObject, iTween.Hash("time", 0.2f, "easetype", iTween.EaseType.easeInOutCubic, "scale", Vector3.one));
        }

        #endregion
    }
}
