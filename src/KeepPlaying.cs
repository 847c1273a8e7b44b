/*
 * Keeps one object alive across scene loads and, two seconds after each load, calls
 * ContinueClickHandler on any BaseScore found.
 */
using UnityEngine;

public class KeepPlaying : MonoBehaviour
{
    private static KeepPlaying _instance;
    private static GameObject _gameObject;
    private void Awake()
    {
        // Later copies destroy themselves, so only the first survives.
        if (_instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            _gameObject = gameObject;
            _instance = _gameObject.GetComponent<KeepPlaying>();
            DontDestroyOnLoad(_gameObject);
        }
    }


    private void OnLevelWasLoaded(int level)
    {
        // Called by name, so renaming Continue breaks this.
        Invoke("Continue", 2f);
    }

    private void Continue()
    {
        BaseScore baseScore = FindObjectOfType<BaseScore>();
        if (baseScore != null)
        {
            baseScore.ContinueClickHandler();
        }
    }
}
