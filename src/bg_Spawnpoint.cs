/*
 * Marks a team spawn location. It registers itself with photon_mainmenu at start, draws
 * team-coloured editor gizmos, and reports through CanSpawn whether the spot is clear.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class bg_Spawnpoint : MonoBehaviour {
	
	public BG_TEAM_NAMES m_Team = BG_TEAM_NAMES.Allies;
	public float r = 5;
	// Use this for initialization
	void Start () {
		photon_mainmenu _pm = photon_mainmenu.Instance;
		if (_pm != null)
			_pm.AddSpawnPoint(this);
	}
	//0 - Allies - Cyan
	void OnDrawGizmos() 
	{
		if (m_Team == BG_TEAM_NAMES.Allies) 
		{
			Gizmos.color = Color.cyan;
		}
		else 
		{
			Gizmos.color = Color.magenta;
		}
		
		Gizmos.DrawSphere(transform.position + Vector3.up, 1);
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(transform.position,transform.position+transform.forward * 4);
	}
	
	public bool CanSpawn()
	{
		if (transform != null)
		{
			// The spot is free only when no collider tagged Player or Enemy lies within radius r,
			// so an empty overlap returns true.
			Collider[] colls = Physics.OverlapSphere(transform.position, r);
			foreach (Collider c in colls)
			{
				if (c.tag == "Player" || c.tag == "Enemy")
					return false;
			}
			
			return true;
		}
		
		return false;
	}
}
