// Stand-in for the Loom main-thread dispatcher asset: work queued from other threads runs on the
// main thread at the start of the next frame.
using System;
using UnityEngine;

public class Loom : MonoBehaviour
{
    static Loom current;

    public static Loom Current
    {
        get
        {
            if (current == null)
            {
                GameObject go = new GameObject("Loom");
                DontDestroyOnLoad(go);
                current = go.AddComponent<Loom>();
            }
            return current;
        }
    }

    public static void QueueOnMainThread(Action action) { Host.QueueOnMainThread(action); }
}
