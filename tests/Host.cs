/*
 * Builds a Unity container holding a document with an open case, the options and a unit table,
 * then constructs the plug-in against it and initializes it. Tests call the plug-in's two
 * non-public import steps through reflection and read values from the result tables. AssayXml
 * builds assay files by plain string concatenation. Tests nest its helpers the way the elements
 * nest in the file.
 */
using BelneLia.AspenFeedstockAssayManager.Infrastructure;
using ExternalAssayParser;
using Microsoft.Practices.Composite.Events;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// Set as CurrentCase of the registered document, so assays created by an import can be
        /// checked through this object.
        /// </summary>
        public readonly AfamCase Case = new AfamCase();
        /// <summary>
        /// Registered as this same instance, so tests change RunMode here after construction and
        /// expect the plug-in to act on it.
        /// </summary>
        public readonly AfamOptions Options = new AfamOptions();
        public readonly ExternalAssayParserIntegrator PlugIn;

        public Host()
        {
            IUnityContainer container = new UnityContainer();
            IEventAggregator eventAggregator = new EventAggregator();
            // The document shares the event aggregator that is passed to the plug-in.
            container.RegisterInstance<IAfamDocument>(new AfamDocument(eventAggregator) { CurrentCase = Case });
            container.RegisterInstance<IAfamOptions>(Options);
            container.RegisterInstance<IAfamUnitTable>(new AfamUnitTable());
            PlugIn = new ExternalAssayParserIntegrator(container, eventAggregator);
            // Runs once here so every test starts with a loaded plug-in; PlugInTests calls it
            // again and expects true.
            PlugIn.Initialize(null);
        }

        public List<IAfamAssay> ConvertXMLToAssay(string fileName)
        {
            // The non-public method's result is cast to the list type the tests index into.
            return (List<IAfamAssay>)Call("ConvertXMLToAssay", fileName);
        }

        public void AttachDefaultFp2Assay(List<IAfamAssay> assays)
        {
            // The method's return value is dropped; tests check the assays and the case
            // afterwards.
            Call("AttachDefaultFp2Assay", assays);
        }

        /// <summary>
        /// Writes the text to a new temporary file and imports it.
        /// </summary>
        public List<IAfamAssay> Import(string xml)
        {
            // GetTempFileName creates an empty file with a unique name; the file is not deleted
            // afterwards.
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, xml);
            return ConvertXMLToAssay(fileName);
        }

        /// <summary>
        /// The value of the property (or component) in the named cut of the table.
        /// </summary>
        public static double Value(IAfamPropertiesForCutsTable table, string cutName, string name)
        {
            // Single throws when the cut is missing or appears twice, so a test fails instead of
            // reading the wrong cut.
            IAfamCutDescription cut = table.Cuts.Cuts.Single(each => each.Name == cutName);
            // Matching the parameter's string value as well finds components, e.g. "Ethane", whose
            // property name is a composition but whose parameter holds the component name.
            IAfamPropertyInstance instance = table.Properties.PropertyInstances.Single(each => each.Property.Name == name || each.Parameter.StringValue == name);
            // Reads the SI value, so 0.85 g/cm3 in a file is compared as 850.
            return table.CreateAt(cut, instance).ValueSI;
        }

        private object Call(string name, object argument)
        {
            // The name must match exactly one non-public instance method; an overload would make
            // GetMethod throw AmbiguousMatchException.
            MethodInfo method = typeof(ExternalAssayParserIntegrator).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                return method.Invoke(PlugIn, new object[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so tests see the plug-in's own exception.
                throw ex.InnerException;
            }
        }
    }
}

namespace Tests
{
    /// <summary>
    /// Builds the parts of an assay XML file.
    /// </summary>
    public static class AssayXml
    {
        /// <summary>
        /// With no assays the result is an empty root element.
        /// </summary>
        public static string AssayFile(params string[] assays)
        {
            return "<RefineryAssays>" + string.Concat(assays) + "</RefineryAssays>";
        }

        public static string Assay(string name, params string[] parts)
        {
            // Parts follow the name in the order given, so a SourceType element, Bulk and Cuts can
            // be passed in.
            return "<RefineryAssay><RefineryAssayName><Value>" + name + "</Value></RefineryAssayName>" + string.Concat(parts) + "</RefineryAssay>";
        }

        public static string Bulk(params string[] properties)
        {
            return "<BulkProperties>" + string.Concat(properties) + "</BulkProperties>";
        }

        /// <summary>
        /// Bulk values nest as Value/Value with the optional Unit inside the outer Value, unlike
        /// cut properties, which use InputValue.
        /// </summary>
        public static string BulkProperty(string name, string value, string unit = null)
        {
            return "<BulkProperty Name=\"" + name + "\"><Value><Value>" + value + "</Value>" + Unit(unit) + "</Value></BulkProperty>";
        }

        public static string Cuts(params string[] cuts)
        {
            // All cuts go into a single plant data group.
            return "<PlantDataGroups><PlantDataGroup><Cuts>" + string.Concat(cuts) + "</Cuts></PlantDataGroup></PlantDataGroups>";
        }

        public static string Cut(string name, params string[] properties)
        {
            return "<Cut Name=\"" + name + "\"><Properties>" + string.Concat(properties) + "</Properties></Cut>";
        }

        /// <summary>
        /// A cut property; a null value leaves out InputValue/Value.
        /// </summary>
        public static string Property(string name, string value, string unit = null)
        {
            // With a null value and a null unit, InputValue is empty; tests use this for a cut
            // point without a value.
            return "<Property Name=\"" + name + "\"><InputValue>" + (value == null ? "" : "<Value>" + value + "</Value>") + Unit(unit) + "</InputValue></Property>";
        }

        private static string Unit(string unit)
        {
            // A null unit leaves out the element, so the import must fall back to the mapping's
            // unit.
            return unit == null ? "" : "<Unit>" + unit + "</Unit>";
        }
    }
}
