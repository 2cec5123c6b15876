/*
 * A stand-in for the Unity engine, not part of Branevia: assets, JSON and logging. Resources
 * serves what a stand-in-only call registered under a path; JsonUtility hands on to
 * System.Text.Json with public fields included; Debug writes warnings to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
    public static class Resources {
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        /// <summary>
        /// Stand-in only: registers an asset, such as a prefab, under a path.
        /// </summary>
        public static void Add(string path, Object asset) {
            Assets[path] = asset;
        }

        /// <summary>
        /// For a component type, a prefab registered at the path gives its first component of
        /// that type.
        /// </summary>
        public static T Load<T>(string path) where T : Object {
            if (!Assets.TryGetValue(path, out var asset)) {
                return null;
            }

            return asset as T ?? (asset as GameObject)?.Components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Nothing is cached here, so there is nothing to free.
        /// </summary>
        public static void UnloadUnusedAssets() {
        }
    }

    public class TextAsset : Object {
        public TextAsset(string text) {
            this.text = text;
        }

        public string text { get; }

        public byte[] bytes => Encoding.UTF8.GetBytes(text);
    }

    public static class JsonUtility {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) {
            return JsonSerializer.Serialize(obj, obj.GetType(), Options);
        }

        public static T FromJson<T>(string json) {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute {
        public readonly string header;

        public HeaderAttribute(string header) {
            this.header = header;
        }
    }

    public static class Debug {
        public static void LogWarning(object message, Object context) {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogWarningFormat(string format, params object[] args) {
            Console.WriteLine("Warning: " + string.Format(format, args));
        }
    }
}
