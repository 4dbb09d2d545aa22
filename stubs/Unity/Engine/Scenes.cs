// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode) and AsyncOperation, over the build list EngineHost registers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        Action<AsyncOperation> m_completed;

        public bool isDone => m_done;
        // A handler added after completion is called at once, as the engine does.
        public event Action<AsyncOperation> completed
        {
            add { if (m_done) value?.Invoke(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
        internal void Complete()
        {
            if (m_done) return;
            m_done = true;
            var c = m_completed; m_completed = null;
            if (c == null) return;
            foreach (Action<AsyncOperation> h in c.GetInvocationList())
                try { h(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int s_nextHandle;
        internal readonly int handle = ++s_nextHandle;
        internal string name = "";
        internal int buildIndex = -1;
        internal bool isLoaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }

        public int handle => m_data?.handle ?? 0;
        public string name => m_data?.name;
        public int buildIndex => m_data?.buildIndex ?? -1;

        public bool Equals(Scene other) => ReferenceEquals(m_data, other.m_data);
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        internal static readonly List<(string name, Action<Scene> build)> s_buildList = new List<(string, Action<Scene>)>();
        internal static readonly List<SceneData> s_loaded = new List<SceneData>();
        internal static SceneData s_active;
        internal static SceneData s_dontDestroy;
        internal static SceneData s_building; // the scene whose builder is running: new objects go there
        sealed class Pending { public int index; public LoadSceneMode mode; public AsyncOperation op; public int dueFrame; }
        static readonly List<Pending> s_pending = new List<Pending>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => s_loaded.Count;

        internal static void Reset()
        {
            s_buildList.Clear(); s_loaded.Clear(); s_pending.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            s_building = null;
            s_dontDestroy = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
            // Play starts in an empty scene named Untitled with build index -1, and nothing is
            // loaded until a LoadScene call is due. A Unity player starts with build index 0
            // already loaded.
            s_active = new SceneData { name = "Untitled", isLoaded = true };
            s_loaded.Add(s_active);
        }
        static SceneManager() { Reset(); }

        internal static IEnumerable<SceneData> LoadedSceneData()
        {
            foreach (var s in s_loaded.ToArray()) yield return s;
            yield return s_dontDestroy;
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            scene = scene ?? s_building ?? s_active;
            if (scene == null || !scene.isLoaded) scene = s_active ?? s_dontDestroy;
            go.m_scene = scene;
            scene.roots.Add(go);
        }
        internal static void MoveToDontDestroy(GameObject go)
        {
            var old = go.m_scene;
            if (old == s_dontDestroy) return;
            old?.roots.Remove(go);
            go.m_scene = s_dontDestroy;
            s_dontDestroy.roots.Add(go);
        }

        public static Scene GetActiveScene() => new Scene(s_active);
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_loaded.Count) throw new ArgumentException("The scene index is out of range.");
            return new Scene(s_loaded[index]);
        }
        static int FindIndex(string sceneName)
        {
            if (sceneName == null) return -1;
            for (int i = 0; i < s_buildList.Count; i++) if (s_buildList[i].name == sceneName) return i;
            for (int i = 0; i < s_buildList.Count; i++) if (string.Equals(s_buildList[i].name, sceneName, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        static bool Resolve(string sceneName, out int index)
        {
            index = FindIndex(sceneName);
            if (index >= 0) return true;
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
            return false;
        }
        static bool Resolve(int buildIndex)
        {
            if (buildIndex >= 0 && buildIndex < s_buildList.Count) return true;
            Debug.LogError($"Scene with build index: {buildIndex} couldn't be loaded because it has not been added to the build settings.\nTo add a scene to the build settings use the menu File->Build Settings...");
            return false;
        }

        static AsyncOperation Enqueue(int index, LoadSceneMode mode)
        {
            // An async load follows the same schedule as LoadScene and is applied one frame later.
            // It reports no progress and has no allowSceneActivation. Unity loads async scenes in
            // the background over as many frames as it needs.
            var p = new Pending { index = index, mode = mode, op = new AsyncOperation(), dueFrame = Time.frameCount + 1 };
            s_pending.Add(p);
            return p.op;
        }

        // Loading happens at the start of the next frame, as in the engine.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) { if (Resolve(sceneName, out int i)) Enqueue(i, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Resolve(sceneName, out int i) ? Enqueue(i, mode) : null;
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Resolve(sceneBuildIndex) ? Enqueue(sceneBuildIndex, LoadSceneMode.Single) : null;

        // Called by EngineHost each frame: applies, in request order, the operations that are due.
        internal static void ProcessPending()
        {
            while (s_pending.Count > 0)
            {
                var p = s_pending[0];
                if (p.dueFrame > Time.frameCount) break;
                s_pending.RemoveAt(0);
                Load(p.index, p.mode);
                p.op.Complete();
            }
        }

        static void Load(int index, LoadSceneMode mode)
        {
            var (name, build) = s_buildList[index];
            var sd = new SceneData { name = name, buildIndex = index, isLoaded = true };
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in s_loaded.ToArray())
                {
                    foreach (var go in old.roots.ToArray()) if (!go.m_destroyed) go.DestroyNow(true);
                    old.isLoaded = false;
                    s_loaded.Remove(old);
                    sceneUnloaded?.Invoke(new Scene(old));
                }
                // queued destroys of objects now gone are dropped
                Object.s_destroyQueue.RemoveAll(o => o.m_destroyed);
            }
            s_loaded.Add(sd);
            var prevActive = s_active;
            if (mode == LoadSceneMode.Single) s_active = sd;
            var prevBuilding = s_building;
            s_building = sd;
            GameObject.s_deferDepth++;
            // The scene's content comes from the registered builder delegate rather than from a
            // scene asset. An exception it throws is logged, and the scene still counts as loaded.
            try { build?.Invoke(new Scene(sd)); }
            catch (Exception e) { Debug.LogException(e); }
            finally { GameObject.s_deferDepth--; s_building = prevBuilding; }
            if (GameObject.s_deferDepth == 0) GameObject.FlushDeferred();
            if (mode == LoadSceneMode.Single && prevActive != sd) activeSceneChanged?.Invoke(new Scene(prevActive), new Scene(sd));
            sceneLoaded?.Invoke(new Scene(sd), mode);
        }
    }
}
