/*
 * Forwards each Execute call to OnExecute subscribers, doing nothing when none exist.
 */
using UnityEngine;

public class AnimationCallback : MonoBehaviour
{
    public delegate void ExecuteHandler();
    public event ExecuteHandler OnExecute;

    public void Execute()
    {
        if (OnExecute != null)
        {
            OnExecute();
        }
    }
}
