/*
 * Sends this object's position from the owner and smooths remote copies toward the latest received
 * position. Packets are accepted only when newer than the last one.
 */
using UnityEngine;

public class wg_SyncPos : wg_PhotonSync
{
	Vector3 m_NetworkPos = Vector3.zero;
	Transform m_Transform;
	public float m_SyncSpeed = 8.0f;

	//
	
	public PhotonView m_PV = null;
	double m_LastTimeStamp;

	//

	float m_SyncedTime;
	float m_LastSyncTime;
	float m_SyncDelay;

	void Start()
	{
		m_Transform = transform;
		// Starting the target at the current position keeps a remote copy from sliding toward the
		// origin before the first packet.
		m_NetworkPos = m_Transform.position;
		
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
			m_SyncedTime += Time.deltaTime;

			// The lerp covers m_SyncSpeed times deltaTime of the gap each frame, for example 8 ×
			// 0.02 = 16%, so movement eases in rather than snapping.
			m_Transform.position = Vector3.Lerp(m_Transform.position, m_NetworkPos, m_SyncSpeed * Time.deltaTime);
		}
	}

	public override void PhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(m_Transform.position);
		}
		if (stream.isReading)
		{
			Vector3 syncPosition = (Vector3)stream.ReceiveNext();

			double timeStamp = info.timestamp;
			

			/// only update datapckage if its not older
			/// 

			if(timeStamp > m_LastTimeStamp)
			{
				m_SyncedTime 			= 0f;
				// m_SyncDelay records the interval between accepted packets, measured in local
				// time.
				m_SyncDelay 			= Time.time - m_LastSyncTime;
				m_LastSyncTime 			= Time.time;
				m_LastTimeStamp 		= timeStamp;
				
				m_NetworkPos 			= syncPosition;
			}

		}
	}

}
