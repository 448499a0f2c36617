// Stand-in for the Unity engine's rendering, sound and animation parts as the scripts use them:
// renderers and materials, textures, cameras (perspective, 60 degrees) with viewport and ray maths and
// frustum tests, GUIText and GUITexture, gizmos (recorded), particle emit counts, audio play state and
// named animation clips. Nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { public int width, height; }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] bool m_Own;

        // Like Unity, the first read gives this renderer its own copy of the material.
        public Material material
        {
            get
            {
                if (!m_Own) { sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial); m_Own = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_Own = false; }
        }
        /// <summary>
        /// Unlike Unity, which uses the mesh's world-space bounds, this stub treats every renderer
        /// as a unit box at the transform, scaled by lossyScale and ignoring rotation.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled && c.tag == "MainCamera") return c;
                return null;
            }
        }

        float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        float Aspect { get { return (float)Screen.width / Screen.height; } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float t = TanHalf;
            return new Vector3((l.x / (l.z * t * Aspect) + 1f) * 0.5f, (l.y / (l.z * t) + 1f) * 0.5f, l.z);
        }

        /// <summary>
        /// Unlike Unity, whose ray starts on the near clip plane, this stub starts the ray at the
        /// camera's own position.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 screen)
        {
            float t = TanHalf;
            Vector3 d = new Vector3((screen.x / Screen.width * 2f - 1f) * t * Aspect, (screen.y / Screen.height * 2f - 1f) * t, 1f);
            return new Ray(transform.position, transform.rotation * d);
        }

        internal Plane[] Frustum()
        {
            float v = TanHalf, h = v * Aspect;
            Quaternion r = transform.rotation;
            Vector3 p = transform.position, f = transform.forward;
            return new[]
            {
                new Plane(r * new Vector3(1, 0, h), p), new Plane(r * new Vector3(-1, 0, h), p),
                new Plane(r * new Vector3(0, 1, v), p), new Plane(r * new Vector3(0, -1, v), p),
                new Plane(f, p + f * nearClipPlane), new Plane(-f, p + f * farClipPlane)
            };
        }
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) { return camera.Frustum(); }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane pl in planes)
            {
                Vector3 e = bounds.extents, n = pl.normal;
                Vector3 far = bounds.center + new Vector3(n.x >= 0 ? e.x : -e.x, n.y >= 0 ? e.y : -e.y, n.z >= 0 ? e.z : -e.z);
                if (pl.GetDistanceToPoint(far) < 0) return false;
            }
            return true;
        }
    }

    public class AudioListener : Behaviour { }
    public class AudioClip : Object { public float length; }

    public class AudioSource : Behaviour
    {
        /// <summary>Clips played with PlayClipAtPoint, by name.</summary>
        public static readonly List<string> Played = new List<string>();
        public AudioClip clip;
        public bool playOnAwake = true;
        public float minDistance = 1f;
        [NonSerialized] bool m_Playing;

        public bool isPlaying { get { return m_Playing && enabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// Playback here never ends on its own, so isPlaying stays true until Stop. In Unity,
        /// playback stops once the clip's length has elapsed.
        /// </summary>
        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        /// <summary>
        /// Unlike Unity, which creates a temporary GameObject with an AudioSource that plays the
        /// clip, this stub only records the clip's name.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { if (clip != null) Played.Add(clip.name); }
    }

    public class ParticleSystem : Component
    {
        public int particleCount;
        /// <summary>
        /// particleCount only ever grows here. In Unity, particles die at the end of their lifetime
        /// and the count falls.
        /// </summary>
        public void Emit(int count) { particleCount += count; }
    }

    public class AnimationClip : Object
    {
        public float length;
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AnimationState
    {
        internal AnimationClip m_Clip;
        public bool enabled;
        public float speed = 1f;
        public float time;
        public int layer;
        public string name { get { return m_Clip.name; } }
        public float length { get { return m_Clip.length; } }
        public float normalizedSpeed { get { return length > 0 ? speed / length : 0; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0; } }
        /// <summary>
        /// In Unity this limits the state to the given transform and its children. The empty body
        /// here ignores the call.
        /// </summary>
        public void AddMixingTransform(Transform mix) { }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public List<AnimationClip> clips = new List<AnimationClip>();
        [NonSerialized] Dictionary<string, AnimationState> m_States;

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (m_States == null)
                {
                    m_States = new Dictionary<string, AnimationState>();
                    foreach (AnimationClip c in clips) m_States[c.name] = new AnimationState { m_Clip = c };
                }
                return m_States;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationClip c = new AnimationClip(newName, clip.length);
            clips.Add(c);
            States[newName] = new AnimationState { m_Clip = c };
        }

        public AnimationState this[string name] { get { AnimationState s; return States.TryGetValue(name, out s) ? s : null; } }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            Stop();
            s.enabled = true;
            s.time = 0;
            return true;
        }
        /// <summary>
        /// Unlike Unity, which blends the new clip in over a fade time, this stub switches at once
        /// as Play does.
        /// </summary>
        public void CrossFade(string name) { Play(name); }
        public void Stop() { foreach (AnimationState s in States.Values) s.enabled = false; }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
        public IEnumerator GetEnumerator() { return new List<AnimationState>(States.Values).GetEnumerator(); }
    }

    public class GUIElement : Behaviour { }

    public class GUIText : GUIElement
    {
        public string text = string.Empty;
        public Color color = Color.white;
        public int fontSize;
        public Vector2 pixelOffset;
    }

    public class GUITexture : GUIElement
    {
        public Texture texture;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset;

        /// <summary>The inset placed at this object's viewport position, in screen pixels.</summary>
        public Rect GetScreenRect()
        {
            Vector3 p = transform.position;
            return new Rect(p.x * Screen.width + pixelInset.x, p.y * Screen.height + pixelInset.y, pixelInset.width, pixelInset.height);
        }

        public bool HitTest(Vector3 screenPosition)
        {
            return enabled && gameObject.activeInHierarchy && GetScreenRect().Contains(screenPosition);
        }
    }

    public static class Gizmos
    {
        /// <summary>What the last OnDrawGizmos pass drew, one line a shape.</summary>
        public static readonly List<string> Drawn = new List<string>();
        public static Color color = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { Drawn.Add("Sphere " + center + " " + radius + " " + color); }
        public static void DrawLine(Vector3 from, Vector3 to) { Drawn.Add("Line " + from + " " + to + " " + color); }
        public static void DrawWireCube(Vector3 center, Vector3 size) { Drawn.Add("WireCube " + center + " " + size + " " + color); }
    }
}
