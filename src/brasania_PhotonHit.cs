/*
 * Tracks a networked object's hit points over Photon and turns each incoming hit into a damage RPC
 * that every client applies. The public hit entry points are called directly or through
 * SendMessage. They unpack a damage value and a shooter ID and pass them to gotHit, which sends
 * RPC_DoDamage to all clients. Each client then lowers m_Currenthp and flashes the mesh red; at
 * zero it hides the children and frees the ragdoll. Only the owner then disables input, posts the
 * kill message, increments the Deaths and Kills properties and notifies the menu, chat and spawner
 * singletons. Bullet IDs are shared between clients so that one bullet does not deal damage twice.
 */
using System;
using System.Linq;
using UnityEngine;

public class brasania_PhotonHit : Photon.MonoBehaviour {

    public GameObject m_Mesh;
    public GameObject m_pfbRagDoll;

    private Color m_DefaultColor;
    /// <summary>
    /// Set on the first lethal RPC_DoDamage and never cleared in this class; it blocks later damage
    /// and stops the death sequence from running again.
    /// </summary>
    private bool m_weAreKilled = false;
    private Transform m_transform;
    public float m_DelayAfterDeath = 2;

    /// <summary>
    /// Hit points, set on all clients by RPC_SetHP and lowered by RPC_DoDamage; clamped to 0 on
    /// death.
    /// </summary>
    public float m_Currenthp = 10;
    public Collider m_CollectorCollider;
    public MonoBehaviour m_JsManager;

    /// <summary>
    /// ID of the last accepted bullet, used by BeenHitByData and ShootByBulletData to drop repeats.
    /// Because it starts at 0, a first bullet with ID 0 counts as a repeat.
    /// </summary>
    private int m_LastBulletId = 0;

    public void Hit_SetPlayerHP(int hp) {
        // AllBuffered means players who join later also receive this value, so every copy starts
        // from the same HP.
        photonView.RPC("RPC_SetHP", PhotonTargets.AllBuffered, hp);
    }

    [RPC]
    void RPC_SetHP(int _hp) {
        m_Currenthp = _hp;
    }

    void Awake() {
        if (m_Mesh) {
            // Saves the starting color so that resetColor can undo the red hit flash.
            m_DefaultColor = m_Mesh.renderer.material.color;
        }

        m_transform = transform;
    }

	// Use this for initialization
	void Start () {
	
	}

    public void BeenHit(float _dmg) {
        // The local player's ID is used as the shooter, so the hit is credited to whichever client
        // runs this call.
        int shooter = PhotonNetwork.player.ID;
        gotHit(_dmg, shooter);
    }

    /// <summary>
    /// Expects the shooter ID at index 4, the bullet ID at index 5 and a float damage at index 2;
    /// other indices are ignored.
    /// </summary>
    public void BeenHitByData(object[] _data) {

        int shooter = (int)_data[4];
        int bulletId = (int)_data[5];
        float dmg = (float)_data[2];

        Debug.Log(gameObject.name + " BeenHitByData " + shooter + " " + bulletId + " " + dmg);
        // Example: two calls carrying bullet ID 7. The first stores 7 and deals damage; the second
        // matches and does nothing.
        if (bulletId != m_LastBulletId) {
            m_LastBulletId = bulletId;
            // Broadcasting the ID keeps m_LastBulletId the same on all clients, so whichever
            // client next reports the same bullet also drops it.
            photonView.RPC("RPC_SetLastBulletID", PhotonTargets.All, bulletId);
            gotHit(dmg, shooter);            
        }
    }


    /// <summary>
    /// Same de-duplication as BeenHitByData, but with the shooter at index 0, the bullet at index 1
    /// and an int damage at index 2 that is widened to float.
    /// </summary>
    public void ShootByBulletData(object[] _data) {
        if (_data == null)
            return;
        int shooter = (int)_data[0];
        int bulletId = (int)_data[1];
        int dmg = (int)_data[2];

        if (bulletId != m_LastBulletId) {
            m_LastBulletId = bulletId;
            photonView.RPC("RPC_SetLastBulletID", PhotonTargets.All, bulletId);
            gotHit(dmg, shooter);
        }
    }

