/*
 * Tracks a vehicle's hit points, turns hits of several kinds into damage, and breaks and later
 * respawns the vehicle when they run out. In a room, each hit handler sends GetDamageRPC to all
 * clients, buffered; each client flashes the hit color, but only the PhotonView owner subtracts
 * damage, ejects the driver and has all clients explode. Offline, BeenHit passes shooter id -1,
 * which takes a local path through the same steps. Breaking hides and freezes the body until
 * respawn restores the start pose and full health; with no respawn time the owner destroys the
 * networked object instead.
 */
using UnityEngine;
using System.Collections;

public class wg_VehicleHP : MonoBehaviour
{
    public PhotonView m_PV;
    public float m_MaxHP = 20.0f;
    public float m_RespawnTime = 5.0f;
    public float m_CurrentHP;

    public Vector3 m_SpawnOffset = new Vector3(0, -1, 0);

    public MeshRenderer[] m_MeshRenderersToChangeColor;
    public Color m_HitColor = Color.red;
    private Color[] m_DefaultColors;

    /// <summary>
    /// Only the latest bullet id is kept, so a repeat report of that same bullet deals no damage,
    /// while an older id arriving again would.
    /// </summary>
    private int m_LastBulletId;

    bg_Vehicle m_vehicle;
    wg_ExplodeIntoDebris m_explode;

    private Vector3 m_StartPos;
    private Quaternion m_StartRot;
    private Transform m_Transform;

    bool m_IsBroken;

    int m_LastShooterID;
	
	// Use this for initialization
	void Start ()
    {
        m_Transform = transform;
        m_StartPos = m_Transform.position;
        m_StartRot = m_Transform.rotation;
        m_CurrentHP = m_MaxHP;

        if (m_vehicle == null)
        {
            m_vehicle = GetComponent<bg_Vehicle>();
        }

        if (m_explode == null)
        {
            m_explode = GetComponent<wg_ExplodeIntoDebris>();
        }

        // Start colors are saved per renderer so FlashMats can restore them; every entry of the
        // renderer array must be assigned.
        m_DefaultColors = new Color[m_MeshRenderersToChangeColor.Length];
        for (int i = 0; i < m_DefaultColors.Length; i++)
        {
            m_DefaultColors[i] = m_MeshRenderersToChangeColor[i].material.color;
        }

        /* handle single player */
        if (PhotonNetwork.room == null)
        {
            // Without a room the vehicle is much weaker: 4 hit points instead of the inspector
            // value, for example 20.
            m_MaxHP = 4.0f;
            m_CurrentHP = m_MaxHP;
        }

    }

    void rxDmg(float _dmg, int shooterid)
    {
        if (m_PV != null)
        {
            // AllBuffered makes clients that join later also receive the earlier damage calls.
            m_PV.RPC("GetDamageRPC", PhotonTargets.AllBuffered, _dmg, shooterid);
        }
    }

    public void ShootByBulletData(object[] _data)
    {
        if (_data == null)
        {
            return;
        }
        if (_data.Length < 4)
        {
            return;
        }

        // Expects shooter id, bullet id and integer damage, then a fourth element not read here;
        // each cast throws if its value is not a boxed int.
        int shooterid = (int)_data[0];
        int bulletid = (int)_data[1];
        int dmg = (int)_data[2];

        if (bulletid != m_LastBulletId)
        {
            m_LastBulletId = bulletid;

            rxDmg(dmg, shooterid);
        }
    }

    public void HitByMelee(float _dmg)
    {
        // The local player's id is credited as the shooter.
        int shooterid = PhotonNetwork.player.ID;

        rxDmg(_dmg, shooterid);
    }

    public void HitByRocketOrGrenade(object[] _hitdata)
    {
        if (_hitdata == null)
        {
            return;
        }
        // Expects at least two elements: a boxed float damage and a boxed int shooter id.
        if (_hitdata.Length == 0)
        {
            return;
        }

        float fdmg = (float)_hitdata[0];
        int id = (int)_hitdata[1];

        rxDmg(fdmg, id);
    }

    public void HitByBrasania_Projectile(object[] _hitdata)
    {
        if (_hitdata == null)
        {
            return;
        }
        if (_hitdata.Length == 0)
        {
            return;
        }

        float fdmg = (float)_hitdata[0];
        int id = (int)_hitdata[1];

        rxDmg(fdmg, id);
    }

    public void HitByRaycastFromBRASANIA_rangedWeapon(object[] _hitdata)
    {
        if (_hitdata == null)
        {
            return;
        }
        if (_hitdata.Length == 0)
        {
            return;
        }

        float fdmg = (float)_hitdata[0];
        int id = (int)_hitdata[1];

        rxDmg(fdmg, id);
    }

    public void HitByProjectile(object[] _hitdata)
    {
        if (_hitdata == null)
        {
            return;
        }
        if (_hitdata.Length == 0)
        {
            return;
        }

        float fdmg = (float)_hitdata[0];
        int id = (int)_hitdata[1];

        rxDmg(fdmg, id);
    }

