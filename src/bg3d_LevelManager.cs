using UnityEngine;

// multiplayer space fighters

public class bg3d_LevelManager : MonoBehaviour 
{
	public GameObject m_LevelCam;
	
	public Transform[] m_SpawnPoints;	// one and only spawn point now
	
	public GameObject[] m_SinglePlayerGO;
	
	// Use this for initialization
	void Start () 
	{
		// Single-player objects are removed only when this scene loads while the client is joined
		// to a room.
		if( PhotonNetwork.connectionStateDetailed == PeerState.Joined )
		{
			foreach( GameObject go in m_SinglePlayerGO )
			{
				Destroy( go );
			}
		}
	}
}
