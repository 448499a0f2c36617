/*
 * Fires one projectile per call, then ignores further calls until m_FireDelay seconds pass. Each
 * shot spawns a copy of m_Projectile at the barrel, hands it the bullet data and the parent name,
 * and pushes it forward with m_ProjectileSpeed.
 */
using UnityEngine;

public class wg_barrel : Photon.MonoBehaviour
{
    private Transform m_Transform;
    public GameObject m_Projectile;
    public float m_ProjectileSpeed;
    private bool m_canFire;
    public float m_FireDelay = 0.5f;
    public ParticleSystem m_PS;

	// Use this for initialization
	void Start ()
    {
        m_canFire = true;
        m_Transform = transform;
	}

    public void Fire(object[] _data, string _parentName)
    {
        if (m_canFire)
        {
            m_canFire = false;

            // set quaternion
            Quaternion rot = (Quaternion)_data[3];

            // The quaternion from the fourth data element is applied on top of the barrel's own
            // rotation; the prefab must carry a wg_Projectile.
            GameObject go = (GameObject)GameObject.Instantiate(m_Projectile, m_Transform.position, m_Transform.rotation * rot);

            wg_Projectile proj = go.GetComponent<wg_Projectile>();
            proj.SetBulletData(_data, _parentName);

            // A Rigidbody is added if the prefab has none, so the force below has a body to act
            // on.
            if (go.rigidbody == null)
            {
                go.AddComponent<Rigidbody>();
            }

            go.rigidbody.AddForce(go.transform.forward * m_ProjectileSpeed);

            if (m_PS != null)
            {
                m_PS.Emit(1);
            }

            Invoke("resetCanFire", m_FireDelay);
        }
    }

    private void resetCanFire()
    {
        m_canFire = true;
    }
	
}
