/*
 * A projectile that hits the first eligible object it touches, then usually removes itself,
 * optionally bursting into debris. Every collision and trigger phase goes to checkCollision, which
 * skips rockets, slime bullets and the collector and handles only one hit. That hit sends
 * HitByRocketOrGrenade or HitByProjectile with the damage and shooter id. destroyMe runs on impact
 * or when m_MaxAliveTime expires; it plays the impact sound and then either destroys the object or
 * starts createDebris, which spawns fragments and passes each one its lifetime, damage and shooter
 * through SetValues.
 */
using UnityEngine;
using System.Collections;

public class block3d_normal_projectile : Photon.MonoBehaviour
{
    public float m_Dmg;
    public bool m_CreateDebris;
    public float m_ExplosionVol;
    public float m_DebrisCnt;
    public float m_ExplosionForce;
    public AudioClip m_ImpactSFX;
    public AudioClip m_SpawnSFX;
    public GameObject m_PfbDebris;
    public bool m_ExplodePlayerOnImpact;
    public bool m_CanBounce;
    public int ShooterID;

    public float m_MaxAliveTime = 5.0f;

    public float m_MaxDebrisAliveTime = 3.0f;

    AudioSource m_SFXSource;
    bool m_didCollide;

    void Awake()
    {
        // A dedicated source for playSfx; PlayClipAtPoint below uses a temporary one instead.
        m_SFXSource = this.gameObject.AddComponent<AudioSource>();
        m_SFXSource.playOnAwake = false;

        if (m_SpawnSFX != null)
            AudioSource.PlayClipAtPoint(m_SpawnSFX, this.transform.position, 100);

        // Caps the projectile's lifetime: destroyMe runs after m_MaxAliveTime seconds even without
        // a hit.
        Invoke("destroyMe", m_MaxAliveTime);

    }

    void OnCollisionEnter(Collision _other)
    {
        checkCollision(_other.gameObject);
    }

    void OnTriggerEnter(Collider _other)
    {
        checkCollision(_other.gameObject);
    }

    void OnCollisionStay(Collision _other)
    {
        checkCollision(_other.gameObject);
    }

    void OnTriggerStay(Collider _other)
    {
        checkCollision(_other.gameObject);
    }

    void OnCollisionExit(Collision _other)
    {
        checkCollision(_other.gameObject);
    }

    void OnTriggerExit(Collider _other)
    {
        checkCollision(_other.gameObject);
    }

    void playSfx(AudioClip _clip)
    {
        if (_clip && m_SFXSource != null)
        {
            m_SFXSource.clip = _clip;

            m_SFXSource.Play();

            m_SFXSource.minDistance = 10.0f;
        }
    }



	void destroyMe()
	{
		// Cancels the pending timeout so that a projectile ended by impact does not run destroyMe
		// again.
		CancelInvoke ("destroyMe");

		if (this.gameObject != null) {

			if(m_ImpactSFX != null)
				AudioSource.PlayClipAtPoint(m_ImpactSFX,this.transform.position,100);

			if(m_CreateDebris)
				StartCoroutine(createDebris());
			else {

				Debug.Log("Just destroy");

				Destroy(this.gameObject);

			}
		}



	}

    void checkCollision(GameObject _other)
    {

        if (_other.name.Contains("rpg_rocket"))
            return;

        if (_other.name.Contains("SlimeBullet"))
            return;

        if (_other.name == "collector")
            return;

        // Only the first contact counts. Later contacts send no hits, and a bouncing projectile
        // then lives on until its timeout.
        if (m_didCollide)
            return;

        m_didCollide = true;

        if (m_ExplodePlayerOnImpact)
        {
            _other.SendMessage("HitByRocketOrGrenade", new object[] { m_Dmg,ShooterID}, SendMessageOptions.DontRequireReceiver);

            //if we hit an enemy and the rocket can bounce destroy it
            if (_other.gameObject.tag == "Enemy" && m_CanBounce == true)
                destroyMe();

        }
        else
            _other.SendMessage("HitByProjectile", new object[] {m_Dmg,ShooterID}, SendMessageOptions.DontRequireReceiver);



        // Non-bouncing projectiles end on their first hit. A bouncing explosive ends early only
        // when it hits an Enemy; otherwise it runs until the timeout.
        if (m_CanBounce == false)
            destroyMe();

    }

    IEnumerator createDebris()
    {
        // Float Random.Range picks a value between n-1 and n+1 and overwrites the field. For
        // example, 4 can become 4.3, and the loop then runs for i = 0 to 4, giving 5 fragments.
        m_DebrisCnt = Random.Range(m_DebrisCnt - 1, m_DebrisCnt + 1);

        int i = 0;
        while (i < m_DebrisCnt)
        {
            Vector3 vec = Random.onUnitSphere;

            GameObject clone = (GameObject)Instantiate(m_PfbDebris, this.transform.position, Quaternion.identity);

            // Each fragment flies in a random direction at m_ExplosionForce speed, so the debris
            // prefab needs a Rigidbody.
            clone.rigidbody.velocity = vec * m_ExplosionForce;

            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            ht.Add("time", m_MaxDebrisAliveTime);
            ht.Add("dmg", 1);
            ht.Add("shooterid",ShooterID);
            clone.SendMessage("SetValues", ht, SendMessageOptions.DontRequireReceiver);
            i++;
        }

        // A short pause after spawning the fragments, before the projectile itself is destroyed.
        yield return new WaitForSeconds(0.01f);
        if (this.gameObject != null)
            Destroy(this.gameObject);
    }
}
