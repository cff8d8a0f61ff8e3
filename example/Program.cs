using BelneLia.AspenFeedstockAssayManager.Infrastructure;
using BelneLia.AspenFeedstockAssayManager.UI.Infrastructure;
using ExternalAssayParser;
using Microsoft.Practices.Composite.Events;
using System;
using Unity;

namespace Example
{
    /// <summary>
    /// Does the host's part: registers a document with an open case, the options and the unit table,
    /// loads the plug-in and lists its ribbon buttons. The commands open WPF dialogs, so none is run.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            IUnityContainer container = new UnityContainer();
            IEventAggregator eventAggregator = new EventAggregator();
            container.RegisterInstance<IAfamDocument>(new AfamDocument(eventAggregator) { CurrentCase = new AfamCase() });
            container.RegisterInstance<IAfamOptions>(new AfamOptions());
            container.RegisterInstance<IAfamUnitTable>(new AfamUnitTable());

            ExternalAssayParserIntegrator plugIn = new ExternalAssayParserIntegrator(container, eventAggregator);
            Console.WriteLine("Initialize: " + plugIn.Initialize(null));
            foreach (IAfamPlugInCommand command in plugIn.GetUICommandList())
            {
                Console.WriteLine(string.Join(" | ", command.TabItemName, command.GroupItemName, command.ControlItemName, command.ControlItemDisplayName, command.sToolTip));
            }
            plugIn.Exit();
        }
    }
}
