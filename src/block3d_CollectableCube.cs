using UnityEngine;

public class block3d_CollectableCube : Photon.MonoBehaviour 
{
	// Used for syncing
	Vector3 m_RemotePosition;
	Quaternion m_RemoteRotation;
	public int m_SyncSpeed = 8;

	public Color[] m_Colrs;
	
	int m_LocalColorIdx = -1;
	int m_RemoteColorIdx = -1;
	
	public bool m_IsPopCorn = false;

	Transform m_transform;

	public int m_MaxUsedCount = 1;
	public float popVelocity = 4.0f;
	public float popVelVariance = 1.0f;

	public Vector2 m_DestroyAfter; //x -> wait time,y -> variance
	int m_UsedCount = 0;

	bool m_Destroyed; //make sure things only get destroyed once

	void Awake()
	{
		m_transform = transform;
		m_RemotePosition = Vector3.zero;
		m_RemoteRotation = Quaternion.identity;
	}

	void Start ()
	{	//only the 'master' client should directly process collisions				

		// Clients other than the master turn the collider into a trigger and drop the rigidbody,
		// so only the master simulates physics and the others follow the synced transform.
		if(!PhotonNetwork.isMasterClient)
		{//set all remote cubes as trigger so they don't attempt to apply physics themselves
			if(collider != null)
			{
				collider.isTrigger = true;
			}			
			if(rigidbody)
			{
				Destroy(rigidbody);
			}
			// Seeding the remote targets with the spawn pose stops Update from lerping the cube
			// towards the origin before the first sync arrives.
			m_RemotePosition = m_transform.position;
			m_RemoteRotation = m_transform.rotation;	
			
		}else
		{	//only local client should set colours
			m_LocalColorIdx = Random.Range(0,m_Colrs.Length);
			renderer.material.color = m_Colrs[m_LocalColorIdx];

			if(m_DestroyAfter != Vector2.zero)
			{
				// The cast truncates towards zero, so with y = 2.5 the offset is a whole number
				// from -2 to 2 seconds added to x.
				int variance = (int)Random.Range(m_DestroyAfter.y*-1,m_DestroyAfter.y);			
				Invoke("OnUsed",m_DestroyAfter.x+variance);
			}

			if(m_IsPopCorn)
			{
				InvokeRepeating("pop",3,3);
			}
		}
	}

	void Update()
	{
		// Update remote player (smooth this, this looks good, at the cost of some accuracy)
		if(photonView != null && !photonView.destroyedByPhotonNetworkOrQuit &&  !PhotonNetwork.isMasterClient)
		{
			// With m_SyncSpeed 8 at 60 fps, each frame covers about 13% of the remaining distance,
			// so the cube eases towards the target rather than snapping.
			m_transform.position = Vector3.Lerp(m_transform.position, m_RemotePosition, Time.deltaTime * m_SyncSpeed);
			m_transform.rotation = Quaternion.Lerp(m_transform.rotation, m_RemoteRotation, Time.deltaTime * m_SyncSpeed);							
		}
	}
	
	public void OnUsed()
	{
		// m_Destroyed is set in DestroyMeClients, so once the destroy RPC has reached this client,
		// further uses do nothing.
		if(m_Destroyed)
		{	//it has been destroyed so don't do anything
			return;
		}

		if(photonView != null)
		{
			if(!photonView.destroyedByPhotonNetworkOrQuit)
			{	
				// The RPC runs on every client to set m_Destroyed, but only the master performs
				// the network destroy.
				photonView.RPC("DestroyMeClients", PhotonTargets.All);//call destroy across the network
			}else
			{
				Destroy (this.gameObject);
			}
		}

		// With m_MaxUsedCount at its default of 1, the first use disables the collider and
		// renderer, hiding the cube until the network destroy lands.
		m_UsedCount += 1;
		
		if (m_UsedCount >= m_MaxUsedCount) {
			if(collider != null)
				collider.enabled = false;
			
			if (this.renderer != null) {
				this.renderer.enabled = false;
			}
		}
	}
	
	void RPC_SetColorIdx(int _idx)
	{
		if(m_Colrs == null) return;
	
		if(_idx >= 0 && _idx < m_Colrs.Length && this.renderer != null && this.renderer.material != null)
		{
			this.renderer.material.color = m_Colrs[_idx];
		}
	}
	
	[RPC]
	void DestroyMeClients() {		
		
		//flag the object as destroyed before actually destroying it otherwise 
		//RPC calls will not be sent and an exception will be thrown
		m_Destroyed = true;
		
		//Add a random check, not necessary, to avoid throwing exceptions
		//during scene changes or destructions of photon objects
		if(photonView != null && !photonView.destroyedByPhotonNetworkOrQuit)
		{
			if(PhotonNetwork.isMasterClient) //only the mc destroys the object
			{				
				if(this.gameObject != null)
					PhotonNetwork.Destroy(this.gameObject);
			}
		}
		
	}	
	
	void pop()
	{
		if(this.gameObject != null)
		{
			if(photonView != null && PhotonNetwork.isMasterClient)
			{
				// The variance is spread evenly across plus or minus half of popVelVariance, so
				// with 4 and 1 the upward speed ranges from 3.5 to 4.5.
				float variance = (popVelVariance*Random.value) - (popVelVariance/2);
				if(rigidbody != null)
				{
					rigidbody.velocity = new Vector3(0,popVelocity+variance,0);
				}
			}
		}
		
	}

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) 
	{
		try
		{

			// The write and read order must match: position, rotation, then colour index.
			if (stream.isWriting)
			{
				stream.SendNext(m_transform.position);
				stream.SendNext(m_transform.rotation);
				stream.SendNext(m_LocalColorIdx);
			}else
			{
				
				m_RemotePosition = (Vector3)stream.ReceiveNext();
				m_RemoteRotation = (Quaternion)stream.ReceiveNext();
	
				int _newColorIdx = (int)stream.ReceiveNext();
				// The colour is applied only once, from the first valid index received, and later
				// values are ignored.
				if(m_RemoteColorIdx == -1 && _newColorIdx >= 0)
				{
					m_RemoteColorIdx = _newColorIdx;				
					RPC_SetColorIdx(_newColorIdx);
				}
				
			}
		}catch(System.NullReferenceException nre)
		{
			Debug.Log (nre.Message);
		}
	}

}
