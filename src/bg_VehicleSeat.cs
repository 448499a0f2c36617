/*
 * Seat marker that registers itself with its parent vehicle at Start and supplies its transform
 * for driver placement.
 */
using UnityEngine;

public class bg_VehicleSeat : MonoBehaviour {

	public bg_Vehicle m_ParentVehicle;
	public Transform m_PlayerTransform;

	// Use this for initialization
	void Start () {
		if (m_ParentVehicle != null) {
			m_ParentVehicle.AddSeat(this);
		}
	}
	
	public Transform GetTransform() {
		return transform;
	}

	void OnDrawGizmos() {
		Gizmos.DrawWireCube(transform.position, Vector3.one);
	}
}
