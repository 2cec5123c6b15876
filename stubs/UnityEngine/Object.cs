/*
 * A stand-in for the Unity engine, not part of Branevia: objects, components and the engine's
 * messages. Awake is sent when a component is added to a live object or instantiated, Start is
 * queued for the next frame, and OnDestroy is sent when a component, its object or its scene goes.
 * A GameObject built as an asset (a prefab) belongs to no scene and gets no messages; Instantiate
 * makes a live copy of it with shallow copies of its components' fields.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public class Object {
        internal bool Destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj) {
            if (obj.Destroyed) {
                return;
            }

            obj.Destroyed = true;
            if (obj is GameObject gameObject) {
                EngineStandIn.LiveObjects.Remove(gameObject);
                foreach (var component in gameObject.Components.ToList()) {
                    Destroy(component);
                }
            } else {
                var component = (Component) obj;
                component.gameObject.Components.Remove(component);
                component.Message("OnDestroy");
            }
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObjectOf(target).scene = EngineStandIn.DontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original) where T : Object {
            var source = GameObjectOf(original);
            var copy = new GameObject(source.name + "(Clone)");
            foreach (var component in source.Components) {
                var clone = (Component) component.MemberwiseClone();
                clone.gameObject = copy;
                copy.Components.Add(clone);
            }

            Object result = original is GameObject ? copy : copy.Components[source.Components.IndexOf(original as Component)];
            foreach (var component in copy.Components.ToList()) {
                EngineStandIn.Awaken(component);
            }

            return (T) result;
        }

        public static T FindObjectOfType<T>() where T : Object {
            return EngineStandIn.LiveObjects.SelectMany(gameObject => gameObject.Components).OfType<T>().FirstOrDefault();
        }

        private static GameObject GameObjectOf(Object obj) {
            return obj as GameObject ?? ((Component) obj).gameObject;
        }

        /// <summary>
        /// Calls the named message method, private ones and those of base classes included, if
        /// the object has one.
        /// </summary>
        internal void Message(string methodName) {
            for (var type = GetType(); type != null; type = type.BaseType) {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (method != null) {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> Components = new List<Component>();
        private readonly bool _isAsset;

        public GameObject(string name) : this(name, false) {
        }

        /// <summary>
        /// Stand-in only: with isAsset set, the object is a prefab for Resources, outside every
        /// scene, and its components get no messages.
        /// </summary>
        public GameObject(string name, bool isAsset) {
            this.name = name;
            _isAsset = isAsset;
            if (!isAsset) {
                scene = SceneManager.ActiveScene;
                EngineStandIn.LiveObjects.Add(this);
            }
        }

        public Scene scene { get; internal set; }

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            Components.Add(component);
            if (!_isAsset) {
                EngineStandIn.Awaken(component);
            }

            return component;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public T GetComponentInChildren<T>() where T : Component {
            return gameObject.Components.OfType<T>().FirstOrDefault();
        }
    }

    public class MonoBehaviour : Component {
        public Coroutine StartCoroutine(IEnumerator routine) {
            return EngineStandIn.Start(new Coroutine(this, routine));
        }
    }

    public class Animator : Component {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) {
            _bools[name] = value;
        }

        public bool GetBool(string name) {
            return _bools.TryGetValue(name, out var value) && value;
        }
    }
}
