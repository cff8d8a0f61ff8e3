/*
 * Imports assay XML built with AssayXml through a Host and checks the results. The checks cover
 * the returned assays, the assays in the case, values in the "Input" raw-data table and in the
 * component data, and the static log text. The cases include assay naming, unit conversion, cut
 * matching, skipped cuts, error logging and fluid package attachment. The last test calls the
 * plug-in's public cut-temperature helpers directly.
 */
using BelneLia.AspenFeedstockAssayManager.Infrastructure;
using BelneLia.AspenFeedstockAssayManager.Utility;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Xunit;
using static Tests.AssayXml;

namespace Tests
{
    public class ImportTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own Host and empty
        /// case.
        /// </summary>
        private readonly Host host = new Host();

        public ImportTests()
        {
            // The log is static; clearing it keeps lines from earlier tests out of the exact log
            // checks below.
            AFAMLogHelper.ClearLog();
        }

        private static IAfamPropertiesForCutsTable Input(IAfamAssay assay)
        {
            // Imported raw values are expected under the "Input" key.
            return assay.namedRawDataCuts["Input"];
        }

        [Fact]
        public void ImportTurnsEachRefineryAssayIntoAnAssayOfTheCase()
        {
            // Creating "Crude" first makes the imported name clash, so the first assay is expected
            // as "Crude - 1".
            host.Case.CreateAssay("Crude");

            List<IAfamAssay> assays = host.Import(AssayFile(
                Assay("Crude", Bulk(BulkProperty("Density", "850"))),
                Assay("Light", "<SourceType><Value>CSV</Value></SourceType>", Bulk(), Cuts())));

            Assert.Equal(new[] { "Crude - 1", "Light" }, assays.Select(assay => ((AfamAssay)assay).Name));
            // Two imported assays plus the one created above give 3.
            Assert.Equal(3, host.Case.Assays.Count);
            // With no SourceType element, "spiral" is expected; otherwise the SourceType value is
            // expected.
            Assert.Equal(new[] { "spiral", "CSV" }, assays.Select(assay => assay.Description.FromSource));
            // 850 with no unit is expected unchanged in SI, to 6 decimals.
            Assert.Equal(850, Host.Value(Input(assays[0]), "WholeCrude", "Density"), 6);
            Assert.Contains("Created assay Crude - 1.", AFAMLogHelper.GetFullLog());
        }

        [Fact]
        public void ValuesTakeTheFileUnitElseTheMappingUnitAndShareCutsByBounds()
        {
            IAfamAssay assay = host.Import(AssayFile(Assay("Crude",
                Bulk(BulkProperty("Density", "0.85", "g/cm3"), BulkProperty("Sulphur", "1.5")),
                Cuts(Cut("Naphtha", Property("Initial cut point", "36"), Property("Final cut point", "180"), Property("Density", "0.74", "g/cm3"), Property("Mass Yield", "20"), Property("Viscosity at 40C", "0.6"))))))[0];

            IAfamPropertiesForCutsTable input = Input(assay);
            // 0.85 g/cm3 times 1000 gives 850 kg/m3.
            Assert.Equal(850, Host.Value(input, "WholeCrude", "Density"), 6);
            // The file's "Sulphur" is expected under the property "Sulfur". Unitless 1.5 becoming
            // 0.015 means the mapping unit divides by 100.
            Assert.Equal(0.015, Host.Value(input, "WholeCrude", "Sulfur"), 9);
            Assert.Equal(740, Host.Value(input, "Naphtha", "Density"), 6);
            // 20 with no unit becomes 0.2 in the same way.
            Assert.Equal(0.2, Host.Value(input, "Naphtha", "MassYield"), 9);
            // 0.6 becomes 0.6E-6, a factor of 1e-6, as from mm²/s to m²/s.
            Assert.Equal(0.6E-6, Host.Value(input, "Naphtha", "KinematicViscosity"), 12);
            IAfamUnitValue celsius = AfamUnitTable.Temperature.FindValue("C");
            // The "40C" in the file name is expected as the viscosity parameter, 40 in Celsius.
            Assert.Equal(40, input.Properties.PropertyInstances.Single(each => each.Property.Name == "KinematicViscosity").Parameter.GetValueInUnits(celsius), 9);
            IAfamCutDescription naphtha = input.Cuts.Cuts.Single(cut => cut.Name == "Naphtha");
            // The cut's bounds come from Initial and Final cut point, read in Celsius.
            Assert.Equal(new[] { 36.0, 180.0 }, new[] { naphtha.LowerTemperature.GetValueInUnits(celsius), naphtha.UpperTemperature.GetValueInUnits(celsius) });
            // WholeCrude from the bulk properties plus Naphtha; no other cut is added.
            Assert.Equal(2, input.Cuts.Cuts.Count);
        }

