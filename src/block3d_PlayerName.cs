/*
 * Lets the player edit their name in an on-screen text field. After each GUI event the name is
 * cleaned, copied to the Photon player and saved in PlayerPrefs under PlayerName whenever the GUI
 * reports a change.
 */
using UnityEngine;

public class block3d_PlayerName : MonoBehaviour {

	private string m_PlayerName;
	public GUISkin m_Skin;
	public Rect m_TextBoxPos = new Rect(60,50,200,32);
	public int m_NameLimit = 15;

	void Start () {
	
		if(PlayerPrefs.HasKey("PlayerName"))
		{
			m_PlayerName = PlayerPrefs.GetString("PlayerName");			
		}else{
			//give it a temp name
			string RandName = string.Format("Player{0}",Random.Range(1,999));
			PlayerPrefs.SetString("PlayerName",RandName);
			m_PlayerName = RandName;
		}
	}
	
	void Update () {
	
	}
	
	
	void OnGUI()
	{
		if(gameObject.activeInHierarchy == false) return;
		
		GUI.skin = m_Skin;
		m_PlayerName = GUI.TextField(BRASANIA_HELPERS.SCALE(m_TextBoxPos),m_PlayerName, "textfield");

		checkName();
		
		if(GUI.changed)
			PlayerPrefs.SetString("PlayerName", m_PlayerName);
		
	}
	
	void checkName()
	{
		// All spaces are stripped, so "Big Bob" becomes "BigBob". An empty result gets a new
		// random name, and a longer one is cut to m_NameLimit, so 20 characters become 15.
		string sTemp = m_PlayerName.Replace(" ",string.Empty);
		
		if(sTemp == string.Empty)
		{
			//randomly add number
			m_PlayerName = string.Format("Player{0}",Random.Range(1,999));//default Player
			
		}else if(sTemp.Length > m_NameLimit)
		{//too long
			m_PlayerName = sTemp.Substring(0, m_NameLimit);
			
		}else
		{
			m_PlayerName = sTemp;
		}
		
		PhotonNetwork.player.name = m_PlayerName;
				
	}
	
	public void Activate()
	{
		gameObject.SetActive(true);
	}
	
	public void Deactivate()
	{
		gameObject.SetActive(false);
	}
}
