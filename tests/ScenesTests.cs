/*
 * Tests of the scene jobs: LoadSceneOnStart loading directly or through LoadingManager, and
 * LoadingManager.Load. Each test starts from a reset engine stand-in with the example's loading
 * screen prefab and a loaded scene Boot, and runs frames as the example does, playing the loading
 * screen animation's part. Scene loads and unloads go to the same log as the animator's bools.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Branevia.Example;
using Branevia.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Branevia.Tests {
    public class ScenesTests {
        private readonly StringWriter _log = new StringWriter();

        public ScenesTests() {
            EngineStandIn.Reset();
            Program.RegisterLoadingScreen();
            SceneManager.sceneLoaded += (scene, mode) => _log.WriteLine($"loaded {scene.name}");
            SceneManager.sceneUnloaded += scene => _log.WriteLine($"unloaded {scene.name}");
            SceneManager.LoadScene("Boot");
            TakeLog();
        }

        /// <summary>
        /// Returns the lines written since the last call and empties the writer; RemoveEmptyEntries
        /// drops the empty piece after the final newline.
        /// </summary>
        private string[] TakeLog() {
            var lines = _log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            _log.GetStringBuilder().Clear();
            return lines;
        }

        /// <summary>
        /// Names in load order, joined by commas, such as "Boot,Menu" after an additive load.
        /// </summary>
        private static string LoadedScenes() {
            return string.Join(",", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
        }

        /// <summary>
        /// The object lands in the active scene, Boot, so a Single load destroys it. AddComponent
        /// sends Awake at once but only queues Start for the next frame, so settings made before
        /// the first RunFrame are in place when Start runs.
        /// </summary>
        private static LoadSceneOnStart Loader(bool useLoadingManager) {
            var loader = new GameObject("Loader").AddComponent<LoadSceneOnStart>();
            loader.SceneToLoad = "Menu";
            loader.UseLoadingManager = useLoadingManager;
            return loader;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoadSceneOnStartLoadsDirectlyInPlaceOfItsScene(bool loadAsync) {
            Loader(false).LoadAsync = loadAsync;

            EngineStandIn.RunFrame();
            Assert.Equal(loadAsync ? "Boot" : "Menu", LoadedScenes());

            Program.RunFrames(_log);
            Assert.Equal("Menu", LoadedScenes());
        }

        [Theory]
        [InlineData(true, new[] { "loaded Menu", "unloaded Boot" })]
        [InlineData(false, new[] { "loaded Menu" })]
        public void AdditiveLoadUnloadsItsOwnSceneOnlyWhenAsked(bool unload, string[] log) {
            // The first frame runs Start and the second completes the queued additive load.
            // "loaded Menu" stays in the log because nothing takes it before RunFrames, so both
            // expected logs begin with it.
            var loader = Loader(false);
            loader.LoadMode = LoadSceneMode.Additive;
            loader.UnloadThisSceneAfterLoad = unload;

            EngineStandIn.RunFrame();
            EngineStandIn.RunFrame();
            Assert.Equal("Boot,Menu", LoadedScenes());

            Program.RunFrames(_log);
            Assert.Equal(log, TakeLog());
        }

        [Fact]
        public void LoadSceneOnStartLoadsThroughLoadingManagerWithItsMode() {
            // "fade" is the key RegisterLoadingScreen gave the Fade bool and the Transition scene.
            // The expected order shows Boot going when Transition loads, then Transition going
            // when Menu loads, all while Fade is up.
            Loader(true).LoadingManagerMode = "fade";

            Program.RunFrames(_log);

            Assert.Equal(new[] {
                "raised Fade", "unloaded Boot", "loaded Transition", "unloaded Transition", "loaded Menu", "lowered Fade"
            }, TakeLog());
        }

        [Fact]
        public void LoadWaitsForTheScreenAndUnknownKeysTakeTheDefaultBool() {
            // "unknown" matches no registered key, and the test expects the "Show" bool instead.
            // Plain RunFrame never calls SetLoadScreenOn, so after five frames the screen is up
            // but Menu is still not loaded; only RunFrames answers the raised bool.
            LoadingManager<string>.Load("unknown", "Menu");
            for (int i = 0; i < 5; i++) {
                EngineStandIn.RunFrame();
            }

            var animator = LoadingManager<string>.Instance.GetComponentInChildren<Animator>();
            Assert.True(animator.GetBool("Show"));
            Assert.Equal("Boot", LoadedScenes());

            Program.RunFrames(_log);
            Assert.False(animator.GetBool("Show"));
            Assert.Equal("Menu", LoadedScenes());
        }

        /// <summary>
        /// The yield holds the routine for one frame, so "callback" is written only after a later
        /// step.
        /// </summary>
        private IEnumerator Callback() {
            yield return null;
            _log.WriteLine("callback");
        }

        [Fact]
        public void LoadRunsItsCallbacksAfterTheAdditiveScenesInOrder() {
            LoadingManager<string>.Load("", "Menu", Callback(), "A", "B");
            Program.RunFrames(_log);
            Assert.Equal(new[] {
                "raised Show", "unloaded Boot", "loaded Menu", "loaded A", "loaded B", "callback", "lowered Show"
            }, TakeLog());

            // The Single load of Menu unloads Menu, A and B in their load order before loading
            // Menu and then A; the action runs after that.
            LoadingManager<string>.Load("", "Menu", "A", () => _log.WriteLine("action"));
            Program.RunFrames(_log);
            Assert.Equal(new[] {
                "raised Show", "unloaded Menu", "unloaded A", "unloaded B", "loaded Menu", "loaded A", "action", "lowered Show"
            }, TakeLog());
        }

        [Fact]
        public void LoadWhileBusyReturnsNullWithAWarning() {
            Assert.NotNull(LoadingManager<string>.Load("", "Menu"));

            var console = ConsoleCapture.Run(() => Assert.Null(LoadingManager<string>.Load("", "Other")));

            Assert.Contains("Trying to load another scene", console);
            Program.RunFrames(_log);
            Assert.Equal("Menu", LoadedScenes());
        }
    }

    /// <summary>
    /// Console is restored in finally, so an assertion that throws inside action cannot leave later
    /// output redirected.
    /// </summary>
    internal static class ConsoleCapture {
        public static string Run(Action action) {
            var original = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try {
                action();
            } finally {
                Console.SetOut(original);
            }

            return captured.ToString();
        }
    }
}
