/*
 * Runs a Photon match scene. On entry it resets the local player's stats, takes the kill limit
 * from the room properties and spawns the local player on request. While paused it draws a
 * scoreboard sorted by kills. In deathmatch mode FixedUpdate checks for a winner, and when one is
 * found the round ends, stats reset and a new round can start. Leaving the room, or starting while
 * not connected, returns to the main menu scene.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;
using System.Collections;
using System.Collections.Generic;

public class block3d_InGamePhoton : Photon.MonoBehaviour {
	
	/// <summary>
	/// Only doSortPlayers fills this list, and only OnGUI calls it while paused, so checkKills sees
	/// the players from the last paused GUI pass.
	/// </summary>
	private List<PhotonPlayer> m_AllPlayers = new List<PhotonPlayer>();

	public GUIText m_txtLoading;
	[HideInInspector]
	public bool m_isPaused;
	[HideInInspector]
	public string m_GameMode;
	[HideInInspector]
	public bool m_IsDead = false;
	
	public float m_LblScale;
	public GUISkin m_Skin;
	public GameObject m_pfb_Player;
	public GameObject m_RoomCamera;
	/// <summary>
	/// The local player's networked instance; it tests false until spawnPlayer runs and again after
	/// it is destroyed.
	/// </summary>
	private GameObject m_Player;
	public Transform[] m_SpawnPoints;
	public Rect m_BoxPos;
	/// <summary>
	/// Stays true from a win until Restart finishes, so CheckDMStatus cannot end the same round
	/// twice.
	/// </summary>
	private bool m_RoundEnded = false; 
	public Vector2 m_StatsWindowScale;
	public GUIText m_txtTime;
	public int m_MaxKillsToWin;
	public GUIText m_PauseText;
	private string m_FinishedStr;
	public GameObject m_BTNGO;
	public AudioSource m_Music;
	public Texture2D m_cameraTexture;
	
	public MP_GAME_STATE m_GameState;

	void Awake () 
	{
		m_GameState = MP_GAME_STATE.joined;

		// With no connection there is no match to join, so OnLeftRoom sends the scene straight
		// back to the main menu.
		if(!PhotonNetwork.connected)
		{
			//first time clicking this optioin
			OnLeftRoom();
	
		}else
		{			
			this.gameObject.SendMessage("FullScreenAd",true,SendMessageOptions.DontRequireReceiver);
		}

	}

	void Start()
	{
		
		m_RoundEnded = false;
		PhotonNetwork.isMessageQueueRunning = true;
		m_isPaused = true;
		
		// With no room, Awake is already on its way back to the menu.
		if(PhotonNetwork.room == null)
		{
			return;
		}

		m_GameMode= (string)PhotonNetwork.room.customProperties["GameMode"];	
		
		//---------Reset Stats
		ExitGames.Client.Photon.Hashtable setPlayerKills = new ExitGames.Client.Photon.Hashtable(){{"Kills", 0}};
		// Each stat is sent as a separate property update; OnDeath and the scoreboard cast these
		// values to int, so they must exist first.
		PhotonNetwork.player.SetCustomProperties(setPlayerKills);
		
		ExitGames.Client.Photon.Hashtable setPlayerDeaths = new ExitGames.Client.Photon.Hashtable(){{"Deaths", 0}};
		PhotonNetwork.player.SetCustomProperties(setPlayerDeaths);
		
		ExitGames.Client.Photon.Hashtable setPlayerCubes = new ExitGames.Client.Photon.Hashtable(){{"Cubes", 0}};
		PhotonNetwork.player.SetCustomProperties(setPlayerCubes);
		
		ExitGames.Client.Photon.Hashtable setPlayerMaxKills = new ExitGames.Client.Photon.Hashtable(){{"MaxKills", 0}};
		PhotonNetwork.player.SetCustomProperties(setPlayerMaxKills);

		ExitGames.Client.Photon.Hashtable setPlayerteam = new ExitGames.Client.Photon.Hashtable(){{"team", string.Empty}};
		PhotonNetwork.player.SetCustomProperties(setPlayerteam);
		
		// The master client publishes its inspector kill limit, and every other client replaces
		// its own value with the room's, so all clients use one limit.
		if(PhotonNetwork.isMasterClient)
		{//only let the master client set this
			ExitGames.Client.Photon.Hashtable setRoomMaxKills = new ExitGames.Client.Photon.Hashtable(){{"MaxKills", m_MaxKillsToWin}};
			PhotonNetwork.room.SetCustomProperties(setRoomMaxKills);
		}else
		{
			m_MaxKillsToWin = (int)PhotonNetwork.room.customProperties["MaxKills"];
		}
	}
	
	void FixedUpdate()
	{
		
		if(!PhotonNetwork.connected)
			return; //return if not connected
		
		if(PhotonNetwork.connectionStateDetailed == PeerState.Joined && m_GameMode == "DM")
		{
			CheckDMStatus();
		}
	}
	
	void CheckDMStatus()
	{		
		if(!m_RoundEnded)
		{
			if(checkKills())
			{
				m_RoundEnded = true;
				m_isPaused = true;

				this.gameObject.SendMessage("SetState",SendMessageOptions.DontRequireReceiver);
				StartCoroutine(RoundEnded());
			}
		}
	}
	
	void OnGUI()
	{
		GUI.skin = m_Skin;
		GUIStyle lblSt = new GUIStyle ("Label");
		
		// Font size scales with screen height: with an m_LblScale of 0.04 on a 720-pixel screen,
		// 28.8 truncates to 28.
		lblSt.fontSize = (int)(Screen.height * m_LblScale);
		
		if(m_isPaused)
		{
			if(m_RoundEnded)
			{
				m_PauseText.text = m_FinishedStr;
			}
			
			GUILayout.BeginArea(BRASANIA_HELPERS.SCALE(m_BoxPos),string.Empty,"box");
			doSortPlayers();			
			foreach(PhotonPlayer player in m_AllPlayers)
			{
				
				// Rows are matched by name, so any other player sharing the local name would also
				// show green.
				if(PhotonNetwork.player.name == player.name)
				{
					GUI.color = Color.green;
				}else{
					GUI.color = Color.red;
				}

				GUILayout.BeginHorizontal();
				
				GUILayout.Label(player.name,lblSt);
				// A Kills or Deaths value that has not arrived yet shows Loading... in its column.
				if(player.customProperties.ContainsKey("Kills"))
				{
					int kills = (int)player.customProperties["Kills"];
					
					{
						GUILayout.Label("Kills: "+kills.ToString(),lblSt);
					}		

				}else{
					GUILayout.Label("Loading...",lblSt);
				}
								
				if(player.customProperties.ContainsKey("Deaths"))
				{
					int deaths = (int)player.customProperties["Deaths"];
					
					{
						GUILayout.Label("Deaths: "+deaths.ToString(),lblSt);
					}		

				}else{
					GUILayout.Label("Loading...",lblSt);
				}


				GUILayout.EndHorizontal();
			}
			GUILayout.EndArea();
		}else {
			m_txtTime.text = string.Empty;
			
		}
		
	}
	
	public void OnMainMenuClicked()
	{
		m_txtLoading.enabled = true;
		PhotonNetwork.LeaveRoom();
	}
	
	void fadeIn()
	{
		// The view starts covered by m_cameraTexture and clears over about two seconds.
		iTween.CameraFadeAdd(m_cameraTexture,200);
		iTween.CameraFadeFrom(1.0f,0.0f);
		iTween.CameraFadeTo(0.0f,2.0f);
	}
	
	public void OnDeath()
	{
		// These messages go to other components on this object; DontRequireReceiver means nothing
		// fails if none of them handles a message.
		this.gameObject.SendMessage("CacheAd",true,SendMessageOptions.DontRequireReceiver);
		
		Debug.Log("Player dead");
		
		if(m_Player)
		{
			PhotonNetwork.Destroy(m_Player);
		}
		
		fadeIn();
		
		m_RoomCamera.SetActive(true);
		m_RoomCamera.camera.enabled = true;
		m_Music.Stop();		
		
		this.gameObject.SendMessage("FullScreenAd",true,SendMessageOptions.DontRequireReceiver);
		
		this.gameObject.SendMessage("SetState",SendMessageOptions.DontRequireReceiver);
		
		m_isPaused = true;
		
		// Deaths is read back and incremented locally, so 2 becomes 3; the cast fails if Start or
		// Restart has not set the value.
		int deaths = (int)PhotonNetwork.player.customProperties ["Deaths"];
		deaths ++;
		//Save stats
		ExitGames.Client.Photon.Hashtable setPlayerDeaths = new ExitGames.Client.Photon.Hashtable(){{"Deaths", deaths}};
		PhotonNetwork.player.SetCustomProperties(setPlayerDeaths);
	}
	
	bool checkKills()
	{	
		if(m_AllPlayers == null) 
			return false;
		
		// A limit of zero or less never ends the round. Otherwise the first listed player at or
		// past the limit wins: with a limit of 10 and 10 kills, m_FinishedStr becomes "Name Won!".
		if(m_MaxKillsToWin > 0)
		{
			foreach(PhotonPlayer player in m_AllPlayers)
			{
				if(player.customProperties.ContainsKey("Kills"))
				{
					int kills = (int)player.customProperties["Kills"];
					
					if(kills >= m_MaxKillsToWin)
					{
						m_BTNGO.guiTexture.enabled = false;
						
						m_FinishedStr = string.Format("{0} Won!",player.name);
						return true;
					}		
				}
			}
		}
		
		return false;
	}
	
	
	void doSortPlayers()
	{
				// The list is rebuilt from PhotonNetwork.playerList on every call, so players who
				// join or leave appear on the next paused GUI event.
				m_AllPlayers.Clear();
				
				foreach(PhotonPlayer playerComponent in PhotonNetwork.playerList)
				{
					m_AllPlayers.Add(playerComponent);
				}
	
		if(m_AllPlayers != null)
			m_AllPlayers.Sort(sortPlayers);	
	}
	
	
	private static int sortPlayers( PhotonPlayer A, PhotonPlayer B )
	{
		// Sorts by kills, highest first: if A has 3 and B has 5 the result is 2, so B sorts first.
		// If either value is null, the pair counts as equal.
		if(B.customProperties["Kills"] != null && A.customProperties["Kills"] != null)
			return (int)B.customProperties["Kills"] - (int)A.customProperties["Kills"];		
		
		return 0;
	}
	
	//ienumerator (coroutine) can be used to 'wait'
	IEnumerator RoundEnded()
	{
		m_GameMode = (string)PhotonNetwork.room.customProperties["GameMode"];
		
		if(m_GameMode == "DM")
		{
		}
		
		yield return new WaitForSeconds(5);
		
		StartCoroutine(Restart());
	}
	
	IEnumerator Restart()
	{		
		Debug.Log("Restart");
		
		// Only Kills and Deaths reset here; Cubes, MaxKills and team keep their values.
		ExitGames.Client.Photon.Hashtable setPlayerKills = new ExitGames.Client.Photon.Hashtable(){{"Kills", 0}};
		PhotonNetwork.player.SetCustomProperties(setPlayerKills);
		
		ExitGames.Client.Photon.Hashtable setPlayerDeaths = new ExitGames.Client.Photon.Hashtable(){{"Deaths", 0}};
		PhotonNetwork.player.SetCustomProperties(setPlayerDeaths);
		
		//reset player
		m_RoomCamera.SetActive(true);		
		
		if(m_Player)
		{
			m_Player.SendMessage("CleanUp",SendMessageOptions.DontRequireReceiver);
			PhotonNetwork.Destroy(m_Player);
		}
		
		
		// m_RoundEnded stays true through this wait, so no win check runs until the wait ends.
		yield return new WaitForSeconds(1);
		
		m_FinishedStr = string.Empty;
		
		m_RoundEnded = false;
		// This re-shows the button that checkKills hid; m_isPaused is left true, so the scoreboard
		// stays up.
		m_BTNGO.guiTexture.enabled  = true;
	}
	
	public void spawnPlayer()
	{
		m_Music.Play();
		
		if(m_Player)
			return;
		
		int idx = UnityEngine.Random.Range(0,m_SpawnPoints.Length);		
		m_Player = PhotonNetwork.Instantiate(m_pfb_Player.name,m_SpawnPoints[idx].position,m_SpawnPoints[idx].rotation,0);
		m_Player.GetComponent<CharacterController>().enabled = true;
		
		m_Player.SendMessage("EnableComps",true,SendMessageOptions.DontRequireReceiver);

		
		
		// Desktop input components are switched on only in the editor, the web player and the
		// Windows player.
		if(UnityEngine.Application.isEditor || UnityEngine.Application.isWebPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
		{//local multiplayer for mac or pc
						m_Player.GetComponent<FPSInputController>().enabled = true;
						m_Player.GetComponent<MouseLook>().enabled = true;
						m_Player.GetComponent<CharacterMotor>().enabled = true;
		}
		
		
		m_Player.GetComponent<AudioSource>().enabled = true;
		m_Player.GetComponent<block3d_remoteHeadRot>().enabled = false;

		m_Player.name = string.Format("{0}",PhotonNetwork.player.name );
				
		// Destroy waits until the end of the frame, so removing children inside this loop does not
		// disturb the enumeration.
		foreach(Transform child in m_Player.transform)
		{
			
			switch(child.gameObject.name)
			{
			case "remote_character":
				Destroy(child.gameObject);
				break;
			// Touch controls are kept only on Android, iPhone and Windows Phone 8 and are removed
			// everywhere else.
			case "touchpads":
				//Mobile devices
				if( UnityEngine.Application.platform == RuntimePlatform.Android
				   || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer
				   || UnityEngine.Application.platform == RuntimePlatform.WP8Player )
				{
					child.gameObject.SetActive (true);
				}else
				{
					Destroy(child.gameObject);
				}
				
				break;
			case "cam":
				child.gameObject.SetActive(true);
				
				if(UnityEngine.Application.isEditor || UnityEngine.Application.isWebPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
				{//local multiplayer for mac or pc
					child.gameObject.GetComponent<MouseLook>().enabled = true;
				}
				
				break;
			case "collector":
				child.gameObject.SetActive(true);
				break;
			case "txtMyName":
				Destroy(child.gameObject);
				break;
		
			}
			
		}
		
		m_RoomCamera.SetActive (false);
		m_IsDead = false;
	}
	
	
	
	private IEnumerator LoadMap (string sceneName)
	{
		// Photon stops dispatching incoming messages during the scene change; Start turns dispatch
		// back on.
		PhotonNetwork.isMessageQueueRunning = false;
		
		yield return new WaitForSeconds (1);
		
		
		Application.backgroundLoadingPriority=ThreadPriority.High;
		
		var async = Application.LoadLevelAsync(sceneName);
		yield return async;
	}
	
	void OnConnectionFail(){ MonoBehaviour.print("OnConnectionFail"); }
	void OnPhotonPlayerConnected(PhotonPlayer _newPlayer) { MonoBehaviour.print("OnPhotonPlayerConnected "+(_newPlayer.name)); 
	}
	void OnPhotonPlayerDisconnected(PhotonPlayer _oldPlayer) { MonoBehaviour.print("OnPhotonPlayerDisconnected "+(_oldPlayer.name)); }
	void OnPhotonMaxCccuReached() { MonoBehaviour.print("OnPhotonMaxCccuReached"); }
	void OnPhotonCustomRoomPropertiesChanged() { MonoBehaviour.print("OnPhotonCustomRoomPropertiesChanged"); }
	void OnPhotonPlayerPropertiesChanged(PhotonPlayer _player) { }
	void OnUpdatedFriendList() { MonoBehaviour.print("OnUpdatedFriendList"); }
	/// <summary>
	/// Unlike OnLeftRoom, this unpauses and shows the room camera but loads no scene.
	/// </summary>
	void OnDisconnectedFromPhoton(){ 
		MonoBehaviour.print("OnDisconnectedFromPhoton"); 
		m_isPaused = false;
		m_RoomCamera.SetActive(true);
	}
	
	void OnLeftRoom(){ 
		MonoBehaviour.print("OnLeftRoom"); 
		m_isPaused = false;		
		m_RoomCamera.SetActive(true);
		
		StartCoroutine(LoadMap("block3d_mp_mainmenu"));
	}
	
}