        [Fact]
        public void CompositionUnderC1C4GoesToTheWholeCrudeComponentCutAndTheRestStaysInC1C4()
        {
            IAfamAssay assay = host.Import(AssayFile(Assay("Crude",
                Bulk(BulkProperty("Mass Yield", "100")),
                Cuts(Cut("C1_C4", Property("Ethane", "1.2", "wt%"), Property("Mass Yield", "3"))))))[0];

            // 1.2 wt% becomes 0.012 and is stored under WholeCrude in ComponentData, not under
            // C1_C4.
            Assert.Equal(0.012, Host.Value(assay.ComponentData, "WholeCrude", "Ethane"), 9);
            // The wt% unit gives a mass light-end basis.
            Assert.Equal("mass", assay.ComponentData.Cuts.Cuts.Single().LightBasis);
            // A bulk mass yield of 100 is expected as 1.
            Assert.Equal(1, Host.Value(Input(assay), "WholeCrude", "MassYield"), 9);
            // The cut's own mass yield stays under C1_C4 in Input: 3 becomes 0.03.
            Assert.Equal(0.03, Host.Value(Input(assay), "C1_C4", "MassYield"), 9);
        }

        [Fact]
        public void CutPointWithoutValueOrCutWithoutPropertiesSkipsTheCutAndTheFileGoesOn()
        {
            // Three bad cuts: one with no properties, one without an initial cut point value, and
            // one without a final cut point value.
            List<IAfamAssay> assays = host.Import(AssayFile(
                Assay("Crude", Bulk(), Cuts(
                    "<Cut Name=\"C1_C4\" />",
                    Cut("Residue", Property("Initial cut point", null), Property("Final cut point", "600"), Property("Density", "990")),
                    Cut("Gas oil", Property("Initial cut point", "350"), Property("Final cut point", null), Property("Density", "900")))),
                Assay("Next", Bulk(), Cuts())));

            // Both assays are still returned, so skipping a cut does not stop the rest of the
            // file.
            Assert.Equal(2, assays.Count);
            // Only WholeCrude is left in the first assay.
            Assert.Equal("WholeCrude", Input(assays[0]).Cuts.Cuts.Single().Name);
        }

        [Fact]
        public void UnknownNamesAreLoggedOncePerAssay()
        {
            // Nickel appears in two cuts but must be logged once, after Pour point from the bulk
            // properties.
            host.Import(AssayFile(Assay("Crude",
                Bulk(BulkProperty("Pour point", "-12")),
                Cuts(Cut("C5S", Property("Nickel", "3")), Cut("C1_C4", Property("Nickel", "1"))))));

            // Trimming removes the '\r' that Environment.NewLine leaves at line ends after
            // splitting on '\n'.
            string[] log = AFAMLogHelper.GetFullLog().Split('\n').Select(line => line.Trim()).ToArray();
            Assert.Equal(new[] { "Created assay Crude.", "These properties are not in the mapping:", "Pour point", "Nickel" }, log);
        }

        [Fact]
        public void MissingFileTextThatIsNotXmlAndMissingPartsAreLogged()
        {
            // A missing file yields an empty list and a log line, not an exception.
            Assert.Empty(host.ConvertXMLToAssay("/no/such/file.xml"));
            Assert.Empty(host.Import("not XML"));
            // An assay with only a name is still created; its missing parts are only logged.
            Assert.Single(host.Import(AssayFile(Assay("Bare"))));

            string log = AFAMLogHelper.GetFullLog();
            Assert.Contains("The file /no/such/file.xml does not exist.", log);
            Assert.Contains("is not XML.", log);
            Assert.Contains("The assay has no bulk properties.", log);
            Assert.Contains("The assay has no plant data groups.", log);
        }

        [Fact]
        public void WithNoOpenCaseNothingIsCreated()
        {
            ((AfamDocument)host.PlugIn.UnityContainer.Resolve<IAfamDocument>()).CurrentCase = null;

            // With no open case the import returns nothing.
            Assert.Empty(host.Import(AssayFile(Assay("Crude", Bulk(), Cuts()))));
        }

