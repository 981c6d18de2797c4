/*
 * Starts the macOS tools once, before the first scene loads, and only when running in the macOS
 * editor or a macOS player.
 */
using UnityEngine;
using UnityEngine.Events;
using Brilenor.Bridge;

namespace Brilenor.UnityKit.OSX
{
    public class BrilenorOSX
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static public void AwakeOSXTools()
        {
            // On any other platform this method does nothing.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                BrilenorOSXTools.SceneAwake();
            }
        }
    }
}
