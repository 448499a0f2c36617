using UnityEngine;
using System.Collections;

public class wg_LocalWeapon : MonoBehaviour {

	public int m_Idx;
	public brasania_weaponManager m_WeaponManager;

	/// <summary>
	/// Expects a Hashtable; the weapon index, shooter and a bullet id are written into it before
	/// forwarding.
	/// </summary>
	public void wg_FireOnRemote (object _ht){
		if(m_WeaponManager!=null)
		{
			Hashtable _htData = _ht as Hashtable;
			_htData["idx"] = m_Idx;
			_htData["shooterid"] = PhotonNetwork.player.ID;
			// Bullet id is the player ID in the millions plus a random 1 to 999998, so ids from
			// different players never collide.
			_htData["bulletid"] = PhotonNetwork.player.ID*1000000+Random.Range(1,999999);
			m_WeaponManager.FireOnRemote(_htData);
		}
	}
}
