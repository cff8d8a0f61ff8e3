/*
 * Adds three ribbon commands to the host shell: import assays from one or more XML files, export
 * the built-in name mapping to XML, and replace that mapping from XML. Initialize must run first,
 * because it creates the DelegateCommands that GetUICommandList hands to the shell. An import
 * reads each file with ConvertXMLToAssay, which maps named properties and cuts through BuildInMap
 * into each new assay's raw-data and component tables. AttachDefaultFp2Assay may then link a fluid
 * package, each assay is refit, and an AFAMAssayChangeEvent is published. All three commands share
 * AFAMLogHelper: the log is cleared first, failures are appended as they occur, and a non-empty
 * log is shown in a message box at the end.
 */
using BelneLia.AspenFeedstockAssayManager.Infrastructure;
using BelneLia.AspenFeedstockAssayManager.Localization;
using BelneLia.AspenFeedstockAssayManager.UI.Infrastructure;
using BelneLia.AspenFeedstockAssayManager.UI.Modules;
using BelneLia.AspenFeedstockAssayManager.Utility;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;

namespace ExternalAssayParser
{
    /// <summary>
    /// Plug-in whose container and event aggregator come from the constructor; the methods below
    /// resolve IAfamDocument, IAfamOptions and IAfamUnitTable from that container on each use
    /// rather than caching them.
    /// </summary>
    public class ExternalAssayParserIntegrator : AFAMBasicPlugIn
    {
       
        #region " Constructors "
        /// <summary>
        /// Backing store for UnityContainer; AttachDefaultFp2Assay also passes this field straight
        /// to AFAMComponentmapUtility.
        /// </summary>
        IUnityContainer _container;
        /// <summary>
        /// Backing store for EventAggregator; AttachDefaultFp2Assay publishes through this field
        /// directly, while the import handler uses the property, so both reach the same aggregator.
        /// </summary>
        IEventAggregator _eventAggregator;
        public ExternalAssayParserIntegrator(IUnityContainer container, IEventAggregator eventAggregator)   
        {
            UnityContainer = container;
            EventAggregator = eventAggregator;
            // Error is inherited from AFAMBasicPlugIn and starts cleared; nothing in this class
            // sets it afterwards.
            Error = false;
        }
        #endregion Constructors

        #region IAFAMPlugIn Members
        public IUnityContainer UnityContainer
        {
            get
            {
                return _container;
            }

            set
            {
                _container = value;
            }
        }


        public IEventAggregator EventAggregator
        {
            get
            {
                return _eventAggregator;
            }

            set
            {
                _eventAggregator = value;
            }
        }

        /// <summary>
        /// Builds the command objects and always reports success; args is ignored. It has to run
        /// before GetUICommandList, otherwise the ImplementCommand values handed to the shell would
        /// be null.
        /// </summary>
        public override bool Initialize(object args)
        {
            InitializeCommands();
            return true;
        }

        /// <summary>
        /// Nothing is released here: the commands and injected services are simply left in place.
        /// </summary>
        public override void Exit()
        {
       
        }

        /// <summary>
        /// Builds a new list on every call with three buttons, all in the AFAMTabHome tab and the
        /// SpiralXML group under one localized group display name: import, export mapping and
        /// replace mapping, in that order.
        /// </summary>
        public override IEnumerable<IAfamPlugInCommand> GetUICommandList()
        {
            String tooltips = AFAMShellResource.TooltipImportSpiralXML;
            List<IAfamPlugInCommand> result = new List<IAfamPlugInCommand>();
            // The import button sets no ControlItemDisplayName and takes its ControlItemName from
            // a localized resource, whereas the other two buttons use fixed internal names plus a
            // localized display name.
            IAfamPlugInCommand btnCmdImport = new AfamPlugInCommand()
            {
                TabItemName = "AFAMTabHome",
                GroupItemName = "SpiralXML",
                GroupItemDisplayName = AFAMShellResource.TextGroupSpiralXML,
                ControlItemName = AFAMShellResource.TextControlImport,
                ImplementCommand = ImportCommand,
                sToolTip = tooltips
            };
            result.Add(btnCmdImport);

            // The export and replace buttons reuse their display-name text as the tooltip.
            tooltips = AFAMShellResource.TextControlExportMapping;
            IAfamPlugInCommand btnCmdExportMapping = new AfamPlugInCommand()
            {
                TabItemName = "AFAMTabHome",
                GroupItemName = "SpiralXML",
                GroupItemDisplayName = AFAMShellResource.TextGroupSpiralXML,
                ControlItemName = "ExportMapping",
                ControlItemDisplayName = AFAMShellResource.TextControlExportMapping,
                ImplementCommand = ExportMappingCommand,
                sToolTip = tooltips
            };
            result.Add(btnCmdExportMapping);
            tooltips = AFAMShellResource.TextControlReplaceMapping;
            IAfamPlugInCommand btnCmdReplaceMapping = new AfamPlugInCommand()
            {
                TabItemName = "AFAMTabHome",
                GroupItemName = "SpiralXML",
                GroupItemDisplayName = AFAMShellResource.TextGroupSpiralXML,
                ControlItemName = "ReplaceMapping",
                ControlItemDisplayName = AFAMShellResource.TextControlReplaceMapping,
                ImplementCommand = ReplaceMappingCommand,
                sToolTip = tooltips
            };
            result.Add(btnCmdReplaceMapping);

            return result;
        }


        #endregion IAFAMPlugIn Members

        #region " Command Handlers "

        /// <summary>
        /// Each command pairs an execute handler with a CanExecute check; the three checks apply
        /// one identical rule based on the active screen.
        /// </summary>
        public void InitializeCommands()
        {
            ImportCommand = new DelegateCommand<object>(ExecuteImportCommand, CanExecuteImportCommand);
            ExportMappingCommand = new DelegateCommand<object>(ExecuteExportMappingCommand, CanExecuteExportMappingCommand);
            ReplaceMappingCommand = new DelegateCommand<object>(ExecuteReplaceMappingCommand, CanExecuteReplaceMappingCommand);
        }
        #region Import

        private ICommand ImportCommand { get; set; }

