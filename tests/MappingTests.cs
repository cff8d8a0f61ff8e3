/*
 * Tests the static property and cut maps: exporting to a file, replacing from it, rejecting files
 * that are not mappings, and editing propMap directly before an import. The constructor saves the
 * built-in mapping to a temporary file and Dispose loads it back. This way, changes made by one
 * test do not reach the next.
 */
using BelneLia.AspenFeedstockAssayManager.Infrastructure;
using BelneLia.AspenFeedstockAssayManager.Utility;
using ExternalAssayParser;
using System;
using System.IO;
using Xunit;
using static Tests.AssayXml;

namespace Tests
{
    /// <summary>
    /// The maps are static: each test keeps the built-in mapping in a file and replaces the maps
    /// from it at the end.
    /// </summary>
    public class MappingTests : IDisposable
    {
        private readonly string builtIn = Path.GetTempFileName();

        public MappingTests()
        {
            // Saved before any test changes the maps.
            new BuildInMap().SerializeMap(builtIn);
            AFAMLogHelper.ClearLog();
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, even a failed one, so the maps are restored.
            new BuildInMap().DeserializeMap(builtIn);
        }

        [Fact]
        public void ExportedMappingEditedAndReplacedIsUsedByTheNextImport()
        {
            string fileName = Path.GetTempFileName();
            new BuildInMap().SerializeMap(fileName);
            // Renames the Density entry's file-side name to "Specific density" in the exported
            // text.
            File.WriteAllText(fileName, File.ReadAllText(fileName).Replace("<Property Name=\"Density\"", "<Property Name=\"Specific density\""));

            new BuildInMap().DeserializeMap(fileName);
            Host host = new Host();
            // The file gives both names: the new one should map to Density, and the old one should
            // now be unknown.
            IAfamAssay assay = host.Import(AssayFile(Assay("Crude", Bulk(BulkProperty("Specific density", "850"), BulkProperty("Density", "860")), Cuts(Cut("C5S", Property("Mass Yield", "90"))))))[0];

            // 850 comes from "Specific density", not the 860 given under "Density".
            Assert.Equal(850, Host.Value(assay.namedRawDataCuts["Input"], "WholeCrude", "Density"), 6);
            Assert.Equal(0.9, Host.Value(assay.namedRawDataCuts["Input"], "C5S", "MassYield"), 9);
            // The old name is now logged as unknown.
            Assert.EndsWith("These properties are not in the mapping:" + Environment.NewLine + "Density", AFAMLogHelper.GetFullLog());
        }

        [Fact]
        public void ReplacingFromAFileThatIsNotAMappingThrowsAndKeepsTheMaps()
        {
            string assayFile = Path.GetTempFileName();
            File.WriteAllText(assayFile, AssayFile(Assay("Crude")));
            string textFile = Path.GetTempFileName();
            File.WriteAllText(textFile, "not XML");
            // Count taken before the failed replacements, to show nothing changed.
            int properties = BuildInMap.propMap.Count;

            // Well-formed assay XML that is not a mapping, and text that is not XML, both throw
            // InvalidDataException.
            Assert.Contains("is not a property and cut mapping", Assert.Throws<InvalidDataException>(() => new BuildInMap().DeserializeMap(assayFile)).Message);
            Assert.Throws<InvalidDataException>(() => new BuildInMap().DeserializeMap(textFile));
            Assert.Equal(properties, BuildInMap.propMap.Count);
            Assert.True(BuildInMap.cutMap.ContainsKey("C1_C4"));
        }

        [Fact]
        public void MassAndVolumeCompositionOfAComponentStayApartAndAUnitlessPropertyTakesItsNumber()
        {
            // Maps to VolumeComposition with parameter Ethane, the same component as the built-in
            // mass entry "Ethane".
            BuildInMap.propMap["Ethane vol"] = new AFAMIndepProp() { PropertyName = "VolumeComposition", PropertyUnit = "%", ParameterValue = "Ethane" };
            // No PropertyUnit, so the file's "-" unit must leave 45 as it is.
            BuildInMap.propMap["Cetane index"] = new AFAMIndepProp() { PropertyName = "CetaneIndex" };

            IAfamAssay assay = new Host().Import(AssayFile(Assay("Crude",
                Bulk(BulkProperty("Ethane vol", "2"), BulkProperty("Ethane", "1")),
                Cuts(Cut("C5S", Property("Cetane index", "45", "-"))))))[0];

            // 2 % by volume becomes 0.02 and 1 by mass becomes 0.01, kept as separate properties.
            Assert.Equal(0.02, Host.Value(assay.ComponentData, "WholeCrude", "VolumeComposition"), 9);
            Assert.Equal(0.01, Host.Value(assay.ComponentData, "WholeCrude", "MassComposition"), 9);
            Assert.Equal(45, Host.Value(assay.namedRawDataCuts["Input"], "C5S", "CetaneIndex"));
        }
    }
}
