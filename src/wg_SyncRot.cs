/*
 * Sends this object's rotation from the owner. Remote copies blend toward the newest received
 * rotation, and stale or repeated packets are ignored.
 */
using UnityEngine;

public class wg_SyncRot : wg_PhotonSync
{
	Quaternion m_NetworkRot;
	Transform m_Transform;
	public float m_SyncSpeed = 8.0f;
	
	//
	
	public PhotonView m_PV = null;
	double m_LastTimeStamp;
	
	
	

	void Start()
	{
		m_Transform = transform;
		// Seeding from the current rotation avoids blending toward an unset value before the first
		// packet arrives.
		m_NetworkRot = m_Transform.rotation;
		
		if( PhotonNetwork.room == null)
		{
			this.enabled = false;
		}
	}
	
	void Update()
	{
		if( m_PV == null)
		{
			return;
		}

		if( !m_PV.isMine)
		{
			// Each frame covers m_SyncSpeed times deltaTime of the remaining rotation, so remote
			// copies turn smoothly.
			m_Transform.rotation = Quaternion.Lerp(m_Transform.rotation, m_NetworkRot, m_SyncSpeed * Time.deltaTime);
		}
	}
	
	public override void PhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(m_Transform.rotation);
		}
		if (stream.isReading)
		{
			Quaternion syncedRot = (Quaternion)stream.ReceiveNext();

			
			double timeStamp = info.timestamp;
			
			
			/// only update datapckage if its not older
			/// 		
			
			if(timeStamp > m_LastTimeStamp)
			{
				// The comparison is strict, so a packet with an equal timestamp is also ignored.
				m_LastTimeStamp 		= timeStamp;
				
				m_NetworkRot = syncedRot;
			}
			
		}
	}
	
}
