/*
 * A loop started in Start runs every m_Timer seconds, pumps the Photon peer's Service call only
 * while joined to a room, and copies the current local player and room into public fields.
 */
using UnityEngine;
using System.Collections;

public class PhotonManager : MonoBehaviour {

	float m_Timer = 1.2f;
	// Use this for initialization
	void Start () {
		StartCoroutine(servicePhoton());
	}

	private IEnumerator servicePhoton (){
		while(true){
			yield return new WaitForSeconds(m_Timer);
			if(PhotonNetwork.connectionStateDetailed == PeerState.Joined){
				PhotonNetwork.networkingPeer.Service();
			}

			m_LocalPlayer = PhotonNetwork.player;
			m_CurrentRoom = PhotonNetwork.room;
		}
	}

	public PhotonPlayer m_LocalPlayer;
	public Room m_CurrentRoom;
}
