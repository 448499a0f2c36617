/*
 * Edit-mode GUI preview: before a match it draws an empty box at the scaled m_BoxPos, and once
 * m_StartedMatch is set it draws Time.time as a minutes:seconds label at the scaled m_TimerPos.
 */
using System;
using UnityEngine;

[Serializable]
public class BRASANIA_Button{

	public Rect Position;
	public string Label;
	public BRASANIA_ButtonType ButtonType;
	public string Value;
}

[ExecuteInEditMode]
public class BRASANIA_ONGUI_TESTER : MonoBehaviour {
	
	public GUISkin m_Skin;
	public bool m_StartedMatch;
	public Rect m_TimerPos;
	public BRASANIA_Button[] m_Buttons;
	public Rect m_BoxPos;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnGUI(){
		GUI.skin = m_Skin;
		if(m_StartedMatch){
			float t = Time.time;
			int seconds = Mathf.FloorToInt (t % 60f);
	               // Minutes wrap at 60, so t = 125.7 shows "02:05" and t = 3605 shows "00:05".
	               int minutes = Mathf.FloorToInt ((t / 60f) % 60f);
	              string niceTime = string.Format ("{0:00}:{1:00}", minutes , seconds);	
			GUI.Label(BRASANIA_HELPERS.SCALE(m_TimerPos),niceTime);
		}
		else{
			GUILayout.BeginArea(BRASANIA_HELPERS.SCALE(m_BoxPos),string.Empty, "box");
	
			GUILayout.EndArea();
		}
	}
}
