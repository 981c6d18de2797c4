/*
 * Checks what the send methods put on the wire for each toy, read back as the "type value" lines
 * that Plugin.Sent cuts from the helper's log. Each test connects its toys first, and Connect
 * drains the lines up to that point. The tests then assert the order of the lines, which commands
 * a toy type takes, and how a duration, a loop and a pause play out over pumped frames. They also
 * check the result codes that onOSXCommandEvent carries.
 */
using System.Collections.Generic;
using System.Linq;
using Brilenor.Bridge;
using Brilenor.UnityKit.OSX;
using Xunit;

namespace Brilenor.Tests
{
    public class SendTests
    {
        private readonly BrilenorOSXTools tools = Plugin.Tools;

        [Fact]
        public void SendFunctionsSendsWhatTheToySupportsThenStops()
        {
            Plugin.Connect("buzz1");

            tools.SendFunctions(Plugin.Ids("buzz1"), Plugin.Commands((BrilenorCommandType.VIBTATE, 10), (BrilenorCommandType.ROTATE, 5)), 0.5f);
            // ROTATE leaves no line, so buzz1 takes vibration only, and a 101 0 goes out before
            // the 101 10.
            Assert.Equal(new[] { "101 0", "101 10" }, Plugin.Sent("buzz1"));
            Plugin.RunFor(0.7f);
            // Once the 0.5 s time has passed within the 0.7 s of frames, a single 101 0 stops the
            // motor.
            Assert.Equal(new[] { "101 0" }, Plugin.Sent("buzz1"));
        }

        [Fact]
        public void SendFunctionsHoldsUntilStoppedOrLoops()
        {
            Plugin.Connect("buzz1");

            // A time of 0 keeps the strength on with no stop of its own; StopAll then sends the
            // zero at once, with no frame in between.
            tools.SendFunctions(Plugin.Ids("buzz1"), Plugin.Commands((BrilenorCommandType.VIBTATE, 7)), 0);
            Plugin.RunFor(0.3f);
            Assert.Equal(new[] { "101 0", "101 7" }, Plugin.Sent("buzz1"));
            tools.StopAll(Plugin.Ids("buzz1"));
            Assert.Equal(new[] { "101 0" }, Plugin.Sent("buzz1"));

            // With 1 s in all, 0.2 s on and 0.2 s off, the lines after the leading zero that
            // Skip(1) drops alternate 9, 0, 9, 0, 9 and end on a stop, which is at least five
            // lines.
            tools.SendFunctions(Plugin.Ids("buzz1"), Plugin.Commands((BrilenorCommandType.VIBTATE, 9)), 1, 0.2f, 0.2f);
            Plugin.RunFor(1.2f);
            List<string> sent = Plugin.Sent("buzz1").Skip(1).ToList();
            Assert.True(sent.Count >= 5, string.Join(", ", sent));
            for (int i = 0; i < sent.Count - 1; i++)
            {
                Assert.Equal(i % 2 == 0 ? "101 9" : "101 0", sent[i]);
            }
            Assert.Equal("101 0", sent.Last());
        }

        [Fact]
        public void VibrateGoesOutAsTheToysTypeSays()
        {
            Plugin.Connect("twin1", "twin2", "flexer1");
            List<string> toys = Plugin.Ids("twin1", "twin2", "flexer1");

            tools.SendFunctions(toys, Plugin.Commands((BrilenorCommandType.VIBTATE, 10)), 0);
            List<string> sent = Plugin.TakeLines().ToList();
            // Vibration to twin1 goes out as one multiply text holding both motor strengths, while
            // twin2 gets three single commands, 113, 114 and 101, and never the multiply form;
            // flexer1's vibration goes out as 402.
            Assert.Equal("sendMultiplyCommand twin1 Multi:10:10;", sent.Last(line => line.Contains("twin1")));
            Assert.Equal(new[] { "sendCommand twin2 113 10", "sendCommand twin2 114 10", "sendCommand twin2 101 10" },
                sent.Where(line => line.Contains("twin2")).TakeLast(3));
            Assert.DoesNotContain(sent, line => line.StartsWith("sendMultiplyCommand twin2"));
            Assert.Equal("sendCommand flexer1 402 10", sent.Last(line => line.Contains("flexer1")));

            // VIBTATE1 and VIBTATE2 fill the two slots of the multiply text in that order, so 5
            // and 12 give Multi:5:12;.
            tools.SendFunctions(Plugin.Ids("twin1"), Plugin.Commands((BrilenorCommandType.VIBTATE1, 5), (BrilenorCommandType.VIBTATE2, 12)), 0);
            Assert.Equal("Multi:5:12;", Plugin.Sent("twin1").Last());
            tools.StopAll(toys);
        }

        [Fact]
        public void PresetPlaysItsStrengthsThenStops()
        {
            Plugin.Connect("buzz1");

            // Preset 3 for 1 s plays strength 20 after the leading zero and then stops; any later
            // line is only a zero.
            tools.SendPreset(Plugin.Ids("buzz1"), 3, 1);
            Plugin.RunFor(1.6f);

            List<string> sent = Plugin.Sent("buzz1");
            Assert.Equal(new[] { "101 0", "101 20", "101 0" }, sent.Take(3));
            Assert.All(sent.Skip(3), line => Assert.Equal("101 0", line));
        }

