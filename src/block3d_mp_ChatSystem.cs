/*
 * Keeps a list of chat lines that expire after ten seconds and draws them in a scaled GUI area.
 * OnRxChatMsg broadcasts a line by RPC to every client, including the sender, and each client's
 * AddChatMessage appends it. FixedUpdate counts the timers down and removes expired lines. Start
 * publishes the instance statically, and spawn and death events turn the display on and off.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

#region CHATCLASS
public class ChatMsg
{
    public string Message;
    public float Timer;
}
#endregion










public class block3d_mp_ChatSystem : Photon.MonoBehaviour
{
    public List<ChatMsg> m_ChatMsgs;
    public GUISkin m_Skin;
    public float m_LblScale;

    /// <summary>
    /// Holds the last instance to run Start; it is null until then.
    /// </summary>
    static block3d_mp_ChatSystem m_Instance;

    public static block3d_mp_ChatSystem Instance
    {
        get
        {
            return m_Instance;
        }

    }

    public bool m_chatUIEnabled = true;

    // Use this for initialization
    void Start()
    {
        m_Instance = this;

        m_ChatMsgs = new List<ChatMsg>();

        // The lambda discards the spawned player's name.
        wg_EventsManager.OnPlayerSpawned += _playerName => OnPlayerSpawned();
    }

    void FixedUpdate()
    {
        if (m_ChatMsgs != null)
        {
            for (int i = 0; i < m_ChatMsgs.Count; i++)
            {
                ChatMsg chatMsg = m_ChatMsgs[i];
                // Inside FixedUpdate, Time.deltaTime is the fixed timestep, so each line lasts
                // about ten seconds of game time.
                chatMsg.Timer -= Time.deltaTime;

                if (chatMsg.Timer > 0)
                {
                    m_ChatMsgs[i] = new ChatMsg { Message = chatMsg.Message, Timer = chatMsg.Timer };
                }
                else
                {
                    m_ChatMsgs.RemoveAt(i);
                    // Stepping back keeps the element that slid into slot i from being skipped.
                    i--;
                }
            }
        }
    }

    void OnGUI()
    {
        if (m_chatUIEnabled)
        {
            GUI.skin = m_Skin;

            GUIStyle _style = new GUIStyle("Label");

            // Font size follows screen height. For example, a scale of 0.03 on a 1080-pixel screen
            // gives 32.
            _style.fontSize = (int)(Screen.height * m_LblScale);




            GUILayout.BeginArea(BRASANIA_HELPERS.SCALE(new Rect(0.0f, 85.0f, 254, 200)));

            foreach (ChatMsg chatMsg in m_ChatMsgs)
            {
                GUILayout.BeginHorizontal();

               
                GUILayout.Label(chatMsg.Message, _style);
               

                GUILayout.EndHorizontal();
            }

            GUILayout.EndArea();

        }
    }

    public void OnRxChatMsg(String _msg)
    {
        // Sends only when the view has a valid id; otherwise the message is dropped.
        if (photonView != null && photonView.viewID >= 0)
            photonView.RPC("AddChatMessage", PhotonTargets.All, _msg);
    }

    public void OnGotKilled()
    {
        m_chatUIEnabled = false;
    }

    void OnPlayerSpawned()
    {
        m_chatUIEnabled = true;
    }



    [RPC]
    void AddChatMessage(String aMsg)
    {

        m_ChatMsgs.Add(new ChatMsg { Message = string.Format("{0}", aMsg), Timer = 10.0f });





    }

}
