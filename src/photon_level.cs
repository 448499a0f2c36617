/*
 * Sets a level up for multiplayer. When Awake runs while joined to a Photon room, it deactivates
 * single-player objects, disables turret scripts and registers the level with photon_mainmenu.
 * OnPhotonLevelEnded destroys the listed level objects and this object, and DebugPUN relays a log
 * message to other clients by RPC.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class photon_level : Photon.MonoBehaviour 
{
	
	public GameObject[] m_LevelObjects;
	public GameObject[] m_SinglePlayer;
	public MonoBehaviour[] m_Turrets;
	// Use this for initialization
	void Awake () 
	{
		// Outside a joined room Awake does nothing, so single-player objects and turrets keep
		// their scene state.
		if (PhotonNetwork.connectionStateDetailed == PeerState.Joined)
		{
			foreach(GameObject _go in m_SinglePlayer)
			{
				if (_go != null)
					_go.SetActive(false);
			}
			
			if (m_Turrets != null)
			{
				foreach (MonoBehaviour script in m_Turrets)
				{
					if (script != null)
						script.enabled = false;
				}
			}
			
			photon_mainmenu.Instance.SetCurrentLevel(this);
		}
	}
	
	//Callback from photon
	public void OnPhotonLevelEnded()
	{
		Debug.Log("Destroy OnPhotonLevelEnded");
		foreach ( GameObject _go in m_LevelObjects)
		{
			Destroy(_go);
		}
		Destroy(gameObject);
	}
	
	//debug to other clients
	public void DebugPUN(string _msg)
	{
		if (photonView != null)
			photonView.RPC("DebugThis",PhotonTargets.Others, _msg);
	}
	
	[RPC]
	public void DebugThis(string _msg)
	{
		Debug.Log("DebugPUN = " + _msg);
	}
	
}
