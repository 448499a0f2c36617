/*
 * Static events for player spawns and kills; the Fire methods raise them and do nothing when no
 * handler is subscribed.
 */
using UnityEngine;

public class wg_EventsManager  {

	public delegate void PlayerSpawned (string _playerName);
	public static event PlayerSpawned OnPlayerSpawned;	

	public delegate void PlayerKilled (string _killerName);
	public static event PlayerKilled OnPlayerKilled;

	public static void Fire_PlayerSpawned (string _playername){
		if(OnPlayerSpawned != null){
			OnPlayerSpawned( _playername );
		}
	}

	public static void Fire_PlayerKilled (string _killerName){
		if(OnPlayerKilled != null){
			OnPlayerKilled( _killerName );
		}
	}

}
