/*
 * Shows a name label over another player when that player is on screen and not blocked from the
 * camera. Each Update first tests the renderer's bounds against the main camera's frustum through
 * the RendererExtensions helper. It then casts a ray from the player's offset point toward the
 * camera and positions and enables the label only when the first hit is a Player-tagged object
 * other than the named target. Every other path disables the label, and pausing, a missing camera
 * and OnPlayerDied also hide it.
 */
using UnityEngine;

public static class RendererExtensions
{
   
    /// <summary>
    /// Returns true when the renderer's bounding box is at least partly inside the camera's six
    /// frustum planes. Occlusion is not checked, so an object behind a wall still counts as
    /// visible.
    /// </summary>
    public static bool IsVisibleFrom(this Renderer renderer, Camera camera)
    {
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
        return GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
    }

}



public class block3d_VisibilityDetection : MonoBehaviour
{
    public Transform m_PlayerTransform;
    public Vector3 m_Offset;
    public GameObject m_Target;

    public GUIText m_Lbl;
    public bool m_IsVisible;
    public bool m_MainPlayerPaused = false;

    private Plane[] planes;

    private Transform m_lblTransform;
    private Transform m_lblBGTransform;



    // Use this for initialization
    void Start()
    {
        setLblState(false);
    }

    void OnDestroy()
    {
    }

    void OnPlayerDied()
    {
        setLblState(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (m_MainPlayerPaused)
        {
            setLblState(false);
            return;
        }

        if (Camera.main == null)
        {
            setLblState(false);
            return;
        }



        if (renderer.IsVisibleFrom(Camera.main))
        {
            m_IsVisible = true;

            // Aims at a point one unit below the camera. Example: camera at (0,5,0) and player
            // point at (0,1,4) give direction (0,3,-4), distance 5 and unit vector (0,0.6,-0.8).
            Vector3 direction = Camera.main.gameObject.transform.position - Vector3.up - (m_PlayerTransform.position + m_Offset);
            float distance = direction.magnitude;

            Vector3 dirFromEnemyToPlayer = direction/ distance;

            RaycastHit hit;
            if (Physics.Raycast(m_PlayerTransform.position + m_Offset, dirFromEnemyToPlayer, out hit))
            {
                string hitName = hit.collider.gameObject.name;
                string targetName = m_Target != null ? m_Target.name : string.Empty;

                if (hitName != targetName && hit.collider.gameObject.tag == "Player" && Camera.main != null && m_Lbl != null)
                {
                    // Viewport coordinates, 0 to 1 across the screen, are written directly as the
                    // label's position, the space GUIText draws in.
                    setLblPos(Camera.main.WorldToViewportPoint(m_PlayerTransform.position + m_Offset));

                    if (m_Target != null)
                    {
                        setLblState(true);

                        m_Lbl.text = m_Target.name;
                        return;
                    }
                }
            }

            // Reached when the ray hits nothing or the hit fails the checks above, so the label
            // stays hidden.
            m_IsVisible = false;
            setLblState(false);

        }
        else
        {
            m_IsVisible = false;
            setLblState(false);

        }

    }

    void OnBecameVisible()
    {
    }

    void OnBecameInvisible()
    {
    }

    void OnDrawGizmos()
    {
    }

    void setLblState(bool _val)
    {
        if (m_Lbl != null)
            m_Lbl.enabled = _val;

    }

    void setLblPos(Vector3 _pos)
    {
        if (m_lblTransform == null)
        {
            if (m_Lbl != null)
                m_lblTransform = m_Lbl.gameObject.transform;

        }
        // Update checks m_Lbl before calling this, so the cached transform is always set by this
        // point.
        m_lblTransform.position = _pos;
    }
}
