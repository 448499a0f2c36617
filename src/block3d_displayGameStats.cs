/*
 * Draws an IMGUI scoreboard while the client is joined to a Photon room. Each OnGUI pass rebuilds
 * the player list from PhotonNetwork.playerList, sorts it by the Kills_Buffer custom property, and
 * shows each name with kills and deaths when those properties exist. The master client's name is
 * wrapped in asterisks. Activate and Deactivate toggle enabled, and Unity does not call OnGUI on a
 * disabled component.
 */
using UnityEngine;

using ExitGames.Client.Photon;

using System;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class block3d_displayGameStats : MonoBehaviour {
	
	public GUISkin m_GUISkin;
	private Vector2 m_StatsScroll;
	public float m_LblScale;
	public Rect m_BoxPos;
	
	public int m_Zindex;
	
	private List<PhotonPlayer> m_AllPlayers = new List<PhotonPlayer>();
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	void FixedUpdate () {
	
	}
	
	void OnGUI()
	{
		if (PhotonNetwork.connectionStateDetailed != PeerState.Joined)
			return;
		
		GUI.skin = m_GUISkin;
		GUI.depth = m_Zindex;
		
		GUIStyle lblStyle = new GUIStyle("Label");
		// Font size follows screen height: an m_LblScale of 0.03 on a 720-pixel screen gives 21.
		lblStyle.fontSize = (int)(Screen.height * m_LblScale);
		
		GUILayout.BeginArea(BRASANIA_HELPERS.SCALE(m_BoxPos), string.Empty, "box");
		
		m_StatsScroll = GUILayout.BeginScrollView(m_StatsScroll);
		
		doSortPlayers();
		
		foreach (PhotonPlayer _p in m_AllPlayers)
		{
			GUILayout.BeginHorizontal();
			
			if (_p.isMasterClient)
				GUILayout.Label("*- " + _p.name + " -*", lblStyle);
			else
				GUILayout.Label(_p.name, lblStyle);
			
			GUILayout.FlexibleSpace();
			
			if (_p.customProperties.ContainsKey("Kills_Buffer"))
				GUILayout.Label("Kills: " + ((int)_p.customProperties["Kills_Buffer"]).ToString(), lblStyle);
			
			if (_p.customProperties.ContainsKey("Deaths_Buffer"))
				GUILayout.Label("Deaths: " + ((int)_p.customProperties["Deaths_Buffer"]).ToString(), lblStyle);
			
			GUILayout.EndHorizontal();
		}
		
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}
	
	public void Activate()
	{
		enabled = true;
	}
	
	public void Deactivate()
	{
		enabled = false;
	}
	
	void doSortPlayers()
	{
		m_AllPlayers.Clear();
		foreach (PhotonPlayer _p in PhotonNetwork.playerList)
		{
			m_AllPlayers.Add(_p);
		}
		
		if (m_AllPlayers != null)
			m_AllPlayers.Sort(sortPlayers);
	}
	
	/// <summary>
	/// Orders players by kills, highest first. If A has 3 and B has 7, the result is 4, so B comes
	/// first. If either value is null, the pair counts as equal.
	/// </summary>
	static int sortPlayers(PhotonPlayer A, PhotonPlayer B)
	{
		if (B.customProperties["Kills_Buffer"] != null && A.customProperties["Kills_Buffer"] != null)
			return (int)B.customProperties["Kills_Buffer"] - (int)A.customProperties["Kills_Buffer"];
		else
			return 0;
	}
}
