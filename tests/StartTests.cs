/*
 * Checks that an opened drawing gets one event source per registered built-in type, in
 * registration order.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.MacroRecorder;
using Xunit;

namespace AcMr.Tests
{
    public class StartTests : HostTest
    {
        [Fact]
        public void StartedPluginGivesAnOpenedDrawingOneSourceOfEachBuiltInType()
        {
            EventSourceManager sources = (EventSourceManager)Data(Doc).EventSourceManager;

            // Eleven built-in types are expected, and the manager's order must match
            // Services.EventSourceTypes.
            Assert.Equal(11, sources.Count);
            Assert.Equal(Services.EventSourceTypes, sources.Select(s => s.GetType()));
            Assert.Contains(typeof(CommandLineEventSource), sources.Select(s => s.GetType()));
        }
    }
}
