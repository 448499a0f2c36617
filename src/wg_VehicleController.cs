/*
 * Gathers the on-screen joysticks and buttons used around a vehicle behind one lazily found scene
 * instance, so other code can show or hide each control and read its taps and stick position.
 * Start hides every control, so callers must turn them on through the Set methods once a vehicle
 * can be entered, driven or shot from. The enter and exit setters also record their state in
 * public flags that other code can read. ResetAll clears each control's enabled memory and
 * restarts it.
 */
using UnityEngine;

/* singleton */
public class wg_VehicleController : MonoBehaviour
{
    private static wg_VehicleController m_Instance;
    public static wg_VehicleController Instance
    {
        get
        {
            // Unity's null check also treats a destroyed object as null, so the search runs on
            // first use or after the cached one is gone; if the scene has none, this returns null
            // and searches again on each call.
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<wg_VehicleController>();
            }
            return m_Instance;
        }
    }
    public wg_Joystick m_JoystickLeft;
    public wg_Joystick m_JoystickRight;
    public wg_Joystick m_BtnEnterVehicle;
    public wg_Joystick m_BtnExitVehicle;
    public wg_Joystick m_btnShoot;

    public bool IsButtonEnterEnabled;
    public bool IsButtonExitEnabled;

    void Start()
    {
        SetButtonEnter(false);
        m_BtnExitVehicle.Toggle(false);
        m_JoystickLeft.Toggle(false);
        m_JoystickRight.Toggle(false);
        m_btnShoot.Toggle(false);
    }

    public bool IsShootButtonPressed()
    {
        return m_btnShoot.tapCount > 0;
    }

    public void SetButtonShoot(bool _val)
    {
        m_btnShoot.Toggle(_val);
    }

    public void SetButtonEnter(bool _val)
    {
        IsButtonEnterEnabled = _val;
        m_BtnEnterVehicle.Toggle(_val);
    }

    public bool IsEnterButtonPressed()
    {
        return m_BtnEnterVehicle.tapCount > 0;
    }

    public void SetButtonExit(bool _val)
    {
        IsButtonExitEnabled = _val;
        m_BtnExitVehicle.Toggle(_val);
    }

    public bool IsExitButtonPressed()
    {
        return m_BtnExitVehicle.tapCount > 0;
    }

    public void SetMovementJoystick(bool _val)
    {
        m_JoystickLeft.Toggle(_val);
    }

    public float GetMovementJSX()
    {
        return m_JoystickLeft.position.x;
    }

    public float GetMovementJSY()
    {
        return m_JoystickLeft.position.y;
    }

    public void ResetAll()
    {
        // Each control is null-checked here, unlike in Start, so ResetAll can run with some
        // controls left unassigned.
        if (m_JoystickLeft != null)
        {
            m_JoystickLeft.m_WasEnabled = false;
            m_JoystickLeft.Restart();
        }

        if (m_JoystickRight != null)
        {
            m_JoystickRight.m_WasEnabled = false;
            m_JoystickRight.Restart();
        }

        if (m_BtnEnterVehicle != null)
        {
            m_BtnEnterVehicle.m_WasEnabled = false;
            m_BtnEnterVehicle.Restart();
        }

        if (m_BtnExitVehicle != null)
        {
            m_BtnExitVehicle.m_WasEnabled = false;
            m_BtnExitVehicle.Restart();
        }

        if (m_btnShoot != null)
        {
            m_btnShoot.m_WasEnabled = false;
            m_btnShoot.Restart();
        }
        
    }

}
