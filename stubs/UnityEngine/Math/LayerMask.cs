// Stands in for the engine's UnityEngine.LayerMask and its layer names (the project's layer settings are not at hand).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // The engine's built-in layers; a layer the project names gets the next free user layer (8..31).
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        private static readonly List<string> layers = new List<string>(names);

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layers)
            {
                int index = layers.IndexOf(layerName);
                if (index >= 0) return index;
                if (layers.Count >= 32) return -1;
                // Unlike Unity, which returns -1 for a name its layer settings lack, this stub
                // gives an unknown name the next free layer, so GetMask sets its bit too.
                layers.Add(layerName);
                return layers.Count - 1;
            }
        }

        public static string LayerToName(int layer)
        {
            lock (layers) return layer >= 0 && layer < layers.Count ? layers[layer] ?? "" : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
