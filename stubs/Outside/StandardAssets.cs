// Stand-ins for the Standard Assets first-person scripts (MouseLook, FPSInputController,
// CharacterMotor): components the game only switches on and off.
using UnityEngine;

public class MouseLook : MonoBehaviour { }
public class FPSInputController : MonoBehaviour { }
public class CharacterMotor : MonoBehaviour { }
