/*
 * Relays player weapon shots over Photon. On the owning client, each OnFire* entry point copies
 * the shot data into a Photon hashtable, adds the flamer and slimer flags and the local player id,
 * and sends an RPC to all clients. Each receiving client spawns the matching prefab in
 * createProjectile. SwapWeapon activates the weapon at an index and deactivates the rest, and
 * FireOnRemote and ShootRemoteGun forward gun shots to other clients' copies of a weapon by index.
 * The static Instance points at the manager whose Start ran last.
 */
using UnityEngine;
using System.Collections;

public class brasania_weaponManager : Photon.MonoBehaviour {

    private static brasania_weaponManager m_Instance;
    public GameObject[] m_Weapons;
    public GameObject m_pfb_Rocket;
    public GameObject m_pfb_Grenade;
    public GameObject m_pfb_Laser;
    public GameObject m_pfb_Flamer;
    public GameObject m_pfb_Slimer;
    /// <summary>
    /// PhotonView of the enclosing player-sync object, used to play sound effects on other clients.
    /// </summary>
    public PhotonView m_PlayerSyncPV;
    public GameObject m_pfb_MegaLaser;

    int m_NewWeaponIdx;
    /// <summary>
    /// OnFireFlamer and OnFireSlimer set these just before calling onFireProjectile, which clears
    /// them again.
    /// </summary>
    bool m_isFlamer;
    bool m_isSlimer;

    public static brasania_weaponManager Instance { get { return m_Instance; } }

