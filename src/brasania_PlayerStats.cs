/*
 * Keeps a local HP counter and draws it in red along the bottom of the screen. When ReceiveDmg
 * takes it to zero or below, the main camera's object is activated and this object is destroyed
 * through Photon.
 */
using UnityEngine;

public class brasania_PlayerStats : MonoBehaviour {

    private int m_HP = 100;

    public GameObject m_pfb_CollectableCube;

    public int m_CudeCnt;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ReceiveDmg(int _dmg) {
        m_HP -= _dmg;
        if (m_HP <= 0) {
            if (Camera.main != null) {
                Camera.main.gameObject.SetActive(true);
            }
            PhotonNetwork.Destroy(gameObject);            
        }        
    }

    void OnGUI() {

        GUIStyle s = GUI.skin.GetStyle("Label");
        s.normal.textColor = Color.red;
        GUI.Label(new Rect(0, Screen.height - 32, Screen.width, 32), "HP = " + m_HP.ToString(),s);
    }
}
