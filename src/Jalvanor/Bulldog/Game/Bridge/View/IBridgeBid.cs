/*
 * Base component for every bid kind: each must expose its player and convert itself to and from a
 * CobraObject.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Bulldog.Game.Bridge.View
{
    public abstract class IBridgeBid : MonoBehaviour
    {
        public abstract CobraPlayer Player { get; set; }
        public abstract CobraObject ToCobraObject();
        public abstract void FromCobraObject(CobraObject o, Services services);
    }
}
