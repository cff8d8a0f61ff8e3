// Stand-in for the host's utility classes: the import log, the XML helper, the printing of special
// temperatures and the component list handed to a new fluid package.
using BelneLia.AspenFeedstockAssayManager.Infrastructure;
using Microsoft.Practices.Composite.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Unity;

namespace BelneLia.AspenFeedstockAssayManager.Utility
{
    /// <summary>
    /// The log of the running command, shown to the user when the command ends.
    /// </summary>
    public static class AFAMLogHelper
    {
        private static readonly List<string> lines = new List<string>();

        public static void ClearLog()
        {
            lines.Clear();
        }

        public static void AddLog(string line)
        {
            lines.Add(line);
        }

        public static void AddLog(List<string> newLines)
        {
            lines.AddRange(newLines);
        }

        public static string GetFullLog()
        {
            return string.Join(Environment.NewLine, lines);
        }
    }

    public class AFAMXmlDataHelper
    {
        /// <summary>
        /// The document element of the text, or null when the text is not XML.
        /// </summary>
        public XmlElement ParseElement(string text)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(text);
            }
            catch (XmlException)
            {
                return null;
            }
            return document.DocumentElement;
        }

        public List<XmlNode> GetSubNodesByName(XmlNode node, string name)
        {
            List<XmlNode> result = new List<XmlNode>();
            if (node != null)
            {
                result.AddRange(node.ChildNodes.OfType<XmlElement>().Where(child => child.Name == name));
            }
            return result;
        }

        public XmlNode GetSubNodeByName(XmlNode node, string name)
        {
            return GetSubNodesByName(node, name).FirstOrDefault();
        }

        public XmlNode GetSubNodeByPath(XmlNode node, List<string> path)
        {
            foreach (string name in path)
            {
                node = GetSubNodeByName(node, name);
            }
            return node;
        }

        /// <summary>
        /// The attribute's value, or "" when the node has no such attribute.
        /// </summary>
        public string GetAttributesValue(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? "" : attribute.Value;
        }
    }

    public static class AFAMUtility
    {
        /// <summary>
        /// "IBP" or "FBP" for the predefined bounds, else the number as text.
        /// </summary>
        public static string ConvertSpecialValueToString(double value)
        {
            if (Math.Abs(value - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.TOL)
            {
                return "IBP";
            }
            if (Math.Abs(value - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.TOL)
            {
                return "FBP";
            }
            return value.ToString();
        }
    }

    public static class AFAMComponentmapUtility
    {
        /// <summary>
        /// An XML list of the components that the assay's component data names, for a new fluid
        /// package.
        /// </summary>
        public static string GetFpInfosForHysysFromAssay(IAfamAssay assay, IUnityContainer container, IEventAggregator eventAggregator)
        {
            XElement components = new XElement("Components");
            foreach (IAfamPropertyInstance instance in assay.ComponentData.Properties.PropertyInstances)
            {
                components.Add(new XElement("Component", new XAttribute("Name", instance.Parameter.StringValue)));
            }
            return components.ToString();
        }
    }
}
