/*
 * When m_ENABLED, records an Everyplay clip for each life: a spawn event sets metadata and starts
 * recording, a kill event tags the killer and stops recording after m_StopBuffer seconds, and a
 * coroutine polling every 0.25 seconds activates m_BtnEveryplay once that clip has ended.
 * m_IsReady, set by Everyplay's ready callback, gates PlayLast.
 */
using UnityEngine;
using System.Collections;

public class wg_Everyplay : MonoBehaviour {

	public bool m_ENABLED;
	private static wg_Everyplay m_Instance;
	public static wg_Everyplay Instance
	{
		get{
			// Looks the instance up in the scene on first use and caches it; gives null when none
			// exists.
			if(m_Instance==null){
				m_Instance = GameObject.FindObjectOfType<wg_Everyplay>();
			}
			return m_Instance;
		}
	}
	private bool m_IsReady;
	public GameObject m_BtnEveryplay;
	private bool m_IsVidReady;
	public string m_GameName = string.Empty;
	public float m_StopBuffer = 0.5f;

	void Awake ()
	{
		if(!m_ENABLED){return;}

		Everyplay.ReadyForRecording += OnReadyForRecording;
		Everyplay.RecordingStarted += Everyplay_RecordingStarted;
		Everyplay.RecordingStopped += Everyplay_RecordingStopped;
		
		wg_EventsManager.OnPlayerKilled += HandleOnPlayerKilled;
		wg_EventsManager.OnPlayerSpawned += HandleOnPlayerSpawned;

		StartCoroutine(setButtonActive());
	}

	/// <summary>
	/// Unsubscribes even when Awake returned early, since removing a handler that was never added
	/// has no effect.
	/// </summary>
	void OnDestroy ()
	{
		Everyplay.ReadyForRecording -= OnReadyForRecording;
		Everyplay.RecordingStarted -= Everyplay_RecordingStarted;
		Everyplay.RecordingStopped -= Everyplay_RecordingStopped;

		wg_EventsManager.OnPlayerKilled -= HandleOnPlayerKilled;
		wg_EventsManager.OnPlayerSpawned -= HandleOnPlayerSpawned;
	}

	void Everyplay_RecordingStopped ()
	{
		Debug.Log("wg_Everyplay->Everyplay_RecordingStopped");
	}

	void Everyplay_RecordingStarted ()
	{
		Debug.Log("wg_Everyplay->Everyplay_RecordingStarted");
	}

	private IEnumerator setButtonActive ()
	{
		while(true)
		{
			// When turning on, the button is activated and sent "Activate" once; while no clip is
			// ready and the button is still active, "Deactivate" is sent on every tick.
			if(m_IsVidReady)
			{
				if(!m_BtnEveryplay.gameObject.activeSelf)
				{
					m_BtnEveryplay.SetActive(true);
					m_BtnEveryplay.SendMessage("Activate");
				}
			}
			else{
				if(m_BtnEveryplay.gameObject.activeSelf)
				{
					m_BtnEveryplay.SendMessage("Deactivate");
				}
			}
			yield return new WaitForSeconds(0.25f);
		}
	}

	private void HandleOnPlayerSpawned (string _playerName){
		if(!m_ENABLED){return;}
		
		Debug.Log("wg_Everyplay->HandleOnPlayerSpawned "+_playerName+" "+m_GameName+" "+m_IsReady);
		
		// Keeps the replay button off until this life's clip has ended.
		m_IsVidReady = false;

		Everyplay.SetMetadata("gamename",m_GameName);
		Everyplay.SetMetadata("player",_playerName);	

		StartRecording();
		
	}	

	private void HandleOnPlayerKilled (string _killerName){
		if(!m_ENABLED){return;}
		
		Debug.Log("wg_Everyplay->HandleOnPlayerKilled "+_killerName+" "+m_IsReady	);

		m_IsVidReady = true;

		Everyplay.SetMetadata("shotby", _killerName);
		StopRecording();
	}

	private void OnReadyForRecording (bool _enabled){
		Debug.Log("wg_Everyplay->OnReadyForRecording "+_enabled);
		m_IsReady = _enabled;
	}


	public void StartRecording(){
		if(!m_ENABLED){return;}

		Debug.Log("wg_Everyplay->OnReadyForRecording "+Everyplay.IsSupported()+" "+m_IsReady	);

		if (Everyplay.IsSupported()) {
			// A running recording is stopped first so the new clip begins at this call.
			if(Everyplay.IsRecording())
			{
				Everyplay.StopRecording();
			}
			Everyplay.StartRecording();
		}
	}

	public void PauseRecording(){
		if(!m_ENABLED){return;}

		Debug.Log("wg_Everyplay->PauseRecording "+Everyplay.IsSupported()+" "+m_IsReady);
		if (Everyplay.IsSupported ()) {
			// Works as a toggle: resumes a paused recording, otherwise pauses a running one.
			if(Everyplay.IsPaused ()){
				Everyplay.ResumeRecording();
			}
			else if(Everyplay.IsRecording()){
				Everyplay.PauseRecording();
			
			}
		}

	}

	public void StopRecording(){
		if(!m_ENABLED){return;}

		Debug.Log("wg_Everyplay->StopRecording "+m_IsReady);
		// The stop is delayed, so the clip runs m_StopBuffer seconds past this call; realStop
		// checks the recording state again when it fires.
		Invoke("realStop",m_StopBuffer);
		
	}

	private void realStop ()
	{
		if(!m_ENABLED){return;}
		
		if (Everyplay.IsSupported () && Everyplay.IsRecording()){
			Everyplay.StopRecording();
		}
	}

	public void PlayLast(){
		if(!m_ENABLED){return;}
		Debug.Log("wg_Everyplay->PlayLast "+m_IsReady);
		if (m_IsReady && Everyplay.IsSupported()){
				Everyplay.PlayLastRecording();
		}
	}
}
