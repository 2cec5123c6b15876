/*
 * Loads a configured scene when its object starts, either through LoadingManager with a string
 * mode key or directly through SceneManager. It also listens for sceneLoaded, and when the target
 * scene arrives with additive mode and unloading both set, it unloads the scene this object lives
 * in.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Branevia.Scenes {
    public class LoadSceneOnStart : MonoBehaviour {
        public string SceneToLoad = "";

        public bool LoadAsync = true;
        public LoadSceneMode LoadMode = LoadSceneMode.Single;

        [Header("Additive Loading")]
        public bool UnloadThisSceneAfterLoad = false;

        [Header("Loading Manager")]
        public bool UseLoadingManager = true;
        public string LoadingManagerMode = "";

        [UsedImplicitly]
        private void Start() {
            SceneManager.sceneLoaded += OnSceneLoaded;

            // This path loads SceneToLoad in single mode and ignores LoadAsync and LoadMode.
            if (UseLoadingManager) {
                LoadingManager<string>.Load(LoadingManagerMode, SceneToLoad);
                return;
            }

            if (LoadAsync) {
                SceneManager.LoadSceneAsync(SceneToLoad, LoadMode);
            } else {
                SceneManager.LoadScene(SceneToLoad, LoadMode);
            }
        }

        private void OnDestroy() {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) {
            // Tests the LoadMode field, not the mode the scene was actually loaded with.
            if (scene.name == SceneToLoad && LoadMode == LoadSceneMode.Additive && UnloadThisSceneAfterLoad) {
                SceneManager.UnloadSceneAsync(gameObject.scene);
            }
        }
    }
}
