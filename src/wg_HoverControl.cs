/*
 * Each frame, reads player input from the keyboard axes or, on mobile, from the on-screen
 * joystick. It writes that input as thrust and turn into the movement and orientation components.
 */
using UnityEngine;

public class wg_HoverControl : MonoBehaviour {

	public HoverOrientation Orientation;
	public MovementEngine Movement; 
	
	public bool m_IsMobile = false;
	public bool m_CanControl = false;
	
	public float m_Drag = 0.01f;

	// Use this for initialization
	void Start () 
	{
		if (Application.platform == RuntimePlatform.Android ||
		    Application.platform == RuntimePlatform.IPhonePlayer ||
		    Application.platform == RuntimePlatform.WP8Player)
		{
			m_IsMobile = true;
		}

	}
	
	// Update is called once per frame
	void Update () 
	{
		float power = 0;
		float turn = 0; 
		
		if (m_CanControl)
		{
			if (m_IsMobile)
			{
				// The joystick's vertical axis drives thrust and its horizontal axis drives
				// turning, matching the keyboard mapping below.
				power = wg_VehicleController.Instance.GetMovementJSY();
				turn = wg_VehicleController.Instance.GetMovementJSX();
			}
			else
			{
				power = Input.GetAxis("Vertical");
				turn  = Input.GetAxis("Horizontal");
			}
		}

		// Both values are written every frame, so while m_CanControl is false the vehicle gets
		// zero thrust and turn rather than keeping old input.
		Movement.Thrust = power;
		Orientation.Turn = turn;
		
	}

}
