/*
 * Lists joinable Photon rooms in an IMGUI scroll area while the client is in the lobby. Update
 * refreshes and sorts the cached RoomInfo list from PhotonNetwork.GetRoomList. OnGUI then draws
 * one row for each room whose SceneName property equals m_LevelToFilter and which still has a free
 * slot, each row with a Join Room button.
 */
using UnityEngine;
using System.Collections;

using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
//photon
using Random = UnityEngine.Random;

public class block3d_photon_availablerooms : MonoBehaviour {
	
	public GUISkin m_GUISkin;
	public Rect m_RoomsPos = new Rect(64, 168, 360, 184);
	private List<RoomInfo> m_AvailableRooms;
	private Vector2 m_RoomScroll;
	/// <summary>
	/// Button width and height are fractions of the screen size; 0.27 of a 1280-pixel-wide screen
	/// gives about 346 pixels.
	/// </summary>
	public Vector2 m_BtnScale = new Vector2(.27f,.06f);
	
	public string m_LevelToFilter;
	
	public float m_LblScale = .02f;
	
	public string m_AreaStyle = string.Empty;

	// Use this for initialization
	void Start () {
		m_AvailableRooms = new List<RoomInfo>();
		
		if (PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby)
		{
			m_AvailableRooms.AddRange(PhotonNetwork.GetRoomList());
		}
	}
	
	void Update () 
	{
		if (PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby)
		{
			// The cached list refreshes every frame, so player counts stay current.
			m_AvailableRooms.Clear();
			m_AvailableRooms.AddRange(PhotonNetwork.GetRoomList());
			 m_AvailableRooms.Sort(sortRooms);
		}
	}
	
	void OnGUI()
	{
		if (PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby) 
		{
			GUI.skin = m_GUISkin;
			GUIStyle lblStyle = new GUIStyle("Label");
			GUIStyle btnStyle = new GUIStyle("Button");
			
			btnStyle.fixedWidth = Screen.width * m_BtnScale.x;
			btnStyle.fixedHeight = Screen.height * m_BtnScale.y;
			btnStyle.fontSize = (int)(Screen.height * m_LblScale);
			
			
			lblStyle.fontSize = (int)(Screen.height * m_LblScale);
			lblStyle.normal.textColor = Color.black;
			
			if (m_AreaStyle != string.Empty)
				GUILayout.BeginArea(BRASANIA_HELPERS.SCALE(m_RoomsPos), string.Empty, m_AreaStyle);
			else
				GUILayout.BeginArea(BRASANIA_HELPERS.SCALE(m_RoomsPos), string.Empty);
			
			m_RoomScroll = GUILayout.BeginScrollView(m_RoomScroll);
			
			m_AvailableRooms.Sort(sortRooms);
			
			foreach (RoomInfo _r in m_AvailableRooms)
			{
				// Full rooms, where playerCount has reached maxPlayers, get no row.
				if (m_AvailableRooms.Count > 0 && _r.playerCount < _r.maxPlayers)
				{
					if ((string)_r.customProperties["SceneName"] == m_LevelToFilter)
					{
						GUILayout.BeginHorizontal("box");
					
						// The GameMode custom property is cast to string, so a room without it
						// shows empty brackets before its name.
						string _roomLabel = string.Format("[{0}] {1}", (string)_r.customProperties["GameMode"], _r.name);
					
						GUILayout.Label(_roomLabel, lblStyle);
					
						GUILayout.FlexibleSpace();
					
						GUILayout.Label(_r.playerCount + "/" + _r.maxPlayers, lblStyle);
					
						GUILayout.FlexibleSpace();
					
						btnStyle.normal.textColor = Color.black;
					
						if (GUILayout.Button("Join Room", btnStyle))
						{
							// photon_mainmenu is notified before the join request is made.
							photon_mainmenu.Instance.OnJoinRoomName();
							PhotonNetwork.JoinRoom(_r.name);
						}

						GUILayout.EndHorizontal();
					}
				}
			}
			
			// This message depends only on the unfiltered list count. A lobby whose rooms are all
			// full or belong to other scenes shows neither rows nor this message.
			if (m_AvailableRooms.Count == 0)
			{
				GUILayout.Label("No rooms available...", lblStyle);
			}
			
			GUILayout.EndScrollView();
			
			GUILayout.EndArea();
			
		}
	}
	
	/// <summary>
	/// Orders rooms by player count, highest first. If A has 2 and B has 5, the result is 3, so B
	/// comes first. A room with no players compares equal to any other room.
	/// </summary>
	static int sortRooms(RoomInfo A, RoomInfo B) 
	{
       if (B.playerCount > 0 && A.playerCount > 0)
			return B.playerCount - A.playerCount;
		else
			return 0;
	}
}
