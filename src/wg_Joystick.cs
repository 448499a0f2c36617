using UnityEngine;

/// <summary>
/// On-screen stick or button drawn as a GUITexture. A touch (or a mouse press) inside it sets
/// tapCount and position, from -1 to 1 on each axis around its centre; with none, both are zero.
/// </summary>
public class wg_Joystick : MonoBehaviour
{
    public Vector2 position;
    public int tapCount;
    public bool m_WasEnabled;

    private GUITexture m_Gui;

    void Awake()
    {
        m_Gui = GetComponent<GUITexture>();
    }

    /// <summary>
    /// Shows or hides the control; a hidden control reads nothing.
    /// </summary>
    public void Toggle(bool _val)
    {
        m_WasEnabled = _val;
        m_Gui.enabled = _val;
        enabled = _val;
        Restart();
    }

    public void Restart()
    {
        position = Vector2.zero;
        tapCount = 0;
    }

    void Update()
    {
        Restart();

        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled && m_Gui.HitTest(t.position))
            {
                press(t.position, t.tapCount > 0 ? t.tapCount : 1);
            }
        }

        if (Input.GetMouseButton(0) && m_Gui.HitTest(Input.mousePosition))
        {
            press(Input.mousePosition, 1);
        }
    }

    void press(Vector2 _point, int _taps)
    {
        Rect r = m_Gui.GetScreenRect();
        position = new Vector2(Mathf.Clamp((_point.x - r.x) / r.width * 2f - 1f, -1f, 1f), Mathf.Clamp((_point.y - r.y) / r.height * 2f - 1f, -1f, 1f));
        tapCount = _taps;
    }
}
