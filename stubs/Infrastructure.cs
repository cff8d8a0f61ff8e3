// Stand-in for the host's data contracts and events that the plug-in works through. The
// in-memory classes that implement them are in Model.cs.
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;

namespace BelneLia.AspenFeedstockAssayManager.Infrastructure
{
    public interface IAfamDocument
    {
        void RunCommand(string commandName, AFAMCommandGeneralResult result);
        IAfamCase GetCurrentCase();
        IAfamViewModel GetCurrentCaseModel();
    }

    public class AFAMCommandGeneralResult
    {
        public object Result { get; set; }
    }

    public enum AFAMRunMode
    {
        Normal,
        ThermalFrac
    }

    public interface IAfamOptions
    {
        AFAMRunMode RunMode { get; }
    }

    public interface IAfamViewModel
    {
        void UpdateChildren();
    }

    public interface IAfamCase
    {
        Guid uuid { get; }
        string DefaultRefsysFP { get; set; }
        List<IAfamAssayRefsys> FluidPackages { get; }
        IAfamAssayRefsys FindFluidPackage(string name);
        IAfamAssay CreateAssay(string name);
        IAfamAssay FindAssay(string name);
    }

    /// <summary>
    /// A fluid package of the case.
    /// </summary>
    public interface IAfamAssayRefsys
    {
        string Name { get; }
    }

    public interface IAfamAssay
    {
        Guid uuid { get; }
        AfamAssayDescription Description { get; }
        Dictionary<string, IAfamPropertiesForCutsTable> namedRawDataCuts { get; }
        IAfamPropertiesForCutsTable MergedRawData { get; }
        IAfamPropertiesForCutsTable ComponentData { get; }
        IAfamAssayRefsys RefsysFluidPkg { get; set; }
        IAfamPropertiesForCutsTable CreateRawDataTable(string name);
        bool IsFromRawCSV();
        void SpiralRefit();
    }

    /// <summary>
    /// Values of property instances for cuts: one value cell for each pair of a cut and an instance.
    /// </summary>
    public interface IAfamPropertiesForCutsTable
    {
        AfamCutCollection Cuts { get; }
        AfamPropertyCollection Properties { get; }
        IAfamPropertyValue CreateAt(IAfamCutDescription cut, IAfamPropertyInstance instance);
        void MergeAndOverwrite(IAfamPropertiesForCutsTable table);
    }

    public interface IAfamCutDescription
    {
        string Name { get; set; }
        IAfamPropertyValue LowerTemperature { get; }
        IAfamPropertyValue UpperTemperature { get; }
        string LightBasis { get; set; }
    }

    public interface IAfamPropertyInstance
    {
        AfamProperty Property { get; }
        IAfamUnitDimension UnitDimension { get; }
        IAfamPropertyValue Parameter { get; }
        IAfamUnitValue ParameterUnitValue { get; set; }
        IAfamUnitValue UnitValue { get; set; }
        string Method { get; set; }
    }

    public enum AfamValueType
    {
        Undefined,
        Double,
        String
    }

    /// <summary>
    /// A value held in SI (the base unit of its dimension); a null unit means SI.
    /// </summary>
    public interface IAfamPropertyValue
    {
        AfamValueType VType { get; }
        double ValueSI { get; set; }
        string StringValue { get; set; }
        double GetValueInUnits(IAfamUnitValue unit);
        void SetValueInUnits(double value, IAfamUnitValue unit);
        void SetValueSI(double value, bool calculated);
    }

    public interface IAfamUnitTable
    {
        IAfamUnitDimension FindDimension(string name);
    }

    public interface IAfamUnitDimension
    {
        IEnumerable<IAfamUnitValue> Values { get; }
        IAfamUnitValue FindValue(string name);
    }

    /// <summary>
    /// A unit of a dimension: a value in it is value * Factor + Offset in the dimension's base unit.
    /// </summary>
    public interface IAfamUnitValue
    {
        string Name { get; }
        double Factor { get; }
        double Offset { get; }
    }

    /// <summary>
    /// The initial and final boiling points stand as temperatures far outside any real one.
    /// </summary>
    public static class AFAMPreDefineValue
    {
        public const double IBP = -1.0E+30;
        public const double FBP = 1.0E+30;
        public const double TOL = 1.0E-6;
    }

    public enum AFAMAssayChangedType
    {
        Refit
    }

    public class AFAMAssayChangeEventArgs
    {
        public AFAMAssayChangeEventArgs(AFAMAssayChangedType changedType, List<Guid> assayIds, Guid caseId)
        {
            ChangedType = changedType;
            AssayIds = assayIds;
            CaseId = caseId;
        }

        public AFAMAssayChangedType ChangedType { get; }
        public List<Guid> AssayIds { get; }
        public Guid CaseId { get; }
    }

    public class AFAMAssayChangeEvent : CompositePresentationEvent<AFAMAssayChangeEventArgs>
    {
    }

    /// <summary>
    /// Asks the host for a new fluid package, built from FpXmlData when given; the handler writes
    /// the new package's name into FpName.
    /// </summary>
    public class RefsysCreateNewFPEventArgs
    {
        public string FpName { get; set; }
        public string FpXmlData { get; set; }
    }

    public class RefsysCreateNewFPEvent : CompositePresentationEvent<RefsysCreateNewFPEventArgs>
    {
    }
}
