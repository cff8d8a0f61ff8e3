using BelneLia.AspenFeedstockAssayManager.Infrastructure;
using ExternalAssayParser;
using Microsoft.Practices.Composite.Events;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Unity;
using Xunit;

// The log and the maps are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The plug-in loaded as the example loads it, with a case open, and its two private import steps.
    /// </summary>
    public class Host
    {
        public readonly AfamCase Case = new AfamCase();
        public readonly AfamOptions Options = new AfamOptions();
        public readonly ExternalAssayParserIntegrator PlugIn;

        public Host()
        {
            IUnityContainer container = new UnityContainer();
            IEventAggregator eventAggregator = new EventAggregator();
            container.RegisterInstance<IAfamDocument>(new AfamDocument(eventAggregator) { CurrentCase = Case });
            container.RegisterInstance<IAfamOptions>(Options);
            container.RegisterInstance<IAfamUnitTable>(new AfamUnitTable());
            PlugIn = new ExternalAssayParserIntegrator(container, eventAggregator);
            PlugIn.Initialize(null);
        }

        public List<IAfamAssay> ConvertXMLToAssay(string fileName)
        {
            return (List<IAfamAssay>)Call("ConvertXMLToAssay", fileName);
        }

        public void AttachDefaultFp2Assay(List<IAfamAssay> assays)
        {
            Call("AttachDefaultFp2Assay", assays);
        }

        /// <summary>
        /// Writes the text to a new temporary file and imports it.
        /// </summary>
        public List<IAfamAssay> Import(string xml)
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, xml);
            return ConvertXMLToAssay(fileName);
        }

        private object Call(string name, object argument)
        {
            MethodInfo method = typeof(ExternalAssayParserIntegrator).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                return method.Invoke(PlugIn, new object[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
