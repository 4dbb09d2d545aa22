// Stand-in for UnityEngine Camera (main, projection, ScreenPointToRay), Animator and ParticleSystem (state recorded, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> s_all = new List<Camera>();

        public Camera() { s_all.Add(this); }

        // First enabled camera tagged MainCamera; without one, the first enabled camera.
        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c.m_destroyed);
                foreach (var c in s_all) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                // Unlike Unity, whose Camera.main gives null when no enabled camera is tagged
                // MainCamera, this stub falls back to the first enabled camera of any tag.
                foreach (var c in s_all) if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        /// <summary>
        /// Fixed at 60 here with no setter, unlike Unity, where fieldOfView can be set;
        /// nearClipPlane below is fixed the same way.
        /// </summary>
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / Math.Max(1, pixelHeight);
        /// <summary>
        /// Kept as set and otherwise left at its default, unlike Unity, which computes it from
        /// field of view, clip planes and aspect.
        /// </summary>
        public Matrix4x4 projectionMatrix { get; set; }
        public Matrix4x4 worldToCameraMatrix { get; set; }

        // Nothing is drawn; a target texture is left cleared as the clear flags say.
        public void Render()
        {
            if (targetTexture == null || clearFlags == CameraClearFlags.Nothing) return;
            var prev = RenderTexture.active;
            RenderTexture.active = targetTexture;
            GL.Clear(true, clearFlags != CameraClearFlags.Depth, backgroundColor);
            RenderTexture.active = prev;
        }

        // Ray from the near plane through a pixel, using the camera's transform and field of view.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = 2f * pos.x / Math.Max(1, pixelWidth) - 1f, ny = 2f * pos.y / Math.Max(1, pixelHeight) - 1f;
            var rot = transform.rotation; var p = transform.position;
            float t = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            var local = new Vector3(nx * t * aspect, ny * t, 1f);
            return new Ray(p + rot * (local * nearClipPlane), (rot * local).normalized);
        }
        internal override void ReleaseState() => s_all.Remove(this);
    }

    // Parameters are recorded; nothing is animated.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_params = new Dictionary<int, object>();

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return h; }
        }
        void Set(string name, object v) => m_params[StringToHash(name)] = v;
        T Get<T>(int hash) => m_params.TryGetValue(hash, out var v) && v is T t ? t : default;

        public void SetTrigger(string name) => Set(name, true);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
    }

    // Play/Stop (this system and its children) only record state.
    public sealed class ParticleSystem : Component
    {
        bool m_playing = true;
        public bool isPlaying => m_playing;
        public void Play() => SetPlaying(true);
        public void Stop() => SetPlaying(false);
        void SetPlaying(bool on) { foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>(true)) ps.m_playing = on; }
    }
}
