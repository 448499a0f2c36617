/*
 * Makes a GUITexture act as a button. Each Update hit-tests new touches on mobile platforms, or
 * left clicks in the editor, web player and Windows player, and a hit runs doBtnFunctions. That
 * method toggles the listed GUI objects and then acts on m_BtnType: it loads m_LevelToLoad, sends
 * m_FuncName to m_FunctionGameObject, or does nothing for navigation. Deactivate sets a flag that
 * stops Update before the object is switched off, and Activate clears it.
 */
using UnityEngine;
using System.Collections;

public class block3d_gui_btn : MonoBehaviour
{
    public GUISkin m_Skin;
    public BTN_TYPE m_BtnType;

    //0 --> load level
    //1 --> call function
    //2 --> navigation notification

    //load Level
    public string m_LevelToLoad;

    public string m_FuncName;
    public GameObject m_FunctionGameObject;

    public bool m_DestroyAll;
    public GameObject[] m_GUI_ToDisable;
    public GameObject[] m_GUI_ToEnable;

    public string m_NavigationNotification;


    public GUIText m_LoadingText;


    /// <summary>
    /// Set by Deactivate so that Update ignores input.
    /// </summary>
    private bool m_IsDeactivating;


    private GUITexture m_BtnTexture;

    // Use this for initialization
    void Start()
    {
        // The GUITexture must exist, because Update calls HitTest on it without a null check.
        m_BtnTexture = GetComponent<GUITexture>();
    }

    // Update is called once per frame
    void Update()
    {
        if (m_IsDeactivating)
            return;

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player)
        {
            int cnt = Input.touchCount;
            // Every touch that begins over the button this frame fires it, so two fingers landing
            // together run the action twice.
            for (int i = 0; i < cnt; i++)
            {
                Touch t = Input.GetTouch(i);

                if (m_BtnTexture.HitTest(t.position) == true && t.phase == TouchPhase.Began)
                {
                    doBtnFunctions();
                }
            }
        }
        else if (Application.isEditor || Application.isWebPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            // A platform outside both branches never fires the button.
            if (Input.GetMouseButtonDown(0) && m_BtnTexture.HitTest(Input.mousePosition) == true)
            {
                doBtnFunctions();
            }
        }

        


    }

    public void Activate()
    {
        m_IsDeactivating = false;
        this.gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        m_IsDeactivating = true;
        this.gameObject.SetActive(false);
    }

    public void doBtnFunctions()
    {
        // Enabling runs before disabling, so an object listed in both arrays ends up disabled.
        foreach (GameObject go in m_GUI_ToEnable)
        {
            go.SetActive(true);
        }

        foreach (GameObject go in m_GUI_ToDisable)
        {
            go.SetActive(false);
        }


        switch (m_BtnType)
        {
            case BTN_TYPE.loadlevel:
                if (m_LoadingText)
                    m_LoadingText.enabled = true;

                // With m_DestroyAll set, the level load is handed to the _txtLoading object
                // instead of Application.LoadLevel.
                if (m_DestroyAll)
                {
                    destroyAllGO();
                }
                else
                {
                    Application.LoadLevel(m_LevelToLoad);
                }
                break;


            case BTN_TYPE.callfunction:
                m_FunctionGameObject.SendMessage(m_FuncName, SendMessageOptions.DontRequireReceiver);
                break;


            case BTN_TYPE.navigation:

                break;

        }
    }

    void destroyAllGO()
    {
        // Destroys every root object except Guys, Camera and _txtLoading. Destroying a root also
        // removes its children, which is why only roots are visited.
        GameObject[] allObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));

        foreach (GameObject go in allObjects)
        {
            if (go.transform.parent == null)
            {

                if (go.name == "Guys" || go.name == "Camera" || go.name == "_txtLoading")
                {

                    //load level
                    if (go.name == "_txtLoading")
                    {

                        // Passes the level name to _txtLoading, which survives this sweep.
                        go.SendMessage("LoadScene", m_LevelToLoad, SendMessageOptions.DontRequireReceiver);

                    }

                    continue;
                }
                else
                    Destroy(go);
            }
        }

      


    }

		/// <summary>
		/// Pauses Photon's message queue so incoming network messages wait. It then waits 15
		/// seconds and loads the scene in the background at high priority.
		/// </summary>
		IEnumerator LoadMap(string sceneName)
		{
				PhotonNetwork.isMessageQueueRunning = false;
				yield return new WaitForSeconds(15.0f);
				Application.backgroundLoadingPriority = ThreadPriority.High;
				AsyncOperation async = Application.LoadLevelAsync(sceneName);
			
				yield return async;
		}

}
