/*
 * Turns a remote player's head and hand to match the owner's camera pitch.
 * block3d_photonPlayerSync writes the received pitch into m_HeadRotX. Each frame both parts are
 * eased toward it on their local z axis, each with its own offset.
 */
using UnityEngine;

public class block3d_remoteHeadRot : MonoBehaviour 
{
	public GameObject m_RemoteHead;
	public GameObject m_RemoteHand;
	
	public float m_HeadRotX;
	public float m_HeadOffset;
	public float m_HandOffset;
	
	public float m_TweenSpeed = 2.0f;
	
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( m_RemoteHead )
		{
			// RotateUpdate is meant to be called every frame. Each call moves part of the way,
			// reaching the target in about m_TweenSpeed seconds. The current x and y are kept, so
			// only z follows the pitch.
			iTween.RotateUpdate( m_RemoteHead, iTween.Hash( "rotation", new Vector3( m_RemoteHead.transform.localEulerAngles.x,
			                                                                         m_RemoteHead.transform.localEulerAngles.y,
			                                                                         m_HeadRotX + m_HeadOffset ),
			                                                "time", m_TweenSpeed,
			                                                "islocal", true ) );
		}
		
		if( m_RemoteHand )
		{
			iTween.RotateUpdate( m_RemoteHand, iTween.Hash( "rotation", new Vector3( m_RemoteHand.transform.localEulerAngles.x,
			                                                                         m_RemoteHand.transform.localEulerAngles.y,
			                                                                         m_HeadRotX + m_HandOffset ),
			                                                "time", m_TweenSpeed,
			                                                "islocal", true ) );
		}
	}
}