    void Start() {
        m_Instance = this;

        // The search includes this object as well as its parents.
        block3d_photonPlayerSync ps = gameObject.GetComponentInParent<block3d_photonPlayerSync>();

        if ( ps != null) {
            PhotonView pv = ps.gameObject.GetComponent<PhotonView>();
            if (pv != null) {
                m_PlayerSyncPV = pv;
            }
        }
    }
    /// <summary>
    /// An index at or past the array length changes nothing. A negative index deactivates every
    /// weapon.
    /// </summary>
    public void SwapWeapon(int _idx) {
        if (m_Weapons == null) {
            return;
        }
        if (_idx >= m_Weapons.Length) {
            return;
        }

        for( int i = 0; i < m_Weapons.Length; i++) {
            if( i == _idx) {
                if( m_Weapons[i] != null) {
                    m_Weapons[i].SetActive( true);
                }
                 m_NewWeaponIdx = _idx;
            }
            else {
                if (m_Weapons[i] != null) {
                    m_Weapons[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the weapon's System.Collections.Hashtable as a Photon hashtable, the type sent
    /// through the RPC. Only the owner sends, but every caller with non-null data clears the flamer
    /// and slimer flags. Null data leaves both flags set.
    /// </summary>
    void onFireProjectile(Hashtable _data , string _funcName) {
        if( photonView == null) {
            return;
        }
        if( _data != null) { 
            if( photonView.isMine) {
                ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
                ht.Add("pos", _data["pos"]);
                ht.Add("rot", _data["rot"]);
                ht.Add("velocity", _data["velocity"]);
                ht.Add("speed", _data["speed"]);
                ht.Add("dmg", _data["dmg"]);
                ht.Add("realvec", _data["realvec"]);
                ht.Add("isflamer", m_isFlamer);
                ht.Add("isSlimer", m_isSlimer);
                ht.Add("shooterid", PhotonNetwork.player.ID);

                photonView.RPC(_funcName, PhotonTargets.All, ht);
            }
            m_isFlamer = false;
            m_isSlimer = false;
          }
    }

    /// <summary>
    /// Runs on every client through the RPCs. The keys must match those written in
    /// onFireProjectile, and the casts expect those exact types, for example dmg as a float. The
    /// shooter id and damage go onto whichever of the two projectile scripts the instance carries.
    /// </summary>
    void createProjectile(GameObject _proj, ExitGames.Client.Photon.Hashtable _data) {
        Vector3 pos = (Vector3)_data["pos"];
        Quaternion rot = (Quaternion)_data["rot"];
        float dmg = (float)_data["dmg"];
        Vector3 realvel = (Vector3)_data["realvec"];
        bool isFlamer = (bool)_data["isflamer"];
        bool isslimer = (bool)_data["isSlimer"];
        int shooterid = (int)_data["shooterid"];

        GameObject projInstance = (GameObject)Instantiate(_proj, pos, rot);
        block3d_normal_projectile bullet = projInstance.GetComponent<block3d_normal_projectile>();
        if( bullet != null) {
            bullet.ShooterID = shooterid;
            bullet.m_Dmg = dmg;
        }
        brasania_Projectile syncbullet = projInstance.GetComponent<brasania_Projectile>();
        if ( syncbullet != null) {
            syncbullet.m_shooterID = shooterid;
            syncbullet.m_Dmg = dmg;
        }
        if( m_isSlimer == false && m_isFlamer == false) {
            projInstance.rigidbody.velocity = realvel;
        }
        // A flamer shot plays its sound on other clients only and sends SetValues with time 3,
        // damage 1 and the shooter id.
        if ( isFlamer) {
            if( m_PlayerSyncPV != null) {
                m_PlayerSyncPV.RPC("PlaySfx", PhotonTargets.Others, "flamer2");
            }

            projInstance.rigidbody.velocity = realvel;

            Hashtable ht = new Hashtable();
            ht.Add("time" , 3f);
            ht.Add("dmg" , 1);
            ht.Add("shooterid" , shooterid);

            projInstance.SendMessage("SetValues", ht, SendMessageOptions.DontRequireReceiver);
        }

        if (isslimer ) {
            if (m_PlayerSyncPV != null) {
                m_PlayerSyncPV.RPC("PlaySfx", PhotonTargets.Others, "flamer2");
            }

            projInstance.rigidbody.velocity = realvel;
            bullet.m_MaxAliveTime = 3f;
        }
    }

    #region flamer
    /// <summary>
    /// Each OnFire* method passes the name of its paired RPC as a string, so renaming either one
    /// breaks the link.
    /// </summary>
    public void OnFireFlamer(Hashtable _data) {
        m_isFlamer = true;
        onFireProjectile(_data, "OnCreateFlamer");
    }
    
    [RPC]
    void OnCreateFlamer( ExitGames.Client.Photon.Hashtable _data, PhotonMessageInfo _info) {
        createProjectile( m_pfb_Flamer, _data);
    }
#endregion flamer

    #region slimer
    public void OnFireSlimer(Hashtable _data) {
        m_isSlimer = true;
        onFireProjectile(_data, "OnCreateSlimer");
    }

    [RPC]
    void OnCreateSlimer(ExitGames.Client.Photon.Hashtable _data, PhotonMessageInfo _info) {
        createProjectile(m_pfb_Slimer, _data);
    }
    #endregion slimer

    #region laser
    public void OnFireLaser(Hashtable _data) {
        onFireProjectile(_data, "OnCreateLaser");
    }
   
    [RPC]
    void OnCreateLaser(ExitGames.Client.Photon.Hashtable _data, PhotonMessageInfo _info) {
        createProjectile(m_pfb_Laser, _data);
    }
#endregion laser

    #region megalaser
    public void OnFireMegaLaser(Hashtable _data) {
        onFireProjectile(_data, "OnCreateMegaLaser");
    }

    [RPC]
    void OnCreateMegaLaser(ExitGames.Client.Photon.Hashtable _data, PhotonMessageInfo _info) {
        createProjectile(m_pfb_MegaLaser, _data);
    }
    #endregion megalaser

    #region grenade
    public void OnFireGrenade(Hashtable _data) {
        onFireProjectile(_data, "OnCreateGrenade");
    }
    
    [RPC]
    void OnCreateGrenade(ExitGames.Client.Photon.Hashtable _data, PhotonMessageInfo _info) {
        createProjectile( m_pfb_Grenade, _data);
    }
    #endregion grenade

    #region rocket
    public void OnFireRPG(Hashtable _data) {
        onFireProjectile(_data, "OnCreateRocket");
    }
    
    [RPC]
    void OnCreateRocket(ExitGames.Client.Photon.Hashtable _data, PhotonMessageInfo _info) {
        createProjectile( m_pfb_Rocket, _data);
    }
    #endregion rocket


    /// <summary>
    /// Sends only once the view has a positive id. It targets Others, so the sending client does
    /// not run ShootRemoteGun itself.
    /// </summary>
    public void FireOnRemote(Hashtable _ht) {
        if( photonView != null && photonView.viewID > 0) {
            ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
            ht["vel"] = _ht["vel"];
            ht["pos"] = _ht["pos"];
            ht["damage"] = _ht["damage"];
            ht["idx"] = _ht["idx"];
            ht["shooterid"] = _ht["shooterid"];
            ht["bulletid"] = _ht["bulletid"];

            photonView.RPC("ShootRemoteGun", PhotonTargets.Others, ht);
        }
    }

    [RPC]
    public void ShootRemoteGun( ExitGames.Client.Photon.Hashtable _ht) {
        int idx = (int)_ht["idx"];

        if (m_Weapons != null) {
            if (idx >= 0 && idx < m_Weapons.Length) {
                object[] arr = new object[6];
                arr[0] = _ht["vel"];
                arr[1] = _ht["pos"];
                arr[2] = _ht["damage"];
                arr[3] = _ht["idx"];
                arr[4] = _ht["shooterid"];
                arr[5] = _ht["bulletid"];

                m_Weapons[idx].SendMessage("Shoot", arr, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
