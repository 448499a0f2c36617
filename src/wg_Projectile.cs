/*
 * A projectile that destroys itself after five seconds or on its first relevant trigger contact.
 * It ignores collectors, pickup boxes, other laser bullets, its own shooter and driveable
 * triggers. Offline it damages enemies from its data; online it hands the whole data array to
 * whatever it hit. SetBulletData must be called before contact, or the projectile removes itself
 * without effect.
 */
using UnityEngine;

public class wg_Projectile : MonoBehaviour 
{
	private object[] 	m_BulletData 	= null;
	private bool 		m_IsDataSet 	= false;
	public string 		m_ParentName 	= string.Empty;
	
	void Start() 
	{
		// Invoke schedules removal by name, so an unhit projectile disappears after five seconds.
		Invoke("destroyMe", 5f);
	}
	
	void OnTriggerEnter(Collider _other)
	{
		if( m_ParentName == string.Empty)
		{
            Debug.Log("ParentName is empty");
            Destroy(gameObject);   
		}
        
        if( m_BulletData == null)
        {
            Debug.Log("m_BulletData is null");
            Destroy(gameObject);
            return;
        }
        
        if( m_BulletData.Length == 0)
        {
            Debug.Log("m_BulletData is zero");
            Destroy(gameObject);
            return;
        }
       
        if( _other.name == "collector")
        {
        	return;
        }
        
        if( _other.tag == "PlayerPickupBox")
        {
        	return;
        }
        
        if( _other.name.Contains("pfb_BlueLaserBullet"))
        {
        	return;
        }

        // Skipping the collider whose name matches the shooter keeps a projectile from hitting the
        // object that fired it.
        if( _other.name == m_ParentName)
        {
        	return;
        }

		if( _other.tag == "driveable" && _other.isTrigger)
		{
			return;
		}

		// Offline only: online the bullet data below carries the damage.
		if (_other.tag == "Enemy" && PhotonNetwork.room == null)
		{
            // Index 2 of the bullet data is read as an int damage, for example 3, and widened to
            // 3.0 for BeenHit.
            float realDmg = ((int)m_BulletData[2]) * 1.0f;

			_other.SendMessage("BeenHit", realDmg, SendMessageOptions.DontRequireReceiver);
		}
        
        if( PhotonNetwork.room != null)
        {
            _other.SendMessage("ShootByBulletData", m_BulletData, SendMessageOptions.DontRequireReceiver);
        }
        
        destroyMe();
	}
	
	private void destroyMe()
	{
		Destroy(gameObject);
	}

    /// <summary>
    /// Stores the data and shooter name that the trigger checks rely on.
    /// </summary>
    public void SetBulletData( object[] _data, string _parentName)
    {
        m_ParentName    = _parentName;
        m_BulletData    = _data;
    }
}
