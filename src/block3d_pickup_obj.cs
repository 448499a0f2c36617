/*
 * A networked pickup whose motion is driven by the master client. The master client bobs and spins
 * it, and after m_DestroyAfterSecs it calls OnUsed. Other clients ease toward the position and
 * rotation the master serializes. OnUsed hides the pickup locally and asks all clients to run
 * DestroyMe, where only the master client performs the network destroy.
 */
using UnityEngine;

public class block3d_pickup_obj : Photon.MonoBehaviour  
{
	public string m_PrefName;
	
	public Vector3 m_Rot = new Vector3( 0, 90, 0 );
	public int m_SyncSpeed = 8;
	public float m_YVar = 1;
	public float m_DestroyAfterSecs = 10;
	
	private Vector3 m_PosOnClients;
	private Quaternion m_RotOnClients;
	private Vector3 m_StartPos;
	
	private Transform m_transform;
	
	void Awake()
	{
		m_transform = transform;
	}
	
	// Use this for initialization
	void Start () 
	{
		// do we show a collectable or not
		if(m_PrefName != string.Empty )
		{
			// PlayerPrefs.GetInt gives 0 for a missing key, so the collectable is hidden unless
			// its pref is positive. An empty m_PrefName skips this check.
			if( PlayerPrefs.GetInt( m_PrefName ) <= 0 )
			{
				if( collider )
					collider.enabled = false;
				
				if( m_transform != null )
				{
					foreach( Transform child in m_transform )
					{
						Destroy( child.gameObject );
					}
				}
			}
		}
		
		if( !PhotonNetwork.isMasterClient )
		{
			if( m_transform != null )
			{
				// Starting from the current position keeps a non-master copy still until the first
				// packet arrives.
				m_PosOnClients = m_transform.position;
			}
		}
		else
		{
			if( m_transform != null )
			{
				m_StartPos = m_transform.position;
			}
			
			Invoke( "OnUsed", m_DestroyAfterSecs );
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( !PhotonNetwork.isMasterClient )
		{
			// lerp local position
			if( m_transform != null )
			{
				float _deltaTime = Time.deltaTime;
				m_transform.position = Vector3.Lerp( m_transform.position, m_PosOnClients, _deltaTime * m_SyncSpeed );
				m_transform.rotation = Quaternion.Lerp( m_transform.rotation, m_RotOnClients, _deltaTime * m_SyncSpeed );
			}
			
		}
		else
		{
			anim();
		}
	}
	
	void anim()
	{
		if( m_transform != null )
		{
			// PingPong climbs from 0 to m_YVar and back again. With m_YVar 1, the offset is 0.5 at
			// 1.5 s and 0.3 at 2.3 s, and it is added to the start height.
			float _yOffset = Mathf.PingPong( Time.time, m_YVar );
			Vector3 _pos = new Vector3( m_transform.position.x, m_StartPos.y + _yOffset, m_transform.position.z );
			
			m_transform.position = Vector3.Lerp( m_transform.position, _pos, Time.deltaTime * m_SyncSpeed );
			
			
			if( m_Rot != Vector3.zero )
			{
				// m_Rot is in degrees per second, so (0, 90, 0) gives a quarter turn every second.
				m_transform.Rotate( m_Rot * Time.deltaTime );
			}
		}
	}
	
	public void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		if( m_transform == null )
		{
			Debug.Log( "PICKUP.TRANSFORM IS NULL" );
			return;
		}
		
		if( stream.isWriting )
		{
			stream.SendNext( m_transform.position );
			stream.SendNext( m_transform.rotation );
		}
		else
		{
			m_PosOnClients = (Vector3)stream.ReceiveNext();
			m_RotOnClients = (Quaternion)stream.ReceiveNext();
		}
	}
	
	public void OnUsed()
	{
		if( collider )
			collider.enabled = false;
		
		foreach( Transform child in transform )
		{
			child.gameObject.SetActive( false );
		}
		
		// Hiding happens at once on this client; the RPC lets the master client's copy remove the
		// pickup everywhere.
		photonView.RPC( "DestroyMe", PhotonTargets.All );
	}
	
	[RPC]
	void DestroyMe()
	{
		if( PhotonNetwork.isMasterClient )
		{
			if( gameObject != null )
			{
				PhotonNetwork.Destroy( gameObject );
			}
		}
	}
}
