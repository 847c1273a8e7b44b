/*
 * Immutable description of an action button: a name, a sprite, and whether skin and background are
 * applied. The shorter constructors chain to the four-argument one, defaulting the omitted flags
 * to true.
 */
using UnityEngine;

namespace JalvaNor.Cobra.Game.View
{
    public class ActionButtonInfo
    {
        public ActionButtonInfo(string name, Sprite sprite) : this(name, sprite, true, true)
        {
            
        }
        /// <summary>
        /// Only the background flag is defaulted to true here.
        /// </summary>
        public ActionButtonInfo(string name, Sprite sprite, bool useSkin) : this(name, sprite, useSkin, true)
        {
            
        }
        public ActionButtonInfo(string name, Sprite sprite, bool useSkin, bool useBackground)
        {
            this.Name = name;
            this.Sprite = sprite;
            this.UseSkin = useSkin;
            this.UseBackground = useBackground;
        }
        public string Name { get; private set; }
        public Sprite Sprite { get; private set; }
        public bool UseSkin { get; private set; }
        public bool UseBackground { get; private set; }
    }
}
