using UnityEngine;

public class wg_Social : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Authenticates the local Social user only on iPhone; the callback just logs whether it
		// succeeded.
		if(Application.platform == RuntimePlatform.IPhonePlayer){
			Social.localUser.Authenticate (OnAuthenticate);
		}
	}

	private void OnAuthenticate (bool _val){
		Debug.Log("wg_Social->OnAuthenticate "+_val);
	}
}
