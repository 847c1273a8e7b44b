/*
 * Unity component that relays Load and Unload calls to whatever handlers are subscribed to its two
 * events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIGridViewHideableContent : MonoBehaviour {
    public delegate void LoadDelegate ();
    public delegate void UnloadDelegate ();

    public event LoadDelegate OnLoad;
    public event UnloadDelegate OnUnload;

    public void Load () {
        // With no subscribers the event is null, so invoking it unchecked would throw.
        if (OnLoad != null) 
            OnLoad ();
    }

    public void Unload () {
        if (OnUnload != null) 
            OnUnload();
    }
}
