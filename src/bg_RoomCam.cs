/*
 * Swings a camera back and forth about its starting local rotation. At start it registers with
 * photon_mainmenu as the room camera when a Photon room exists, and otherwise deactivates itself.
 * iTween's completion callback waits the idle time before starting the next swing.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class bg_RoomCam : MonoBehaviour {
	
	private Vector3 m_CamStartRot;
	public Vector3 m_CamAnimationRot;
	public float m_CamAnimationSpeed;
	public float m_CamAnimationIdleTime;
	
	
	private float m_RotToggle = 1.0f;
	
	// Use this for initialization
	void Start () {
		m_CamStartRot = transform.localEulerAngles;
		
		AudioListener listener = gameObject.GetComponent<AudioListener>();
		if (listener != null)
		{
		}
		
		if (PhotonNetwork.room != null)
		{
			photon_mainmenu.Instance.SetRoomCamera(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
		
		if (m_CamAnimationRot != Vector3.zero)
			doRotAnim();
	}
	
	void doRotAnim()
	{
		iTween.RotateTo(gameObject, iTween.Hash("rotation", m_CamStartRot + (m_CamAnimationRot * m_RotToggle), "time", m_CamAnimationSpeed, "islocal", true, "oncomplete", "onrotdone"));
		// Flipping the sign makes the targets alternate: a start of (0,30,0) with an offset of
		// (0,10,0) gives (0,40,0), then (0,20,0).
		m_RotToggle *= -1;
	}
	
	void onrotdone()
	{
		Invoke("doRotAnim", m_CamAnimationIdleTime);
	}
}
