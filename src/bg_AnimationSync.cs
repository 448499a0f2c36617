using UnityEngine;

/// <summary>
/// Chooses idle or walk from how far the parent moved since the last frame, so it works for bodies
/// moved by script or network.
/// </summary>
public class bg_AnimationSync : MonoBehaviour 
{
	private Transform m_ParentTrans;
	private Vector3 m_PrePos;
	private Animation m_Animation;
	
	public Transform m_Head;
	public Transform m_ArmR;
	public Transform m_ArmL;
	public Transform m_LegR;
	public Transform m_LegL;
	
	public string m_AnimIdle = "idle";
	public string m_AnimWalk = "walk";
	
	public float m_WalkRatioSpeed = 1;
	
	public float m_Buffer= 1;
	
	// Use this for initialization
	void Start () 
	{
		m_Animation = GetComponent<Animation>();
		m_ParentTrans = transform.parent;
		
		// Put the idle in the upper body and only move the lower body while walking
		m_Animation[ m_AnimWalk ].layer = 1;
		m_Animation[ m_AnimWalk ].AddMixingTransform( m_LegL );  
		m_Animation[ m_AnimWalk ].AddMixingTransform( m_LegR );  
	
		// Keep the idle below the walk's layer, so a walk takes the legs over it
		m_Animation[ m_AnimIdle ].layer = 0;
		m_Animation[ m_AnimIdle].AddMixingTransform( m_LegL );  
		m_Animation[ m_AnimIdle].AddMixingTransform( m_LegR );  
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Only the size of each axis is used below, so the subtraction order does not matter.
		// Example: 0.05 units in x over a 0.02 s frame gives 2.5, above the default buffer of 1.
		Vector3 velocity = ( m_PrePos - m_ParentTrans.position ) / Time.deltaTime;
		
		float hor = Mathf.Abs( velocity.x );
		float ver = Mathf.Abs( velocity.z );
		
		// Walk plays when either x or z speed reaches m_Buffer; motion along y is never counted.
		if( hor < m_Buffer && ver < m_Buffer )
		{
			playAnim( m_AnimIdle );
		}
		else
		{
			playAnim( m_AnimWalk );
		}
		
		m_PrePos = m_ParentTrans.position;
	}
	
	void playAnim( string _anim )
	{
		if( m_Animation != null )
		{
			if( _anim == m_AnimIdle )
			{
				// Stopping every clip first ends a walk still playing on layer 1, which would
				// otherwise keep overriding the legs.
				m_Animation.Stop();
			}
			
			m_Animation.Play( _anim );
		}
	}
}
