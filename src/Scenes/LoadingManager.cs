/*
 * Runs one scene load at a time behind an animated loading screen, with settings chosen per mode
 * key. The static Load overloads all pass to the surviving instance's InternalLoad, which sets a
 * busy flag and starts LoadRoutine. LoadRoutine raises the mode's animator bool and waits until
 * SetLoadScreenOn is called. It then waits the mode's delay, optionally passes through a
 * transition scene, loads the main scene and then the additive scenes in order, runs the caller's
 * routine, waits again and lowers the bool. The busy flag is cleared as soon as the hide starts,
 * without waiting for SetLoadScreenOff.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.Debugging;
using Branevia.Pattern.Singleton;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Branevia.Scenes {
    public class LoadingManager<TLoadingMode> : SingletonResourceBehaviour<LoadingManager<TLoadingMode>> {
        /// <summary>
        /// One mode's settings: the animator bool that shows the screen, an optional scene loaded
        /// first, and real-time delays in seconds before loading and before hiding.
        /// </summary>
        [Serializable]
        public class LoadingModeInfoEntry {
            public TLoadingMode LoadingModeKey;
            public string InBool = "Show";
            public string EmptyTransitionSceneName = "";
            public float DelayBeforeLoad = 0;
            public float DelayBeforeHide = 0;
        }

        /// <summary>
        /// Used for keys not found in LoadingModes: bool Show, no transition scene and zero delays.
        /// </summary>
        private static readonly LoadingModeInfoEntry DefaultModeInfo = new LoadingModeInfoEntry();

        public enum LoadingScreenState {
            Off,
            On
        }

        public List<LoadingModeInfoEntry> LoadingModes= new List<LoadingModeInfoEntry>();

        private LoadingScreenState _loadScreenState;
        private Animator _animator;
        private bool _loading;

        /// <summary>
        /// Linear search in which the first entry whose key equals modeKey wins, so later
        /// duplicates are ignored.
        /// </summary>
        private static LoadingModeInfoEntry GetLoadingModeInfo(TLoadingMode modeKey) {
            for (int i = 0; i < Instance.LoadingModes.Count; i++) {
                if (Instance.LoadingModes[i].LoadingModeKey.Equals(modeKey)) {
                    return Instance.LoadingModes[i];
                }
            }

            return DefaultModeInfo;
        }

        public static Coroutine Load(TLoadingMode loadingModeKey, string sceneName, params string[] additiveSceneNames) {
            return Load(loadingModeKey, sceneName, callOnLoadEnd: null, additiveSceneNames: additiveSceneNames);
        }

        public static Coroutine Load(TLoadingMode loadingModeKey, string sceneName, string additiveSceneName, IEnumerator callOnLoadEnd = null) {
            return Load(loadingModeKey, sceneName, callOnLoadEnd, new []{additiveSceneName});
        }

        public static Coroutine Load(TLoadingMode loadingModeKey, string sceneName, String additiveSceneName,
            Action callOnLoadEnd = null) {
            // CallActionRoutine is lazy, so the action runs only when LoadRoutine starts the
            // routine after the additive scenes, not at this call.
            return Load(loadingModeKey, sceneName, CallActionRoutine(callOnLoadEnd), additiveSceneName);
        }

        private static IEnumerator CallActionRoutine(Action action) {
            if (action != null) {
                action.Invoke();
            }

            yield break;
        }

        public static Coroutine Load(TLoadingMode loadingModeKey, string sceneName, IEnumerator callOnLoadEnd,
            params string[] additiveSceneNames) {
            return Instance.InternalLoad(loadingModeKey, sceneName, additiveSceneNames, callOnLoadEnd);
        }

        /// <summary>
        /// Resets every configured mode's bool so that only the one set next in ShowLoadAnimation
        /// is raised.
        /// </summary>
        private void ClearTriggers() {
            for(int i = 0 ; i < Instance.LoadingModes.Count ; i ++) {
                _animator.SetBool(Instance.LoadingModes[i].InBool, false);
            }
        }

        [UsedImplicitly]
        private void Awake() {
            // A second instance removes only this component and leaves its GameObject in place.
            if (_instance != null && _instance != this) {
                Destroy(this);
                return;
            }

            // Keeps the manager alive through the single-mode loads it triggers itself, since
            // those would otherwise destroy it and stop LoadRoutine mid-load.
            DontDestroyOnLoad(gameObject);

            _instance = this;
            _animator = GetComponentInChildren<Animator>();
        }

        [UsedImplicitly]
        private void OnDestroy() {
            if (_instance == this) {
                _instance = null;
            }
        }

        public void SetLoadScreenOn() {
            SetLoadScreenState(LoadingScreenState.On);
        }

        public void SetLoadScreenOff() {
            SetLoadScreenState(LoadingScreenState.Off);
        }

        /// <summary>
        /// Only records the state. ShowLoadAnimation and HideLoadAnimation poll it each frame, so
        /// something outside this class must call SetLoadScreenOn for a load to continue and
        /// SetLoadScreenOff for a hide to finish.
        /// </summary>
        private void SetLoadScreenState(LoadingScreenState state) {
            _loadScreenState = state;
        }

        private Coroutine InternalLoad(TLoadingMode loadingModeKey, string sceneName, string[] additiveScenes,
            IEnumerator callOnLoadEnd) {
            // A call made while a load is running is refused with a warning and returns null
            // instead of a Coroutine.
            if (_loading) {
                DebugMessenger.LogWarning<LoadingManager<TLoadingMode>>(
                        "[LoadingManager::InternalLoad] Trying to load another scene before being done with the first.", this);

                return null;
            }

            _loading = true;

            return StartCoroutine(LoadRoutine(loadingModeKey, sceneName, additiveScenes, callOnLoadEnd));
        }

        private IEnumerator LoadRoutine(TLoadingMode loadingModeKey, string sceneName, string[] additiveScenes,
            IEnumerator callOnLoadEnd) {
            var loadingModeInfo = GetLoadingModeInfo(loadingModeKey);

            // Blocks until the screen reports On; if the state is still On from an earlier load,
            // the wait ends at once.
            yield return StartCoroutine(ShowLoadAnimation(loadingModeInfo.InBool));

            yield return null;

            // Real-time waits ignore Time.timeScale, so they still advance while the game is
            // paused.
            yield return new WaitForSecondsRealtime(loadingModeInfo.DelayBeforeLoad);

            // Loading the transition scene in single mode replaces every loaded scene before the
            // target scene loads.
            if (!string.IsNullOrEmpty(loadingModeInfo.EmptyTransitionSceneName)) {
                yield return SceneManager.LoadSceneAsync(loadingModeInfo.EmptyTransitionSceneName);
                yield return null;
            }

            yield return SceneManager.LoadSceneAsync(sceneName);

            yield return null;

            // Runs after the single-mode load has removed the previous scenes' objects, and runs
            // again after the additive scenes and the callback.
            Resources.UnloadUnusedAssets();

            yield return StartCoroutine(LoadAdditiveScenes(additiveScenes));

            if (callOnLoadEnd != null) {
                yield return StartCoroutine(callOnLoadEnd);
            }

            Resources.UnloadUnusedAssets();

            yield return new WaitForSecondsRealtime(loadingModeInfo.DelayBeforeHide);

            // Not yielded, so the hide runs on its own while _loading is cleared at once, and a
            // new Load may start during the hide.
            StartCoroutine(HideLoadAnimation(loadingModeInfo.InBool));

            _loading = false;
        }

        private IEnumerator LoadAdditiveScenes(String[] additiveScenes) {
            // Each additive scene is awaited before the next, so they load in array order; an
            // empty array loads nothing.
            for (int i = 0; i < additiveScenes.Length; i++) {
                yield return SceneManager.LoadSceneAsync(additiveScenes[i], LoadSceneMode.Additive);
            }
        }

        private IEnumerator ShowLoadAnimation(string trigger) {
            ClearTriggers();

            _animator.SetBool(trigger, true);

            while (_loadScreenState != LoadingScreenState.On) {
                yield return null;
            }
        }

        private IEnumerator HideLoadAnimation(string trigger) {
            _animator.SetBool(trigger, false);

            while (_loadScreenState != LoadingScreenState.Off) {
                yield return null;
            }
        }
    }
}
