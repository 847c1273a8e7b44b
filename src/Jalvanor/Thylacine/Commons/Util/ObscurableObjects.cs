/*
 * Sets the render queue of this object's renderer materials and, when recursive, of every renderer
 * below it, inactive ones included; Awake applies the serialized value. Shared mode edits the
 * material assets, affecting every renderer that uses them. The default mode works on the
 * per-renderer copies Unity makes when materials is read. The property setters only store values,
 * so call UpdateRenderers to apply them.
 */
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.Util
{
public class ObscurableObjects : MonoBehaviour {
    
    [SerializeField]
    private bool _useSharedMaterial = false;
    [SerializeField]
    private bool _recursive = true;
    [SerializeField, HideInInspector]
    private int _renderQueue = 3002;

    private void Awake() {		
        UpdateRenderers(_renderQueue);
    }
    
    public void UpdateRenderers() {
        UpdateRenderers(_renderQueue);
    }

    public void UpdateRenderers(int rq) {
        _renderQueue = rq;
        if (_recursive) {
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in renderers) {
                // GetComponentsInChildren includes this object, which is handled below whether or
                // not recursion is on, so it is skipped here.
                if (r.gameObject == gameObject) {
                    continue;
                }
                // Renderers on objects with their own ObscurableObjects are left to that
                // component, but renderers further down are still updated here.
                if (r.gameObject.GetComponent<ObscurableObjects>() != null) {
                    continue;
                }
                if (_useSharedMaterial) {
                    foreach (Material m in r.sharedMaterials) {
                        if (m != null) {
                            m.renderQueue = _renderQueue;
                        }
                    }
                } else {
                    foreach (Material m in r.materials) {
                        if (m != null) {
                            m.renderQueue = _renderQueue;
                        }
                    }
                }
            }
        }
        if (GetComponent<Renderer>() != null) {
            if (_useSharedMaterial) {
                foreach (Material m in GetComponent<Renderer>().sharedMaterials) {
                    if (m != null) {
                        m.renderQueue = _renderQueue;
                    }
                }
            } else {
                foreach (Material m in GetComponent<Renderer>().materials) {
                    if (m != null) {
                        m.renderQueue = _renderQueue;
                    }
                }
            }
        }
    }
    
    public void ClearMaterials() {
        // Destroys this renderer's material instances, last index first; a Renderer must be
        // present on this object.
        for (int i = GetComponent<Renderer>().materials.Length - 1; i >= 0; i--) {
            DestroyImmediate(GetComponent<Renderer>().materials[i]);
        }
    }

    public int RenderQueue { get { return _renderQueue; } set { _renderQueue = value; } }
    public bool UseSharedMaterial { get { return _useSharedMaterial; } set { _useSharedMaterial = value; } }
    public bool Recursive { get { return _recursive; } set { _recursive = value; } }
}

}
