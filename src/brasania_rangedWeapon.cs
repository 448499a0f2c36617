/*
 * Fires a weapon for the local player when BRASANIA_RangedWeaponFire is called with a data table.
 * It first asks the player's PhotonView, found on a parent in Start, to play the shot sound on
 * other clients. Raycast weapons aim from the screen centre, spawn a fake networked projectile for
 * show and send damage directly to whatever was hit. Remote-projectile weapons pass the table to
 * the weapon manager's method for their type.
 */
using UnityEngine;
using System.Collections;

public class brasania_rangedWeapon : MonoBehaviour {

    //set it previously    
    public GameObject m_Projectile;

    //only activated with  call BRASANIA_RangedWeaponFire
    public bool m_IsRayCastAttack;
    /// <summary>
    /// Checked only when m_IsRayCastAttack is false.
    /// </summary>
    public bool m_RemoteProjectile;
    public REMOTE_PROJECTILE_TYPE m_RemoteProjType;
          
    public AudioSource m_GunShootSfx;

    public brasania_weaponManager m_WM;

    public PhotonView m_PlayerSyncPV;    

    private bool m_canPlaySound;

	// Use this for initialization
	void Start () {
        m_canPlaySound = true;

        // Searches this object and its parents; if nothing is found, m_PlayerSyncPV keeps any
        // value set in the inspector.
        block3d_photonPlayerSync pps = gameObject.GetComponentInParent<block3d_photonPlayerSync>();
        if (pps != null) {
            PhotonView pv = pps.gameObject.GetComponent<PhotonView>();
             if (pv != null) {
                 m_PlayerSyncPV = pv;
             }
        }
	}

    //---------------------------------------------------------------------    
    public void BRASANIA_RangedWeaponFire(object _ht) {

                
        if (m_PlayerSyncPV != null) {            
            // Sends only the clip's name, which the receiving PlaySfx must resolve to a sound.
            m_PlayerSyncPV.RPC("PlaySfx", PhotonTargets.Others,m_GunShootSfx.clip.name);
        }
        


        if (_ht != null) {
            if (m_IsRayCastAttack) {
                StartCoroutine(doRayCastFire(_ht));
            } else if (m_RemoteProjectile) {                
                doRemoteProjectile(_ht);
            }
        }
    }
    
    //---------------------------------------------------------------------
    private IEnumerator doRayCastFire(object _ht) {
                        
        if (_ht == null) {
            yield return null;
        }
         

        
        // Expects a Hashtable with the keys pos, rot, velocity, speed, dmg, varx and vary, each
        // boxed as the exact type cast here, or the unbox throws.
        Hashtable data = _ht as Hashtable;
        if (data != null) {            
            Vector3 pos = (Vector3)data["pos"];
            Quaternion rot = (Quaternion)data["rot"];
            Vector3 vec = (Vector3)data["velocity"];//local                
            float speed = (float)data["speed"];
            float dmg = (float)data["dmg"];
            float varx = (float)data["varx"];
            float vary = (float)data["vary"];

            if (this.transform != null) {
                Vector3 dir = this.transform.TransformDirection(vec * speed);
                dir.z = 0;

                if (Camera.main != null) {

                    // The aim point is the screen centre offset in pixels by the spread times
                    // speed. Example: varx 0.5 and speed 20 aim 10 pixels right of centre.
                    Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5f + varx * speed, Screen.height * 0.5f + vary * speed, 0));
                    RaycastHit hitinfo;

                    if (Physics.Raycast(ray, out hitinfo, Mathf.Infinity)) {

                        Debug.DrawLine(pos, hitinfo.point, Color.cyan, 1.0f);

                        // Lifetime chosen so the visual projectile expires about when it reaches
                        // the hit point. Example: distance 50 at speed 25 gives 2 seconds.
                        float time = hitinfo.distance / speed;

                        // Matches the brasania_Projectile instantiation layout: fake flag,
                        // lifetime, shooter ID.
                        object[] initData = new object[3] { 
                            true,//fake
                            time,                                
                            PhotonNetwork.player.ID};

                        // debug projectile
                        GameObject projectile = PhotonNetwork.Instantiate(m_Projectile.name, pos, rot, 0, initData);

                        if (projectile.collider) {
                            // The collider is removed so the visual projectile cannot hit
                            // anything; damage comes only from the raycast below.
                            Destroy(projectile.collider);
                        }
                        projectile.rigidbody.velocity = ray.direction * speed;


                        if (hitinfo.collider != null && hitinfo.collider.gameObject != null) {                            
                            // Damage is applied at once rather than when the projectile arrives;
                            // the float damage and int shooter ID match the receiver's expected
                            // layout.
                            hitinfo.collider.gameObject.SendMessage("HitByRaycastFromBRASANIA_rangedWeapon", 
                                new object[] { dmg,
                                                            PhotonNetwork.player.ID },
                                                            SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }

            } else {
                Debug.Log("transform is null");
            }

        } else {
            Debug.Log("List is null");
        }

        yield return new WaitForSeconds(0);
    }

    private void doRemoteProjectile(object _ht) {

        // Each type maps to one manager method. The table is passed as a Hashtable, which is null
        // if _ht is another type.
        switch (m_RemoteProjType) {
            case REMOTE_PROJECTILE_TYPE.rpg:
                m_WM.OnFireRPG(_ht as Hashtable);
                break;
            case REMOTE_PROJECTILE_TYPE.grenade:
                m_WM.OnFireGrenade(_ht as Hashtable);
                break;
            case REMOTE_PROJECTILE_TYPE.laser:
                m_WM.OnFireLaser(_ht as Hashtable);
                break;
            case REMOTE_PROJECTILE_TYPE.flamer:
                m_WM.OnFireFlamer(_ht as Hashtable);
                break;
            case REMOTE_PROJECTILE_TYPE.slimer:
            m_WM.OnFireSlimer(_ht as Hashtable);
                break;
            case REMOTE_PROJECTILE_TYPE.megabusterlaser:
            m_WM.OnFireMegaLaser(_ht as Hashtable);
            break;
        }

    }

    //---------------------------------------------------------------------
    private void doProjectileFire(object _ht) {

        

        Hashtable ht = _ht as Hashtable;
        Vector3 pos = (Vector3)ht["pos"];
        Quaternion rot = (Quaternion)ht["rot"];
        Vector3 velocity = (Vector3)ht["velocity"];
        float speed = (float)ht["speed"];
        float dmg = (float)ht["dmg"];               
                 
        GameObject goproj = PhotonNetwork.Instantiate(m_Projectile.name, pos, rot, 0);
        goproj.GetComponent<brasania_Projectile>().m_Dmg = dmg;

        goproj.rigidbody.velocity = this.transform.TransformDirection(velocity * speed);        
    }
    
    
}
