/*
 * After a short delay, scatters a handful of debris copies from a point, each flying off in a
 * random direction. Each piece is told its lifetime, damage and the shooter's id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class wg_ExplodeIntoDebris : MonoBehaviour {

	public GameObject m_PfbDebris = null;
	public int m_DebrisCnt = 10;
	public float m_MaxDebrisAliveTime = 3.0f;
	public float m_ExplosionForce = 10;
	public float m_Delay = 0.25f;

	public void Explode( Vector3 _pos, int _shooterid )
	{
		StartCoroutine(createDebris( _pos, _shooterid ));
	}

	IEnumerator createDebris( Vector3 _pos, int _shooterid )
	{
		// The coroutine waits first, so debris appears m_Delay seconds after Explode is called,
		// not at once.
		yield return new WaitForSeconds(m_Delay);
		
		// The integer Random.Range excludes its upper bound, so with m_DebrisCnt 10 this yields 9
		// or 10 pieces.
		int debriscnt = UnityEngine.Random.Range(m_DebrisCnt -1, m_DebrisCnt +1);
		for (int i = 0; i < debriscnt; i++ )
		{
			Vector3 vec = UnityEngine.Random.onUnitSphere;

			GameObject clone = (GameObject) Instantiate(m_PfbDebris, _pos, Quaternion.identity);
			if (clone.rigidbody != null)
			{
				clone.rigidbody.velocity = vec * m_ExplosionForce;
			}

			Hashtable ht = new Hashtable();
			ht.Add("time", m_MaxDebrisAliveTime);
			ht.Add("dmg", 1);
			ht.Add("shooterid", _shooterid);
			// DontRequireReceiver lets prefabs without a SetValues handler be spawned without
			// logging an error.
			clone.SendMessage("SetValues", ht, SendMessageOptions.DontRequireReceiver);
			
		}
	}

}
