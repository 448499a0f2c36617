// Stand-ins for the Standard Assets first-person scripts (MouseLook, FPSInputController,
// CharacterMotor): the game switches them on and off; while FPSInputController and CharacterMotor
// are both enabled, the Horizontal and Vertical axes walk the player along its right and forward.
using UnityEngine;

public class MouseLook : MonoBehaviour { }

public class FPSInputController : MonoBehaviour
{
    const float WalkSpeed = 6f;

    void Update()
    {
        CharacterMotor motor = GetComponent<CharacterMotor>();
        if (motor == null || !motor.enabled) return;
        Vector3 move = transform.right * Input.GetAxis("Horizontal") + transform.forward * Input.GetAxis("Vertical");
        if (move.magnitude > 1) move = move.normalized;
        transform.position += move * WalkSpeed * Time.deltaTime;
    }
}

public class CharacterMotor : MonoBehaviour { }