    [RPC]
    public void RPC_SetLastBulletID(int _bulletId) {
        m_LastBulletId = _bulletId;
    }

    public void HitByMelee(float _dmg) {
        int shooter = PhotonNetwork.player.ID;
        gotHit(_dmg, shooter);
    }

    /// <summary>
    /// Layout is float damage at index 0 and int shooter ID at index 1; null or empty arrays are
    /// ignored. The next three handlers use the same layout.
    /// </summary>
    public void HitByRocketOrGrenade(object[] _hitdata) {
        if (_hitdata == null)
            return;
        if (_hitdata.Length == 0)
            return;

        float dmg = (float)_hitdata[0];
        int shooterid = (int)_hitdata[1];
        gotHit(dmg, shooterid);
    }

    public void HitByBrasania_Projectile(object[] _hitdata) {
        if (_hitdata == null)
            return;
        if (_hitdata.Length == 0)
            return;

        float dmg = (float)_hitdata[0];
        int shooterid = (int)_hitdata[1];
        gotHit(dmg, shooterid);
    }

    public void HitByRaycastFromBRASANIA_rangedWeapon(object[] _hitdata) {

        if (_hitdata == null)
            return;
        if (_hitdata.Length == 0)
            return;

        float dmg = (float)_hitdata[0];
        int shooterid = (int)_hitdata[1];
        gotHit(dmg, shooterid);
    }

    public void HitByProjectile(object[] _hitdata) {
        if (_hitdata == null)
            return;
        if (_hitdata.Length == 0)
            return;

        float dmg = (float)_hitdata[0];
        int shooterid = (int)_hitdata[1];
        gotHit(dmg, shooterid);
    }

    public void HitByDebris(object[] _hitdata) {
        if (_hitdata == null)
            return;
        if (_hitdata.Length == 0)
            return;
        // Damage is unboxed as int here, so a sender must box an int; a boxed float would throw
        // InvalidCastException.
        int dmg = (int)_hitdata[0];
        int shooterid = (int)_hitdata[1];
        gotHit(dmg, shooterid);
    }

    /// <summary>
    /// This check is local only; RPC_DoDamage repeats it on every client. The RPC also targets this
    /// client, so local HP changes only when the RPC arrives.
    /// </summary>
    private void gotHit(float _dmg, int _shooterid) {
        if (m_weAreKilled)
            return;

        if (m_Currenthp <= 0)
            return;

        if(photonView!=null && !photonView.destroyedByPhotonNetworkOrQuit)
            photonView.RPC("RPC_DoDamage", PhotonTargets.All, _dmg,_shooterid);
    }

    void resetColor() {
        if (m_Mesh != null && m_Mesh.renderer != null) {
            m_Mesh.renderer.material.color = m_DefaultColor;
        }
    }

    /// <summary>
    /// Linear search of the room's player list; returns null if no player in the room has that ID.
    /// </summary>
    private PhotonPlayer getPhotonPlayerWithID(int _id) {
        PhotonPlayer found = null;
        foreach (PhotonPlayer player in PhotonNetwork.playerList) {
            if (player.ID == _id) {
                found = player;
                break;
            }
        }
        return found;
    }

