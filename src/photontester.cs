/*
 * Connects with Photon's saved settings, joins a random room after the lobby, creates a room when
 * no random join succeeds, and once in a room spawns m_pfb_NetworkPlayer by prefab name at this
 * transform.
 */
using UnityEngine;

public class photontester : MonoBehaviour {

	public GameObject m_pfb_NetworkPlayer;
	public string m_GameVersion = "tests_0.1";
	// Use this for initialization
	void Start () {
		PhotonNetwork.ConnectUsingSettings(m_GameVersion);
	}
	
	void OnJoinedLobby (){
		PhotonNetwork.JoinRandomRoom();
	}
	
	void OnPhotonRandomJoinFailed (){
		PhotonNetwork.CreateRoom(null);
	}
	
	void OnJoinedRoom (){
		PhotonNetwork.Instantiate(m_pfb_NetworkPlayer.name, this.transform.position, this.transform.rotation, 0);
	}

	void OnGUI (){
		GUILayout.Label(PhotonNetwork.connectionStateDetailed.ToString());
	}
			
}
