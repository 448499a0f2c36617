/*
 * Keeps a screen-space GUIText over this object while m_VisObj reports it visible, showing the
 * network player object's name, and hides the text otherwise.
 */
using UnityEngine;


public class block3d_HoverLabel : MonoBehaviour
{

	public GUIText m_Lbl;
	public GameObject m_MyNetworkPlayer;
	public block3d_VisibilityDetection m_VisObj;
	public Vector3 m_LblOffset = Vector3.up;

	
	void Start()
	{
		
	}
	
	void Update()
	{		
		if (m_VisObj != null) {
			if(m_VisObj.m_IsVisible)
			{	
				if(Camera.main != null && m_Lbl != null)
				{
					m_Lbl.enabled = true;
					// WorldToViewportPoint gives 0 to 1 screen coordinates, which is the space a
					// GUIText position uses.
					m_Lbl.transform.position = Camera.main.WorldToViewportPoint(transform.position+m_LblOffset);
					if(m_MyNetworkPlayer != null)
					{
						m_Lbl.text = m_MyNetworkPlayer.name;
					}
				}
			}else if(m_Lbl != null)
			{
				m_Lbl.enabled = false;
			}
		}
	}


}