    /// <summary>
    /// this drain life in all client
    /// we only update that something's was wrong if it is ours
    /// and kill it if life&lt;=0
    /// </summary>
    [RPC]
    void RPC_DoDamage(float _dmg, int _shooterid) {
        // Guards run in order (missing view, view torn down, already dead), and any of them ends
        // the RPC before HP changes.
        if (photonView == null) {
            Debug.Log("PV is null brasania_PhotonHit->RPC_DoDamage");
            return;
        }

        if (photonView.destroyedByPhotonNetworkOrQuit)
            return;

        if (m_weAreKilled)
            return;

        // If the shooter cannot be found, the hit is dropped entirely on this client and no HP is
        // lost.
        PhotonPlayer shooter = getPhotonPlayerWithID(_shooterid);
        if (shooter == null) {
            Debug.LogError("Shooter cant be null, shooterid " + _shooterid + " local id " + PhotonNetwork.player.ID);
            return;
        }

        //hit 
        if (photonView.isMine) {
            // Only the owning client receives BeenHitMP; no receiver is required.
            gameObject.SendMessage("BeenHitMP", _dmg, SendMessageOptions.DontRequireReceiver);
        }


        if (m_Mesh) {
            m_Mesh.renderer.material.color = Color.red;
            // resetColor restores the color saved in Awake after half a second; each new hit
            // schedules another reset.
            Invoke("resetColor", 0.5f);
        }

        // Example: 10 HP and 4 damage leaves 6; a further 7 damage gives -1, which enters the kill
        // block and is clamped to 0.
        m_Currenthp -= _dmg;

        //killed
        if (m_Currenthp <= 0 && !m_weAreKilled) {

            m_Currenthp = 0;

            m_weAreKilled = true;
            
            // The ragdoll is reactivated and unparented only after this loop, so it stays visible
            // even if it was one of the hidden children.
            for (int i = 0; i < m_transform.childCount; i++) {
                m_transform.GetChild(i).gameObject.SetActive(false);
            }


            if (m_pfbRagDoll != null) {
                m_pfbRagDoll.SetActive(true);
                m_pfbRagDoll.transform.parent = null;                
                // Passes m_DelayAfterDeath (2 by default). SendMessage without options requires a
                // SleepRagdoll receiver.
                m_pfbRagDoll.SendMessage("SleepRagdoll",m_DelayAfterDeath);                
            }

            // Bookkeeping runs on the owner's client only, so each death and kill is counted once
            // rather than once per client.
            if (photonView.isMine) {

                if (m_JsManager != null) {
                    m_JsManager.enabled = false;
                }
                if (m_CollectorCollider != null) {
                    m_CollectorCollider.enabled = false;
                }

                //shooter is us ?
                if (PhotonNetwork.player.ID == shooter.ID) {
                    sendMsgOfKill(String.Format("{0} got killed", PhotonNetwork.player.name));
                } else {
                    sendMsgOfKill(String.Format("{0} killed {1}", shooter.name, PhotonNetwork.player.name));
                }

                updateProperty("Deaths", PhotonNetwork.player);

                //avoid same shooter on local player
                if (shooter.ID != PhotonNetwork.player.ID) {                    
                    //update remote player
                    updateProperty("Kills", shooter);
                }

                photon_mainmenu.Instance.OnGotKilled(shooter.name);
                block3d_mp_ChatSystem.Instance.OnGotKilled();
                block3d_ObjectSpawner.Instance.OnRxSpawnEvent(m_transform.position);

                if (m_pfbRagDoll != null) {
                    m_pfbRagDoll.SendMessage("SetCamOn", true);
                }

                gameObject.SendMessage("resetOnDeath", SendMessageOptions.DontRequireReceiver);

                notifyDeath();

            } else {
                // On non-owner clients, only the shooter's client reaches the score branch.
                if (PhotonNetwork.player.ID == shooter.ID) {
                    wg_GameCenter gameCenter = wg_GameCenter.Instance;
                    if (gameCenter != null) {
                        Debug.Log("Add score to GC");
                    }
                }
            }
        }
    }

    private void notifyDeath() {
        if (photon_mainmenu.Instance != null)
            photon_mainmenu.Instance.OnDeath();
    }

    private void updateProperty(string _key, PhotonPlayer _player) {
        // Increments only keys already on the player. Example: Deaths 3 becomes 4, then
        // Deaths_Buffer is incremented the same way; the buffer keys match neither branch, so the
        // recursion stops after one level.
        if (_player.customProperties.ContainsKey(_key)) {

            // The stored value must be a boxed int, or this cast throws.
            int val = (int)_player.customProperties[_key];
            val++;

            ExitGames.Client.Photon.Hashtable h = new ExitGames.Client.Photon.Hashtable();
            h.Add(_key, val);

            _player.SetCustomProperties(h);

            if (_key == "Kills") {
                updateProperty("Kills_Buffer", _player);
            } else if (_key == "Deaths") {
                updateProperty("Deaths_Buffer", _player);
            }

        } else {
            Debug.Log("Key " + _key + " not set on " + _player.name);
        }
    }

    private void sendMsgOfKill(string msg) {
        if (block3d_mp_ChatSystem.Instance != null) {
            block3d_mp_ChatSystem.Instance.OnRxChatMsg(msg);
        }
    }
           
}
