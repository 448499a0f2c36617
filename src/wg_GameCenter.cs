/*
 * A lazily found singleton: Instance searches the scene on first use, caches the result and
 * returns null if none exists.
 */
using UnityEngine;

public class wg_GameCenter : MonoBehaviour {

    private static wg_GameCenter m_instance;
    public static wg_GameCenter Instance {
        get {
            if (m_instance == null) {
                m_instance = GameObject.FindObjectOfType<wg_GameCenter>();
            }
            return m_instance;
        }
    }
}
