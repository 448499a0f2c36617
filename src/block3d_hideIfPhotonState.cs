/*
 * Each frame while active, it shows m_ActivePUNStr and enables m_btnScript when the Photon state
 * equals m_OnlyVisOnState. In any other state it disables the script and shows m_InactivePUNStr,
 * and either reference may be left null.
 */
using UnityEngine;

public class block3d_hideIfPhotonState : MonoBehaviour {

	public GUIText m_btnText;
	public PeerState m_OnlyVisOnState;
	public MonoBehaviour m_btnScript;
	
	public string m_ActivePUNStr;
	public string m_InactivePUNStr;
	
	
	// Update is called once per frame
	void Update () {
		if (gameObject.activeSelf)
		{
			if (PhotonNetwork.connectionStateDetailed == m_OnlyVisOnState)
			{
				if (m_btnText != null)
					m_btnText.text = m_ActivePUNStr;
				
				if (m_btnScript != null && !m_btnScript.enabled)
					m_btnScript.enabled = true;
			}
			else
			{
				if (m_btnScript != null)
					m_btnScript.enabled = false;
				
				if (m_btnText != null)
					m_btnText.text = m_InactivePUNStr;
			}
		}
		
	}
}
