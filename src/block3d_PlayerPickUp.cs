/*
* When the player comes into contact with a pickup object (the cube, shotgun etc.)  
* checkCol() checks to see which pick up it is and sends the parent the message "GotNewWeapon".
*/


using UnityEngine;
using System;

public class block3d_PlayerPickUp : Photon.MonoBehaviour 
{
    public GUIText m_Cubetxt;
	public PhotonView m_ParentPhotonView;
	/// <summary>
	/// Collider of the parent. Start excludes it from collisions with this object's collider, so
	/// the player never registers itself as a contact.
	/// </summary>
	public Collider m_ParentCollider;
    /// <summary>
    /// Played at this object's position when a cube is collected. The silver cube uses the next
    /// clip, and the other pickups play no sound here.
    /// </summary>
    public AudioClip m_CubeCollectionSound;
    public AudioClip m_SilverCubeCollectionSound;


 
    // Use this for initialization
    void Start () 
    {
        //ignore collisions with parent
        Physics.IgnoreCollision(m_ParentCollider, this.collider);

        // Shows the local Photon player's "Cubes" custom property. The int cast throws if that
        // property is absent or holds another type.
        if (m_Cubetxt)
            m_Cubetxt.text = ((int)PhotonNetwork.player.customProperties["Cubes"]).ToString();
	}

    /// <summary>
    /// Every contact phase (stay, enter, exit and trigger enter) goes to checkCol. While a pickup
    /// keeps touching, one touch can reach it many times, and each time it resends GotNewWeapon and
    /// OnUsed.
    /// </summary>
    void OnCollisionStay(Collision _other)
    {
        checkCol(_other.gameObject,"Col Stay");
    }


    void OnCollisionEnter(Collision _other)
    {
        checkCol(_other.gameObject,"Col Enter");
    }

    void OnCollisionExit(Collision _other)
    {
        checkCol(_other.gameObject,"Col Exit");
    }


    void OnTriggerEnter(Collider _other)
    {
        checkCol(_other.gameObject,"Trigger Enter");
      
    }

    /// <summary>
    /// Maps the touched object's name to a weapon key. Patterns are substring matches tested top to
    /// bottom, and the first match wins, so a spawned copy named "PickUp_RPG(Clone)" still matches
    /// "PickUp_RPG". A name matching no pattern is ignored.
    /// </summary>
    void checkCol(GameObject _go, string _debug)
    {

        // Without the parent view, ownership can't be checked, so nothing is picked up.
        if (m_ParentPhotonView == null)
            return;

        // Only the client that owns this player grants the weapon and consumes the pickup. The
        // copies of this player on other clients see the same contact but do nothing, so one
        // pickup is not handled once per client.
        if (m_ParentPhotonView.isMine)
        {
            // We want to send msg to the parent gameobject

            if (_go.name.Contains("collect_cube"))
            {
                // The weapon key goes to the parent as the message argument, so this object must
                // have a parent transform. DontRequireReceiver keeps this silent if no parent
                // script handles GotNewWeapon.
                gameObject.transform.parent.SendMessage("GotNewWeapon", "COLOR", SendMessageOptions.DontRequireReceiver);
                AudioSource.PlayClipAtPoint(m_CubeCollectionSound, this.transform.position);
                // Sent with default options, so Unity logs an error if the pickup object has no
                // OnUsed handler.
                _go.SendMessage("OnUsed");

            }
            else if (_go.name.Contains("PickUp_SilverCube"))
            {
                AudioSource.PlayClipAtPoint(m_SilverCubeCollectionSound, this.transform.position);
                // "SILVERCUBE" is a separate key from the plain cube's "COLOR".
                gameObject.transform.parent.SendMessage("GotNewWeapon", "SILVERCUBE", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");                    

            }
            else if (_go.name.Contains("PickUp_Shotgun"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "SHOTGUN", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");

            }
            else if (_go.name.Contains("PickUp_GG"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "GOLDGUN", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");

            }
            else if (_go.name.Contains("PickUp_RPG"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "RPG", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            else if (_go.name.Contains("PickUp_AK"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "AK47", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");

            }
            else if (_go.name.Contains("PickUp_Chainsaw"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "CHAINSAW", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            else if (_go.name.Contains("PickUp_Flamer"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "FLAMER", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            else if (_go.name.Contains("PickUp_GL"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "GRENADE", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            else if (_go.name.Contains("PickUp_HK416"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "HK416", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            else if (_go.name.Contains("PickUp_Knife"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "KNIFE", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            else if (_go.name.Contains("PickUp_LazerGun"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "LAZER", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            else if (_go.name.Contains("PickUp_Gun"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "PISTOL", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }

            else if (_go.name.Contains("PickUp_QuadRPG"))
            {
                // A name such as "PickUp_QuadRPG" does not contain "PickUp_RPG", so the quad
                // launcher still reaches its own branch despite being tested later.
                gameObject.transform.parent.SendMessage("GotNewWeapon", "QUADRPG", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            else if (_go.name.Contains("PickUp_ScatterGun"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "SCATTERGUN", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
            
            else if (_go.name.Contains("PickUp_Sword"))
            {
                gameObject.transform.parent.SendMessage("GotNewWeapon", "SWORD", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }

            else if (_go.name.Contains("PickUp_BigLazer"))
            {
                // This is the last pattern. Anything matching none of them gets no message and is
                // left untouched.
                gameObject.transform.parent.SendMessage("GotNewWeapon", "BIGLAZER", SendMessageOptions.DontRequireReceiver);
                _go.SendMessage("OnUsed");
            }
        }

    
    }

    

}
