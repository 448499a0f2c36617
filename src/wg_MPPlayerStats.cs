/*
 * Turns this object every frame to face the same way as the main camera, and keeps m_txtName
 * showing the name of m_PlayerGo.
 */
using UnityEngine;
using UnityEngine.UI;

public class wg_MPPlayerStats : MonoBehaviour {
	public GameObject m_PlayerGo;
	public Text m_txtName;
	Transform m_Transform;
	// Use this for initialization
	void Start () {
		m_Transform = transform;
	}
	
	// Update is called once per frame
	void Update () {
		if(Camera.main==null)
			return;
		
		if(m_Transform==null)
			return;

		Vector3 _direction = Camera.main.transform.position - m_Transform.position;
		_direction.x = _direction.z = 0f;
		
		m_Transform.LookAt( Camera.main.gameObject.transform.position - _direction );
		// Copying the camera's rotation keeps the label parallel to the view.
		m_Transform.rotation = Camera.main.transform.rotation;
		
		if(m_txtName!=null && m_PlayerGo!=null && !(m_txtName.text.Equals(m_PlayerGo.name))){
			m_txtName.text = m_PlayerGo.name;
		}
	}
}
