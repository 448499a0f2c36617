using UnityEngine;

/// <summary>
/// Turns the hover vehicle's rigidbody about its up axis; wg_HoverControl sets Turn (-1 to 1) every
/// frame.
/// </summary>
public class HoverOrientation : MonoBehaviour
{
    public float Turn;
    public float m_TurnSpeed = 5f;

    void FixedUpdate()
    {
        if (rigidbody != null)
        {
            rigidbody.AddRelativeTorque(new Vector3(0f, Turn * m_TurnSpeed, 0f));
        }
    }
}
