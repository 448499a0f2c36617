// Stand-ins for the outside SDKs and services the scripts call: the ad SDKs (UM_AdManager, WPresage,
// Unity Ads), which never find or show an ad; local notifications (SA_Singleton<UM_NotificationController>),
// kept in a list; the Everyplay recorder, which keeps its state and raises its events; Unity Analytics,
// which logs; and Social's local user, whose sign-in answers false.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UM_AdManager
{
    public static readonly UM_AdManager instance = new UM_AdManager();
    public bool IsInited;
    public void Init() { IsInited = true; Debug.Log("UM_AdManager Init"); }
    public void StartInterstitialAd() { Debug.Log("UM_AdManager: no interstitial ad available"); }
}

public static class WPresage
{
    public interface IADHandler
    {
        void OnAdNotFound();
        void OnAdFound();
        void OnAdClosed();
    }

    public static void Initialize() { Debug.Log("WPresage Initialize"); }
    public static void AdToServe(string type, IADHandler handler) { handler.OnAdNotFound(); }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static void Initialize(string gameId) { Debug.Log("Advertisement Initialize " + gameId); }
        /// <summary>
        /// This stub always answers false, so wg_UnityAds.ShowUnityAdSP always takes its no-ad
        /// branch; the Unity Ads SDK answers true once an ad has loaded.
        /// </summary>
        public static bool IsReady() { return false; }
        /// <summary>
        /// The body is empty here; the SDK's Show plays the ready ad.
        /// </summary>
        public static void Show() { }
    }
}

public class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_Instance;
    public static T instance
    {
        get
        {
            if (!s_Instance) s_Instance = FindObjectOfType<T>();
            if (!s_Instance) s_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
            return s_Instance;
        }
    }
}

public class UM_NotificationController : SA_Singleton<UM_NotificationController>
{
    public readonly List<string> Scheduled = new List<string>();

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        Scheduled.Add(title + "|" + message + "|" + seconds);
        return Scheduled.Count;
    }

    public void CancelAllLocalNotifications() { Scheduled.Clear(); }
}

public static class Everyplay
{
    public delegate void ReadyForRecordingDelegate(bool enabled);
    public delegate void RecordingStartedDelegate();
    public delegate void RecordingStoppedDelegate();

    static ReadyForRecordingDelegate s_Ready;
    static bool s_Recording, s_Paused;

    public static readonly Dictionary<string, object> Metadata = new Dictionary<string, object>();
    public static int Playbacks;

    /// <summary>The recorder is ready at once: a new listener is told so.</summary>
    public static event ReadyForRecordingDelegate ReadyForRecording { add { s_Ready += value; value(true); } remove { s_Ready -= value; } }
    public static event RecordingStartedDelegate RecordingStarted;
    public static event RecordingStoppedDelegate RecordingStopped;

    public static bool IsSupported() { return true; }
    public static bool IsRecording() { return s_Recording; }
    public static bool IsPaused() { return s_Paused; }
    public static void SetMetadata(string key, object value) { Metadata[key] = value; }
    public static void StartRecording() { s_Recording = true; s_Paused = false; if (RecordingStarted != null) RecordingStarted(); }
    public static void StopRecording() { s_Recording = s_Paused = false; if (RecordingStopped != null) RecordingStopped(); }
    public static void PauseRecording() { if (s_Recording) s_Paused = true; }
    public static void ResumeRecording() { s_Paused = false; }
    public static void PlayLastRecording() { Playbacks++; }
}

namespace UnityEngine.Cloud.Analytics
{
    public static class UnityAnalytics
    {
        /// <summary>
        /// This stub only logs, whereas the real call starts a Unity Analytics session.
        /// </summary>
        public static void StartSDK(string projectId) { Debug.Log("UnityAnalytics StartSDK " + projectId); }
    }
}

namespace UnityEngine
{
    public interface ILocalUser { void Authenticate(Action<bool> callback); }

    public static class Social
    {
        class LocalUser : ILocalUser { public void Authenticate(Action<bool> callback) { callback(false); } }
        public static readonly ILocalUser localUser = new LocalUser();
    }
}
