// The start: does the host's part, as Unity would, then what a scene script would do with the toys.
using System;
using System.Collections.Generic;
using System.Threading;
using Brilenor.Bridge;
using Brilenor.UnityKit.OSX;
using UnityEngine;

// Runs each [RuntimeInitializeOnLoadMethod] method of the plug-in's assembly, the step the host
// takes before any scene script runs, so it comes before GetInstance and the listeners.
EngineHost.Start(typeof(BrilenorOSX).Assembly);
BrilenorOSXTools tools = BrilenorOSXTools.GetInstance();

List<string> found = new List<string>();
// The identifiers collected here are what ConnectToys gets below, and they are only read after
// RunFor has pumped frames.
BrilenorOSXTools.onOSXGetToysEvent.AddListener(toy => { Console.WriteLine($"found {toy.identifier} ({toy.name}), rssi {toy.rssi}"); found.Add(toy.identifier); });
BrilenorOSXTools.onOSXConnectEvent.AddListener((id, state, reason) => Console.WriteLine($"connect {id}: {state} {reason}"));
BrilenorOSXTools.onOSXGetTypeEvent.AddListener((id, type) => Console.WriteLine($"type {id}: {type}"));
BrilenorOSXTools.onOSXGetBatteryEvent.AddListener((id, level) => Console.WriteLine($"battery {id}: {level}"));
BrilenorOSXTools.onOSXCommandEvent.AddListener((id, result, message) => Console.WriteLine($"command {id}: {result} {message}"));
BrilenorOSXTools.onGetToyDataReportingEnabled.AddListener(id => Console.WriteLine($"data reporting {id}"));

// Pumps frames at roughly 60 per second, sleeping 16 ms each, for the given wall-clock time;
// coroutines step only inside EngineHost.Frame, so each timed send needs these calls to move on.
void RunFor(float seconds)
{
    float end = Time.realtimeSinceStartup + seconds;
    while (Time.realtimeSinceStartup < end)
    {
        EngineHost.Frame();
        Thread.Sleep(16);
    }
}

tools.SearchToys();
RunFor(0.1f);
tools.StopSearch();
tools.ConnectToys(found);
RunFor(0.2f);
foreach (string id in found)
{
    tools.SendFunctionWithoutValue(id, BrilenorCommandType.GET_BATTERY);
}
RunFor(0.2f);
// Sends strength 10 to every found toy for 2 s; the 2.5 s of frames after it outlast that time, so
// the timed stop runs before StopAll.
tools.SendFunctions(found, new List<BrilenorCommand> { new BrilenorCommand { type = BrilenorCommandType.VIBTATE, value = 10 } }, 2);
RunFor(2.5f);
tools.StopAll(found);
RunFor(0.2f);
// Calls OnApplicationQuit on each behaviour, the host's last step.
EngineHost.Quit();