        /// <summary>
        /// Runs the whole import: checks fluid-package prerequisites, lets the user pick XML files,
        /// converts each file into assays, links fluid packages, refits, refreshes the current case
        /// view and reports the collected log. Cancelling the file dialog does nothing further, and
        /// the log is then left uncleared.
        /// </summary>
        private void ExecuteImportCommand(object args)
        {
            Boolean bHasDefault = true;
            Boolean bHasFPInAssay = true;
            IAfamDocument doc = UnityContainer.Resolve<IAfamDocument>();
            // One result object is passed to both RunCommand calls; each check reads Result
            // straight after its own command, and anything other than a boolean true counts as
            // failure.
            AFAMCommandGeneralResult result = new AFAMCommandGeneralResult();
            // Both document commands run in every run mode, but only in AFAMRunMode.ThermalFrac
            // mode does a failure stop the import.
            doc.RunCommand("CreateFluidPackageWhenNoDefaultFP", result);
            if (!((result.Result is Boolean)
                && ((Boolean)result.Result)))
            {
                bHasDefault = false;
            }
            doc.RunCommand("CheckFluidPackageWhenAddAssays", result);
            if (!((result.Result is Boolean)
                && ((Boolean)result.Result)))
            {
                bHasFPInAssay = false;
            }

            // Example: in AFAMRunMode.ThermalFrac mode, if the first command leaves Result false,
            // bHasDefault is false and the method returns before any dialog opens; in any other
            // mode the import carries on regardless.
            if (UnityContainer.Resolve<IAfamOptions>().RunMode == AFAMRunMode.ThermalFrac)
            {
                if (!bHasFPInAssay || !bHasDefault)
                {
                    return;
                }
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "(*.xml)|*.xml";
            openFileDialog.CheckFileExists = true;
            // Several files may be chosen; their assays are gathered into one list so
            // fluid-package linking, refit and the change event handle them together.
            openFileDialog.Multiselect = true;
            bool? dialogresult = openFileDialog.ShowDialog();
            if (dialogresult.HasValue && dialogresult.Value)
            {
                // Cleared only after the dialog is confirmed, so the message shown at the end
                // covers this import alone.
                AFAMLogHelper.ClearLog();

                List<IAfamAssay> lstAssays = new List<IAfamAssay>();
                foreach (string filename in openFileDialog.FileNames)
                {
                    // A file whose conversion throws is logged and skipped; the remaining files
                    // are still read, and assays returned by earlier files stay in the list.
                    try
                    {
                        lstAssays.AddRange(this.ConvertXMLToAssay(filename));
                    }
                    catch (Exception ex)
                    {
                        AFAMLogHelper.AddLog(ex.Message);
                    }
                }
                // Runs before the refit loop, so any fluid package it assigns is already set when
                // each assay is refit; outside AFAMRunMode.ThermalFrac mode it returns at once.
                AttachDefaultFp2Assay(lstAssays);
                List<Guid> lstGuids = new List<Guid>();
                foreach (IAfamAssay item in lstAssays)
                {
                    // The uuid is taken before the refit attempt, so an assay whose refit throws
                    // is still named in the change event.
                    lstGuids.Add(item.uuid);

                    try
                    {
                        // One failing refit is logged and does not stop the refit of the other
                        // assays.
                        item.SpiralRefit();
                    }
                    catch (Exception ex)
                    {
                        AFAMLogHelper.AddLog(ex.Message);
                    }
                }
                // With no current case the event carries Guid.Empty as the case id; with no
                // current case model the view refresh is skipped.
                IAfamCase curCase = doc.GetCurrentCase();
                IAfamViewModel curCaseModel = doc.GetCurrentCaseModel();
                if (curCaseModel != null)
                {
                    // The current case's view model is asked to update its children before the
                    // change event goes out.
                    curCaseModel.UpdateChildren();
                }
                AFAMAssayChangeEventArgs arg = new AFAMAssayChangeEventArgs(AFAMAssayChangedType.Refit, lstGuids, curCase == null ? Guid.Empty : curCase.uuid);
                // Published with AFAMAssayChangedType.Refit and the uuids of all imported assays,
                // including those whose refit failed.
                EventAggregator.GetEvent<AFAMAssayChangeEvent>().Publish(arg);
                // ConvertXMLToAssay logs a note for each assay it creates, so this box appears
                // after any import that created an assay, not only after errors; it also lists
                // parse messages, unknown property names and caught exceptions.
                string msg = AFAMLogHelper.GetFullLog();
                if (!string.IsNullOrEmpty(msg))
                {
                    AFAMMessageBoxWindow.Show(msg, AFAMShellResource.Shell_ProductName, AFAMMessageBoxWindowButton.OK, AFAMMessageBoxWindowImage.Exclamation, false, 1, "apwn.chm", -1);
                }
            }
        }

        /// <summary>
        /// Links each imported assay to a fluid package, in AFAMRunMode.ThermalFrac mode only. It
        /// first uses the case's default package, asking for one through RefsysCreateNewFPEvent
        /// when the case lacks a default name or has no packages. Failing that, it tries per assay
        /// to create a package from XML that AFAMComponentmapUtility builds for that assay. Assays
        /// for which IsFromRawCSV returns true are left untouched.
        /// </summary>
        private void AttachDefaultFp2Assay(List<IAfamAssay> lstAssays)
        {
            if (UnityContainer.Resolve<IAfamOptions>().RunMode != AFAMRunMode.ThermalFrac)
            {
                return;
            }
            if (lstAssays == null)
            {
                return;
            }
            // curCase is used right away without a null check, so this path expects a current case
            // to exist.
            IAfamCase curCase = UnityContainer.Resolve<IAfamDocument>().GetCurrentCase();
            IAfamAssayRefsys curFp = null;
            if (string.IsNullOrEmpty(curCase.DefaultRefsysFP)
                || curCase.FluidPackages == null
                || curCase.FluidPackages.Count == 0)
            {
                // Both fields start null; FpName is read back after Publish, so whatever the
                // event's subscribers write into args becomes the case's default package name.
                RefsysCreateNewFPEventArgs args = new RefsysCreateNewFPEventArgs()
                {
                    FpName = null,
                    FpXmlData = null
                };
                _eventAggregator.GetEvent<RefsysCreateNewFPEvent>().Publish(args);
                // If no subscriber sets FpName, DefaultRefsysFP becomes null and the polling below
                // looks packages up by that null name.
                curCase.DefaultRefsysFP = args.FpName;
                //Sometimes command 'createfluidpackage' can not return in Thermalfrac
                //We don't know when to success, so we must wait it finished or timeout
                long waitSpan = 30000000;//set 3 seconds for timeout
                // Elapsed time is measured in DateTime ticks of 100 ns each: 30,000,000 ticks ×
                // 100 ns = 3 s.
                long first = DateTime.Now.Ticks;
                // The lookup repeats back to back; each exception is logged and the lookup
                // retried. The loop ends when a package is found or the 3 s have passed, leaving
                // curFp null in the latter case.
                while (curFp == null)
                {
                    if (DateTime.Now.Ticks - first > waitSpan)
                    {
                        break;
                    }
                    try
                    {
                        curFp = curCase.FindFluidPackage(curCase.DefaultRefsysFP);
                    }
                    catch (Exception ex)
                    {
                        AFAMLogHelper.AddLog(AFAMBasicScreensResource.MsgExceptionsForFluidPackage);
                        AFAMLogHelper.AddLog(ex.Message);
                    }
                }
            }
            else
            {
                // With a default name and at least one package present, the default is looked up
                // once with no retry; a null result is handled per assay below.
                curFp = curCase.FindFluidPackage(curCase.DefaultRefsysFP);
            }
            foreach (IAfamAssay assay in lstAssays)
            {
                // Assays loaded from raw CSV keep whatever fluid package they already had.
                if (assay.IsFromRawCSV())
                {
                    continue;
                }
                // Once curFp is non-null it stays set, so later assays share the package found or
                // created for an earlier one.
                if (curFp == null)
                {
                    // Before creating anything, the default is looked up again in case an earlier
                    // publication produced it.
                    if (!string.IsNullOrEmpty(curCase.DefaultRefsysFP)
                        && curCase.FluidPackages != null
                        && curCase.FluidPackages.Count > 0)
                    {
                        curFp = curCase.FindFluidPackage(curCase.DefaultRefsysFP);
                    }
                    if (curFp == null)
                    {
                        // This request sends XML describing a package for this particular assay,
                        // unlike the earlier request, which sent none.
                        String xmldata = AFAMComponentmapUtility.GetFpInfosForHysysFromAssay(assay, _container, _eventAggregator);

                        RefsysCreateNewFPEventArgs args = new RefsysCreateNewFPEventArgs()
                        {
                            FpName = null,
                            FpXmlData = xmldata
                        };
                        _eventAggregator.GetEvent<RefsysCreateNewFPEvent>().Publish(args);
                        // The assay is assigned only when the case now has packages; a name
                        // returned in args is preferred over the case default. If the lookup still
                        // yields null, the assay gets null and the next assay tries creation
                        // again.
                        if (curCase.FluidPackages != null
                            && curCase.FluidPackages.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(args.FpName))
                            {
                                curFp = curCase.FindFluidPackage(args.FpName);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(curCase.DefaultRefsysFP))
                                {
                                    curFp = curCase.FindFluidPackage(curCase.DefaultRefsysFP);
                                }
                            }
                            assay.RefsysFluidPkg = curFp;
                        }
                    }
                }
                else
                {
                    // A package already found is assigned directly, replacing whatever the assay
                    // held.
                    assay.RefsysFluidPkg = curFp;
                }
            }
        }

