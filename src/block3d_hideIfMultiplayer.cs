using UnityEngine;

/// <summary>
/// Hides this object when joined to a room, or when not joined if invert is set. Once hidden it is
/// never shown again by this script.
/// </summary>
public class block3d_hideIfMultiplayer : MonoBehaviour {

	public bool invert;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (!invert)
		{
			if (PhotonNetwork.connectionStateDetailed == PeerState.Joined)
				this.gameObject.SetActive(false);
		}
		else
		{
			if (PhotonNetwork.connectionStateDetailed != PeerState.Joined)
				this.gameObject.SetActive(false);
		}
	
	}
}
