// Stand-in for the Unity engine: the host's part, which the engine itself does in a game. Starts the
// plug-in, runs frames and quits; a program that loads the plug-in calls it.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Calls each static [RuntimeInitializeOnLoadMethod] method of the plug-in's assembly.</summary>
        public static void Start(Assembly plugin)
        {
            foreach (System.Type type in plugin.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                    {
                        method.Invoke(null, null);
                    }
                }
            }
        }

        /// <summary>One frame: Update of each live behaviour, then one step of each running coroutine.</summary>
        public static void Frame()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                Send(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && Time.realtimeSinceStartup >= coroutine.resumeAt)
                {
                    coroutine.Step();
                }
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
        }

        /// <summary>Quitting: OnApplicationQuit of each behaviour.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                Send(behaviour, "OnApplicationQuit");
            }
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        }
    }
}