        /// <summary>
        /// Reads one XML file and creates an assay in the current case for each RefineryAssay
        /// element, filling whole-crude bulk properties and per-cut plant data. A missing file or
        /// unparsable XML is logged and yields an empty list. Other exceptions are not caught here;
        /// the import handler logs them and drops this file's list.
        /// </summary>
        private List<IAfamAssay> ConvertXMLToAssay(string filename)
        {
        
            List<IAfamAssay> assays = new List<IAfamAssay>();
        
              if (File.Exists(filename))
              {
                  // If there is no current case, the loop below returns as soon as it reaches its
                  // first RefineryAssay, before creating anything.
                  IAfamCase curCase = UnityContainer.Resolve<IAfamDocument>().GetCurrentCase();
                  String sData = File.ReadAllText(filename);
                  AFAMXmlDataHelper helper = new AFAMXmlDataHelper();
                  // ParseElement returning null means the text could not be parsed; the file name
                  // is logged and no assay is created.
                  XmlElement elem = helper.ParseElement(sData);
                  if (elem == null)
                  {
                      AFAMLogHelper.AddLog(String.Format(AFAMBasicScreensResource.MsgFailToParseXMLString, filename));
                      return assays;
                  }
                  foreach (XmlNode eachAssay in helper.GetSubNodesByName(elem, "RefineryAssay"))
                  {
                      XmlNode assaynamenode = helper.GetSubNodeByName(eachAssay, "RefineryAssayName");
                      String assayname = helper.GetSubNodeByName(assaynamenode, "Value").InnerText;
                      if (curCase == null)
                      {
                          return assays;
                      }

                      // A clashing name is replaced by a numbered one, for example 'Crude A'
                      // becomes 'Crude A - 1' when 'Crude A' is already taken.
                      String NewAssayName = this.GetCorrectAssayName(assayname);
                      if (!string.IsNullOrEmpty(NewAssayName))
                      {
                          assayname = NewAssayName;
                      }
                      

                      IAfamAssay assay = curCase.CreateAssay(assayname);
                    
                      // SourceType/Value records where the data came from; when that path is
                      // absent the source falls back to the fixed string below.
                      XmlNode fromtype = helper.GetSubNodeByPath( eachAssay, new List<String>() { "SourceType", "Value" });
                      
                      if (fromtype != null)
                      {
                          assay.Description.FromSource = fromtype.InnerText;
                      }
                      else
                      {
                          assay.Description.FromSource = "spiral";   //spiral
                      }
                      AFAMLogHelper.AddLog(String.Format(AFAMBasicScreensResource.MsgCreatedAssay, assayname));
                      IAfamPropertiesForCutsTable propdatatable = null;
                      // An existing 'Input' raw-data table is reused as it stands; a new one is
                      // first filled from MergedRawData via MergeAndOverwrite before imported
                      // values are added.
                      if (assay.namedRawDataCuts.ContainsKey("Input"))
                      {
                          propdatatable = assay.namedRawDataCuts["Input"];
                      }
                      else
                      {
                          propdatatable = assay.CreateRawDataTable("Input");
                          propdatatable.MergeAndOverwrite(assay.MergedRawData);
                      }
                      // Composition properties go to the component table and everything else to
                      // the raw-data table; each table gets its own WholeCrude cut spanning the
                      // predefined IBP to FBP temperatures to hold bulk values.
                      IAfamPropertiesForCutsTable comppropdatatable = assay.ComponentData;
                      XmlNode valuesec = helper.GetSubNodeByName(eachAssay, "BulkProperties");
                      if (valuesec == null)
                      {
                          AFAMLogHelper.AddLog(AFAMBasicScreensResource.MsgNoBulkProperty);
                      }
                      // Collects property names that BuildInMap.propMap lacks; the bulk section
                      // adds every miss, while the plant-data section adds only names not yet
                      // listed.
                      List<string> unknownlist = new List<string>();
                      IAfamCutDescription wholecut = propdatatable.Cuts.CreateCut();
                      wholecut.Name = "WholeCrude";
                      wholecut.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
                      wholecut.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;

                      IAfamCutDescription compwholecut = comppropdatatable.Cuts.CreateCut();
                      compwholecut.Name = "WholeCrude";
                      compwholecut.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
                      compwholecut.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;

                      if (valuesec != null)
                      {
                          foreach (XmlNode bulkproperty in valuesec.ChildNodes)
                          {
                              // Each bulk property is matched by its Name attribute; the map entry
                              // supplies the internal property name, parameter, unit and method.
                              String propname = helper.GetAttributesValue(bulkproperty, "Name");
                              if (BuildInMap.propMap.ContainsKey(propname))
                              {
                                  AFAMIndepProp propind = BuildInMap.propMap[propname];
                                  IAfamPropertiesForCutsTable curTable = null;
                                  IAfamCutDescription curcutdesc = null;
                                  // The three composition kinds are recognised by the map's
                                  // internal property name, not by the name used in the XML.
                                  if (String.Equals(propind.PropertyName, "MassComposition")
                                      || String.Equals(propind.PropertyName, "VolumeComposition")
                                      || String.Equals(propind.PropertyName, "MoleComposition"))
                                  {
                                      curTable = comppropdatatable;
                                      curcutdesc = compwholecut;
                                      
                                  }
                                  else
                                  {
                                      curTable = propdatatable;
                                      curcutdesc = wholecut;
                                  }
                                  // Finds or creates the property instance, then writes the map's
                                  // parameter into it whether it was found or created.
                                  IAfamPropertyInstance curpropIns = GetDefaultPropertyInstance(curTable, propind);
                                  
                                  InitializePropertyInstance(propind, curpropIns);
                                  // For compositions, the whole-crude cut's LightBasis is set to
                                  // mass, volume or mole to match the composition kind.
                                  if (String.Equals(curpropIns.Property.Name, "MassComposition"))
                                  {
                                      curcutdesc.LightBasis = "mass";
                                  }
                                  else if (String.Equals(curpropIns.Property.Name, "VolumeComposition"))
                                  {
                                      curcutdesc.LightBasis = "volume";
                                  }
                                  else if (String.Equals(curpropIns.Property.Name, "MoleComposition"))
                                  {
                                      curcutdesc.LightBasis = "mole";
                                  }
                                  // CreateAt yields the table cell for this cut and property; a
                                  // null cell means the value is skipped.
                                  IAfamPropertyValue curpropvalue = curTable.CreateAt(curcutdesc, curpropIns);
                                  if (curpropvalue != null)
                                  {
                                      XmlNode valuenode = helper.GetSubNodeByName(bulkproperty, "Value");
                                      XmlNode unitstr = GetUnitString(valuenode);
                                      XmlNode valueselfnode = helper.GetSubNodeByName(valuenode, "Value");
                                      
                                      // Values are parsed with the invariant culture and any
                                      // number style, so '1,234.5' reads as 1234.5; unparsable
                                      // text leaves the cell as created.
                                      double dValue = double.NaN;
                                      if (valueselfnode != null
                                          && double.TryParse(valueselfnode.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                                      {
                                          // Unit choice: with no Unit node, the map's PropertyUnit
                                          // is looked up by exact name; with one, GuessUnit
                                          // matches its text loosely. If neither yields a unit,
                                          // the number is stored as SI.
                                          IAfamUnitValue needunit = null;
                                          if (unitstr == null)
                                          {
                                              if (curpropIns.UnitDimension != null)
                                              {
                                                  // Reads the same map entry as propind, so this is
                                                  // propind.PropertyUnit.
                                                  needunit = curpropIns.UnitDimension.FindValue(BuildInMap.propMap[propname].PropertyUnit);
                                              }
                                          }
                                          else
                                          {
                                              if (curpropIns.UnitDimension != null)
                                              {
                                                  needunit = GuessUnit(curpropIns.UnitDimension, unitstr.InnerText);
                                              }
                                          }
                                          if (needunit != null)
                                          {
                                              curpropvalue.SetValueInUnits(dValue, needunit);
                                          }
                                          else
                                          {
                                              curpropvalue.SetValueSI(dValue, false);
                                          }
                                     
                                      }
                                      
                                  }
                              }
                              else
                              {
                                  unknownlist.Add(propname);
                              }
                              
                          }
                      }

                      // Plant data: each group's Cuts element lists cuts whose Name is looked up
                      // in BuildInMap.cutMap; an unmapped cut needs both an initial and a final
                      // cut point among its properties or it is skipped.
                      XmlNode plantdatagroups = helper.GetSubNodeByName(eachAssay, "PlantDataGroups");
                      if (plantdatagroups == null)
                      {
                          AFAMLogHelper.AddLog(AFAMBasicScreensResource.MsgNoPlantDataGroups);
                      }
                      else
                      {
                          // Enumerating the XmlNode visits its direct children, one per plant data
                          // group; a group without a Cuts child contributes nothing.
                          foreach (XmlNode eachplantdata in plantdatagroups)
                          {
                              XmlNode cutsnode = helper.GetSubNodeByName(eachplantdata, "Cuts");
                              if (cutsnode != null)
                              {
                                  foreach (XmlNode curcut in cutsnode.ChildNodes)
                                  {
                                      String CutName = helper.GetAttributesValue(curcut, "Name");
                                      AFAMCutData cutdata = null;
                                      // A mapped cut takes its name and bounds from the shared map
                                      // entry, which is only read here and never changed.
                                      if (BuildInMap.cutMap.ContainsKey(CutName))
                                      {
                                          cutdata = BuildInMap.cutMap[CutName];
                                      }
                                      else
                                      {
                                          // Bounds are read from the 'Initial cut point' and
                                          // 'Final cut point' properties and stored as strings via
                                          // ConvertSpecialValueToString, the same conversion
                                          // IsSameCut applies to existing cut bounds.
                                          cutdata = new AFAMCutData();
                                          cutdata.CutName = CutName;
                                          XmlNode cutpropslist = helper.GetSubNodeByName(curcut, "Properties");
                                          if (cutpropslist == null)
                                          {
                                              continue;
                                          }
                                          foreach (XmlNode cutpropnode in cutpropslist.ChildNodes)
                                          {
                                              String CutPropName = helper.GetAttributesValue(cutpropnode, "Name");
                                              // Cut point names are compared exactly, including
                                              // case.
                                              if (String.Equals("Initial cut point", CutPropName))
                                              {
                                                  XmlNode valuenode = helper.GetSubNodeByPath(cutpropnode, new List<string>() { "InputValue", "Value" });
                                                  if (valuenode == null)
                                                  {
                                                      // An initial or final cut point with no
                                                      // InputValue/Value leaves that bound empty, so
                                                      // the cut is skipped below.
                                                      continue;
                                                  }
                                                  double dValue = double.NaN; 
                                                  if (double.TryParse(valuenode.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                                                  {
                                                      cutdata.LowerTemperature = AFAMUtility.ConvertSpecialValueToString(dValue);
                                                  }
                                                  else
                                                  {
                                                      // An unparsable bound is logged as 'cut : property :
                                                      // text' and left empty.
                                                      AFAMLogHelper.AddLog(CutName + " : " + CutPropName + " : " + valuenode.InnerText);
                                                  }
                                              }
                                              else if (String.Equals("Final cut point", CutPropName))
                                              {
                                                  XmlNode valuenode = helper.GetSubNodeByPath(cutpropnode, new List<string>() { "InputValue", "Value" });
                                                  if (valuenode == null)
                                                  {
                                                      continue;
                                                  }
                                                  double dValue = double.NaN;
                                                  if (double.TryParse(valuenode.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                                                  {
                                                      cutdata.UpperTemperature = AFAMUtility.ConvertSpecialValueToString(dValue);
                                                  }
                                                  else
                                                  {
                                                      AFAMLogHelper.AddLog(CutName + " : " + CutPropName + " : " + valuenode.InnerText);
                                                  }
                                              }
                                          }
                                          // An unmapped cut with either bound still empty
                                          // contributes no data at all.
                                          if (String.IsNullOrEmpty(cutdata.LowerTemperature)
                                              || String.IsNullOrEmpty(cutdata.UpperTemperature))
                                          {
                                              continue;
                                          }
                                      }
                                      // The cut's properties are now walked in full, cut point
                                      // entries included; those are treated like any other name
                                      // and count as unknown if the map lacks them.
                                      XmlNode propertiesnode = helper.GetSubNodeByName(curcut, "Properties");
                                      if (propertiesnode == null)
                                      {
                                          continue;
                                      }
                                      foreach (XmlNode prop in propertiesnode.ChildNodes)
                                      {
                                          String PropName = helper.GetAttributesValue(prop, "Name");
                                          if (!BuildInMap.propMap.ContainsKey(PropName))
                                          {
                                              if (!unknownlist.Contains(PropName))
                                              {
                                                  unknownlist.Add(PropName);
                                              }
                                              continue;
                                          }
                                          AFAMIndepProp propind = BuildInMap.propMap[PropName];
                                          IAfamPropertiesForCutsTable curTable = null;
                                          AFAMCutData propcutdata = cutdata;
                                          if (String.Equals(propind.PropertyName, "MassComposition")
                                              || String.Equals(propind.PropertyName, "VolumeComposition")
                                              || String.Equals(propind.PropertyName, "MoleComposition") )
                                          {
                                              // Composition data under C1_C4 or C5S is put into a
                                              // whole-crude IBP-FBP cut; the cut's other properties
                                              // keep its own bounds.
                                              if (String.Equals(cutdata.CutName, "C1_C4")
                                                  || String.Equals(cutdata.CutName, "C5S"))
                                              {
                                                  propcutdata = new AFAMCutData();
                                                  propcutdata.CutName = "WholeCrude";
                                                  propcutdata.LowerTemperature = "IBP";
                                                  propcutdata.UpperTemperature = "FBP";
                                              }
                                              // Compositions go to the component table even when
                                              // their cut is not the whole crude.
                                              curTable = comppropdatatable;
                                          }
                                          else
                                          {
                                              curTable = propdatatable;
                                          }
                                          IAfamPropertyInstance curpropIns = null;

                                          // Unlike the bulk path, InitializePropertyInstance is
                                          // not called here; the instance's parameter is whatever
                                          // GetDefaultPropertyInstance found or set.
                                          curpropIns = GetDefaultPropertyInstance(curTable, propind);
                                          // Deal with property
                                          XmlNode inputvaluenode = helper.GetSubNodeByName(prop, "InputValue");
                                          if (inputvaluenode != null)
                                          {
                                              XmlNode valuenodeself = helper.GetSubNodeByName(inputvaluenode, "Value");
                                              // A missing or empty value skips the property
                                              // without creating a cut or a cell.
                                              if (valuenodeself != null
                                                  && !string.IsNullOrEmpty(valuenodeself.InnerText))
                                              {
                                                  // The file's unit is guessed only when the instance
                                                  // has a unit dimension; otherwise the fallbacks
                                                  // below apply.
                                                  XmlNode unitnode = helper.GetSubNodeByName(inputvaluenode, "Unit");
                                                  IAfamUnitValue needunit = null;
                                                  if (unitnode != null && curpropIns.UnitDimension != null)
                                                  {
                                                      needunit = GuessUnit(curpropIns.UnitDimension, unitnode.InnerText);
                                                  }
                                                  double dValue = double.NaN;
                                                  // A value that fails invariant-culture parsing adds
                                                  // no cut and no cell.
                                                  if (double.TryParse(valuenodeself.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                                                  {

                                                      // CreateCut reuses a cut with the same bounds in
                                                      // this table or adds one, so several properties of
                                                      // one cut land on a single cut.
                                                      IAfamCutDescription needcut = CreateCut(curTable, propcutdata);
                                                      if (String.Equals(curpropIns.Property.Name, "MassComposition"))
                                                      {
                                                          needcut.LightBasis = "mass";
                                                      }
                                                      else if (String.Equals(curpropIns.Property.Name, "VolumeComposition"))
                                                      {
                                                          needcut.LightBasis = "volume";
                                                      }
                                                      else if (String.Equals(curpropIns.Property.Name, "MoleComposition"))
                                                      {
                                                          needcut.LightBasis = "mole";
                                                      }
                                                      IAfamPropertyValue curState = curTable.CreateAt(needcut, curpropIns);
                                                      // Unit fallbacks, in order: the file's unit, the
                                                      // map's PropertyUnit matched by GuessUnit, the
                                                      // instance's own UnitValue, then SI.
                                                      if (needunit != null)
                                                      {
                                                          curState.SetValueInUnits(dValue, needunit);
                                                      }
                                                      else if (!string.IsNullOrEmpty(propind.PropertyUnit))
                                                      {
                                                          needunit = GuessUnit(curpropIns.UnitDimension, propind.PropertyUnit);
                                                          curState.SetValueInUnits(dValue, needunit);
                                                      }
                                                      else if (curpropIns.UnitValue != null)
                                                      {
                                                          curState.SetValueInUnits(dValue, curpropIns.UnitValue);
                                                      }
                                                      else
                                                      {
                                                          curState.SetValueSI(dValue, false);
                                                      }
                                                  }
                                              }
                                          }
                                      }
                                  }
                              }
                          }
                      }
                      // Unknown names are logged once per assay, after both the bulk and
                      // plant-data sections have been read.
                      if (unknownlist.Count() > 0)
                      {
                          AFAMLogHelper.AddLog(AFAMBasicScreensResource.MsgFollowingIsUnknowProperty);
                          AFAMLogHelper.AddLog(unknownlist);
                      }
                      // The assay is returned even if none of its properties were recognised.
                      assays.Add(assay);
                  }
              }
              else
              {
                  // A missing file is only logged, and an empty list is returned.
                  AFAMLogHelper.AddLog(String.Format(AFAMBasicScreensResource.MsgFileIsNotExisted, filename));
              }
              return assays;
        }
        
        /// <summary>
        /// Returns the first cut in the table whose bounds match cutdata's, compared in °C, or
        /// appends a new cut named after cutdata. Example: bounds '150' and '250' against an
        /// existing 150–250 °C cut return that cut; with no such cut, a new one with those bounds
        /// is created.
        /// </summary>
        private IAfamCutDescription CreateCut(IAfamPropertiesForCutsTable datatable, AFAMCutData cutdata)
        {
            // Resolved on every call; the unit table is expected to hold a 'Temperature' dimension
            // with a 'C' value.
            IAfamUnitValue unit = UnityContainer.Resolve<IAfamUnitTable>().FindDimension("Temperature").FindValue("C");
            // Cuts are searched in table order and the first match wins, so duplicate bounds
            // resolve to the earliest cut.
            foreach (IAfamCutDescription eachcut in datatable.Cuts.Cuts)
            {
                if (this.IsSameCut(cutdata.LowerTemperature, cutdata.UpperTemperature, unit, eachcut))
                {
                    return eachcut;
                }
            }
            IAfamCutDescription result = datatable.Cuts.CreateCut();
            // The new cut's bounds are set in °C, the unit that matching against existing cuts uses.
            double LT_value = GetTemperValue(cutdata.LowerTemperature);
            // 'IBP' and 'FBP' become the predefined special values; any other unparsable bound
            // becomes NaN.
            double UT_value = GetTemperValue(cutdata.UpperTemperature);
            
            
            result.Name = cutdata.CutName;
            result.LowerTemperature.SetValueInUnits(LT_value, unit);
            result.UpperTemperature.SetValueInUnits(UT_value, unit);
            
            
            return result;
        }

        /// <summary>
        /// A cut with either bound undefined never matches. Otherwise each stored bound is read in
        /// the given unit and compared with the text bound through EqualsCutTemp; both bounds must
        /// agree.
        /// </summary>
        public Boolean IsSameCut(String lt, String ut, IAfamUnitValue unit, IAfamCutDescription cut)
        {
            if (cut.LowerTemperature.VType == AfamValueType.Undefined
                || cut.UpperTemperature.VType == AfamValueType.Undefined)
            {
                return false;
            }
            // CreateCut passes °C, so numeric text bounds from the file are treated as °C values.
            double SourceLT = cut.LowerTemperature.GetValueInUnits(unit);
            String SourceLTString = AFAMUtility.ConvertSpecialValueToString(SourceLT);

            double SourceUT = cut.UpperTemperature.GetValueInUnits(unit);
            String SourceUTString = AFAMUtility.ConvertSpecialValueToString(SourceUT);

            Boolean LtFlag = EqualsCutTemp(lt, SourceLT, SourceLTString);
            Boolean UtFlag = EqualsCutTemp(ut, SourceUT, SourceUTString);

            if (LtFlag && UtFlag)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A numeric text bound matches when it lies within AFAMPreDefineValue.TOL of dlt; '150'
        /// against 150 gives a difference of 0 and matches. Non-numeric text such as 'IBP' must
        /// equal elt exactly, so special bounds match only through the string
        /// ConvertSpecialValueToString produced. Parsing here uses the current culture.
        /// </summary>
        public Boolean EqualsCutTemp(string lt, double dlt, string elt)
        {
            Boolean LtFlag = false;
            double LTvalue = double.NaN;
            if (double.TryParse(lt, out LTvalue))
            {
                if (Math.Abs(dlt - LTvalue) < AFAMPreDefineValue.TOL)
                {
                    LtFlag = true;
                }
            }
            else
            {
                if (lt.Equals(elt))
                {
                    LtFlag = true;
                }
            }
            return LtFlag;
        }

        /// <summary>
        /// Turns a stored bound string into a temperature: null or empty gives NaN, 'IBP' and 'FBP'
        /// give the predefined values, a number parsed in the current culture gives itself, and
        /// anything else gives NaN. Example: '350.5' gives 350.5 where '.' is the decimal
        /// separator.
        /// </summary>
        public double GetTemperValue(String value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return double.NaN;
            }
            if ( value.Equals("IBP"))
            {
                return AFAMPreDefineValue.IBP;
            }
            else
            {
                if (value.Equals("FBP"))
                {
                    return AFAMPreDefineValue.FBP;
                }
                else
                {
                    double dValue = double.NaN;
                    if (double.TryParse(value, out dValue))
                    {
                        return dValue;
                    }
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Case-insensitive loose match: a unit qualifies when its name contains the text or the
        /// text contains its name, and the longest qualifying name wins, the first one on ties.
        /// Example: with units named 'kg' and 'kg/m3' and text 'KG/M3', both qualify and 'kg/m3' is
        /// returned. No match gives null; empty text makes every unit qualify.
        /// </summary>
        private IAfamUnitValue GuessUnit(IAfamUnitDimension unitDimension, string innerText)
        {
            List<IAfamUnitValue> fullMatches = new List<IAfamUnitValue>();
            foreach (IAfamUnitValue eachUnitValue in unitDimension.Values)
            {
                if (eachUnitValue.Name.ToLowerInvariant().Contains(innerText.ToLowerInvariant())
                    || innerText.ToLowerInvariant().Contains(eachUnitValue.Name.ToLowerInvariant()))
                {
                    fullMatches.Add(eachUnitValue);
                }
            }
            int Max = 0;
            IAfamUnitValue result = null;
            foreach (IAfamUnitValue eachvalue in fullMatches)
            {
                if (eachvalue.Name.Length > Max)
                {
                    result = eachvalue;
                    Max = eachvalue.Name.Length;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the Unit child of a value node; the bulk path treats a null result as no unit
        /// given.
        /// </summary>
        private static XmlNode GetUnitString(XmlNode valnode)
        {
            AFAMXmlDataHelper utility = new AFAMXmlDataHelper();
            XmlNode result = utility.GetSubNodeByName(valnode, "Unit");
            return result;
        }

        /// <summary>
        /// Finds the table's property instance for a map entry, or creates one. The first pass
        /// needs the same property name. If the map gives a parameter, it also needs an equal
        /// string parameter or a numeric one within TOL, in the map's parameter unit when given,
        /// else in the instance's own unit. If the map gives no parameter, the first instance
        /// without a defined parameter is taken.
        /// </summary>
        private static IAfamPropertyInstance GetDefaultPropertyInstance(IAfamPropertiesForCutsTable datatable, AFAMIndepProp curprop)
        {
            IAfamPropertyInstance result = null;
          
            // Instances are scanned in table order and the first acceptable one is returned.
            foreach (IAfamPropertyInstance eachpropins in datatable.Properties.PropertyInstances)
            {
                if (String.Equals(eachpropins.Property.Name, curprop.PropertyName))
                {
                    if (!String.IsNullOrEmpty(curprop.ParameterValue))
                    {
                        // An instance with no parameter, or an undefined one, cannot match an
                        // entry that names a parameter.
                        if (eachpropins.Parameter == null
                            || eachpropins.Parameter.VType == AfamValueType.Undefined)
                        {
                            continue;
                        }
                        else if (eachpropins.Parameter.VType == AfamValueType.String
                            && String.Equals(curprop.ParameterValue, eachpropins.Parameter.StringValue))
                        {
                            return eachpropins;
                        }
                        else
                        {
                            // A string parameter that differs still falls through to this numeric
                            // comparison, parsed in the current culture.
                            double curValue = double.NaN;
                            if (double.TryParse(curprop.ParameterValue, out curValue))
                            {
                                if (!String.IsNullOrEmpty(curprop.ParameterUnit))
                                {
                                    if (eachpropins.Property.ParameterUnits == null)
                                    {
                                        continue;
                                    }
                                    // If the map's parameter unit is not among the property's
                                    // parameter units, FindValue's null result means this instance
                                    // is not matched.
                                    IAfamUnitValue eachvalue = eachpropins.Property.ParameterUnits.FindValue(curprop.ParameterUnit);
                                    if (eachvalue != null
                                        && Math.Abs(eachpropins.Parameter.GetValueInUnits(eachvalue) - curValue) < AFAMPreDefineValue.TOL)
                                    {
                                        return eachpropins;
                                    }
                                }
                                else
                                {
                                    // With no map unit, the comparison uses the instance's own
                                    // ParameterUnitValue.
                                    if (Math.Abs(eachpropins.Parameter.GetValueInUnits(eachpropins.ParameterUnitValue) - curValue) < AFAMPreDefineValue.TOL)
                                    {
                                        return eachpropins;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (eachpropins.Parameter == null
                            || eachpropins.Parameter.VType == AfamValueType.Undefined)
                        {
                            return eachpropins;
                        }
                    }
                }
            }
            // Second pass and creation: a composition reuses an instance whose parameter string
            // equals the map's, else a new one is created with that string; any other property
            // always gets a new instance.
            Boolean IsFind = false;
            if (String.Equals(curprop.PropertyName, "MassComposition")
                || String.Equals(curprop.PropertyName, "VolumeComposition")
                || String.Equals(curprop.PropertyName, "MoleComposition"))
            {
                // For compositions a second pass matches by the property name and the parameter
                // string.
                foreach (IAfamPropertyInstance eachpropins in datatable.Properties.PropertyInstances)
                {
                    // String.Equals treats two null strings as equal, so an instance with a null
                    // string parameter matches a map entry with no parameter value.
                    if (String.Equals(eachpropins.Property.Name, curprop.PropertyName)
                        && String.Equals(eachpropins.Parameter.StringValue, curprop.ParameterValue))
                    {
                        IsFind = true;
                        result = eachpropins;
                        break;
                    }
                }
                if (!IsFind)
                {
                    result = datatable.Properties.CreatePropertyInstance(curprop.PropertyName);
                    // The created composition instance keeps the map's parameter as a string even
                    // if it looks numeric.
                    result.Parameter.StringValue = curprop.ParameterValue;
                }
            }
            else
            {
              
                result = datatable.Properties.CreatePropertyInstance(curprop.PropertyName);

                string value = curprop.ParameterValue;
                string strunit = curprop.ParameterUnit;
                double dblvalue = double.NaN;

                // A numeric parameter is set only when the property has parameter units and the
                // map names a unit; otherwise the new instance's parameter is left as created.
                if (Double.TryParse(value, out dblvalue))
                {
                    if (result.Property.ParameterUnits != null)
                    {
                        if (!String.IsNullOrEmpty(curprop.ParameterUnit))
                        {
                            IAfamUnitValue unitval = result.Property.ParameterUnits.FindValue(strunit);
                            result.ParameterUnitValue = unitval;
                            result.Parameter.SetValueInUnits(dblvalue, unitval);
                        }
                    }
                }
                else
                {
                    // A non-numeric, non-empty parameter is stored as a string.
                    if (!String.IsNullOrEmpty(value))
                    {
                        result.Parameter.StringValue = value;
                    }
                }
                
                // When the property has units, UnitValue is cleared, so in the cut path the
                // fallback to UnitValue does not apply to a newly created instance.
                if (result.Property.Units != null)
                {
                    result.UnitValue = null;
                }
                // The map's method is copied onto the new instance.
                result.Method = curprop.Method;
                
               
            }
            return result;
        }

        /// <summary>
        /// Writes the map's parameter into an instance: a number is set in the map's parameter unit
        /// when that unit exists, otherwise as SI. Non-numeric text, null or empty included, is
        /// stored as the string value when the instance has a parameter.
        /// </summary>
        private static void InitializePropertyInstance(AFAMIndepProp propind, IAfamPropertyInstance ins)
        {
          

            string curValue =propind.ParameterValue;
           
            double dValue = double.NaN;
            // Parsing uses the current culture, unlike the invariant parsing of file values.
            if (Double.TryParse(curValue, out dValue))
            {
                IAfamUnitValue unitValue = null;
                if (ins.Property.ParameterUnits != null
                    && !string.IsNullOrEmpty(propind.ParameterUnit))
                {
                    unitValue = ins.Property.ParameterUnits.FindValue(propind.ParameterUnit);
                }
                if (unitValue != null)
                {
                    ins.Parameter.SetValueInUnits(dValue, unitValue);
                }
                else
                {
                    ins.Parameter.SetValueSI(dValue, false);
                }
            }
            else
            {
                if (ins.Parameter != null)
                {
                    ins.Parameter.StringValue = curValue;
                }
            }
        }

        /// <summary>
        /// Disabled only when the main window is a CommonShellWindow whose active screen is an
        /// AFAMBasicScreen with ScreenType 1; enabled in every other case, including other main
        /// window types. args is ignored.
        /// </summary>
        private bool CanExecuteImportCommand(object args)
        {
            if (System.Windows.Application.Current.MainWindow is BelneLia.Visualisation.CommonShell.CommonShellWindow)
            {
                var activecs = (System.Windows.Application.Current.MainWindow as BelneLia.Visualisation.CommonShell.CommonShellWindow).ActiveScreen;
                if (activecs is AFAMBasicScreen
                    && (activecs as AFAMBasicScreen).ScreenType == 1)
                {
                    return false;
                }
            }
            return true;

        }
        #endregion Import

        #region Export Mapping

        private ICommand ExportMappingCommand { get; set; }
        /// <summary>
        /// Writes the built-in mapping to the chosen file. A cancelled dialog does nothing;
        /// otherwise either the logged error text or a confirmation is shown, both with the
        /// exclamation image.
        /// </summary>
        private void ExecuteExportMappingCommand(object args)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "(*.xml)|*.xml";
            bool? dialogresult = saveFileDialog.ShowDialog();
            if (dialogresult.HasValue && dialogresult.Value)
            {
                AFAMLogHelper.ClearLog();
                try
                {
                    // A new BuildInMap is created for each export; any exception is logged rather
                    // than thrown, which switches the final message to the error text.
                    BuildInMap map = new BuildInMap();
                    map.SerializeMap(saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    AFAMLogHelper.AddLog(ex.Message);
                }
                string msg = AFAMLogHelper.GetFullLog();
                if (!string.IsNullOrEmpty(msg))
                {
                    AFAMMessageBoxWindow.Show(msg, AFAMShellResource.Shell_ProductName, AFAMMessageBoxWindowButton.OK, AFAMMessageBoxWindowImage.Exclamation, false, 1, "apwn.chm", -1);
                     
                }
                else
                {
                    AFAMMessageBoxWindow.Show(AFAMBasicScreensResource.MsgTheMappingIsExported, AFAMShellResource.Shell_ProductName, AFAMMessageBoxWindowButton.OK, AFAMMessageBoxWindowImage.Exclamation, false, 1, "apwn.chm", -1);
                }
            }
        }

        /// <summary>
        /// Same enabling rule as CanExecuteImportCommand.
        /// </summary>
        private bool CanExecuteExportMappingCommand(object args)
        {
            if (System.Windows.Application.Current.MainWindow is BelneLia.Visualisation.CommonShell.CommonShellWindow)
            {
                var activecs = (System.Windows.Application.Current.MainWindow as BelneLia.Visualisation.CommonShell.CommonShellWindow).ActiveScreen;
                if (activecs is AFAMBasicScreen
                    && (activecs as AFAMBasicScreen).ScreenType == 1)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion Export Mapping

        #region Replace Mapping

        private ICommand ReplaceMappingCommand { get; set; }
        /// <summary>
        /// Loads a mapping from one chosen XML file through BuildInMap.DeserializeMap; an exception
        /// is logged and shown, otherwise a confirmation is shown.
        /// </summary>
        private void ExecuteReplaceMappingCommand(object args)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "(*.xml)|*.xml";
            fileDialog.CheckFileExists = true;
            // Only one file may be chosen, unlike the import dialog.
            fileDialog.Multiselect = false;
            bool? dialogresult = fileDialog.ShowDialog();
            if (dialogresult.HasValue && dialogresult.Value)
            {
                AFAMLogHelper.ClearLog();
                try
                {
                    BuildInMap map = new BuildInMap();
                    map.DeserializeMap(fileDialog.FileName);
                }
                catch (Exception ex)
                {
                    AFAMLogHelper.AddLog(ex.Message);
                }
                string msg = AFAMLogHelper.GetFullLog();
                if (!string.IsNullOrEmpty(msg))
                {
                    AFAMMessageBoxWindow.Show(msg, AFAMShellResource.Shell_ProductName, AFAMMessageBoxWindowButton.OK, AFAMMessageBoxWindowImage.Exclamation, false, 1, "apwn.chm", -1);
                    
                }
                else
                {
                    AFAMMessageBoxWindow.Show(AFAMBasicScreensResource.MsgTheMappingIsReplaced, AFAMShellResource.Shell_ProductName, AFAMMessageBoxWindowButton.OK, AFAMMessageBoxWindowImage.Exclamation, false, 1, "apwn.chm", -1);
                }
            }
        }

        /// <summary>
        /// Same enabling rule as CanExecuteImportCommand.
        /// </summary>
        private bool CanExecuteReplaceMappingCommand(object args)
        {
            if (System.Windows.Application.Current.MainWindow is BelneLia.Visualisation.CommonShell.CommonShellWindow)
            {
                var activecs = (System.Windows.Application.Current.MainWindow as BelneLia.Visualisation.CommonShell.CommonShellWindow).ActiveScreen;
                if (activecs is AFAMBasicScreen
                    && (activecs as AFAMBasicScreen).ScreenType == 1)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion Replace Mapping
        #endregion " Command Handlers "

        #region Assay Name

        /// <summary>
        /// Returns a name no assay in the current case uses yet. A trailing ' - number' is stripped
        /// to get the base, and numbers from 1 upward are appended until a free name is found.
        /// Example: if 'Crude - 2' exists and 'Crude - 1' does not, the result is 'Crude - 1'. The
        /// name is returned unchanged when it is free or there is no current case.
        /// </summary>
        private string GetCorrectAssayName(string origName)
        {
            String sResult = origName;
            IAfamCase curCase = UnityContainer.Resolve<IAfamDocument>().GetCurrentCase();
            if (curCase == null)
            {
                return sResult;
            }

            int Index = 1;
            string assayname = origName;
            
            // Only text after the first ' - ' that parses entirely as an integer counts as a
            // suffix; for an existing 'Crude - North' the base stays whole and the result is
            // 'Crude - North - 1'.
            if (assayname.Contains(" - "))
            {
                // IndexOf plus 2 lands on the space after the dash; Trim removes it before the
                // integer parse.
                string sRight = assayname.Substring(assayname.IndexOf(" - ") + 2);
                sRight = sRight.Trim();
                int iRight = 0;
                if (int.TryParse(sRight, out iRight))
                {
                    // The base becomes the trimmed text before ' - ', so 'Crude - 3' gives
                    // 'Crude'.
                    assayname = assayname.Substring(0, assayname.IndexOf(" - ")).Trim();
                }
            }

            // Numbering restarts at 1 on every call, so the lowest free number is used first.
            while (curCase.FindAssay(sResult) != null)
            {
                sResult = assayname + " - " + Index.ToString();
                Index++;
            }
            return sResult;
        }
        #endregion
    }
}
