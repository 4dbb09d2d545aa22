// Stand-in for UnityEngine Camera (main, projection, ScreenPointToRay), Animator and ParticleSystem (state recorded, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> s_all = new List<Camera>();
        float m_aspect = -1f;
        Matrix4x4? m_projection, m_worldToCamera;

        public Camera() { s_all.Add(this); }

        // First enabled camera tagged MainCamera; without one, the first enabled camera.
        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c.m_destroyed);
                foreach (var c in s_all) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                foreach (var c in s_all) if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int renderCount { get; private set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => m_aspect > 0f ? m_aspect : (float)pixelWidth / Math.Max(1, pixelHeight); set => m_aspect = value; }

        public Matrix4x4 projectionMatrix
        {
            get => m_projection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => m_projection = value;
        }
        // Camera space looks down -z (the engine's convention for view matrices).
        public Matrix4x4 worldToCameraMatrix
        {
            get => m_worldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * WorldToLocalRigid();
            set => m_worldToCamera = value;
        }
        Matrix4x4 WorldToLocalRigid() => Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        // Nothing is drawn; a target texture is left cleared as the clear flags say.
        public void Render()
        {
            renderCount++;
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
            if (orthographic)
            {
                var o = p + rot * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(o, rot * Vector3.forward);
            }
            float t = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            var local = new Vector3(nx * t * aspect, ny * t, 1f);
            return new Ray(p + rot * (local * nearClipPlane), (rot * local).normalized);
        }
        internal override void ReleaseState() => s_all.Remove(this);
    }


    // Parameters and the last played state are recorded; nothing is animated.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_params = new Dictionary<int, object>();
        public float speed { get; set; } = 1f;
        public string lastPlayedState { get; private set; }
        public string lastTrigger { get; private set; }

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return h; }
        }
        void Set(string name, object v) => m_params[StringToHash(name)] = v;
        T Get<T>(int hash) => m_params.TryGetValue(hash, out var v) && v is T t ? t : default;

        public void SetTrigger(string name) { Set(name, true); lastTrigger = name; }
        public void ResetTrigger(string name) => Set(name, false);
        public void SetBool(string name, bool value) => Set(name, value);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => Set(name, value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => Set(name, value);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { lastPlayedState = stateName; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    // Play/Stop/Pause/Clear only record state.
    public sealed class ParticleSystem : Component
    {
        bool m_playing = true, m_paused;
        public bool isPlaying => m_playing && !m_paused;
        public bool isPaused => m_paused;
        public bool isStopped => !m_playing && !m_paused;
        public int particleCount { get; private set; }
        public int playCount { get; private set; }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            m_playing = true; m_paused = false; playCount++;
            if (withChildren) foreach (var ps in Children()) ps.Play(false);
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_playing = false; m_paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
            if (withChildren) foreach (var ps in Children()) ps.Stop(false, stopBehavior);
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { if (m_playing) m_paused = true; if (withChildren) foreach (var ps in Children()) ps.Pause(false); }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { particleCount = 0; if (withChildren) foreach (var ps in Children()) ps.Clear(false); }
        public bool IsAlive() => m_playing || particleCount > 0;
        IEnumerable<ParticleSystem> Children()
        {
            foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>(true)) if (ps != this) yield return ps;
        }
    }
}
