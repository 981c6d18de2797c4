// Stand-in for the Unity engine (UnityEngine), which can't run here: only the members the plug-in
// calls, plus EngineHost, which does the host's part (start, frames, quit).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public class Object
    {
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        public GameObject(string name) { }

        public GameObject gameObject => this;

        /// <summary>Creates the behaviour and calls its Awake at once, as Unity does.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T behaviour = new T();
            EngineHost.behaviours.Add(behaviour);
            EngineHost.Send(behaviour, "Awake");
            return behaviour;
        }
    }

    public class MonoBehaviour : Object
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutine.Step();
            if (!coroutine.done)
            {
                EngineHost.coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal readonly IEnumerator routine;
        internal bool done;
        internal float resumeAt;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        /// <summary>Runs the routine up to its next yield: null waits a frame, WaitForSeconds that long.</summary>
        internal void Step()
        {
            done = !routine.MoveNext();
            resumeAt = !done && routine.Current is WaitForSeconds wait ? Time.realtimeSinceStartup + wait.seconds : 0;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
    }

    public static class Application
    {
        /// <summary>The stand-in is the macOS player that the plug-in is built for.</summary>
        public static RuntimePlatform platform => RuntimePlatform.OSXPlayer;

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public enum RuntimeInitializeLoadType
    {
        BeforeSceneLoad = 1,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Mathf
    {
        public static float Ceil(float f) => (float)Math.Ceiling(f);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine(message);
    }
}
