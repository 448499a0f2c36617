/*
 * Forwards Photon's serialize callback to each listed sync script in array order. It disables
 * itself when not in a room.
 */
using UnityEngine;

public class wg_PhotonSyncManager : Photon.MonoBehaviour
{

	public wg_PhotonSync[] m_SyncScripts;

	void Start()
	{

				
		if( PhotonNetwork.room == null)
		{
			this.enabled = false;
		}
	}

	void Update()
	{

	}

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        
		// Stream values are read in the order they were written, so the array must list scripts in
		// the same order on every client.
		for( int i = 0; i < m_SyncScripts.Length; i++)
		{
			m_SyncScripts[i].PhotonSerializeView(stream, info);
		}
    }
}
