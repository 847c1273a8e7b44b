// Stand-in for Stan's Assets' Android native plug-in: EventDispatcher, SA_Singleton<T>, the Google
// Cloud Messaging service and the Google purchase record. Registering gives the device an id (a
// frame later, as the service answers); LoadLastMessage asks the push service (the backend
// stand-in, whose address the host sets) for the messages sent to that id and hands out the next.
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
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

    /// <summary>The push service's address (protocol and host), or null for none.</summary>
    public static string PushService;

    static readonly HttpClient http = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };

    /// <summary>Messages ("json={...}", as the service's bundle reads) received and not yet loaded.</summary>
    readonly Queue<string> received = new Queue<string>();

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
        if (received.Count == 0 && PushService != null && registrationId.Length > 0)
        {
            try
            {
                string answer = http.GetStringAsync(PushService + "/push?device=android:" + System.Uri.EscapeDataString(registrationId)).Result;
                foreach (string message in answer.Split('\n'))
                    if (message.Length > 0) received.Enqueue(message);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("GoogleCloudMessageService: push service not reached: " + e.Message);
            }
        }
        if (received.Count == 0) return;
        lastMessage = received.Dequeue();
        dispatch(CLOUD_MESSAGE_LOADED);
    }
}

/// <summary>A purchase made through Google Play; the scripts only hand it on.</summary>
public class GooglePurchaseTemplate { }
