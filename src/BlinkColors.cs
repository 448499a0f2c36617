using UnityEngine;
 
public class BlinkColors : MonoBehaviour {
	public Color color1;
	public Color color2;
	public float interval;

	private float lastTime;
	private bool useColor2;

	// Use this for initialization
	private void Start () {
		lastTime = Time.time;
		gameObject.renderer.material.color = color1;
	}

	// Update is called once per frame
	private void Update () {
		if(Time.time-lastTime > interval){
			lastTime = Time.time;
			// useColor2 starts false, so the first swap re-applies color1; color2 first shows after
			// two intervals.
			gameObject.renderer.material.color = useColor2 ? color2 : color1; 
			useColor2 = !useColor2;
		}
	}
}
