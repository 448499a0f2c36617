using UnityEngine;

public class wg_LoadSceneOnAnimComplete : MonoBehaviour {

	public string m_SceneName;
	public float m_AnimationTimeMulti = 1;
	public string m_AnimName = "Default Take";

	// Use this for initialization
	void Start () {
		Debug.Log (animation[m_AnimName].normalizedSpeed);
		Debug.Log (animation[m_AnimName].normalizedTime);
		// Speed changes playback rate, so the load waits the clip length at that rate.
		animation[m_AnimName].speed = m_AnimationTimeMulti; 
		animation.Play(m_AnimName);

		Invoke("Trigger", animation[m_AnimName].length / m_AnimationTimeMulti);
	}

	public void Trigger (){
		Application.LoadLevel(m_SceneName);	
	}
}
