/*
 * Checks that the loaded plug-in offers three distinct ribbon commands in one tab and group. Also
 * checks that the two event types deliver their path string to subscribers.
 */
using BelneLia.AspenFeedstockAssayManager.UI.Infrastructure;
using ExternalAssayParser;
using Microsoft.Practices.Composite.Events;
using System.Linq;
using Xunit;

namespace Tests
{
    public class PlugInTests
    {
        [Fact]
        public void LoadGivesTheThreeRibbonButtons()
        {
            Host host = new Host();

            // This second Initialize call, after the one in Host, is still expected to return
            // true.
            Assert.True(host.PlugIn.Initialize(null));
            IAfamPlugInCommand[] buttons = host.PlugIn.GetUICommandList().ToArray();
            // Expected in this order: Import, ExportMapping, ReplaceMapping.
            Assert.Equal(new[] { "Import", "ExportMapping", "ReplaceMapping" }, buttons.Select(button => button.ControlItemName));
            Assert.All(buttons, button =>
            {
                Assert.Equal("AFAMTabHome", button.TabItemName);
                Assert.Equal("SpiralXML", button.GroupItemName);
                Assert.NotNull(button.ImplementCommand);
            });
            // Each button has its own command object.
            Assert.Equal(3, buttons.Select(button => button.ImplementCommand).Distinct().Count());
            host.PlugIn.Exit();
        }

        [Fact]
        public void TheTwoEventsCarryAPathToOtherModules()
        {
            // A separate aggregator is used, so no plug-in is involved. The check right after
            // publishing relies on synchronous delivery.
            IEventAggregator eventAggregator = new EventAggregator();
            string received = null;
            // The first handler assigns and the second appends, so the result also shows the order
            // of publishing.
            eventAggregator.GetEvent<AssayFileUpdateEvent>().Subscribe(path => received = "assay " + path);
            eventAggregator.GetEvent<PriceImportFileEvent>().Subscribe(path => received += ", prices " + path);

            eventAggregator.GetEvent<AssayFileUpdateEvent>().Publish("a.xml");
            eventAggregator.GetEvent<PriceImportFileEvent>().Publish("p.csv");

            Assert.Equal("assay a.xml, prices p.csv", received);
        }
    }
}