        [Fact]
        public void PatternPlaysStrengthsInOrderWithPumpAndDepthLevels()
        {
            Plugin.Connect("buzz1", "bloom1", "dive1");

            tools.SendPattern(Plugin.Ids("buzz1"), new List<BrilenorCommandType> { BrilenorCommandType.VIBTATE }, new List<int> { 5, 10, 15 }, 1, 100);
            tools.SendPattern(Plugin.Ids("bloom1"), new List<BrilenorCommandType> { BrilenorCommandType.VIBTATE, BrilenorCommandType.PUMP }, new List<int> { 5, 20 }, 1, 100);
            tools.SendPattern(Plugin.Ids("dive1"), new List<BrilenorCommandType> { BrilenorCommandType.DEPTH }, new List<int> { 5, 10, 20 }, 1, 100);
            Plugin.RunFor(1.5f);

            List<string> sent = Plugin.TakeLines().ToList();
            List<string> Toy(string id) => sent.Where(line => line.StartsWith("sendCommand " + id + " ")).Select(line => line.Split(' ', 3)[2]).ToList();
            // The Skip calls drop the lines sent before each pattern starts; bloom1's PUMP
            // strength 20 goes out as 108 level 2, and dive1's DEPTH strengths 5, 10 and 20 go out
            // as 503 levels 1, 2 and 3.
            Assert.Equal(new[] { "101 5", "101 10", "101 15" }, Toy("buzz1").Skip(1).Take(3));
            Assert.Equal(new[] { "108 2", "101 5", "101 20" }, Toy("bloom1").Skip(2).Take(3));
            Assert.Equal(new[] { "503 1", "503 2", "503 3" }, Toy("dive1").Skip(2).Take(3));
        }

        [Fact]
        public void PatternOnTwoMotorsSendsAtTheSlowerPace()
        {
            Plugin.Connect("twin2");

            // Ten strengths are offered over 1.5 s, but the two-motor toy is held to the slower
            // pace, so only 3 to 5 nonzero 101 lines are expected.
            tools.SendPattern(Plugin.Ids("twin2"), new List<BrilenorCommandType> { BrilenorCommandType.VIBTATE }, new List<int> { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 }, 1, 100);
            Plugin.RunFor(1.5f);

            // One pop each 0.21 s, not each 0.11 s.
            Assert.InRange(Plugin.Sent("twin2").Count(line => line.StartsWith("101 ") && line != "101 0"), 3, 5);
        }

        [Fact]
        public void StopAllEndsTheSendAndZeroesEveryMotor()
        {
            Plugin.Connect("trio1");
            // The 0.2 s on/off loop keeps sending, so StopAll has to end the loop as well as the
            // motors: trio1 gets a zero on 101, 113, 114 and 115, and nothing in the next 0.5 s.
            tools.SendFunctions(Plugin.Ids("trio1"), Plugin.Commands((BrilenorCommandType.VIBTATE, 10)), 0, 0.2f, 0.2f);
            Plugin.RunFor(0.1f);
            Plugin.TakeLines();

            tools.StopAll(Plugin.Ids("trio1"));
            List<string> sent = Plugin.Sent("trio1");
            Assert.Equal(new[] { "101 0", "113 0", "114 0", "115 0" }, sent.Distinct().OrderBy(line => line));
            Plugin.RunFor(0.5f);
            Assert.Empty(Plugin.Sent("trio1"));
        }

        [Fact]
        public void CommandResultsReachTheGame()
        {
            var results = new List<(string, int, string)>();
            BrilenorOSXTools.onOSXCommandEvent.AddListener((id, result, message) => results.Add((id, result, message)));
            Plugin.Connect("buzz1");

            // The helper answers strength 25 with result 0 and strength 10 with result 1, and each
            // reaches the listener with the command's name.
            tools.SendFunctions(Plugin.Ids("buzz1"), Plugin.Commands((BrilenorCommandType.VIBTATE, 25)), 0);
            Plugin.RunFor(0.05f);
            Assert.Equal(("buzz1", 0, "VIBTATE"), results.Last());
            tools.SendFunctions(Plugin.Ids("buzz1"), Plugin.Commands((BrilenorCommandType.VIBTATE, 10)), 0);
            Plugin.RunFor(0.05f);
            Assert.Equal(("buzz1", 1, "VIBTATE"), results.Last());
            // An unconnected toy gets -1 and a reason at once, with no frame needed, while a
            // battery request for it answers -1 with an empty identifier after a frame.
            tools.SendFunctions(Plugin.Ids("nobody"), Plugin.Commands((BrilenorCommandType.VIBTATE, 10)), 0);
            Assert.Equal(("nobody", -1, "the toy is not connected."), results.Last());
            tools.SendFunctionWithoutValue("nobody", BrilenorCommandType.GET_BATTERY);
            Plugin.RunFor(0.05f);
            Assert.Equal("", results.Last().Item1);
            Assert.Equal(-1, results.Last().Item2);

            results.Clear();
            // A pattern reports its result only once, with a ";" after the name, and not within
            // the first 0.3 s of frames.
            tools.SendPattern(Plugin.Ids("buzz1"), new List<BrilenorCommandType> { BrilenorCommandType.VIBTATE }, new List<int> { 25 }, 0.3f, 100);
            Plugin.RunFor(0.3f);
            Assert.DoesNotContain(results, r => r.Item2 == 0);
            Plugin.RunFor(0.6f);
            Assert.Equal(("buzz1", 0, "VIBTATE;"), Assert.Single(results, r => r.Item2 == 0));
        }
    }
}
