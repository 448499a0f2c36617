using System.Collections;
using UnityEngine;

//class to Add to GO for random spawning
[System.Serializable]
public class SpawnableGO
{
	public string m_Name;
	public GameObject[] m_Prefabs;
	public int m_MinCount;
	public float m_DisFromSpawner;
	public float m_Force;
	public bool m_AddRigidbody;
	public float m_Chance; //0 - 1
	public Vector3 m_Offset;
	public SpawnType m_Type;
	public int TESTSPAWNIDX;
	public bool m_UseUnitSphere = true;
}

//Spawner design ideas:
//enemies: add a spawner on each level below the player, just under the floor so they rise up when level starts
//trees: add a spawner where the tree is growing
//animals: add spawner with the animal


public class block3d_ObjectSpawner : Photon.MonoBehaviour
{	
	public SpawnableGO[] m_Spawnables;	
	public bool m_JustSpawn = false; //to check if just spawed don't activate rigidbodies

	private static block3d_ObjectSpawner m_Instance;
	public static block3d_ObjectSpawner Instance
	{	//This is a singleton to allow this object to be called from anywhere	
		get
		{
			return m_Instance;
		}
	}
	
	void Start()
	{		
		m_Instance = this;
	}
	
	IEnumerator spawnNow(Vector3 _pos)
	{
		yield return new WaitForSeconds (0.1f);
		
		if(m_Spawnables == null) yield break;//do nothing on null
		
		m_JustSpawn = false;

		//spawn n random objects from array on this transform at design time
		foreach(SpawnableGO spawn in m_Spawnables)
		{		
			// Each spawnable is placed at its own offset from the spawn position.
			Vector3 pos = _pos + spawn.m_Offset;
			// A random value above 1 - m_Chance succeeds with probability m_Chance; for example,
			// 0.3 gives a 30% chance.
			float chance = 1.0f - spawn.m_Chance;
			if(UnityEngine.Random.value > chance)
			{
				int count = 0;
				// Exactly m_MinCount clones are created when the roll passes, and none when it
				// fails.
				while (count < spawn.m_MinCount)
				{						
					Vector3 v3RandSpawn = UnityEngine.Random.onUnitSphere;
					if(!spawn.m_UseUnitSphere)
					{
						// Without the unit sphere, every clone appears at the same spot and gets
						// zero velocity.
						v3RandSpawn = Vector3.zero;
					}
					//get a random spawn
					GameObject clone = PhotonNetwork.Instantiate(spawn.m_Prefabs[UnityEngine.Random.Range(0,spawn.m_Prefabs.Length)].name,v3RandSpawn*spawn.m_DisFromSpawner + pos,transform.rotation,0);
					if(spawn.m_AddRigidbody)
					{
						clone.AddComponent<Rigidbody>();						
					}
					
					if(clone.rigidbody != null)
						clone.rigidbody.velocity = v3RandSpawn * spawn.m_Force;
					
					//count it as spawned
					count++;
				}
			}
		}			
		yield return null;
		
	}
	
	//Call the one below to change control over to the server
	public void OnRxSpawnEvent(Vector3 _pos)
	{
		Debug.Log("OnRxSpawnEvent ");
		// A view ID of zero means the view has no network identity yet, so the request is
		// dropped.
		if(photonView != null && !photonView.destroyedByPhotonNetworkOrQuit && photonView.viewID > 0)
		{
			photonView.RPC("SpawnOnMC",PhotonTargets.MasterClient,_pos);//call this on MC
		}
	}
	
	[RPC]//Call this one to control from server
	public void SpawnOnMC(Vector3 _pos)
	{
		Debug.Log("SpawnOnMC "+PhotonNetwork.isMasterClient);
		// Spawning happens only on the master, so the objects are created once for the whole room.
		if (PhotonNetwork.isMasterClient)//only the mc spawns missiles
		{
			StartCoroutine(spawnNow(_pos));
		}
	}
}
