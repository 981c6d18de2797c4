/*
 * Checks motion reporting end to end through the helper library. A toy that supports reporting is
 * announced when it connects, and switching the mode sends a pair of commands. After a frame,
 * reports pushed from the helper reach the listener, and removing the listener or turning the mode
 * off stops them. The plug-in's state is shared with the other tests through Plugin's single boot.
 */
using System.Collections.Generic;
using Brilenor.Bridge;
using Brilenor.UnityKit.OSX;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Brilenor.Tests
{
    public class DataReportingTests
    {
        private readonly BrilenorOSXTools tools = Plugin.Tools;

        [Fact]
        public void ToysThatReportDataCarryTheirReportsToListeners()
        {
            var enabled = new List<string>();
            var reports = new List<(string, BrilenorDataReportingEventType, int, int)>();
            UnityAction<string, BrilenorDataReportingEventType, int, int> listener = (id, mode, time, value) => reports.Add((id, mode, time, value));
            BrilenorOSXTools.onGetToyDataReportingEnabled.AddListener(enabled.Add);

            Plugin.Connect("swirl1", "dive1");
            Assert.Equal(new[] { "swirl1" }, enabled);
            Assert.True(BrilenorOSXTools.allToys.Find(toy => toy.identifier == "swirl1").isSupportDataReporting);
            Assert.False(BrilenorOSXTools.allToys.Find(toy => toy.identifier == "dive1").isSupportDataReporting);

            tools.SetDataReportingMode("swirl1", true);
            Assert.Equal(new[] { "501 1", "502 1" }, Plugin.Sent("swirl1"));
            tools.AddDataReportingListener("swirl1", listener);
            Plugin.sendToyReport("swirl1", 1, 3, "12");
            Plugin.sendToyReport("swirl1", 4, 5, "31");
            Plugin.sendToyReport("swirl1", 4, 6, "30");
            EngineHost.Frame();
            // Mode 1 passes its value unchanged (12), while mode 4 values come out halved with
            // integer division, 31 to 15 and 30 to 15; only the 31 report adds a SHAKE_TIMES count
            // of 1 at its time 5.
            Assert.Equal(new[]
            {
                ("swirl1", (BrilenorDataReportingEventType)1, 3, 12),
                ("swirl1", (BrilenorDataReportingEventType)4, 5, 15),
                ("swirl1", BrilenorDataReportingEventType.SHAKE_TIMES, 5, 1),
                ("swirl1", (BrilenorDataReportingEventType)4, 6, 15),
            }, reports);

            tools.RemoveDataReportingListener("swirl1", listener);
            Plugin.sendToyReport("swirl1", 1, 7, "2");
            EngineHost.Frame();
            Assert.Equal(4, reports.Count);

            tools.SetDataReportingMode("swirl1", false);
            Assert.Equal(new[] { "501 0", "502 0" }, Plugin.Sent("swirl1"));
            // With reporting off, the helper's sendToyReport is expected to return 0.
            Assert.Equal(0, Plugin.sendToyReport("swirl1", 1, 8, "2"));

            // For an unknown toy, SetDataReportingMode sends no line at all to the helper.
            tools.SetDataReportingMode("nobody", true);
            Assert.Empty(Plugin.TakeLines());
        }
    }
}
