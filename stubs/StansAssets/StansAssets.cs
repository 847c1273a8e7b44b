// Stand-in for Stan's Assets' Android native plug-in: EventDispatcher, SA_Singleton<T>, the Google
// Cloud Messaging service and the Google purchase record. The push service is local: registering
// gives the device an id (a frame later, as the service answers), and a message that the host
// delivers to that id is handed out by the next LoadLastMessage.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

public delegate void EventHandlerFunction();

public class EventDispatcher : MonoBehaviour
{
    readonly Dictionary<string, List<EventHandlerFunction>> listeners = new Dictionary<string, List<EventHandlerFunction>>();

    public void addEventListener(string eventName, EventHandlerFunction handler)
    {
        if (!listeners.TryGetValue(eventName, out List<EventHandlerFunction> list)) listeners[eventName] = list = new List<EventHandlerFunction>();
        if (!list.Contains(handler)) list.Add(handler);
    }

    public void dispatch(string eventName)
    {
        if (!listeners.TryGetValue(eventName, out List<EventHandlerFunction> list)) return;
        foreach (EventHandlerFunction h in list.ToArray()) h();
    }
}

/// <summary>The scene's component of type T, made on a new object when there is none.</summary>
public abstract class SA_Singleton<T> : EventDispatcher where T : MonoBehaviour
{
    static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Object.FindObjectOfType(typeof(T)) as T;
                if (_instance == null) _instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return _instance;
        }
    }
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
    public const string CLOUD_MESSAGE_SERVICE_REGISTRATION_FAILED = "cloud_message_service_registration_failed";
    public const string CLOUD_MESSAGE_SERVICE_REGISTRATION_RECIVED = "cloud_message_service_registration_recived";
    public const string CLOUD_MESSAGE_LOADED = "cloud_message_loaded";

    public string registrationId { get; private set; } = string.Empty;

    public string lastMessage { get; private set; } = string.Empty;

    /// <summary>Messages sent to a registration id and not yet loaded.</summary>
    static readonly ConcurrentDictionary<string, ConcurrentQueue<string>> sent = new ConcurrentDictionary<string, ConcurrentQueue<string>>();

    /// <summary>Sends a message ("json={...}", as the service's bundle reads) to a device.</summary>
    public static void Deliver(string registrationId, string message)
    {
        sent.GetOrAdd(registrationId, id => new ConcurrentQueue<string>()).Enqueue(message);
    }

    void Awake() { DontDestroyOnLoad(gameObject); }

    public void RgisterDevice() { StartCoroutine(Register()); }

    IEnumerator Register()
    {
        yield return null;
        registrationId = "gcm-" + System.Guid.NewGuid().ToString("N");
        dispatch(CLOUD_MESSAGE_SERVICE_REGISTRATION_RECIVED);
    }

    public void LoadLastMessage()
    {
        if (!sent.TryGetValue(registrationId, out ConcurrentQueue<string> queue) || !queue.TryDequeue(out string message)) return;
        lastMessage = message;
        dispatch(CLOUD_MESSAGE_LOADED);
    }
}

/// <summary>A purchase made through Google Play; the scripts only hand it on.</summary>
public class GooglePurchaseTemplate { }
