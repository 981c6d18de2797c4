using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Brilenor.Bridge;
using Brilenor.UnityKit.OSX;
using UnityEngine;
using Xunit;

// The plug-in's state is static: one boot for the whole run, and one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brilenor.Tests
{
    /// <summary>Boots the plug-in once, as the host does, and reaches the toys through the native stand-in.</summary>
    static class Plugin
    {
        public static readonly BrilenorOSXTools Tools;
        /// <summary>What the helper got during the boot.</summary>
        public static readonly string[] BootLines;
        /// <summary>Each toy that onOSXGetToysEvent reported since the boot.</summary>
        public static readonly List<string> FoundToys = new List<string>();

        [DllImport("VelraRel")]
        static extern IntPtr takeReceivedLines();
        [DllImport("VelraRel")]
        public static extern int sendToyReport(string toyId, int mode, int time, string value);

        static Plugin()
        {
            EngineHost.Start(typeof(BrilenorOSX).Assembly);
            Tools = BrilenorOSXTools.Instance;
            // A collection may come at any time: the helper's callback must outlive it.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            BootLines = TakeLines();
            BrilenorOSXTools.onOSXGetToysEvent.AddListener(toy => FoundToys.Add(toy.identifier));
        }

        public static string[] TakeLines()
        {
            return Marshal.PtrToStringUTF8(takeReceivedLines()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>What reached one toy since the last take: "type value", or the multiply text.</summary>
        public static List<string> Sent(string toyId)
        {
            return TakeLines().Where(line => line.StartsWith("send") && line.Split(' ')[1] == toyId)
                .Select(line => line.Substring(line.IndexOf(' ', line.IndexOf(' ') + 1) + 1)).ToList();
        }

        public static void RunFor(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            do
            {
                EngineHost.Frame();
                Thread.Sleep(10);
            } while (Time.realtimeSinceStartup < end);
        }

        public static List<BrilenorCommand> Commands(params (BrilenorCommandType type, int value)[] commands)
        {
            return commands.Select(c => new BrilenorCommand { type = c.type, value = c.value }).ToList();
        }

        public static List<string> Ids(params string[] ids) => ids.ToList();

        public static void Connect(params string[] toyIds)
        {
            Tools.SearchToys();
            Tools.ConnectToys(toyIds.ToList());
            RunFor(0.05f);
            TakeLines();
        }
    }
}
