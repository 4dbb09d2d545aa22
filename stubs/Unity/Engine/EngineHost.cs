// Stand-in for the engine's player loop: the host that registers scenes, runs frames, feeds input and clicks, and resets for tests.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        static bool s_booted;
        static readonly MainThreadContext s_context = new MainThreadContext();

        /// <summary>
        /// Each frame here advances time by this fixed step, while Unity measures the real time
        /// between frames.
        /// </summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;
        public static bool QuitRequested => Application.s_quit;

        // Build list: index = registration order. The builder creates the scene's objects; their Awake/OnEnable run after it returns.
        public static void RegisterScene(string name, Action<Scene> build) => SceneManager.s_buildList.Add((name, build));

        public static void Boot()
        {
            InstallContext();
            if (s_booted) return;
            s_booted = true;
            Unity.Entities.DefaultWorldInitialization.Initialize("Default World", false);
        }

        public static void Reset()
        {
            InstallContext();
            foreach (var o in Object.LiveSnapshot())
            {
                if (o is Component c) { c.ReleaseState(); c.MarkDestroyed(); }
                else o.MarkDestroyed();
            }
            Object.s_destroyQueue.Clear();
            MonoBehaviour.s_all.Clear();
            Coroutine.s_list.Clear();
            InvokeEntry.s_list.Clear();
            GameObject.s_deferDepth = 0; GameObject.s_deferred.Clear();
            SceneManager.Reset();
            Time.Reset(); Input.Reset(); Application.Reset();
            Gamepad.s_current = null;
            EventSystem.current = null;
            Camera.s_all.Clear();
            s_context.Clear();
            FrameDeltaTime = 1f / 60f;
            s_booted = false;
            RenderingStandIn.Reset();
            Unity.Entities.PlayerLoopBridge.Reset();
        }

        /// <summary>
        /// This loop never sends FixedUpdate, while Unity's player loop calls FixedUpdate on
        /// enabled scripts zero or more times per frame, before Update.
        /// </summary>
        public static void Frame()
        {
            InstallContext();
            Time.Advance(FrameDeltaTime);
            Input.BeginFrame();
            Gamepad.s_current?.BeginFrame();
            SceneManager.ProcessPending();
            MonoBehaviour.RunStarts();
            Unity.Entities.PlayerLoopBridge.Initialization();
            MonoBehaviour.RunMessage("Update");
            Coroutine.RunAll(false);
            InvokeEntry.Run();
            s_context.Drain();
            Unity.Entities.PlayerLoopBridge.Simulation();
            MonoBehaviour.RunMessage("LateUpdate");
            Unity.Entities.PlayerLoopBridge.Presentation();
            Coroutine.RunAll(true);
            Object.ProcessDestroyQueue();
        }

        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }

        // ---------------------------------------------------------------- input
        public static void SetKey(KeyCode key, bool down) { if (down) Input.s_held.Add(key); else Input.s_held.Remove(key); }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetAxis(string name, float value) => Input.s_axes[name] = value;

        // Gamepad: Gamepad.current stays null until one is plugged in.
        public static Gamepad PlugGamepad() => Gamepad.s_current ??= new Gamepad();
        public static void SetGamepadStick(bool left, Vector2 value) { var g = PlugGamepad(); (left ? g.leftStick : g.rightStick).m_value = value; }
        // button: "buttonSouth", "startButton"
        public static void SetGamepadButton(string button, bool down) => PlugGamepad().Button(button).m_held = down;

        // Pointer click on a GameObject: the first object up the hierarchy with IPointerClickHandler components gets them all called
        // (Button's handler invokes onClick when active).
        public static void Click(GameObject target)
        {
            InstallContext();
            if (target == null) { Debug.LogWarning("Click: target is null"); return; }
            if (!target.activeInHierarchy) { Debug.LogWarning($"Click: '{target.name}' is not active"); return; }
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = new List<IPointerClickHandler>();
                foreach (var c in t.gameObject.m_components)
                    if (c is IPointerClickHandler h && !c.m_destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
                if (handlers.Count == 0) continue;
                data.pointerPress = t.gameObject;
                foreach (var h in handlers)
                    try { h.OnPointerClick(data); } catch (Exception e) { Debug.LogException(e); }
                break;
            }
            s_context.Drain();
        }

        static void InstallContext()
        {
            if (SynchronizationContext.Current != s_context) { s_context.SetThread(); SynchronizationContext.SetSynchronizationContext(s_context); }
        }

        // The main-thread synchronization context: awaits made in scripts continue inside the player loop.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> m_queue = new Queue<(SendOrPostCallback, object)>();
            int m_thread = -1;
            internal void SetThread() => m_thread = Environment.CurrentManagedThreadId;
            public override void Post(SendOrPostCallback d, object state) { lock (m_queue) m_queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == m_thread) d(state);
                else { using var done = new ManualResetEventSlim(); Post(s => { try { d(s); } finally { done.Set(); } }, state); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
            internal void Drain()
            {
                for (int guard = 0; guard < 100000; guard++)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (m_queue) { if (m_queue.Count == 0) return; item = m_queue.Dequeue(); }
                    try { item.d(item.s); } catch (Exception e) { Debug.LogException(e); }
                }
            }
            internal void Clear() { lock (m_queue) m_queue.Clear(); }
        }
    }
}
