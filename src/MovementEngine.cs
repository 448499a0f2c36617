using UnityEngine;

/// <summary>
/// Pushes the hover vehicle's rigidbody forward; wg_HoverControl sets Thrust (-1 to 1) every frame.
/// </summary>
public class MovementEngine : MonoBehaviour
{
    public float Thrust;
    public float m_MovementSpeed = 90f;

    void FixedUpdate()
    {
        if (rigidbody != null)
        {
            rigidbody.AddRelativeForce(new Vector3(0f, 0f, Thrust * m_MovementSpeed));
        }
    }
}
