// Stand-in for the iTween animation script: Hash, RotateTo over time (islocal, oncomplete sent as a
// message), RotateUpdate, and the camera fade (a full-screen GUITexture whose alpha CameraFadeFrom and
// CameraFadeTo move over time).
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    static GameObject s_CameraFade;

    Quaternion m_From, m_To;
    bool m_Local;
    float m_Time, m_Elapsed;
    string m_OnComplete;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable ht = new Hashtable();
        // An odd last argument is dropped here, whereas iTween's Hash logs an error and returns
        // null.
        for (int i = 0; i + 1 < args.Length; i += 2) ht[args[i]] = args[i + 1];
        return ht;
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.m_Local = args["islocal"] is bool && (bool)args["islocal"];
        tween.m_From = tween.m_Local ? target.transform.localRotation : target.transform.rotation;
        tween.m_To = Quaternion.Euler((Vector3)args["rotation"]);
        tween.m_Time = args["time"] is float ? (float)args["time"] : 1f;
        tween.m_OnComplete = args["oncomplete"] as string;
    }

    void Update()
    {
        m_Elapsed += Time.deltaTime;
        float t = m_Time > 0 ? m_Elapsed / m_Time : 1f;
        // This stub interpolates linearly and ignores easetype and delay; iTween's RotateTo eases
        // by default with easeOutExpo.
        Quaternion r = Quaternion.Lerp(m_From, m_To, t);
        if (m_Local) transform.localRotation = r; else transform.rotation = r;
        if (t < 1f) return;
        Destroy(this);
        if (m_OnComplete != null) gameObject.SendMessage(m_OnComplete, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>Moves the rotation a step toward the target, a time-long ease called every frame.</summary>
    public static void RotateUpdate(GameObject target, Hashtable args)
    {
        bool local = args["islocal"] is bool && (bool)args["islocal"];
        float time = args["time"] is float ? (float)args["time"] : 1f;
        Quaternion to = Quaternion.Euler((Vector3)args["rotation"]);
        Transform t = target.transform;
        float step = time > 0 ? Time.deltaTime / time : 1f;
        if (local) t.localRotation = Quaternion.Lerp(t.localRotation, to, step);
        else t.rotation = Quaternion.Lerp(t.rotation, to, step);
    }

    public static GameObject CameraFadeAdd(Texture2D texture, int depth)
    {
        if (s_CameraFade) return s_CameraFade;
        s_CameraFade = new GameObject("iTween Camera Fade");
        s_CameraFade.transform.position = new Vector3(0.5f, 0.5f, depth);
        GUITexture gt = s_CameraFade.AddComponent<GUITexture>();
        gt.texture = texture;
        gt.pixelInset = new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
        gt.color = new Color(0.5f, 0.5f, 0.5f, 0f);
        s_CameraFade.AddComponent<CameraFader>();
        return s_CameraFade;
    }

    public static void CameraFadeFrom(float amount, float time)
    {
        if (!s_CameraFade) return;
        s_CameraFade.GetComponent<CameraFader>().Fade(amount, 0f, time);
    }

    public static void CameraFadeTo(float amount, float time)
    {
        if (!s_CameraFade) return;
        s_CameraFade.GetComponent<CameraFader>().Fade(s_CameraFade.GetComponent<GUITexture>().color.a, amount, time);
    }

    class CameraFader : MonoBehaviour
    {
        float m_From, m_To, m_Time, m_Elapsed;

        public void Fade(float from, float to, float time)
        {
            m_From = from;
            m_To = to;
            m_Time = time;
            m_Elapsed = 0;
            Apply();
        }

        void Update()
        {
            m_Elapsed += Time.deltaTime;
            Apply();
        }

        void Apply()
        {
            GUITexture gt = GetComponent<GUITexture>();
            Color c = gt.color;
            c.a = Mathf.Lerp(m_From, m_To, m_Time > 0 ? m_Elapsed / m_Time : 1f);
            gt.color = c;
        }
    }
}
