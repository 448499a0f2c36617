/*
 * Hides its game object the first time Activate runs; later calls do nothing.
 */
using UnityEngine;

public class DontShowFirstTime : MonoBehaviour {
		bool shown;

		private void Start () {
		}

		private void Activate(){
			if(!shown){
				gameObject.SetActive(false);
				shown=true;
			}
		}
}
