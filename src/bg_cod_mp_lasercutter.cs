/*
 * While enabled, a coroutine checks every frame and shows the m_Blades objects exactly while
 * m_ArmAnimation plays the clip named m_AnimToCheck; disabling stops the loop and hides the
 * blades.
 */
using UnityEngine;
using System.Collections;

public class bg_cod_mp_lasercutter : MonoBehaviour {

	#region CHECK THINGS
	private bool m_IsEnabled;
	public Animation m_ArmAnimation;
	public string m_AnimToCheck = "ChainSawAttack";

	public GameObject[] m_Blades;
	#endregion

	private void OnEnable ()
	{
		Debug.Log("Laser Cutter enabled");
		m_IsEnabled = true;
		StartCoroutine(syncLaserBlades());
	}

	private IEnumerator syncLaserBlades (){
		while(true){
			if(m_IsEnabled){
				// With no Animation assigned, the blades keep whatever state they had.
				if(m_ArmAnimation != null){
					if(m_ArmAnimation.IsPlaying(m_AnimToCheck)){
						toggleBlades(true);
					}else{
						toggleBlades(false);
					}
				}
				yield return null;
			}
		}
	}

	private void toggleBlades (bool _val){
		// Every element is set, so a null entry in m_Blades throws here.
		for(int t_idx = 0 ; t_idx < m_Blades.Length ; t_idx ++){
			m_Blades[t_idx].SetActive(_val);
		}
	}

	private void OnDisable ()
	{
		StopAllCoroutines();
		m_IsEnabled = false;
		toggleBlades(false);
	}
}
