/*
 * Destroys its own GameObject on Awake inside the Unity editor, so it exists only in builds.
 */
using UnityEngine;

public class wg_DeleteIfEditor : MonoBehaviour {

    void Awake()
    {
        if (Application.isEditor) {
            Destroy(gameObject);
        }
    }
}
