using UnityEngine;

public class debugAttachScreen : MonoBehaviour
{
    public string level;
	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
    void Update()
    {
        // Only mobile players react. Touching loads the level on every frame the touch lasts.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player)
        {
            if (Input.touchCount > 0)
            {
                Application.LoadLevel(level);
            }
        }
    }
}