    public void HitByDebris(object[] _hitdata)
    {
        if (_hitdata == null)
        {
            return;
        }
        if (_hitdata.Length == 0)
        {
            return;
        }
        // Debris sends integer damage, unlike the float damage of the other hit handlers.
        int dmg = (int)_hitdata[0];
        int id = (int)_hitdata[1];

        rxDmg(dmg, id);
    }

    public void BeenHit(float _dmg)
    {
        Debug.Log("Vehicle.BeenHit " + _dmg);

        /* 1 player game */
        if (PhotonNetwork.room == null)
        {
            // -1 marks a local hit with no shooter, which GetDamageRPC handles without the
            // PhotonView.
            GetDamageRPC(_dmg, -1);
        }
    }

    IEnumerator FlashMats(float _resettime)
    {
        // Every renderer gets the hit color, then after _resettime seconds each gets back its
        // saved color.
        for (int i = 0; i < m_MeshRenderersToChangeColor.Length; i++)
        {
            m_MeshRenderersToChangeColor[i].material.color = m_HitColor;
        }
        yield return new WaitForSeconds(_resettime);
        for (int i = 0; i < m_DefaultColors.Length; i++)
        {
            m_MeshRenderersToChangeColor[i].material.color = m_DefaultColors[i];
        }
    }

    [RPC]
    public void GetDamageRPC(float _dmg, int _shooterid)
    {
        // Local path: it ignores the PhotonView, and the explosion happens only on this client at
        // the current position with no offset.
        if (_shooterid == -1)
        {
            if (m_IsBroken)
            {
                return;
            }
            StartCoroutine(FlashMats(0.5f));
            m_CurrentHP -= _dmg;

            if (m_CurrentHP <= 0)
            {
                m_LastShooterID = _shooterid;
                m_IsBroken = true;
                if (m_vehicle != null)
                {
                    if (m_vehicle.m_CurrentDriverScript != null)
                    {
                        m_vehicle.ForceExit(m_LastShooterID);
                    }
                }
                ExplodeRPC(transform.position, m_LastShooterID);
                // With no respawn time the vehicle stays in place with m_IsBroken set, so later
                // local hits are ignored.
                if (m_RespawnTime > 0)
                {
                    breakVehicle();
                }
            }
            return;
        }

        if (m_PV == null)
        {
            return;
        }
        

        StartCoroutine(FlashMats(0.5f));

        if (m_PV.isMine)
        {
            
            // The shooter is recorded before the broken check, so it changes even for hits on an
            // already broken vehicle.
            m_LastShooterID = _shooterid;

            if (m_IsBroken)
            {
                return;
            }
            m_CurrentHP -= _dmg;

            // Example: at 20 HP, a 25 damage hit leaves -5, which breaks the vehicle.
            if (m_CurrentHP <= 0)
            {
                m_IsBroken = true;
                if (m_vehicle != null)
                {
                    if (m_vehicle.m_CurrentDriverScript != null)
                    {
                        m_vehicle.ForceExit(m_LastShooterID);
                    }
                }
                if (m_PV != null)
                {
                    // The explosion is placed at the current position plus m_SpawnOffset, by
                    // default one unit down.
                    m_PV.RPC("ExplodeRPC", PhotonTargets.All, new object[] { m_Transform.position + m_SpawnOffset, m_LastShooterID });
                }
                if (m_RespawnTime > 0)
                {
                    breakVehicle();
                }
                else
                {
                    // Network destroy removes the vehicle for all clients instead of respawning
                    // it.
                    PhotonNetwork.Destroy(gameObject);
                }
            }
        }

    }

    void breakVehicle()
    {
        // Fire spawn event
        block3d_ObjectSpawner spawner = block3d_ObjectSpawner.Instance;
        if (spawner != null)
        {
            // The spawner gets the break position before the vehicle is moved away.
            spawner.OnRxSpawnEvent(m_Transform.position + m_SpawnOffset);
        }

        // Parking the body far off and making it kinematic takes it out of play without destroying
        // it; respawn runs after m_RespawnTime seconds.
        m_Transform.position = new Vector3(-1000,-1000,-1000);
        rigidbody.isKinematic = true;
        rigidbody.useGravity = false;
        Invoke("respawn", m_RespawnTime);
    }

    void respawn()
    {

        // The vehicle returns one unit above its start position, with its start rotation.
        m_Transform.position = m_StartPos + Vector3.up;
        m_Transform.rotation = m_StartRot;
        rigidbody.isKinematic = false;
        rigidbody.useGravity = true;
        // Hit points reset to m_MaxHP, which Start set to 4 when there was no room.
        m_CurrentHP = m_MaxHP;
        m_IsBroken = false;
    }

    [RPC]
    public void ExplodeRPC(Vector3 _pos, int _shooterid)
    {
        if (m_explode != null)
        {
            m_explode.Explode(_pos, _shooterid);
        }
    }

}
