/*
 * Lets a corpse fall and then removes it. Start pushes the chest upward; after a delay every
 * rigidbody under the root is frozen. They are then released with trigger colliders so they drop
 * through the ground, and the object is destroyed half a second later. SetCamOn turns on the
 * corpse camera and starts an iTween screen fade, whose object explode removes.
 */
using UnityEngine;
using System.Collections;

public class block3d_ragdoll : MonoBehaviour 
{
	public GameObject m_Cam;
	public GameObject m_fade;
	public GameObject m_Chest;
	public float m_Force;
	public Texture2D m_cameraTexture;
	private bool m_IsSleeping;
	
	
	// Use this for initialization
	void Start () 
	{
		SleepRagdoll( 2f );
	}
	
	#region Corpse sleeping/deaths
	
	public void SleepRagdoll( float _sleeptime )
	{
		// Start and the hit script both ask; only the first call pushes and sleeps the body.
		if( m_IsSleeping ) return;
		m_IsSleeping = true;

		if( m_Chest != null )
		{
			m_Chest.rigidbody.AddForce( m_Chest.transform.up * m_Force );
		}
		
		StartCoroutine( sleepRigidbody( _sleeptime ) );
	}
	
	IEnumerator sleepRigidbody( float _sleeptime )
	{
		yield return new WaitForSeconds( _sleeptime );
		
		try
		{
			// Searching from the root also freezes rigidbodies outside this object's own children.
			foreach( Rigidbody child in transform.root.GetComponentsInChildren<Rigidbody>() )
			{
				child.isKinematic = true;
			}
		}
		catch( System.NullReferenceException nullref )
		{
			Debug.Log( "block3d_ragdoll->sleepRigidbody " + nullref.Message );
		}
		
		explode();
	}
	
	void explode()
	{
		try
		{
			if( m_fade != null )
				Destroy( m_fade );
			
			foreach( Rigidbody child in transform.root.GetComponentsInChildren<Rigidbody>() )
			{
				// Trigger colliders stop resting on the ground, so with physics back on the parts
				// fall through before destroyMe runs 0.5 s later.
				child.collider.isTrigger = true;
				child.isKinematic = false;
			}
			
			Invoke( "destroyMe", 0.5f );
		}
		catch( System.NullReferenceException nullref )
		{
			Debug.Log( "block3d_ragdoll->explode " + nullref.Message );
		}
	}
			
	void destroyMe()
	{
		DestroyImmediate( gameObject );
	}
	
	#endregion
	
	public void SetCamOn( bool _spawnCubes )
	{
		if( m_Cam != null )
		{
			m_Cam.SetActive( true );
		}
		else
		{
			Debug.Log( "m_Cam is null" );
		}
			
		fadeOut();
	}
	
	#region extra GFX
	
	void fadeOut()
	{
		try
		{
			// The fade object is kept in m_fade so that explode can destroy it.
			m_fade = iTween.CameraFadeAdd( m_cameraTexture, 200 );
			iTween.CameraFadeFrom( 0, 0 ); // transparent
			iTween.CameraFadeTo( 1, 3.0f ); // solid
		}
		catch( System.NullReferenceException nullref )
		{
			Debug.Log( "block3d_ragdoll->fadeOut " + nullref.Message );
		}
	}
	
	#endregion
}
