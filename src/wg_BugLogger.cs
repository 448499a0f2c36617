/*
 * Forwards Unity log messages to a remote log service as form posts. Awake hooks the log callback.
 * Start asks the service whether m_AppId is valid and which log types to send; logging stays off
 * until that reply arrives with a positive number. Each message then starts its own coroutine that
 * filters and posts it.
 */
using UnityEngine;
using System.Collections;

public class wg_BugLogger:MonoBehaviour
{
   
    private bool m_ShouldLog = false;
    public string m_LocalServer = "http://localhost/_my/dublogger/";
    public string m_LogServerUrl = "http://logs.example/api/buglogger/";
    private float m_Delay = 1;
    public string m_AppId = string.Empty;

    /// <summary>
    /// Stays -1 until the service replies. 99 or above sends every type; a lower positive value
    /// selects a single LogType by its integer value.
    /// </summary>
    private int m_ServerLogTypes = -1;

    void Awake() {
        Application.RegisterLogCallback(HandleLog);      
    }

    void OnDestroy() {
        // Unhooks the callback so this destroyed component is no longer called.
        Application.RegisterLogCallback(null);
    }

    private void Start()
    {
        StartCoroutine(checkLoggerService());
    }

    private void TestServer()
    {
        HandleLog("Log", "Stack", LogType.Error);
    }

    private IEnumerator checkLoggerService()
    {
        WWWForm form = new WWWForm();
        form.AddField("appid", m_AppId);

        WWW www = new WWW(m_LogServerUrl + "checkLoggerService.php", form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error)) {
            Debug.Log(www.error);
        } else {
            string response = www.text;

            //valid appid
            if (response != "notvalid") {
                // A failed parse sets m_ServerLogTypes to 0, which leaves logging off.
                if (int.TryParse(response, out m_ServerLogTypes)) {
                    if (m_ServerLogTypes > 0) {
                        m_ShouldLog = true;
                    }
                }
            }
        }
    }

    void HandleLog(string log, string stacktrace, LogType type) {

        StartCoroutine(logBug(log, stacktrace, type));
    }

    IEnumerator logBug(string _log, string _stack, LogType _type) {

        // Messages logged before the check completes are dropped, not queued.
        if (!m_ShouldLog)
            yield break;

        // Example: a reply of 99 sends every type; a lower positive reply sends only messages
        // whose LogType converts to that number.
        if (m_ServerLogTypes < 99) {
            int logtype = (int)_type;
            if (m_ServerLogTypes != logtype)
                yield break;
        }

        WWWForm form = new WWWForm();
        // Falls back to "newplayer" when no PlayerName is stored in PlayerPrefs.
        string ppname = "newplayer";
        if (PlayerPrefs.HasKey("PlayerName")) {

            ppname = PlayerPrefs.GetString("PlayerName");
        }

        form.AddField("player_platform",Application.platform.ToString());
        form.AddField("player_name", ppname);
        form.AddField("player_log", _log);
        form.AddField("player_stacktrace", _stack);
        form.AddField("player_logtype", _type.ToString());
        form.AddField("appid", m_AppId);

        WWW www = new WWW(m_LogServerUrl + "createNewLog.php", form);
        yield return www;
    }

    void OnApplicationQuit() {
        StopAllCoroutines();
    }
}