        [Fact]
        public void TakenNameDropsItsNumberAndGetsTheLowestFreeOne()
        {
            host.Case.CreateAssay("Crude");
            host.Case.CreateAssay("Crude - 1");
            // "Crude - 2" is the only gap among the taken numbers.
            host.Case.CreateAssay("Crude - 3");

            // The taken name "Crude - 3" is cut back to "Crude", and the lowest free number is
            // expected.
            IAfamAssay assay = host.Import(AssayFile(Assay("Crude - 3", Bulk(), Cuts())))[0];

            Assert.Equal("Crude - 2", ((AfamAssay)assay).Name);
        }

        [Fact]
        public void ThermalFracGivesTheDefaultPackageToAssaysNotFromCsvAndTheNormalModeNone()
        {
            List<IAfamAssay> assays = host.Import(AssayFile(
                Assay("Crude", Bulk(), Cuts()),
                Assay("Raw", "<SourceType><Value>CSV</Value></SourceType>", Bulk(), Cuts())));

            host.AttachDefaultFp2Assay(assays);
            // Outside ThermalFrac mode no package is attached.
            Assert.Null(assays[0].RefsysFluidPkg);

            host.Options.RunMode = AFAMRunMode.ThermalFrac;
            host.AttachDefaultFp2Assay(assays);
            // Exactly one package is added to the case, and it can be found under the
            // DefaultRefsysFP name.
            Assert.Single(host.Case.FluidPackages);
            Assert.Same(host.Case.FindFluidPackage(host.Case.DefaultRefsysFP), assays[0].RefsysFluidPkg);
            // The CSV assay is skipped even in ThermalFrac mode.
            Assert.Null(assays[1].RefsysFluidPkg);
        }

        [Fact]
        public void ThermalFracBuildsAPackageFromTheComponentsWhenTheDefaultIsMissing()
        {
            host.Options.RunMode = AFAMRunMode.ThermalFrac;
            host.Case.FluidPackages.Add(new AfamAssayRefsys("Other", null));
            // The default name matches no package, so none can be reused.
            host.Case.DefaultRefsysFP = "Missing";
            List<IAfamAssay> assays = host.Import(AssayFile(Assay("Crude", Bulk(BulkProperty("Ethane", "1")), Cuts())));

            host.AttachDefaultFp2Assay(assays);

            AfamAssayRefsys package = (AfamAssayRefsys)assays[0].RefsysFluidPkg;
            // "Other" plus the newly built package makes 2.
            Assert.Equal(2, host.Case.FluidPackages.Count);
            // The new package's XML holds the assay's component.
            Assert.Contains("Ethane", package.XmlData);
        }

        [Fact]
        public void CutMatchingComparesBoundsAsTextOrWithinTolerance()
        {
            // IBP and FBP map to the predefined values, text numbers are parsed, and empty or
            // non-numeric text gives NaN.
            Assert.Equal(AFAMPreDefineValue.IBP, host.PlugIn.GetTemperValue("IBP"));
            Assert.Equal(AFAMPreDefineValue.FBP, host.PlugIn.GetTemperValue("FBP"));
            Assert.Equal(36.5, host.PlugIn.GetTemperValue("36.5"));
            Assert.True(double.IsNaN(host.PlugIn.GetTemperValue("")));
            Assert.True(double.IsNaN(host.PlugIn.GetTemperValue("hot")));

            // The same text with a value off by half of TOL matches; "36" against 36.1 does not.
            Assert.True(host.PlugIn.EqualsCutTemp("36", 36 + AFAMPreDefineValue.TOL / 2, "36"));
            Assert.False(host.PlugIn.EqualsCutTemp("36", 36.1, "36.1"));
            // IBP matches IBP; IBP against 36 does not.
            Assert.True(host.PlugIn.EqualsCutTemp("IBP", AFAMPreDefineValue.IBP, "IBP"));
            Assert.False(host.PlugIn.EqualsCutTemp("IBP", 36, "36"));

            IAfamUnitValue celsius = AfamUnitTable.Temperature.FindValue("C");
            AfamCutDescription cut = new AfamCutDescription();
            cut.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
            // The lower bound is IBP but the upper bound is unset, so IBP–36 does not match yet.
            Assert.False(host.PlugIn.IsSameCut("IBP", "36", celsius, cut));
            // 309.15 K is 36 °C, so the cut now matches "IBP"–"36" read in Celsius, but not "37".
            cut.UpperTemperature.SetValueInUnits(309.15, AfamUnitTable.Temperature.FindValue("K"));
            Assert.True(host.PlugIn.IsSameCut("IBP", "36", celsius, cut));
            Assert.False(host.PlugIn.IsSameCut("IBP", "37", celsius, cut));
        }
    }
}
