/*
 * A stand-in for the Unity engine, not part of Branevia: the frame loop and what it waits on.
 * RunFrame runs one frame: the scene loads and unloads asked for before it, then pending Starts,
 * then one step of every running coroutine. A coroutine runs at once up to its first yield; after
 * that, null holds it for one frame, a Coroutine until that routine ends, an AsyncOperation until
 * it is done and WaitForSecondsRealtime until that much real time has passed. Reset destroys
 * every object and empties the engine between runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class EngineStandIn {
        internal static readonly Scene DontDestroyOnLoadScene = new Scene("DontDestroyOnLoad");
        internal static readonly List<GameObject> LiveObjects = new List<GameObject>();
        private static readonly List<AsyncOperation> PendingOperations = new List<AsyncOperation>();
        private static readonly List<Component> PendingStarts = new List<Component>();
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        public static bool IsIdle => PendingOperations.Count == 0 && PendingStarts.Count == 0 && Running.Count == 0;

        public static void RunFrame() {
            foreach (var operation in Take(PendingOperations)) {
                operation.Complete();
            }

            foreach (var component in Take(PendingStarts).Where(component => !component.Destroyed)) {
                component.Message("Start");
            }

            foreach (var coroutine in Running.ToList()) {
                if (!coroutine.Step()) {
                    Running.Remove(coroutine);
                }
            }
        }

        public static void Reset() {
            foreach (var gameObject in LiveObjects.ToList()) {
                Object.Destroy(gameObject);
            }

            PendingOperations.Clear();
            PendingStarts.Clear();
            Running.Clear();
            Resources.Assets.Clear();
            SceneManager.Reset();
        }

        internal static void Awaken(Component component) {
            component.Message("Awake");
            if (!component.Destroyed) {
                PendingStarts.Add(component);
            }
        }

        internal static AsyncOperation Later(Action action) {
            var operation = new AsyncOperation(action);
            PendingOperations.Add(operation);
            return operation;
        }

        internal static Coroutine Start(Coroutine coroutine) {
            if (coroutine.Step()) {
                Running.Add(coroutine);
            }

            return coroutine;
        }

        private static List<T> Take<T>(List<T> list) {
            var taken = list.ToList();
            list.Clear();
            return taken;
        }
    }

    public class Coroutine {
        private readonly MonoBehaviour _owner;
        private readonly IEnumerator _routine;
        internal bool IsDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            _owner = owner;
            _routine = routine;
        }

        /// <summary>
        /// Resumes the routine unless what it last yielded still holds it. Returns false once the
        /// routine has ended or its owner has been destroyed.
        /// </summary>
        internal bool Step() {
            if (_owner.Destroyed) {
                IsDone = true;
            } else if (!IsHeld(_routine.Current)) {
                IsDone = !_routine.MoveNext();
            }

            return !IsDone;
        }

        private static bool IsHeld(object yielded) {
            switch (yielded) {
                case Coroutine coroutine:
                    return !coroutine.IsDone;
                case AsyncOperation operation:
                    return !operation.IsDone;
                case WaitForSecondsRealtime wait:
                    return wait.KeepWaiting;
                default:
                    return false;
            }
        }
    }

    public class AsyncOperation {
        private readonly Action _action;
        internal bool IsDone;

        internal AsyncOperation(Action action) {
            _action = action;
        }

        internal void Complete() {
            _action();
            IsDone = true;
        }
    }

    public class WaitForSecondsRealtime {
        private readonly long _start = Stopwatch.GetTimestamp();
        private readonly float _seconds;

        public WaitForSecondsRealtime(float time) {
            _seconds = time;
        }

        internal bool KeepWaiting => Stopwatch.GetElapsedTime(_start).TotalSeconds < _seconds;
    }
}
