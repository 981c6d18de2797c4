/*
 * Checks the boot: a single shared tools instance, the helper callback registered during start,
 * and type lookup in the command table.
 */
using Brilenor.Bridge;
using Brilenor.UnityKit.OSX;
using Xunit;

namespace Brilenor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartCreatesToolsRegistersCallbackAndReadsTheTable()
        {
            BrilenorOSXTools tools = Plugin.Tools;

            Assert.NotNull(tools);
            Assert.Same(tools, BrilenorOSXTools.GetInstance());
            Assert.Contains("setUnityCallback", Plugin.BootLines);
            Assert.Equal(new[] { BrilenorCommandType.VIBTATE, BrilenorCommandType.VIBTATE1, BrilenorCommandType.VIBTATE2 },
                tools.GetSupportCommandsByType("Twin"));
            // "twin" and "TW" give the very same array instance, while an unknown type gives null.
            Assert.Same(tools.GetSupportCommandsByType("twin"), tools.GetSupportCommandsByType("TW"));
            Assert.Null(tools.GetSupportCommandsByType("nothing"));
        }
    }
}
