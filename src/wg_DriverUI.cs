/*
 * Scene singleton that shows or hides the on-foot control objects when the player enters or leaves
 * a vehicle.
 */
using UnityEngine;

public class wg_DriverUI : MonoBehaviour {

    private static wg_DriverUI m_Instance;

    public static wg_DriverUI Instance {
        get {
            // Searches the scene on first access and again whenever the cached instance is null or
            // destroyed.
            if (m_Instance == null) {
                m_Instance = FindObjectOfType<wg_DriverUI>();
            }
            return m_Instance;
        }
    }

    public GameObject [] m_NormalControls;

    /// <summary>
    /// true activates each object and sends it Activate. false only sends Deactivate and leaves the
    /// objects active.
    /// </summary>
    public void ToggleControls( bool _val) {
        for( int i = 0; i < m_NormalControls.Length; i++) {
            if( _val) {
                m_NormalControls[i].SetActive(true);
                m_NormalControls[i].SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
            }
            else {
                m_NormalControls[i].SendMessage("Deactivate", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
