/*
 * Keeps a rigidbody floating above the ground with a downward raycast. It pushes and turns the
 * body in its own frame from input that Update samples. Input is read in Update and applied in
 * FixedUpdate, so the two share m_powerInput and m_turnInput.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class wg_HoverMotor : MonoBehaviour {

	public bool m_IsMobile = false;
	public float m_MovementSpeed = 90f;
	public float m_TurnSpeed = 5f;
	public float m_HoverForce = 65f;
	public float m_hoverHeight = 3.5f;
	
	private float m_powerInput;
	private float m_turnInput;
	
	private Rigidbody m_RigidBody;
	private RuntimePlatform m_Platform;
	private Transform m_transform;

	// Use this for initialization
	void Awake () 
	{
		m_transform = transform;
		m_RigidBody = GetComponent<Rigidbody>();
		
		m_Platform = Application.platform;
		
		if (m_Platform == RuntimePlatform.Android ||
		    m_Platform == RuntimePlatform.IPhonePlayer ||
		    m_Platform == RuntimePlatform.WP8Player)
		{
			m_IsMobile = true;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (m_IsMobile)
		{
			getMobileInput();
		}
		else
		{
			getKBInput();
		}
		
		
	}
	
	void FixedUpdate()
	{
		var ray = new Ray(m_transform.position, -transform.up);
		
		RaycastHit hit;
		
		// The ray only reaches m_hoverHeight, so above that height no lift is applied and gravity
		// pulls the body back down.
		if (Physics.Raycast(ray, out hit, m_hoverHeight))
		{
			// Lift grows as the body sinks: with height 3.5 and a hit at 1.75, the proportion is
			// 0.5, giving 32.5 of upward acceleration at the default force.
			float proportionalHeight = (m_hoverHeight - hit.distance) / m_hoverHeight;
			
			Vector3 appliedHoverForce = Vector3.up * proportionalHeight * m_HoverForce;
			
			m_RigidBody.AddForce(appliedHoverForce, ForceMode.Acceleration);
		}
		
		// Relative force acts along the body's local forward axis, so thrust follows the way the
		// vehicle faces.
		m_RigidBody.AddRelativeForce(new Vector3(0f, 0f, m_powerInput * m_MovementSpeed));
		
		m_RigidBody.AddRelativeTorque(new Vector3(0f, m_turnInput * m_TurnSpeed, 0f));
		
	}
	
	void getKBInput()
	{
		m_powerInput = Input.GetAxis("Vertical");
		m_turnInput = Input.GetAxis("Horizontal");
	}
	
	void getMobileInput()
	{

	}

}
