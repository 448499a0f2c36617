/*
 * A debris fragment that reports a hit to whatever it touches and destroys itself after a set
 * time. Outside a Photon room it sends BeenHit with the damage as a float. In a room it sends
 * HitByDebris with the damage and shooter id. SetValues loads lifetime, damage and shooter from a
 * hashtable and starts the self-destruct timer.
 */
using UnityEngine;
using System.Collections;

public class block3d_mp_deris : MonoBehaviour
{
    public float m_MaxAliveTime = 3.0f;
    public int m_Dmg = 1;
    public int m_shooterID;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnCollisionEnter(Collision _other)
    {

        checkCollision(_other.gameObject);

    }

    void OnTriggerEnter(Collider _other)
    {

        checkCollision(_other.gameObject);
    }

    void checkCollision(GameObject _other)
    {
        if (_other.name == "collector")
            return;




        if (PhotonNetwork.room == null)
            _other.SendMessage("BeenHit", m_Dmg * 1.0f, SendMessageOptions.DontRequireReceiver);
        else
            _other.SendMessage("HitByDebris", new object[] { m_Dmg,m_shooterID}, SendMessageOptions.DontRequireReceiver);



    }

    public void SetValues(System.Collections.Hashtable _ht)
    {
        if (_ht != null)
        {
            // The hashtable values must be exactly a boxed float and ints; any other boxed type
            // makes these casts throw.
            m_MaxAliveTime = (float)_ht["time"];
            m_Dmg = (int)_ht["dmg"];
            m_shooterID = (int)_ht["shooterid"];
        }


        // The lifetime countdown starts only here, when SetValues is called.
        Invoke("DestroyMe", m_MaxAliveTime);
    }

    void DestroyMe()
    {
        CancelInvoke("DestroyMe");
        if (this.gameObject == null)
            return;
        Destroy(this.gameObject);
    }
}
