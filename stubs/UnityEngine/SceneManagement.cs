/*
 * A stand-in for the Unity engine, not part of Branevia: scenes. Scenes are not written, so any
 * name loads an empty scene. A Single load unloads every loaded scene, destroying its objects but
 * not those kept by DontDestroyOnLoad, and makes the new scene active; an Additive load adds it.
 * LoadScene loads at once, the Async forms on the next frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events {
    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode {
        Single,
        Additive
    }

    public class Scene {
        internal Scene(string name) {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager {
        private static readonly List<Scene> Loaded = new List<Scene>();
        internal static Scene ActiveScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => Loaded.Count;

        public static Scene GetSceneAt(int index) {
            return Loaded[index];
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
            Load(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
            return EngineStandIn.Later(() => Load(sceneName, mode));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) {
            return EngineStandIn.Later(() => Unload(scene));
        }

        private static void Load(string sceneName, LoadSceneMode mode) {
            if (mode == LoadSceneMode.Single) {
                foreach (var scene in Loaded.ToList()) {
                    Unload(scene);
                }
            }

            var loaded = new Scene(sceneName);
            Loaded.Add(loaded);
            if (mode == LoadSceneMode.Single || ActiveScene == null) {
                ActiveScene = loaded;
            }

            sceneLoaded?.Invoke(loaded, mode);
        }

        private static void Unload(Scene scene) {
            Loaded.Remove(scene);
            foreach (var gameObject in EngineStandIn.LiveObjects.Where(gameObject => gameObject.scene == scene).ToList()) {
                Object.Destroy(gameObject);
            }

            if (ActiveScene == scene) {
                ActiveScene = Loaded.FirstOrDefault();
            }

            sceneUnloaded?.Invoke(scene);
        }

        internal static void Reset() {
            Loaded.Clear();
            ActiveScene = null;
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
