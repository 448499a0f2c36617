/*
 * A Photon-networked projectile. The owner moves it by physics and streams its position and
 * rotation; other clients strip its collider and rigidbody and ease toward the latest received
 * pose. Instantiation data can mark it fake and set its lifetime and shooter ID. On contact, the
 * owner's copy sends damage unless the projectile is fake, then RPC_Destroy on all clients plays
 * the impact sound and spawns debris before the owner removes the object.
 */
using UnityEngine;
using System.Collections;

public class brasania_Projectile : Photon.MonoBehaviour {

    public int m_SyncSpeed=8;

    private Vector3 m_PosOnClients;
    private Quaternion m_RotOnClients;

    public float m_Dmg;    
    /// <summary>
    /// Fake projectiles deal no damage but are still destroyed on contact.
    /// </summary>
    public bool m_IsFake;
    public int m_shooterID = 0;

    public bool m_ExplodeOnCollision;
    public AudioClip m_ImpactSFX;
    public GameObject m_PfbDebris;
    public int m_DebrisCnt;
    public float m_ExplosionForce;
    public float m_ExplosionVol;
    private Transform m_Transform;
    /// <summary>
    /// Photon timestamp of the newest pose applied; older packets are ignored.
    /// </summary>
    double m_LastUpdateTime;

    void Start() {        
        m_Transform = gameObject.transform;

        if (photonView != null) {
            object[] data = photonView.instantiationData;
            // Layout is bool fake at index 0, float lifetime in seconds at index 1 and int shooter
            // ID at index 2.
            if (data != null&&data.Length>0) {
                m_IsFake = (bool)data[0];
                float time = (float)data[1];
                m_shooterID = (int)data[2];
                DestroyIn(time);
            }
        }
        
        if (!photonView.isMine) {
            if (collider) {
                // Without a collider or rigidbody the remote copy cannot collide, so only the
                // owner's copy reports hits.
                Destroy(collider);
            }
            if (rigidbody) {
                Destroy(rigidbody);
            }
            m_PosOnClients = m_Transform.position;
            m_RotOnClients = m_Transform.rotation;

        } else {            
            // Owner-side fallback that destroys the projectile after 5 seconds; DestroyIn may
            // already have scheduled an earlier destroy.
            this.Invoke("destroyMe", 5);
        }
    }

    void destroyMe() {
        // Cancels every other pending Invoke, so destroyMe runs only once.
        this.CancelInvoke();
        if (photonView == null) {
                return;
            }
        if (photonView.destroyedByPhotonNetworkOrQuit)
                return;

         if(photonView.isMine&&gameObject!=null){
                if (!photonView.destroyedByPhotonNetworkOrQuit) {
                    PhotonNetwork.Destroy(gameObject);                    
                }
            }
    }

    void Update() {

        if (!photonView.isMine) {
            // Example: at 60 fps with m_SyncSpeed 8, each frame closes about 8/60, roughly 13%, of
            // the remaining gap.
            m_Transform.position = Vector3.Lerp(m_Transform.position, m_PosOnClients, Time.deltaTime * m_SyncSpeed);
            m_Transform.rotation = Quaternion.Lerp(m_Transform.rotation, m_RotOnClients, Time.deltaTime * m_SyncSpeed);
        }
    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {

        // Write and read order must match: position, then rotation.
        if (stream.isWriting) {
            stream.SendNext(m_Transform.position);
            stream.SendNext(m_Transform.rotation);
        } else {

            Vector3 posonclient = (Vector3)stream.ReceiveNext();
            Quaternion rotonclient = (Quaternion)stream.ReceiveNext();

            //lag compensation
            if (info.timestamp > m_LastUpdateTime) {
                m_LastUpdateTime = info.timestamp;

                m_PosOnClients = posonclient;
                m_RotOnClients = rotonclient;
            }
        }
    }

    public void DestroyIn(float _time) {
        if (photonView.isMine) {
            this.Invoke("destroyMe", _time);
        }
    }

    [RPC]
    public void CreateDebris() {
        
        if (m_ImpactSFX != null) {
            AudioSource.PlayClipAtPoint(m_ImpactSFX, m_Transform.position, m_ExplosionVol);
        }

        if (m_PfbDebris == null)
            return;

        if (m_ExplodeOnCollision) {
            // Each piece flies in a random direction at m_ExplosionForce; the sound above still
            // plays when m_ExplodeOnCollision is off.
            for (int i = 0; i < m_DebrisCnt; i++) {
                Vector3 vel = UnityEngine.Random.onUnitSphere;
                GameObject debris = (GameObject)Instantiate(m_PfbDebris, m_Transform.position, Quaternion.identity);
                debris.AddComponent<Rigidbody>();
                debris.rigidbody.velocity = vel * m_ExplosionForce;

                //add script for dmg               
                Hashtable ht = new Hashtable();
                ht.Add("time", 3f);
                ht.Add("dmg", 1);                
                ht.Add("shooterid",m_shooterID);
                debris.SendMessage("SetValues", ht, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void OnCollisionEnter(Collision _other) {

        dodmg(_other.gameObject);
    }

    void OnTriggerEnter(Collider _other) {

        dodmg(_other.gameObject);
    }

    void dodmg(GameObject _other) {

        // Objects named "collector" neither take damage nor destroy the projectile.
        if (_other.name == "collector")
            return;

        if (!m_IsFake ) {                     
            _other.SendMessage("HitByBrasania_Projectile",
                                                            new object[] { 
                                                                 m_Dmg,m_shooterID },
                                                            SendMessageOptions.DontRequireReceiver);
        }

        // Sent to all clients so each one plays the sound and spawns debris before the owner
        // destroys the object.
        if(photonView!=null&&!photonView.destroyedByPhotonNetworkOrQuit)
            photonView.RPC("RPC_Destroy", PhotonTargets.All);
    }

    [RPC]
    void RPC_Destroy() {
        CreateDebris();
        
        this.CancelInvoke();
               
        if (photonView == null) {
            return;
        }
        if (photonView.destroyedByPhotonNetworkOrQuit)
            return;

        if (photonView.isMine && gameObject != null) {
            if (!photonView.destroyedByPhotonNetworkOrQuit) {
                PhotonNetwork.Destroy(gameObject);                
            }
        }
    }
}
