/*
 * Runs the multiplayer flow on one Unity object that persists across scene loads, using Photon. It
 * checks for internet access, keeps a Photon connection open, shows the player count and ping, and
 * creates or joins a room for a chosen level. After a room is joined it loads the room's scene and
 * spawns the local networked player at a free spawn point. It tracks Kills, Deaths and MaxKills
 * through Photon custom properties, and on each player property change it ends the round once any
 * player reaches MaxKills. Other components on the same object get state changes through
 * SendMessage, and returning to a staging scene leaves the room and restores the HUD texts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Connects to the Cloud and lets the player join a random room or create one for a level.
public class photon_mainmenu : Photon.MonoBehaviour {

	
	/// <summary>
	/// Cached instance, set in Start or filled lazily by Instance.
	/// </summary>
	private static photon_mainmenu m_Instance;
    /// <summary>
    /// Filled by AddSpawnPoint and set to null by LoadMap before a new scene loads, so spawn points
    /// from the old scene are dropped; getSpawnPointPos needs it non-empty when the player spawns.
    /// </summary>
    private List<bg_Spawnpoint> m_SpawnPoints;
    private GameObject m_RoomCam;
    private photon_level m_CurrentPhotonLevel;
    public GameObject m_pfb_NetworkPlayer;
    private GameObject m_Player;
    /// <summary>
    /// Copied from Photon every frame in Update so the current connection state can be seen on the
    /// object.
    /// </summary>
    public PeerState m_PhotonState;
    public GameObject[] m_SinglePlayerObjects;
    public GameObject m_btnMultiplayer;
    public GameObject m_Healthbar;
    /// <summary>
    /// m_RoomPlayerMax, m_LevelNames and m_SceneNames are read with the same level index in
    /// attemptCreateRoom, so they must line up entry by entry and be long enough for every index
    /// used.
    /// </summary>
    public int[] m_RoomPlayerMax;
    /// <summary>
    /// Round target: 16 by default, replaced by a PlayerPrefs value on the master client and by the
    /// room's MaxKills on every client; zero or less turns off the win check in checkKills.
    /// </summary>
    private int m_MaxKillsToWin = 16;
    public string[] m_LevelNames;
    public string[] m_SceneNames;
    /// <summary>
    /// Passed to ConnectUsingSettings; Photon keeps clients with different version strings apart.
    /// </summary>
    public string m_GameVersion = "1.20";
    /// <summary>
    /// When not empty, OnJoinedLobby rejoins this room and OnJoinedRoom clears it instead of
    /// loading a map.
    /// </summary>
    private string m_LastRoomName = string.Empty;
    private List<PhotonPlayer> m_AllPlayers = new List<PhotonPlayer>();
    public GUIText m_txtKilledBy;
    public GUIText m_txtRoundEnd;
    public GUITexture m_btnRestart;
    public string m_DefaultText;
    public GUIText m_OnlinePlayers;
    public MonoBehaviour m_TrackScore;
    public GUIText m_ScoreLblGUI;
    public GUIText m_ScoreGUI;
    public string m_ScoreLblGUIDefault;
    /// <summary>
    /// Kept between calls so OnPhotonCreateRoomFailed retries the same level.
    /// </summary>
    private int m_creatingRoomLvlIdx;
    public Transform m_SinglePlayerTrans;
    private Vector3 m_StartSinglePlayerPos;
    public Color m_HUGTextColor = Color.white;

    public GUIText m_txtPhotonError;
    public GUIText m_txtPunLevelName;

    /// <summary>
    /// Set only by checkConnection; FixedUpdate does not try to connect to Photon until it is true.
    /// </summary>
    public bool m_HasInternet = false;
    public float m_RetryTimer = 0f;
    /// <summary>
    /// Seconds to wait before the next internet check after a failed one.
    /// </summary>
    public float m_RetryTime = 60;

    /// <summary>
    /// Stays empty until a staging scene has loaded; quiteToMain does nothing until then.
    /// </summary>
    private string m_StagingSceneName = string.Empty;
    /// <summary>
    /// Set when a player reaches the target; it blocks further win checks, death handling and the
    /// killed-by text until spawnPlayer clears it.
    /// </summary>
    private bool m_RoundEnded = false;
    /// <summary>
    /// Lets a non-master client send SetStateToJoinedRoom only on the first MaxKills update;
    /// ExitMultiPlayer clears it.
    /// </summary>
    public bool m_McHasSetRoomProps;

    /// <summary>
    /// Returns the cached instance, or searches the scene for one; the result is null if none
    /// exists.
    /// </summary>
    public static photon_mainmenu Instance
	{
		get {
			if (m_Instance == null)
				m_Instance = FindObjectOfType(typeof(photon_mainmenu)) as photon_mainmenu;
			
			return m_Instance;
		}
	}
		
	// Use this for initialization
	void Start () {

        if (m_txtPhotonError != null)
        {
            m_txtPhotonError.text = string.Empty;
        }

        if (m_SinglePlayerTrans != null)
        {
            m_StartSinglePlayerPos = m_SinglePlayerTrans.localPosition;
        }
		// The defaults below are read from the texts set in the scene, so OnLevelWasLoaded can
		// restore them after rounds overwrite them; m_txtKilledBy and m_ScoreLblGUI must be
		// assigned or Start throws.
		m_Instance = this;
        m_DefaultText = m_txtKilledBy.text;
        m_ScoreLblGUIDefault = m_ScoreLblGUI.text;
       
		// Resumes the handling of incoming Photon messages.
		PhotonNetwork.isMessageQueueRunning = true;
        m_btnMultiplayer.SetActive(false);
        // Random.Range with int bounds excludes the upper bound, so the name runs from Player1 to
        // Player9998; it is saved on first run and reused on later launches.
        string _nm = string.Format("Player{0}", Random.Range(1,9999));
        if (PlayerPrefs.HasKey("PlayerName"))
        {
            _nm = PlayerPrefs.GetString("PlayerName");
        }
        else
        {
            PlayerPrefs.SetString("PlayerName",_nm);
        }
        PhotonNetwork.player.name = _nm;
		// Runs at once and then every 3 seconds.
		InvokeRepeating("updatePlayerCount",0,3);

        if (m_txtRoundEnd != null)
        {
            m_txtRoundEnd.color = m_HUGTextColor;
        }
	}

    void updatePlayerCount()
    {
        if (PhotonNetwork.connected)
        {
            int _ping = PhotonNetwork.GetPing();

            m_OnlinePlayers.text = string.Format("PLAYERS ONLINE {0} - SERVER PING {1}", PhotonNetwork.countOfPlayers, _ping);

            // Ping colours, for example 349 ms is green, 350 to 599 ms is yellow and 600 ms or
            // more is red.
            if(_ping < 350)
            {
                m_OnlinePlayers.color = Color.green;
            }
            else if(_ping >= 350 && _ping < 600)
            {
                m_OnlinePlayers.color = Color.yellow;
            }
            else if(_ping >= 600)
            {
                m_OnlinePlayers.color = Color.red;
            }
        }
    }

	void Update(){
        m_PhotonState = PhotonNetwork.connectionStateDetailed;
	}

    void FixedUpdate()
    {
        if(m_HasInternet)
        {
            // Connects only after internet access is confirmed, and only while Photon is
            // disconnected or has never connected.
            if(PhotonNetwork.connectionStateDetailed == PeerState.Disconnected || PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated)
            {
                PhotonNetwork.ConnectUsingSettings(m_GameVersion);
                m_OnlinePlayers.text = "NO CONNECTION";
            }
        }
    }

    /// <summary>
    /// Requests a web page to test access; on error it schedules testConnection again after
    /// m_RetryTime seconds, which repeats until a request succeeds, and on success it cancels any
    /// pending retry and sets m_HasInternet.
    /// </summary>
    IEnumerator checkConnection()
    {
        WWW www = new WWW("http://www.google.com");
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            Invoke("testConnection",m_RetryTime);
            
        }
        else
        {
            CancelInvoke("testConnection");
            m_HasInternet = true;
        }
        www.Dispose();
    }

    void testConnection()
    {
        StartCoroutine(checkConnection());
    }

    void Awake()
    {
        // Kept across level loads: the HUD, the joined room and OnLevelWasLoaded live on this object.
        DontDestroyOnLoad(gameObject);
        // The first internet check starts here, before Start runs.
        testConnection();
    }

    void OnLevelWasLoaded(int _level)
    {
        Debug.Log("Level loaded Idx = " + _level + " " + Application.loadedLevelName);

        // Staging scenes are matched by name, so these three strings must match the scene names in
        // the build.
        if (Application.loadedLevelName == "StagingScene" || Application.loadedLevelName == "StagingSceneSpace" || Application.loadedLevelName == "wg_cva_staging_town")
        {

            if (m_txtPunLevelName != null)
            {
                m_txtPunLevelName.text = string.Empty;
            }
            m_StagingSceneName = Application.loadedLevelName;
            // Restores the texts captured in Start only if they were not empty.
            if (m_DefaultText != string.Empty)
            {
                m_txtKilledBy.text = m_DefaultText;
            }
            if (m_ScoreLblGUIDefault != string.Empty)
            {
                m_ScoreLblGUI.text = m_ScoreLblGUIDefault;
            }

            // Turns score tracking back on after OnJoinedRoom turned it off.
            m_TrackScore.enabled = true;

            // Going back to a staging scene leaves the current room.
            ExitMultiPlayer();
        }
        else
        {
            if (m_txtPhotonError != null)
            {
                m_txtPhotonError.text = string.Empty;
            }
        }
    }

    void OnApplicationPause(bool _state)
    {
        Debug.Log("Application Paused " + _state + " " + PhotonNetwork.connectionStateDetailed);
    }

    public void OnBtnGo_Clicked()
    {
        spawnPlayer();
    }

    public void AddSpawnPoint(bg_Spawnpoint _sp)
    {
        if(m_SpawnPoints == null)
        {
            m_SpawnPoints = new List<bg_Spawnpoint>();
        }

        m_SpawnPoints.Add(_sp);
    }

    private Transform getSpawnPointPos()
    {
       
        // Example: with 5 points and a start of 3, the order tried is 3, 4, 0, 1, 2.
        int _start = Random.Range(0, m_SpawnPoints.Count), _tried = 0;
        bg_Spawnpoint _point = m_SpawnPoints[_start];

        // Tries the points in turn from a random one until one reports CanSpawn; if none can, the
        // last one tried is used. An empty list throws on the index.
        while (!_point.CanSpawn() && ++_tried < m_SpawnPoints.Count)
        {
            _point = m_SpawnPoints[(_start + _tried) % m_SpawnPoints.Count];
        }
        

        return _point.transform;
    }

    public void SetRoomCamera(GameObject _cam)
    {
        m_RoomCam = _cam;
    }

    /// <summary>
    /// True shows the overview camera and sends the joined-room state, as after death or at round
    /// end; false hides it once the player has spawned.
    /// </summary>
    private void setRoomCam(bool _val)
    {
        Debug.Log("setRoomCam " + _val);
        if(m_RoomCam != null)
        {
            m_RoomCam.SetActive(_val);

            if (_val)
            {
                gameObject.SendMessage("SetStateToJoinedRoom");
                        
            }

        }
    }

    private void spawnPlayer() {

        
        // With no room, Go goes back to the staging scene instead of spawning.
        if(PhotonNetwork.room == null)
        {
            quiteToMain();
            return;
        }

        // The first spawn after a round ends clears the display buffers and lets the win checks
        // run again.
        if(m_RoundEnded)
        {
            resetPlayerDisplayProps();
            m_RoundEnded = false;
        }

        Transform _t = getSpawnPointPos();
        // Photon instantiates the prefab by its name, so it must be loadable by that name; group
        // 0.
        m_Player = PhotonNetwork.Instantiate(m_pfb_NetworkPlayer.name, _t.position, _t.localRotation, 0);

        if(m_Player != null)
        {
            wg_EventsManager.Fire_PlayerSpawned(PhotonNetwork.player.name);
        }

        setRoomCam(false);
	}

    public void RemovePlayer()
    {
        if (m_Player != null)
        {
            m_Player.SendMessage("ForceBackToMain", SendMessageOptions.DontRequireReceiver);
            PhotonNetwork.Destroy(m_Player);
        }
    }

	/// <summary>
	/// The player object is removed at once; if the round is still running, the dead state is sent
	/// and the room camera returns after 2 seconds. At round end doMultiplayerChecks has already
	/// shown that camera.
	/// </summary>
	public void OnDeath(){

        if (m_Player != null)
        {
            PhotonNetwork.Destroy(m_Player);
        }

        if (!m_RoundEnded)
        {
            gameObject.SendMessage("SetStateToDead");

            Invoke("onDeathDelayed", 2f);
        }

    }

    /// <summary>
    /// Resets the per-spawn counters; Kills_Buffer is shown in the score text by
    /// OnPhotonPlayerPropertiesChanged.
    /// </summary>
    private void resetPlayerDisplayProps()
    {
        ExitGames.Client.Photon.Hashtable _prop1 = new ExitGames.Client.Photon.Hashtable()
            	    		    	 {
            	    		    	     { "Kills_Buffer", 0},
            	    		    	 };
        PhotonNetwork.player.SetCustomProperties(_prop1);

        ExitGames.Client.Photon.Hashtable _prop2 = new ExitGames.Client.Photon.Hashtable()
            	    		    	 {
            	    		    	     { "Deaths_Buffer", 0},
            	    		    	 };
        PhotonNetwork.player.SetCustomProperties(_prop2);
    }
    /// <summary>
    /// Sets the local player's round totals to zero; if Kills were left as they are, the next win
    /// check would end the new round at once.
    /// </summary>
    private void resetRoundProps()
    {
        ExitGames.Client.Photon.Hashtable _prop1 = new ExitGames.Client.Photon.Hashtable()
            	    		    	 {
            	    		    	     { "Kills", 0},
            	    		    	 };
        PhotonNetwork.player.SetCustomProperties(_prop1);

        ExitGames.Client.Photon.Hashtable _prop2 = new ExitGames.Client.Photon.Hashtable()
            	    		    	 {
            	    		    	     { "Deaths", 0},
            	    		    	 };
        PhotonNetwork.player.SetCustomProperties(_prop2);
    }

    /// <summary>
    /// Each SetCustomProperties call sends its own update, so each can trigger the
    /// properties-changed callbacks.
    /// </summary>
    private void resetPlayerProperties()
    {
        // Our Player Properties
    	ExitGames.Client.Photon.Hashtable _prop1 = new ExitGames.Client.Photon.Hashtable()
    	    		    	 {
    	    		    	     { "Kills", 0},
    	    		    	 };
    	PhotonNetwork.player.SetCustomProperties(_prop1);

        ExitGames.Client.Photon.Hashtable _prop2 = new ExitGames.Client.Photon.Hashtable()
    	    		    	 {
    	    		    	     { "Deaths", 0},
    	    		    	 };
    	PhotonNetwork.player.SetCustomProperties(_prop2);

        ExitGames.Client.Photon.Hashtable _prop3 = new ExitGames.Client.Photon.Hashtable()
    	    		    	 {
    	    		    	     { "MaxKills", 0},
    	    		    	 };
    	PhotonNetwork.player.SetCustomProperties(_prop3);
	}

	private void onDeathDelayed(){
        setRoomCam(true);

    }
        
    /// <summary>
    /// Called when a level is set: it hides the single-player objects, the master client publishes
    /// MaxKills, and every client sets its own stats to zero.
    /// </summary>
    public void SetCurrentLevel(photon_level _level)
    {
        m_CurrentPhotonLevel = _level;
        gameObject.SendMessage("ResetLevelBlockCount");
        changeSinglePlayer(false);

        if (PhotonNetwork.isMasterClient)
        {
            Debug.Log("SetCurrentLevel " + _level);
            gameObject.SendMessage("SetStateToJoinedRoom");
            setRoomProperties();
        }

        resetPlayerProperties();
        resetPlayerDisplayProps();

    }

    private void setRoomProperties()
    {
        if(PhotonNetwork.isMasterClient)
        {
            // Turns the loaded scene into a generic key based on its position in m_SceneNames; for
            // example, a match with m_SceneNames[2] gives the key level_2_MpMaxKills, and a scene
            // not in the list keeps its own name in the key.
            string _sceneName = Application.loadedLevelName;
            if (m_SceneNames.Length >= 1 && _sceneName.Equals(m_SceneNames[0]))
            {
                _sceneName = "level_0";
            }

            if (m_SceneNames.Length >= 2 && _sceneName.Equals(m_SceneNames[1]))
            {
                _sceneName = "level_1";
            }

            if (m_SceneNames.Length >= 3 && _sceneName.Equals(m_SceneNames[2]))
            {
                _sceneName = "level_2";
            }

            if (m_SceneNames.Length >= 4 && _sceneName.Equals(m_SceneNames[3]))
            {
                _sceneName = "level_3";
            }

            if (m_SceneNames.Length >= 5 && _sceneName.Equals(m_SceneNames[4]))
            {
                _sceneName = "level_4";
            }

            if (m_SceneNames.Length >= 6 && _sceneName.Equals(m_SceneNames[5]))
            {
                _sceneName = "level_5";
            }

            if (m_SceneNames.Length >= 7 && _sceneName.Equals(m_SceneNames[6]))
            {
                _sceneName = "level_6";
            }

            if (m_SceneNames.Length >= 8 && _sceneName.Equals(m_SceneNames[7]))
            {
                _sceneName = "level_7";
            }

            string _key = string.Format("{0}_MpMaxKills", _sceneName);

            if (PlayerPrefs.HasKey(_key))
            {
                m_MaxKillsToWin = PlayerPrefs.GetInt(_key);
            }
            else
            {
                m_MaxKillsToWin = 16;
            }

            ExitGames.Client.Photon.Hashtable _prop1 = new ExitGames.Client.Photon.Hashtable()
            	    		    	 {
            	    		    	     { "MaxKills", m_MaxKillsToWin},
            	    		    	 };
            // Setting this room property raises OnPhotonCustomRoomPropertiesChanged, which copies
            // the value into m_MaxKillsToWin on each client.
            PhotonNetwork.room.SetCustomProperties(_prop1);
        }
    }

    private void doMultiplayerChecks()
    {
        if(!m_RoundEnded)
        {
            if(m_AllPlayers == null)
            {
                m_AllPlayers = new List<PhotonPlayer>();
            }

            // Rebuilds a snapshot of the current player list for checkKills.
            m_AllPlayers.Clear();
            foreach(PhotonPlayer _p in PhotonNetwork.playerList)
            {
                m_AllPlayers.Add(_p);
            }
            
                
            // Each client handles the win itself: it removes its own player, marks the round as
            // ended, shows the room camera and sets its own Kills and Deaths to zero.
            if(checkKills())
            {
                if(m_Player)
                {
                    PhotonNetwork.Destroy(m_Player);
                }

                m_RoundEnded = true;
                setRoomCam(true);

                resetRoundProps();
                
            }
        }

        
    }

    /// <summary>
    /// Returns true for the first player, in list order, whose Kills is at or above the target; for
    /// example, with a target of 16 a player with 16 kills wins. Players without a Kills property
    /// are skipped, and the cast needs the value to be an int.
    /// </summary>
    private bool checkKills()
    {
        if(m_AllPlayers == null)
        {
            return false;
        }
        if(m_MaxKillsToWin > 0)
        {
            foreach(PhotonPlayer _p in m_AllPlayers)
            {
                if(_p.customProperties.ContainsKey("Kills"))
                {
                    int _kills = (int)_p.customProperties["Kills"];
                    if (_kills >= m_MaxKillsToWin)
                    {
                        m_RoundEnded = true;
                        string _winner = string.Empty;
                        if (_p.ID == PhotonNetwork.player.ID)
                        {
                            _winner = "You Won!";
                        }
                        else
                        {
                            _winner = string.Format("{0} Won!", _p.name);
                        }

                        OnDisplayWinner(_winner);
                        
                        return true;
                    }
                }
            }
        }
        
        return false;
    }

    private void changeSinglePlayer(bool _val)
    {
        foreach(GameObject _go in m_SinglePlayerObjects)
        {
            _go.SetActive(_val);
        }
    }

    /// <summary>
    /// The flags are cleared even when no room was joined; the position reset and LeaveRoom happen
    /// only while connected and in a room.
    /// </summary>
    public void ExitMultiPlayer()
    {
        m_McHasSetRoomProps = false;
        m_LastRoomName = string.Empty;
        if (PhotonNetwork.connected && PhotonNetwork.room != null)
        {
            if (m_SinglePlayerTrans != null)
            {
                m_SinglePlayerTrans.localPosition = m_StartSinglePlayerPos;
            }
            PhotonNetwork.LeaveRoom();
        }
    }

    public void COD_backtomain()
    {
        changeSinglePlayer(true);
    }

    public void AttemptJoinRandom()
    {
        PhotonNetwork.JoinRandomRoom();
    }

    /// <summary>
    /// Does nothing when disconnected. The room name is the level name plus a number from 0 to 998,
    /// for example "&lt;level&gt; 42". SceneName and GameMode are listed for the lobby, and
    /// OnJoinedRoom reads SceneName to choose the map.
    /// </summary>
    private void attemptCreateRoom()
    {
        if (PhotonNetwork.connected)
        {
            string _roomName = string.Format("{0} {1}", m_LevelNames[m_creatingRoomLvlIdx], Random.Range(0, 999));

            ExitGames.Client.Photon.Hashtable _customRoomProperties = new ExitGames.Client.Photon.Hashtable();
            _customRoomProperties["SceneName"] = m_SceneNames[m_creatingRoomLvlIdx];
            _customRoomProperties["GameMode"] = "DM";

            string[] roomPropsInLobby = { "SceneName", "GameMode" };
            // The arguments set the room as visible and open, with the player limit of the chosen
            // level.
            PhotonNetwork.CreateRoom(_roomName, true, true, m_RoomPlayerMax[m_creatingRoomLvlIdx], _customRoomProperties, roomPropsInLobby);

            SendMessage("SetStateToJoiningRoom");
        }
    }

    /// <summary>
    /// AttemptCreateRoom0 to AttemptCreateRoom7 use fixed level indices, so each index must exist
    /// in the three level arrays.
    /// </summary>
    public void AttemptCreateRoom0()
    {
        m_creatingRoomLvlIdx = 0;
        attemptCreateRoom();
    }

    public void AttemptCreateRoom1()
    {
        m_creatingRoomLvlIdx = 1;
        attemptCreateRoom();
    }

    public void AttemptCreateRoom2()
    {
        m_creatingRoomLvlIdx = 2;
        attemptCreateRoom();
    }

    public void AttemptCreateRoom3()
    {
        m_creatingRoomLvlIdx = 3;
        attemptCreateRoom();
    }

    public void AttemptCreateRoom4()
    {
        m_creatingRoomLvlIdx = 4;
        attemptCreateRoom();
    }

    public void AttemptCreateRoom5()
    {
        m_creatingRoomLvlIdx = 5;
        attemptCreateRoom();
    }

    public void AttemptCreateRoom6()
    {
        m_creatingRoomLvlIdx = 6;
        attemptCreateRoom();
    }

    public void AttemptCreateRoom7()
    {
        m_creatingRoomLvlIdx = 7;
        attemptCreateRoom();
    }

    void createRandomRoom()
    {
        // Picks from the full length of m_SceneNames, so m_LevelNames and m_RoomPlayerMax must be
        // at least as long.
        m_creatingRoomLvlIdx = Random.Range(0, m_SceneNames.Length);
        attemptCreateRoom();
    }

	public void OnBtnPlayAgain_Clicked(){
	}
    public void OnBtnPaused_Clicked()
    {

        m_txtKilledBy.text = "Paused";
    }

    private void handlePhotonError()
    {
    }

    public void OnJoinRoomName()
    {
        SendMessage("SetStateToJoiningRoom", SendMessageOptions.DontRequireReceiver);
    }

    private void OnDisplayWinner(string _winner)
    {
        m_RoundEnded = true;

        m_txtRoundEnd.text = _winner;
    }

    /// <summary>
    /// The health bar is turned off on every death; the killed-by text and event are skipped after
    /// the round has ended.
    /// </summary>
    public void OnGotKilled(string _killByName) {
        m_Healthbar.SendMessage("Deactivate");

        if(!m_RoundEnded)
        {
            if (m_txtKilledBy != null)
            {
                m_txtKilledBy.text = string.Format("Killed by {0}", _killByName);
                wg_EventsManager.Fire_PlayerKilled(_killByName);
            }
            else
            {
                Debug.LogError("REQUIRE: Killed by text object");
            }
        }
		
	}

    /// <summary>
    /// Spawn points are cleared so the new scene's points can register, then the coroutine waits
    /// until a room exists.
    /// </summary>
    IEnumerator LoadMap(string _sceneName)
    {
        m_SpawnPoints = null;
        PhotonNetwork.LoadLevel(_sceneName);

        while (PhotonNetwork.room == null)
        {
            yield return 0;
        }
    }

    void OnJoinedLobby()
    {
        if(m_LastRoomName != string.Empty)
        {
            PhotonNetwork.JoinRoom(m_LastRoomName, true);
        }
    }

    /// <summary>
    /// When no room can be joined at random, a room is created for a random level.
    /// </summary>
    void OnPhotonRandomJoinFailed()
    {
        createRandomRoom();
    }

    /// <summary>
    /// On a first join, score tracking is turned off, the label is changed and the room's scene is
    /// loaded; the cast needs SceneName to be a string, which rooms created by attemptCreateRoom
    /// always have.
    /// </summary>
    void OnJoinedRoom()
    {
        if(m_LastRoomName == string.Empty )
        {
            if(PhotonNetwork.room != null)
            {
                m_TrackScore.enabled = false;
                m_ScoreLblGUI.text = "Target Kills";
                StartCoroutine(LoadMap((string)PhotonNetwork.room.customProperties["SceneName"]));
            }
        }
        else
        {
            m_LastRoomName = string.Empty;
        }
        
        


    }

    void OnPhotonCreateRoomFailed()
    {
        // Retries with the same level index and a new random suffix.
        attemptCreateRoom();
    }

    private void OnPhotonJoinRoomFailed()
    {
        Debug.Log("OnPhotonJoinRoomFailed");
        // Puts the UI back to its previous state after a failed join.
        gameObject.SendMessage("SwapBackToPreviousState");
    }

    void OnDisconnectedFromPhoton()
    {
        Debug.Log("OnDisconnectedFromPhoton");
        handlePhotonError();
    }

    void OnConnectionFail(DisconnectCause _cause)
    {
        Debug.LogError("OnConnectionFail " + _cause);
    }

    /// <summary>
    /// Asks the player to leave any vehicle and loads the staging scene if another scene is active;
    /// OnLevelWasLoaded then leaves the room.
    /// </summary>
    public void quiteToMain()
    {
        if (m_Player != null)
        {
            m_Player.SendMessage("ExitCurrentVehicle", SendMessageOptions.DontRequireReceiver);
        }
        if (m_StagingSceneName != string.Empty)
        {
            if (m_StagingSceneName != Application.loadedLevelName)
            {
                Application.LoadLevel(m_StagingSceneName);
                gameObject.SendMessage("SetStateToStart", SendMessageOptions.DontRequireReceiver);
            }
            else
            {
     
                
                Debug.Log("Here");
            }
        }
    }

    void OnFailedToConnectToPhoton(DisconnectCause _cause)
    {
        Debug.LogError("OnFailedToConnectToPhoton " + _cause);

        handlePhotonError();
    }

    void OnPhotonMaxCccuReached()
    {
        Debug.LogError("OnPhotonCreateRoomFailed");
        handlePhotonError();
    }

    /// <summary>
    /// Runs once the room has MaxKills: it shows the local player's Kills_Buffer against the
    /// target, such as 3/16, then runs the win check.
    /// </summary>
    private void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        if (PhotonNetwork.room.customProperties.ContainsKey("MaxKills"))
        {
            int _kills = (int)PhotonNetwork.room.customProperties["MaxKills"];

            if (PhotonNetwork.player.customProperties.ContainsKey("Kills_Buffer"))
            {
                m_ScoreGUI.text = string.Format("{0}/{1}",PhotonNetwork.player.customProperties["Kills_Buffer"],_kills);
            }

            doMultiplayerChecks();
        }
    }

    /// <summary>
    /// On a MaxKills change, a non-master client sends the joined state the first time; every
    /// client then copies the value and sets the start text.
    /// </summary>
    private void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged.ContainsKey("MaxKills"))
        {
            if(!PhotonNetwork.isMasterClient)
            {
                if(!m_McHasSetRoomProps)
                {
                    m_McHasSetRoomProps = true;
                    gameObject.SendMessage("SetStateToJoinedRoom");
                }

                Debug.Log("MaxKills " + m_MaxKillsToWin + " " + m_McHasSetRoomProps);
            }
            m_MaxKillsToWin = (int)PhotonNetwork.room.customProperties["MaxKills"];

            setStartText();
            
        }
    }

    /// <summary>
    /// Writes only into an empty text, for example "&lt;room&gt; - First to 16 Wins", or without
    /// the room name when not in a room.
    /// </summary>
    private void setStartText()
    {
        if (m_txtKilledBy != null && m_txtKilledBy.text == string.Empty)
        {
            if (PhotonNetwork.room != null)
            {
                m_txtKilledBy.text = string.Format("{0} - First to {1} Wins", PhotonNetwork.room.name, m_MaxKillsToWin);
            }
            else
            {
                m_txtKilledBy.text = string.Format("First to {0} Wins", m_MaxKillsToWin);
            }
        }
    }
}
