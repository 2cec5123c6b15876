/*
 * Plays the engine's part for Branevia on the command line, through the engine stand-in:
 *   scenes TARGET [--mode KEY] [--direct] [--sync] [--additive] [--unload]
 *     registers the loading screen prefab, loads a scene Boot holding a LoadSceneOnStart set from
 *     the options and runs frames, acting as the loading screen's animation. It prints each scene
 *     loaded and unloaded, each change of the animator's bools, and the scenes left loaded.
 *   table FILE  reads a CSV number table and prints each row's values by position.
 *   json FILE   pretty-prints a JSON file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Branevia.Scenes;
using Branevia.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Branevia.Example {
    public static class Program {
        private const int MaxFrames = 10000;

        public static int Main(string[] args) {
            if (args.Length == 2 && args[0] == "table") {
                PrintTable(new TextAsset(File.ReadAllText(args[1])));
            } else if (args.Length == 2 && args[0] == "json") {
                Console.WriteLine(JsonHelper.FormatJson(File.ReadAllText(args[1])));
            } else if (args.Length >= 2 && args[0] == "scenes") {
                RunScenes(args[1], args.Skip(2).ToList());
            } else {
                Console.Error.WriteLine(
                    "usage: scenes TARGET [--mode KEY] [--direct] [--sync] [--additive] [--unload] | table FILE | json FILE");
                return 2;
            }

            return 0;
        }

        private static void PrintTable(TextAsset csv) {
            var table = TableReader.ReadFromCSV(csv);
            // The table has no row or column count, so the keys and widths come from the records.
            var reader = new CSVReader(csv);
            var columns = reader.ReadLine().Count() - 1;
            for (var row = 0; reader.CanRead; row++) {
                var values = Enumerable.Range(0, columns)
                    .Select(column => table.GetValue(row, column).ToString(CultureInfo.InvariantCulture));
                Console.WriteLine(reader.ReadLine().First() + ": " + string.Join(" ", values));
            }
        }

        private static void RunScenes(string target, List<string> options) {
            RegisterLoadingScreen();
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"loaded {scene.name} ({mode})");
            SceneManager.sceneUnloaded += scene => Console.WriteLine($"unloaded {scene.name}");
            SceneManager.LoadScene("Boot");

            var loader = new GameObject("SceneLoader").AddComponent<LoadSceneOnStart>();
            loader.SceneToLoad = target;
            var mode = options.IndexOf("--mode");
            if (mode >= 0) {
                loader.LoadingManagerMode = options[mode + 1];
            }

            loader.UseLoadingManager = !options.Contains("--direct");
            loader.LoadAsync = !options.Contains("--sync");
            if (options.Contains("--additive")) {
                loader.LoadMode = LoadSceneMode.Additive;
            }

            loader.UnloadThisSceneAfterLoad = options.Contains("--unload");

            RunFrames(Console.Out);
            var loaded = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
            Console.WriteLine("still loaded: " + string.Join(", ", loaded));
        }

        /// <summary>
        /// The loading screen prefab, as the inspector would set it, under the path that
        /// LoadingManager's Instance loads from Resources.
        /// </summary>
        public static void RegisterLoadingScreen() {
            var prefab = new GameObject("LoadingScreen", true);
            prefab.AddComponent<Animator>();
            prefab.AddComponent<LoadingManager<string>>().LoadingModes.Add(new LoadingManager<string>.LoadingModeInfoEntry {
                LoadingModeKey = "fade",
                InBool = "Fade",
                EmptyTransitionSceneName = "Transition",
                DelayBeforeLoad = 0.05f,
                DelayBeforeHide = 0.05f
            });
            Resources.Add("LoadingManager", prefab);
        }

        /// <summary>
        /// Runs frames until nothing is left to do, or MaxFrames, acting as the loading screen's
        /// animation: when a bool of the manager's animator goes up the screen is on, and when it
        /// goes down the screen is off. Each change is written to log.
        /// </summary>
        public static void RunFrames(TextWriter log) {
            var raised = new HashSet<string>();
            for (var frame = 0; frame < MaxFrames && !EngineStandIn.IsIdle; frame++) {
                EngineStandIn.RunFrame();
                var manager = UnityEngine.Object.FindObjectOfType<LoadingManager<string>>();
                if (manager != null) {
                    var animator = manager.GetComponentInChildren<Animator>();
                    foreach (var name in manager.LoadingModes.Select(entry => entry.InBool).Append("Show").Distinct()) {
                        var up = animator.GetBool(name);
                        if (up && raised.Add(name)) {
                            log.WriteLine($"raised {name}");
                            manager.SetLoadScreenOn();
                        } else if (!up && raised.Remove(name)) {
                            log.WriteLine($"lowered {name}");
                            manager.SetLoadScreenOff();
                        }
                    }
                }

                Thread.Sleep(1);
            }
        }
    }
}
