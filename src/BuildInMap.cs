/*
 * Keeps a shared mapping from the names an assay file uses to the host's properties, and from cut
 * names to their temperature bounds, and saves it to or loads it from XML. The two dictionaries
 * are static, so every BuildInMap instance and any code reading them directly sees the same maps,
 * and DeserializeMap replaces them for all of them. SerializeMap writes each entry as an element
 * whose attributes hold its non-null fields, and DeserializeMap reads those attributes back, so a
 * field left null comes back null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ExternalAssayParser
{
    /// <summary>
    /// Where a property name of an assay file goes: the host's property, its unit, its parameter
    /// and the parameter's unit, and the method.
    /// </summary>
    public class AFAMIndepProp
    {
        public string PropertyName { get; set; }
        public string PropertyUnit { get; set; }
        /// <summary>
        /// ParameterValue holds either a number as text, read with ParameterUnit ("40" with "C"),
        /// or a component name such as "Methane", as the built-in entries show.
        /// </summary>
        public string ParameterValue { get; set; }
        public string ParameterUnit { get; set; }
        public string Method { get; set; }
    }

    /// <summary>
    /// A cut's name and bounds as text: "IBP", "FBP" or a temperature in °C.
    /// </summary>
    public class AFAMCutData
    {
        public string CutName { get; set; }
        public string LowerTemperature { get; set; }
        public string UpperTemperature { get; set; }
    }

    /// <summary>
    /// The property and cut mapping that the import reads, built in and replaceable from a file.
    /// </summary>
    public class BuildInMap
    {
        /// <summary>
        /// Keyed by the name as it appears in the assay file; several keys can share one
        /// PropertyName, as the four "MassComposition" entries do, and differ only in
        /// ParameterValue.
        /// </summary>
        public static Dictionary<string, AFAMIndepProp> propMap = new Dictionary<string, AFAMIndepProp>()
        {
            { "Density", new AFAMIndepProp() { PropertyName = "Density", PropertyUnit = "kg/m3" } },
            { "Sulphur", new AFAMIndepProp() { PropertyName = "Sulfur", PropertyUnit = "wt%" } },
            { "Mass Yield", new AFAMIndepProp() { PropertyName = "MassYield", PropertyUnit = "wt%" } },
            { "Viscosity at 40C", new AFAMIndepProp() { PropertyName = "KinematicViscosity", PropertyUnit = "cSt", ParameterValue = "40", ParameterUnit = "C" } },
            { "Methane", new AFAMIndepProp() { PropertyName = "MassComposition", PropertyUnit = "wt%", ParameterValue = "Methane" } },
            { "Ethane", new AFAMIndepProp() { PropertyName = "MassComposition", PropertyUnit = "wt%", ParameterValue = "Ethane" } },
            { "Propane", new AFAMIndepProp() { PropertyName = "MassComposition", PropertyUnit = "wt%", ParameterValue = "Propane" } },
            { "n-Butane", new AFAMIndepProp() { PropertyName = "MassComposition", PropertyUnit = "wt%", ParameterValue = "n-Butane" } }
        };

        /// <summary>
        /// Neighbouring cuts meet at the same bound: C1_C4 ends at "36" and C5S starts there.
        /// </summary>
        public static Dictionary<string, AFAMCutData> cutMap = new Dictionary<string, AFAMCutData>()
        {
            { "C1_C4", new AFAMCutData() { CutName = "C1_C4", LowerTemperature = "IBP", UpperTemperature = "36" } },
            { "C5S", new AFAMCutData() { CutName = "C5S", LowerTemperature = "36", UpperTemperature = "FBP" } }
        };

        /// <summary>
        /// Writes both maps to an XML file that a person can edit.
        /// </summary>
        public void SerializeMap(string fileName)
        {
            // An entry comes out as, for example, <Property Name="Density" PropertyName="Density"
            // PropertyUnit="kg/m3" />, because Attribute gives null for unset fields and XElement
            // skips null content; Save overwrites an existing file.
            new XElement("Mapping",
                new XElement("Properties", propMap.Select(entry => new XElement("Property",
                    Attribute("Name", entry.Key),
                    Attribute("PropertyName", entry.Value.PropertyName),
                    Attribute("PropertyUnit", entry.Value.PropertyUnit),
                    Attribute("ParameterValue", entry.Value.ParameterValue),
                    Attribute("ParameterUnit", entry.Value.ParameterUnit),
                    Attribute("Method", entry.Value.Method)))),
                new XElement("Cuts", cutMap.Select(entry => new XElement("Cut",
                    Attribute("Name", entry.Key),
                    Attribute("LowerTemperature", entry.Value.LowerTemperature),
                    Attribute("UpperTemperature", entry.Value.UpperTemperature))))).Save(fileName);
        }

        /// <summary>
        /// Replaces both maps with the ones in a file that SerializeMap wrote; a file that is not a
        /// mapping leaves them as they are.
        /// </summary>
        public void DeserializeMap(string fileName)
        {
            XElement root = null;
            try
            {
                // Malformed XML throws XmlException, which is caught so that it ends in the same
                // InvalidDataException as a wrong root; a missing file or other I/O error is not
                // caught and propagates.
                root = XElement.Load(fileName);
            }
            catch (XmlException)
            {
            }
            // The string converts implicitly to an XName with no namespace, so a root element in a
            // namespace does not match.
            if (root == null || root.Name != "Mapping")
            {
                throw new InvalidDataException(string.Format("The file {0} is not a property and cut mapping.", fileName));
            }
            // ToDictionary throws on a repeated Name and on a Property without a Name attribute (a
            // null key); both maps are built before either is assigned, so such a failure leaves
            // the current maps in place.
            Dictionary<string, AFAMIndepProp> props = root.Elements("Properties").Elements("Property").ToDictionary(
                node => (string)node.Attribute("Name"),
                node => new AFAMIndepProp()
                {
                    PropertyName = (string)node.Attribute("PropertyName"),
                    PropertyUnit = (string)node.Attribute("PropertyUnit"),
                    ParameterValue = (string)node.Attribute("ParameterValue"),
                    ParameterUnit = (string)node.Attribute("ParameterUnit"),
                    Method = (string)node.Attribute("Method")
                });
            Dictionary<string, AFAMCutData> cuts = root.Elements("Cuts").Elements("Cut").ToDictionary(
                node => (string)node.Attribute("Name"),
                node => new AFAMCutData()
                {
                    CutName = (string)node.Attribute("Name"),
                    LowerTemperature = (string)node.Attribute("LowerTemperature"),
                    UpperTemperature = (string)node.Attribute("UpperTemperature")
                });
            propMap = props;
            cutMap = cuts;
        }

        private static XAttribute Attribute(string name, string value)
        {
            // Returning null rather than an empty attribute is what lets the XElement constructor
            // leave the attribute out.
            return value == null ? null : new XAttribute(name, value);
        }
    }
}
