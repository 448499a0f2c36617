/*
 * Keeps the network session alive from the menu through to a spawned player. Start either switches
 * Photon to offline mode or connects using the project settings. A button joins a random room, and
 * a failed join creates a new room. Joining a room loads m_LevelToLoad through Photon, and once
 * that scene has loaded the object messages itself to change state. A second button then spawns
 * the networked player into the scene's level manager.
 */
using UnityEngine;

// multiplayer space fighters

public class bg3d_MainPhoton : MonoBehaviour 
{
	public bool m_IsSinglePlayer = false;
	public string m_LevelToLoad = string.Empty;
	
	public GameObject m_PlayerPFB;
	
	// activate this to reset the first person controls
	public GameObject m_FirstPersonControlsWiz;
	
	private bg3d_LevelManager m_CurrentLevel;
	
	private GameObject m_Player;
	
	// Use this for initialization
	void Start () 
	{
		// Kept across loads so that OnLevelWasLoaded still runs on this object after
		// PhotonNetwork.LoadLevel replaces the scene.
		DontDestroyOnLoad( gameObject );
		
		if( m_IsSinglePlayer )
		{
			PhotonNetwork.offlineMode = true;
		}
		else
		{
			PhotonNetwork.ConnectUsingSettings( "tests1" );
		}
	}
	
	void OnLevelWasLoaded( int _level )
	{
		Debug.Log( "OnLevelWasLoaded " + Application.loadedLevelName + " " + m_LevelToLoad );
		
		if( Application.loadedLevelName == m_LevelToLoad )
		{
			// Sent without DontRequireReceiver, so some component on this GameObject must
			// implement SetStateToJoinedRoom, or Unity logs an error.
			gameObject.SendMessage( "SetStateToJoinedRoom" );
		}
	}
	
	#region PUN handling
	
	public void OnCreateLevel0_Clicked()
	{
		PhotonNetwork.JoinRandomRoom();
	}
	
	public void OnBtnGo_Clicked()
	{
		createPlayer();
	}
	
	void OnJoinedRoom() 
	{
		Debug.Log( "Joined room" );
		
		PhotonNetwork.LoadLevel( m_LevelToLoad );
	}
	
	void OnJoinedLobby()
	{
		Debug.Log( "Joined Lobby" );
	}
	
	void OnPhotonRandomJoinFailed()
	{
		Debug.Log( "FAiled to join random" );
		
		// A null name lets the server choose one, so other clients can reach this room through
		// JoinRandomRoom.
		PhotonNetwork.CreateRoom( null );
	}
	#endregion
	
	#region spawn player
	
	void createPlayer()
	{
		m_FirstPersonControlsWiz.SetActive( false );
		
		// The lookup is cached. If the scene has no level manager, nothing is spawned and the
		// wizard stays switched off.
		if( m_CurrentLevel == null )
		{
			m_CurrentLevel = FindObjectOfType<bg3d_LevelManager>();
		}
		
		if( m_CurrentLevel != null )
		{
			// Photon creates the object from the prefab's name, always at the origin with no
			// rotation.
			m_Player = PhotonNetwork.Instantiate( m_PlayerPFB.name, Vector3.zero, Quaternion.identity, 0 );
			
			// enable the char controller so it lands on earth
			CharacterController cc = m_Player.GetComponentInChildren<CharacterController>();
			cc.enabled = true;
			
			GameObject _go = cc.gameObject;

			// enable setup mono and auto move
			MonoBehaviour[] _mono = _go.GetComponents<MonoBehaviour>();
			foreach( MonoBehaviour _script in _mono )
			{
				Debug.Log( _script.ToString() );
				
				// Component.name is the GameObject's name. Every script here is compared by the
				// controller object's name, so when that object is called "Audio Source", all of
				// its MonoBehaviours are enabled.
				switch( _script.name )
				{
				case "Audio Source":
					_script.enabled = true;
					break;
				}
			}
			
			// get remote char and turn off
			// get cam and turn on
			foreach( Transform _trans in _go.transform )
			{
				switch( _trans.gameObject.name )
				{
				case "cam":
					_trans.gameObject.SetActive( true );
					break;
					
				case "remote_character":
					_trans.gameObject.SetActive( false );
					break;
				}
			}
			
			m_CurrentLevel.m_LevelCam.SetActive( false );
		}
	}
	
	#endregion
}
