// Stand-in for the host's localized resources: the texts the plug-in reads, in plain English.
namespace BelneLia.AspenFeedstockAssayManager.Localization
{
    public static class AFAMShellResource
    {
        public static string Shell_ProductName { get { return "Assay Desktop"; } }
        public static string TextGroupSpiralXML { get { return "Assay XML"; } }
        public static string TextControlImport { get { return "Import"; } }
        public static string TooltipImportSpiralXML { get { return "Import assay XML files as assays of the current case"; } }
        public static string TextControlExportMapping { get { return "Export Mapping"; } }
        public static string TextControlReplaceMapping { get { return "Replace Mapping"; } }
    }

    public static class AFAMBasicScreensResource
    {
        public static string MsgCreatedAssay { get { return "Created assay {0}."; } }
        public static string MsgFileIsNotExisted { get { return "The file {0} does not exist."; } }
        public static string MsgFailToParseXMLString { get { return "The file {0} is not XML."; } }
        public static string MsgNoBulkProperty { get { return "The assay has no bulk properties."; } }
        public static string MsgNoPlantDataGroups { get { return "The assay has no plant data groups."; } }
        public static string MsgFollowingIsUnknowProperty { get { return "These properties are not in the mapping:"; } }
        public static string MsgExceptionsForFluidPackage { get { return "The fluid package could not be found."; } }
        public static string MsgTheMappingIsExported { get { return "The mapping is exported."; } }
        public static string MsgTheMappingIsReplaced { get { return "The mapping is replaced."; } }
    }
}
