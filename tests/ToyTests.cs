/*
 * Checks the toy life cycle against the helper library and toys.txt, the listing the tests read to
 * know which toys a search should find. A repeated search finds each toy once, and stop search and
 * quit reach the helper. Connect reports a state and a type per toy, disconnect stops a running
 * send, and battery and type requests answer after a frame. Listeners are added to static events
 * and these tests never remove them, so they keep collecting during later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brilenor.Bridge;
using Brilenor.UnityKit.OSX;
using UnityEngine;
using Xunit;

namespace Brilenor.Tests
{
    public class ToyTests
    {
        private readonly BrilenorOSXTools tools = Plugin.Tools;

        [Fact]
        public void SearchFindsEachListedToyOnce()
        {
            // Blank lines and lines starting with "#" are skipped, and the identifier is the first
            // comma-separated field.
            string[] listed = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "toys.txt"))
                .Where(line => line.Length > 0 && line[0] != '#').Select(line => line.Split(',')[0]).ToArray();

            // A second search must add no duplicates to allToys; FoundToys spans the whole run,
            // including each Connect's search, so the single-entry check holds across every
            // earlier search too.
            for (int search = 0; search < 2; search++)
            {
                tools.SearchToys();
                EngineHost.Frame();
                foreach (string id in listed)
                {
                    Assert.Single(BrilenorOSXTools.allToys, toy => toy.identifier == id);
                    Assert.Single(Plugin.FoundToys, found => found == id);
                }
            }
        }

        [Fact]
        public void StopSearchAndQuitReachTheHelper()
        {
            Plugin.TakeLines();
            tools.StopSearch();
            Assert.Equal(new[] { "stopSearch" }, Plugin.TakeLines());
            // On quit the helper receives stopSearch once more, and nothing else.
            EngineHost.Quit();
            Assert.Equal(new[] { "stopSearch" }, Plugin.TakeLines());
        }

        [Fact]
        public void ConnectReportsEachToyAndItsType()
        {
            var connects = new List<(string, int, string)>();
            var types = new List<(string, string)>();
            BrilenorOSXTools.onOSXConnectEvent.AddListener((id, state, reason) => connects.Add((id, state, reason)));
            BrilenorOSXTools.onOSXGetTypeEvent.AddListener((id, type) => types.Add((id, type)));

            // "nobody" fails to connect and reports state 0 with a reason, while buzz2 and swirl2
            // report 1 with an empty reason and raise one type event each, in connect order.
            Plugin.Connect("buzz2", "swirl2", "nobody");

            Assert.Contains(("buzz2", 1, ""), connects);
            Assert.Contains(("swirl2", 1, ""), connects);
            Assert.Equal(new[] { ("buzz2", "buzz"), ("swirl2", "swirl") }, types);
            BrilenorOSXToy buzz = BrilenorOSXTools.allToys.Find(toy => toy.identifier == "buzz2");
            // The toy's version and MAC address are filled in by the connect.
            Assert.Equal(("3", "A0:00:00:00:00:02"), (buzz.version, buzz.macAddress));
            Assert.True(tools.IsConnected("buzz2"));
            var (_, failed, reason) = Assert.Single(connects, connect => connect.Item1 == "nobody");
            Assert.Equal(0, failed);
            Assert.NotEmpty(reason);
            Assert.False(tools.IsConnected("nobody"));
        }

        [Fact]
        public void DisconnectEndsTheConnectionAndItsRunningSend()
        {
            var connects = new List<(string, int, string)>();
            BrilenorOSXTools.onOSXConnectEvent.AddListener((id, state, reason) => connects.Add((id, state, reason)));
            Plugin.Connect("xmachine1");
            // xmachine1 takes vibration as 404, and the 0.1 s on/off loop keeps sending until the
            // disconnect.
            tools.SendFunctions(Plugin.Ids("xmachine1"), Plugin.Commands((BrilenorCommandType.VIBTATE, 10)), 0, 0.1f, 0.1f);
            Plugin.RunFor(0.3f);
            Assert.Contains("404 10", Plugin.Sent("xmachine1"));

            tools.DisConnectToys(Plugin.Ids("xmachine1"));
            Plugin.RunFor(0.05f);
            // Disconnect reports state -1 with a reason, and no line reaches the toy afterwards,
            // so the running loop ended with the connection.
            var (_, state, reason) = connects.Last();
            Assert.Equal(-1, state);
            Assert.NotEmpty(reason);
            Assert.False(tools.IsConnected("xmachine1"));
            Plugin.TakeLines();
            Plugin.RunFor(0.4f);
            Assert.Empty(Plugin.Sent("xmachine1"));
        }

        [Fact]
        public void BatteryAndTypeAnswerOnDemand()
        {
            var batteries = new List<(string, int)>();
            var types = new List<(string, string)>();
            BrilenorOSXTools.onOSXGetBatteryEvent.AddListener((id, level) => batteries.Add((id, level)));
            BrilenorOSXTools.onOSXGetTypeEvent.AddListener((id, type) => types.Add((id, type)));
            Plugin.Connect("bloom1");
            // Connect already raised a type event, so it is cleared to count only the on-demand
            // answer.
            types.Clear();

            tools.SendFunctionWithoutValue("bloom1", BrilenorCommandType.GET_BATTERY);
            tools.SendFunctionWithoutValue("bloom1", BrilenorCommandType.GET_DEVICETYPE);
            // One frame is enough for both answers, and the battery level 55 is also stored on the
            // toy in allToys.
            EngineHost.Frame();

            Assert.Equal(new[] { ("bloom1", 55) }, batteries);
            Assert.Equal(55, BrilenorOSXTools.allToys.Find(toy => toy.identifier == "bloom1").battery);
            Assert.Equal(new[] { ("bloom1", "bloom") }, types);
        }
    }
}
