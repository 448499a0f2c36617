/*
 * A lazily found singleton that holds an app ID and has empty hooks. OnHideUnityWebPlayer pauses
 * the game by setting the time scale to 0 while hidden and restores it to 1 when shown.
 */
using UnityEngine;

public class wg_Facebook : MonoBehaviour {

    private static wg_Facebook m_Instance;
    public static wg_Facebook Instance {
        get {
            if (m_Instance == null) {
                m_Instance = GameObject.FindObjectOfType<wg_Facebook>();
            }
            return m_Instance;
        }
    }

    public string FB_AppId;

    void Start() {        
    }
    public void OnFaceButton_Clicked() {
    }

    private void OnFBInitComplete() {
    }

    private void OnHideUnityWebPlayer(bool _isGameShown) {
        if (_isGameShown)
            Time.timeScale = 1;
        else
            Time.timeScale = 0;
    }
}
