// Stand-in for the host's data model: a plain in-memory document, case, assays, tables, values and
// units, so that the plug-in's code runs through them. The host's calculation engine (the refit)
// and its views are not rebuilt.
using Microsoft.Practices.Composite.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.AspenFeedstockAssayManager.Infrastructure
{
    /// <summary>
    /// The open document, holding the current case; it answers RefsysCreateNewFPEvent by adding a
    /// new fluid package to that case.
    /// </summary>
    public class AfamDocument : IAfamDocument
    {
        public AfamDocument(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<RefsysCreateNewFPEvent>().Subscribe(CreateFluidPackage);
        }

        public AfamCase CurrentCase { get; set; }

        public IAfamCase GetCurrentCase()
        {
            return CurrentCase;
        }

        /// <summary>
        /// There is no case view in this stand-in.
        /// </summary>
        public IAfamViewModel GetCurrentCaseModel()
        {
            return null;
        }

        /// <summary>
        /// The two checks that come before an import: the first gives a case without a default
        /// fluid package a new one, the second tells whether the default package is there.
        /// </summary>
        public void RunCommand(string commandName, AFAMCommandGeneralResult result)
        {
            if (CurrentCase != null && commandName == "CreateFluidPackageWhenNoDefaultFP"
                && CurrentCase.FindFluidPackage(CurrentCase.DefaultRefsysFP) == null)
            {
                RefsysCreateNewFPEventArgs args = new RefsysCreateNewFPEventArgs();
                CreateFluidPackage(args);
                CurrentCase.DefaultRefsysFP = args.FpName;
            }
            result.Result = CurrentCase != null && CurrentCase.FindFluidPackage(CurrentCase.DefaultRefsysFP) != null;
        }

        private void CreateFluidPackage(RefsysCreateNewFPEventArgs args)
        {
            if (CurrentCase != null)
            {
                AfamAssayRefsys package = new AfamAssayRefsys("Fluid Package " + (CurrentCase.FluidPackages.Count + 1), args.FpXmlData);
                CurrentCase.FluidPackages.Add(package);
                args.FpName = package.Name;
            }
        }
    }

    public class AfamOptions : IAfamOptions
    {
        public AFAMRunMode RunMode { get; set; }
    }

    public class AfamCase : IAfamCase
    {
        public Guid uuid { get; } = Guid.NewGuid();
        public string DefaultRefsysFP { get; set; }
        public List<IAfamAssayRefsys> FluidPackages { get; } = new List<IAfamAssayRefsys>();
        public List<AfamAssay> Assays { get; } = new List<AfamAssay>();

        public IAfamAssayRefsys FindFluidPackage(string name)
        {
            return FluidPackages.FirstOrDefault(package => package.Name == name);
        }

        public IAfamAssay CreateAssay(string name)
        {
            AfamAssay assay = new AfamAssay(name);
            Assays.Add(assay);
            return assay;
        }

        public IAfamAssay FindAssay(string name)
        {
            return Assays.FirstOrDefault(assay => assay.Name == name);
        }
    }

    public class AfamAssayRefsys : IAfamAssayRefsys
    {
        public AfamAssayRefsys(string name, string xmlData)
        {
            Name = name;
            XmlData = xmlData;
        }

        public string Name { get; }
        public string XmlData { get; }
    }

    public class AfamAssayDescription
    {
        public string FromSource { get; set; }
    }

    public class AfamAssay : IAfamAssay
    {
        public AfamAssay(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public Guid uuid { get; } = Guid.NewGuid();
        public AfamAssayDescription Description { get; } = new AfamAssayDescription();
        public Dictionary<string, IAfamPropertiesForCutsTable> namedRawDataCuts { get; } = new Dictionary<string, IAfamPropertiesForCutsTable>();
        public IAfamPropertiesForCutsTable ComponentData { get; } = new AfamPropertiesForCutsTable();
        public IAfamAssayRefsys RefsysFluidPkg { get; set; }

        /// <summary>
        /// All raw data tables merged into one, later tables overwriting earlier ones.
        /// </summary>
        public IAfamPropertiesForCutsTable MergedRawData
        {
            get
            {
                AfamPropertiesForCutsTable merged = new AfamPropertiesForCutsTable();
                foreach (IAfamPropertiesForCutsTable table in namedRawDataCuts.Values)
                {
                    merged.MergeAndOverwrite(table);
                }
                return merged;
            }
        }

        public IAfamPropertiesForCutsTable CreateRawDataTable(string name)
        {
            AfamPropertiesForCutsTable table = new AfamPropertiesForCutsTable();
            namedRawDataCuts[name] = table;
            return table;
        }

        public bool IsFromRawCSV()
        {
            return Description.FromSource == "CSV";
        }

        /// <summary>
        /// The host's refit engine is not rebuilt: the assay stays as it was imported.
        /// </summary>
        public void SpiralRefit()
        {
        }
    }

    public class AfamPropertiesForCutsTable : IAfamPropertiesForCutsTable
    {
        private readonly Dictionary<(IAfamCutDescription, IAfamPropertyInstance), IAfamPropertyValue> cells = new Dictionary<(IAfamCutDescription, IAfamPropertyInstance), IAfamPropertyValue>();

        public AfamCutCollection Cuts { get; } = new AfamCutCollection();
        public AfamPropertyCollection Properties { get; } = new AfamPropertyCollection();

        /// <summary>
        /// The value cell of the cut and the instance, the same one on every call.
        /// </summary>
        public IAfamPropertyValue CreateAt(IAfamCutDescription cut, IAfamPropertyInstance instance)
        {
            IAfamPropertyValue value;
            if (!cells.TryGetValue((cut, instance), out value))
            {
                value = new AfamPropertyValue();
                cells[(cut, instance)] = value;
            }
            return value;
        }

        public void MergeAndOverwrite(IAfamPropertiesForCutsTable table)
        {
            AfamPropertiesForCutsTable other = (AfamPropertiesForCutsTable)table;
            Cuts.Cuts.AddRange(other.Cuts.Cuts.Except(Cuts.Cuts).ToList());
            Properties.PropertyInstances.AddRange(other.Properties.PropertyInstances.Except(Properties.PropertyInstances).ToList());
            foreach (KeyValuePair<(IAfamCutDescription, IAfamPropertyInstance), IAfamPropertyValue> cell in other.cells.ToList())
            {
                cells[cell.Key] = cell.Value;
            }
        }
    }

    public class AfamCutCollection
    {
        public List<IAfamCutDescription> Cuts { get; } = new List<IAfamCutDescription>();

        public IAfamCutDescription CreateCut()
        {
            AfamCutDescription cut = new AfamCutDescription();
            Cuts.Add(cut);
            return cut;
        }
    }

    public class AfamPropertyCollection
    {
        public List<IAfamPropertyInstance> PropertyInstances { get; } = new List<IAfamPropertyInstance>();

        public IAfamPropertyInstance CreatePropertyInstance(string name)
        {
            AfamPropertyInstance instance = new AfamPropertyInstance(AfamProperty.Find(name));
            PropertyInstances.Add(instance);
            return instance;
        }
    }

    public class AfamCutDescription : IAfamCutDescription
    {
        public string Name { get; set; }
        public IAfamPropertyValue LowerTemperature { get; } = new AfamPropertyValue();
        public IAfamPropertyValue UpperTemperature { get; } = new AfamPropertyValue();
        public string LightBasis { get; set; }
    }

    /// <summary>
    /// A property of the host's catalogue: the dimension of its values and, for a property with a
    /// numeric parameter, the dimension of that parameter.
    /// </summary>
    public class AfamProperty
    {
        private static readonly List<AfamProperty> catalogue = new List<AfamProperty>()
        {
            new AfamProperty("Density", AfamUnitTable.Density, null),
            new AfamProperty("Sulfur", AfamUnitTable.Fraction, null),
            new AfamProperty("MassYield", AfamUnitTable.Fraction, null),
            new AfamProperty("KinematicViscosity", AfamUnitTable.KinematicViscosity, AfamUnitTable.Temperature),
            new AfamProperty("MassComposition", AfamUnitTable.Fraction, null),
            new AfamProperty("VolumeComposition", AfamUnitTable.Fraction, null),
            new AfamProperty("MoleComposition", AfamUnitTable.Fraction, null)
        };

        public AfamProperty(string name, IAfamUnitDimension units, IAfamUnitDimension parameterUnits)
        {
            Name = name;
            Units = units;
            ParameterUnits = parameterUnits;
        }

        public string Name { get; }
        public IAfamUnitDimension Units { get; }
        public IAfamUnitDimension ParameterUnits { get; }

        /// <summary>
        /// The catalogue's property of that name; a name the catalogue lacks has no units.
        /// </summary>
        public static AfamProperty Find(string name)
        {
            return catalogue.FirstOrDefault(property => property.Name == name) ?? new AfamProperty(name, null, null);
        }
    }

    public class AfamPropertyInstance : IAfamPropertyInstance
    {
        public AfamPropertyInstance(AfamProperty property)
        {
            Property = property;
        }

        public AfamProperty Property { get; }
        public IAfamUnitDimension UnitDimension
        {
            get { return Property.Units; }
        }
        public IAfamPropertyValue Parameter { get; } = new AfamPropertyValue();
        public IAfamUnitValue ParameterUnitValue { get; set; }
        public IAfamUnitValue UnitValue { get; set; }
        public string Method { get; set; }
    }

    public class AfamPropertyValue : IAfamPropertyValue
    {
        private double valueSI = double.NaN;
        private string stringValue;

        public AfamValueType VType { get; private set; }

        public double ValueSI
        {
            get { return valueSI; }
            set { SetValueSI(value, false); }
        }

        /// <summary>
        /// Only a non-empty text makes the value a string.
        /// </summary>
        public string StringValue
        {
            get { return stringValue; }
            set
            {
                stringValue = value;
                if (!string.IsNullOrEmpty(value))
                {
                    VType = AfamValueType.String;
                }
            }
        }

        public double GetValueInUnits(IAfamUnitValue unit)
        {
            return unit == null ? valueSI : (valueSI - unit.Offset) / unit.Factor;
        }

        public void SetValueInUnits(double value, IAfamUnitValue unit)
        {
            SetValueSI(unit == null ? value : value * unit.Factor + unit.Offset, false);
        }

        /// <summary>
        /// The in-memory model keeps no flag for calculated values.
        /// </summary>
        public void SetValueSI(double value, bool calculated)
        {
            valueSI = value;
            VType = AfamValueType.Double;
        }
    }

    /// <summary>
    /// Values are held in SI units, temperatures in K (IBP and FBP lie so far out that they read the
    /// same in °C); beside the Temperature dimension stand those that the catalogue's properties need.
    /// </summary>
    public class AfamUnitTable : IAfamUnitTable
    {
        public static readonly AfamUnitDimension Temperature = new AfamUnitDimension("Temperature", new AfamUnitValue("C", 1, 273.15), new AfamUnitValue("K", 1, 0), new AfamUnitValue("F", 5.0 / 9, 273.15 - 160.0 / 9));
        public static readonly AfamUnitDimension Density = new AfamUnitDimension("Density", new AfamUnitValue("kg/m3", 1, 0), new AfamUnitValue("g/cm3", 1000, 0));
        public static readonly AfamUnitDimension Fraction = new AfamUnitDimension("Fraction", new AfamUnitValue("fraction", 1, 0), new AfamUnitValue("%", 0.01, 0), new AfamUnitValue("wt%", 0.01, 0));
        public static readonly AfamUnitDimension KinematicViscosity = new AfamUnitDimension("KinematicViscosity", new AfamUnitValue("m2/s", 1, 0), new AfamUnitValue("cSt", 1.0E-6, 0));

        public IAfamUnitDimension FindDimension(string name)
        {
            return new[] { Temperature, Density, Fraction, KinematicViscosity }.FirstOrDefault(dimension => dimension.Name == name);
        }
    }

    public class AfamUnitDimension : IAfamUnitDimension
    {
        public AfamUnitDimension(string name, params IAfamUnitValue[] values)
        {
            Name = name;
            Values = values;
        }

        public string Name { get; }
        public IEnumerable<IAfamUnitValue> Values { get; }

        public IAfamUnitValue FindValue(string name)
        {
            return Values.FirstOrDefault(value => value.Name == name);
        }
    }

    public class AfamUnitValue : IAfamUnitValue
    {
        public AfamUnitValue(string name, double factor, double offset)
        {
            Name = name;
            Factor = factor;
            Offset = offset;
        }

        public string Name { get; }
        public double Factor { get; }
        public double Offset { get; }
    }
}
