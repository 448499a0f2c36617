using UnityEngine;

public class wg_Chicken : MonoBehaviour {

	public bool m_IsOnFloor;
	public string m_RunTag = "LevelGeometry";
	public float m_MoveSpeed = 1f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Moves only after touching an object with the run tag; it never stops once started.
		if(m_IsOnFloor){
			transform.Translate(Vector3.forward * m_MoveSpeed * Time.deltaTime);
		}
	}

	void OnCollisionEnter(Collision collision){
		Debug.Log("CHICKEN "+collision.gameObject.tag);
		if(collision.gameObject.tag.Equals(m_RunTag)){
			m_IsOnFloor = true;
		}
	}
}
