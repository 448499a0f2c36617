/*
 * Lazily finds and caches the scene's wg_GooglePlay, giving null if none exists.
 */
using UnityEngine;

public class wg_GooglePlay : MonoBehaviour {

	private static wg_GooglePlay m_Instance;
	public static wg_GooglePlay Instance
	{
		get{
			if(m_Instance==null){
				m_Instance = GameObject.FindObjectOfType<wg_GooglePlay>();
			}
			return m_Instance;
		}
	}
}
