/*
 * Hosts the case details panel with monitoring, information and configuration tabs, each child
 * control bound to one parameter group of a single DetailsViewModel created with the view. Callers
 * drive it through pass-through properties and methods: flag properties read and write the
 * configuration group, refresh methods push hardware samples or configuration into the view model,
 * and simulation-mode methods load default values from a reference table by part number. Selection
 * changes from the information control and from the tab control are re-raised as this view's own
 * events, and a tab change also records the tab name in ActiveCaseDetailTab. Configuration
 * refreshes mark the monitoring and configuration controls as running a back-end event until the
 * refresh ends, then publish the resulting module group values to CaseCommandService.
 */
namespace RenreFen.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using RenreFen.Components;
    using RenreFen.Models;
    using static RenreFen.Services.AutoDetection;
    using static RenreFen.Services.MainCommandServices;
    using RenreFen.ViewModels;
    using CytaLio;

    /// <summary>
    /// Interaction logic for DetailsView.xaml
    /// </summary>
    public partial class DetailsView : UserControl
    {
        /// <summary>
        /// One view model is shared by all three child controls. The constructor hands each control
        /// one of its parameter groups, and every pass-through property and refresh method below
        /// reads or writes those same group objects.
        /// </summary>
        private DetailsViewModel DetailsViewModel = new DetailsViewModel();


        /// <summary>
        /// Initializes a new instance of the <see cref="DetailsView"/> class.
        /// </summary>
        public DetailsView()
        {
            try
            {
                // InitializeComponent must come first because it creates the named child controls
                // from the XAML, and every following line dereferences one of them.
                this.InitializeComponent();

                // data binding between the DetailsViewModel and CaseMonitoringUserControl
                this.CaseMonitoringParameters.BasicParameters = this.DetailsViewModel.CaseBasicParameters;

                // data binding between the DetailsViewModel and CaseInformationUserControl
                this.CaseInformationParameters.BasicParameters = this.DetailsViewModel.CaseStaticParameters;

                // data binding betweent the DetailsViewModel and CaseConfigUserControl
                this.CaseConfigurationParameters.BasicParameters = this.DetailsViewModel.CaseConfigParameters;

                // Both subscriptions let the information control's selection changes surface as
                // this view's own events, so a parent only needs to subscribe to DetailsView.
                this.CaseInformationParameters.ModuleSelectionChanged +=
                  new CaseInformationUserControl.ActiveModuleSelectionChangeHandler(CaseInformationParameters_ModuleSelectionChanged);

                this.CaseInformationParameters.ModelIDSelectionChanged +=
                  new CaseInformationUserControl.ModelIDSelectionChangeHandler(CaseInformationParameters_ModelIDSelectionChanged);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Enum <see cref="DetailTab"/> used for defining switching tabs
        /// </summary>
        public enum DetailTab { Monitoring, Information, BasicConfig }

        /// <summary>
        /// Raised after the tab control itself changes selection, when ActiveCaseDetailTab already
        /// holds the new tab's name. ChangeDetailTab also triggers it, through the tab control's
        /// SelectionChanged.
        /// </summary>
        public event TabSelectionChangedHandler TabSelectionChanged;
        public delegate void TabSelectionChangedHandler(object sender, EventArgs e);
        /// <summary>
        /// The null-conditional invoke makes raising with no subscribers a no-op. The two Raise
        /// methods below work the same way.
        /// </summary>
        protected virtual void OnTabSelectionChanged(object sender, EventArgs e)
        {
            this.TabSelectionChanged?.Invoke(sender, e);
        }

        public event ModelIDSelectionChangeHandler ModelIDSelectionChanged;
        public delegate void ModelIDSelectionChangeHandler(object sender, EventArgs e);
        protected virtual void OnModelIDSelectionChanged(object sender, EventArgs e)
        {
            this.ModelIDSelectionChanged?.Invoke(sender, e);
        }

        public event ActiveModuleSelectionChangeHandler ModuleSelectionChanged;
        public delegate void ActiveModuleSelectionChangeHandler(object sender, EventArgs e);
        protected virtual void OnModuleSelectionChanged(object sender, EventArgs e)
        {
            this.ModuleSelectionChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Relays the information control's model ID change unchanged, so subscribers receive the
        /// child's sender and arguments rather than this view.
        /// </summary>
        private void CaseInformationParameters_ModelIDSelectionChanged(object sender, EventArgs e)
        {
            this.OnModelIDSelectionChanged(sender, e);
        }

        /// <summary>
        /// Relays the information control's module selection change unchanged, with the child's
        /// sender and arguments.
        /// </summary>
        private void CaseInformationParameters_ModuleSelectionChanged(object sender, EventArgs e)
        {
            this.OnModuleSelectionChanged(sender, e);
        }

        /// <summary>
        /// Gets or Sets the Active Tab <see cref="string"/> used for logging event descriptions
        /// </summary>
        public string ActiveCaseDetailTab { get; set; }

        /// <summary>
        /// Proxies the write-polled flag of the configuration group. Like the other flag properties
        /// below, reading gives false and writing is silently dropped when CaseConfigParameters is
        /// null, so a poller sees an idle state instead of an exception.
        /// </summary>
        public bool IsWriteConfigPolled 
        { 
            get
            {
                bool result = false;
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    result = this.DetailsViewModel.CaseConfigParameters.IsWritePolled;
                }
                return result;      
            }
            set
            {
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.IsWritePolled = value;
                }
            }       
        }

        /// <summary>
        /// Uses the same null-tolerant proxy pattern, over IsSaveCommandPolled of the configuration
        /// group.
        /// </summary>
        public bool IsSaveCommandPolled
        {
            get
            {
                bool result = false;
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    result = this.DetailsViewModel.CaseConfigParameters.IsSaveCommandPolled;
                }
                return result;
            }
            set
            {
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.IsSaveCommandPolled = value;
                }
            }
        }

        /// <summary>
        /// Exposes the group's IsSaveCompleted under a different name. It reads false when no
        /// configuration group exists.
        /// </summary>
        public bool IsSaveCommandCompleted
        {
            get
            {
                bool result = false;
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    result = this.DetailsViewModel.CaseConfigParameters.IsSaveCompleted;
                }
                return result;
            }
            set
            {
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.IsSaveCompleted = value;
                }
            }
        }


        /// <summary>
        /// Maps to IsAdvanceConfigUpdateEnable on the configuration group. The outward name differs
        /// from the underlying one.
        /// </summary>
        public bool IsAdvanceWriteConfigEnabled
        {
            get
            {
                bool result = false;
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    result = this.DetailsViewModel.CaseConfigParameters.IsAdvanceConfigUpdateEnable;
                }
                return result;
            }
            set
            {
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.IsAdvanceConfigUpdateEnable = value;
                }
            }
        }

        /// <summary>
        /// Uses the null-tolerant proxy pattern over the group's IsReadPolled.
        /// </summary>
        public bool IsReadConfigPolled 
        {
            get
            {
                bool result = false;
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    result = this.DetailsViewModel.CaseConfigParameters.IsReadPolled;
                }
                return result;
            }
            set
            {
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.IsReadPolled = value;
                }
            }       
        }

        /// <summary>
        /// Uses the null-tolerant proxy pattern over the group's IsReadCompleted.
        /// </summary>
        public bool IsReadConfigCompleted 
        { 
            get
            {
                bool result = false;
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    result = this.DetailsViewModel.CaseConfigParameters.IsReadCompleted;
                }
                return result;
            }
            set
            {
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.IsReadCompleted = value;
                }
            }
        }

        /// <summary>
        /// Unlike the flag properties, this value lives on the view model itself rather than on the
        /// configuration group. The getter gives false when no view model exists.
        /// </summary>
        public bool IsAppOnline 
        {
            get
            {
                if (this.DetailsViewModel != null)
                   return this.DetailsViewModel.IsAppOnline;
                else 
                   return false; 
            }
            set
            {
                if (this.DetailsViewModel != null)   
                   this.DetailsViewModel.IsAppOnline = value;
                else
                   this.DetailsViewModel.IsAppOnline = false;
            }
        } 

        /// <summary>
        /// Uses the null-tolerant proxy pattern over the group's address update enable flag.
        /// </summary>
        public bool IsAddressUpdateEnable
        {
            get
            {
                bool result = false;
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    result = this.DetailsViewModel.CaseConfigParameters.IsAddressUpdateEnable;
                }
                return result;
            }
            set
            {
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.IsAddressUpdateEnable = value;
                }
            }
        }

        /// <summary>
        /// Uses the null-tolerant proxy pattern over the group's baud rate update enable flag.
        /// </summary>
        public bool IsBaudRateUpdateEnable
        {
            get
            {
                bool result = false;
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    result = this.DetailsViewModel.CaseConfigParameters.IsBaudRateUpdateEnable;
                }
                return result;
            }
            set
            {
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.IsBaudRateUpdateEnable = value;
                }
            }
        }

        /// <summary>
        /// Unlike the flag properties, the pass-throughs to the static group have no null guard. A
        /// missing CaseStaticParameters throws NullReferenceException on get or set.
        /// </summary>
        public string SimulationModel
        {
            get
            {
                return this.DetailsViewModel.CaseStaticParameters.Model;
            }
            set
            {
                this.DetailsViewModel.CaseStaticParameters.Model = value;
            }
        }

        /// <summary>
        /// Reads and writes ModelID on the static group directly, with no null guard.
        /// </summary>
        public string SimulationModelID
        {
            get
            {
                return this.DetailsViewModel.CaseStaticParameters.ModelID;
            }
            set
            {
                this.DetailsViewModel.CaseStaticParameters.ModelID = value;
            }
        }

        /// <summary>
        /// Reads and writes the static group's ActiveModuleSelection directly, with no null guard.
        /// </summary>
        public ModuleGroup SimulationSelectedModule
        {
            get
            {
                return this.DetailsViewModel.CaseStaticParameters.ActiveModuleSelection;
            }
            set
            {
                this.DetailsViewModel.CaseStaticParameters.ActiveModuleSelection = value;
            }
        }

        /// <summary>
        /// Gets or replaces the whole list object held by the configuration group. There is no null
        /// guard, so a missing CaseConfigParameters throws.
        /// </summary>
        public List<BasicConfigurationChangeFlag> BasicConfigurationChangeFlags
        {
            get
            {
               return this.DetailsViewModel.CaseConfigParameters.BasicConfigurationChangeFlags;
            }
            set
            {
                this.DetailsViewModel.CaseConfigParameters.BasicConfigurationChangeFlags = value;
            }
        }

        /// <summary>
        /// Gets or replaces the advance flag list of the configuration group.
        /// UpdateCaseConfigurationWithDefaultValuesSimulationMode only forces a module-config-valid
        /// refresh when this list is non-null.
        /// </summary>
        public List<BasicConfigurationChangeFlag> AdvanceConfigurationChangeFlags
        {
            get
            {
                return this.DetailsViewModel.CaseConfigParameters.AdvanceConfigurationChangeFlags;
            }
            set
            {
                this.DetailsViewModel.CaseConfigParameters.AdvanceConfigurationChangeFlags = value;
            }
        }


        /// <summary>
        /// Gets or replaces the single flag object for the address setting, without a null guard.
        /// </summary>
        public BasicConfigurationChangeFlag AddressConfigChangeFlags
        {
            get
            {
            return this.DetailsViewModel.CaseConfigParameters.AddressConfigChangeFlags;
            }
            set
            {
                this.DetailsViewModel.CaseConfigParameters.AddressConfigChangeFlags = value; 
            }
        }

        /// <summary>
        /// Gets or replaces the single flag object for the baud rate setting, without a null guard.
        /// </summary>
        public BasicConfigurationChangeFlag BaudRateConfigChangeFlags
        {
            get
            {
                return this.DetailsViewModel.CaseConfigParameters.BaudRateConfigChangeFlags;
            }
            set
            {
                this.DetailsViewModel.CaseConfigParameters.BaudRateConfigChangeFlags = value;
            }
        }

        /// <summary>
        /// Per-module selection array of the configuration group. RefreshCaseConfigurableParameters
        /// also publishes it to CaseCommandService.SelectedModuleFromGroup.
        /// </summary>
        public bool[] SelectedModuleFromGroup
        {
            get
            {
              return this.DetailsViewModel.CaseConfigParameters.SelectedModuleFromGroup;
            }
            set
            {
                this.DetailsViewModel.CaseConfigParameters.SelectedModuleFromGroup = value;
            }
        }

       /// <summary>
       /// Read-only view of the configuration group's module-to-group array. It is the same value
       /// that both configuration refresh methods publish to
       /// CaseCommandService.ModuleAssignedGroup.
       /// </summary>
       public int[] ModuleAssignedGroup
       {
           get
           {
              return this.DetailsViewModel.CaseConfigParameters.ModuleAssignedGroup;
           }
       }

        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A selection made in a list or combo box inside a tab bubbles up here: only the tab
            // control's own change is a tab change.
            if (e.OriginalSource != this.mainTabControl)
                return;

            // The text is "Case " followed by the selected TabItem's header, so a tab headed X
            // gives "Case X". The value is set before the event is raised so handlers can already
            // read it.
            this.ActiveCaseDetailTab = "Case " + (this.mainTabControl.SelectedItem as TabItem).Header;

            this.OnTabSelectionChanged(sender, e);
        }

        /// <summary>
        /// Forwards the module-config-valid value to the configuration control. The simulation
        /// methods below call it with 1 to force that control to refresh its group display.
        /// </summary>
        public void UpdateAdvanceConfigFlagModuleConfigValid(int moduleConfigValid)
        {
            try
            {
                this.CaseConfigurationParameters.UpdateAdvanceConfigFlagModuleConfigValid(moduleConfigValid);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

       /// <summary>
       /// Sets the UI mode on both the information and configuration controls.
       /// </summary>
       public void SetUIMode(UIMode uiMode, NPCaseModuleTables npCaseModuleTable)
       {
           try
           {
               // The information control receives the case reference table when one exists, or
               // null when no module tables are given. When tables are given but their
               // CaseReferenceTable is null, the information control is left as it was and only
               // the configuration control switches mode.
               if (npCaseModuleTable != null)
               {
                   if (npCaseModuleTable.CaseReferenceTable != null)
                   {
                       this.CaseInformationParameters.SetGUIMode(uiMode, npCaseModuleTable.CaseReferenceTable);
                   }
               }
               else
                   this.CaseInformationParameters.SetGUIMode(uiMode, null);

               this.CaseConfigurationParameters.SetGUIMode(uiMode);
            }
            catch (Exception e)
            {
                throw e; 
            }
        } 

        public void SetSimulationCaseConfiguration(string model, NPCaseModuleTables npCaseModuleTable)
        {
            try
            {
                // Removing every NUL character and then trimming whitespace makes, for example,
                // "AB12\0\0 " compare equal to a reference PartNumber of "AB12".
                string cleanedModel = model.Replace("\0", string.Empty).Trim();

                // FirstOrDefault gives null when no reference entry has that part number, and the
                // update method then changes nothing. A null table or CaseReferenceTable throws
                // here instead.
                CaseNPModel caseDefaultValue = npCaseModuleTable.CaseReferenceTable.Where(caseModel => caseModel.PartNumber == cleanedModel).FirstOrDefault();

                UpdateCaseConfigurationWithDefaultValuesSimulationMode(this.CaseConfigurationParameters.BasicParameters, caseDefaultValue);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void SetSimulationModeModel(string model)
        {
            try
            {
                // The model goes to the information control first, and only then is
                // module-config-valid forced to 1 on the configuration control.
                this.CaseInformationParameters.SetSimulationModeModel(model);

                // Force refresh model id dropdown
                this.CaseConfigurationParameters.UpdateAdvanceConfigFlagModuleConfigValid(1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void InitializedSimulationModuleDetect()
        {
            try
            {
                // Forwards to the information control's module group binding setup, used when
                // detecting modules in simulation mode.
                this.CaseInformationParameters.SetModuleGroupDataBindings();
            }
            catch (Exception e)
            {
                throw e; 
            }
        }

        public void UpdateCaseConfigurationWithDefaultValuesSimulationMode(CaseConfigurableParameters caseConfig, CaseNPModel caseDefaultSettings)
        {
            // Copies default settings from a reference model into the given configuration group. A
            // null default model or configuration changes nothing, and a null flag or command is
            // skipped.
            try
            {
                if (caseDefaultSettings != null)
                {
                    if (caseConfig != null)
                    {
                        if (caseConfig.BasicConfigurationChangeFlags != null)
                        {
                            // Every basic flag that has a command gets Select set to true,
                            // whatever its register. Only registers 171, 310 and 150 also take
                            // values from the defaults; other registers keep their current values.
                            foreach (BasicConfigurationChangeFlag basicFlag in caseConfig.BasicConfigurationChangeFlags)
                            {
                                if (basicFlag != null)
                                {
                                    CommandSequence command = basicFlag.CommandReference;

                                    if (command != null)
                                    {
                                        command.Select = true; // explicitly update the basicflag inhibitions

                                        switch (command.Register)
                                        {
                                            // For 171 and 310, the numeric flag update for that
                                            // register runs only after the default value has been
                                            // copied into the group.
                                            case 171:
                                                caseConfig.BaudRate = caseDefaultSettings.BaudRate;
                                                caseConfig.UpdateConfigFlagNumericParameters(command.Register);
                                                break;
                                            case 310:
                                                caseConfig.ProgrammableHoldUp = caseDefaultSettings.ProgrammableHoldUp;
                                                caseConfig.UpdateConfigFlagNumericParameters(command.Register);
                                                break;

                                            case 150:
                                                // Both levels are cast to
                                                // IConfigCaseParameters.ActiveLevel and stored
                                                // before either polarity flag update runs. ACOK is
                                                // then updated before PGOOD.
                                                caseConfig.ACOKActiveHigh = (IConfigCaseParameters.ActiveLevel) caseDefaultSettings.ACOKActiveHigh;
                                                caseConfig.PGOODActiveHigh = (IConfigCaseParameters.ActiveLevel) caseDefaultSettings.PGOODActiveHigh;
                                                caseConfig.UpdateIOPolarityConfigFlagACOK(); // explicitly called.
                                                caseConfig.UpdateIOPolarityConfigFlagPGOOD();
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        // This step acts on this view's own configuration control, whichever
                        // caseConfig was passed in, and only when the given group has an advance
                        // flag list.
                        if (caseConfig.AdvanceConfigurationChangeFlags != null)
                        {
                            this.CaseConfigurationParameters.UpdateAdvanceConfigFlagModuleConfigValid(1); // explicitly call, override module config valid to show assigned group as part of statemachine function of backend design
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// the configurable parameters will be updated
        /// </summary>
        public void RefreshCaseConfigurableParametersSimulationMode()
        {
            // This is the simulation counterpart of RefreshCaseConfigurableParameters. It uses the
            // simulation refresh routines, publishes only ModuleAssignedGroup to
            // CaseCommandService, and forces module-config-valid to 1 before clearing the
            // back-end-event flag.
            try
            {
                if (this.DetailsViewModel != null)
                {
                    if (this.DetailsViewModel.CaseConfigParameters != null)
                    {
                        // The chained assignment marks both controls as running a back-end event
                        // for the whole refresh. The same chain at the end clears them together.
                        this.CaseMonitoringParameters.IsBackEndEventRunning = this.CaseConfigurationParameters.IsBackEndEventRunning = true;

                        // initialized all command sequence, to avoid stateMachine being unstable
                        this.DetailsViewModel.CaseConfigParameters.InitializedSelectedModuleFromGroup();

                        // initialized active module group id
                        this.DetailsViewModel.CaseConfigParameters.InitializedActiveModuleGroup();

                        // initialized all command sequence, to avoid stateMachine being unstable
                        this.DetailsViewModel.CaseConfigParameters.InitializedModuleAssignedGroup();

                        // The three module group initializations above run before these refreshes,
                        // and basic parameters refresh before advance ones.
                        this.DetailsViewModel.CaseConfigParameters.RefreshSimulationBasicConfigParameters();
                        this.DetailsViewModel.CaseConfigParameters.RefreshSimulationAdvanceConfigParameters();

                        // Shares the refreshed module-to-group assignment with the static command
                        // service before the bindings are rebuilt.
                        CaseCommandService.ModuleAssignedGroup = this.DetailsViewModel.CaseConfigParameters.ModuleAssignedGroup;

                        // The bindings are set only after both refreshes, and are followed by the
                        // forced module-config-valid refresh.
                        this.CaseConfigurationParameters.SetOneFaultShutdownDataBindings();
                        this.CaseConfigurationParameters.SetModuleGroupDataBindings();

                        // force refresh
                        this.CaseConfigurationParameters.UpdateAdvanceConfigFlagModuleConfigValid(1);
                        this.CaseMonitoringParameters.IsBackEndEventRunning = this.CaseConfigurationParameters.IsBackEndEventRunning = false;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Update configuration status string
        /// </summary>
        public void UpdateConfigurationStatusString(string failString = "")
        {
            // An omitted failString is forwarded as the empty default. The configuration control
            // decides the resulting text.
            this.CaseConfigurationParameters.UpdateStatusString(failString);
        }

        /// <summary>
        /// Update address status string
        /// </summary>
        public void UpdateAddressStatusString(string failString = "")
        {
            // Forwards the address status text to the configuration control, with the same
            // optional failString as the other status methods.
            this.CaseConfigurationParameters.UpdateAddressStatusString(failString);
        }

        /// <summary>
        /// Update baudrate status string
        /// </summary>
        public void UpdateBaudRateStatusString(string failString = "")
        {
            // Forwards the baud rate status text to the configuration control, with the same
            // optional failString.
            this.CaseConfigurationParameters.UpdateBaudRateStatusString(failString);
        }

        public void InitializedCommandServices()
        {
        }

        public void ExecuteConfigVerification()
        {
            try
            {
                // Runs configuration verification on the configuration group. When no group
                // exists, nothing happens.
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.ExecuteConfigVerification();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void ExecuteAddressUpdateVerification()
        {
            try
            {
                // Runs address update verification on the configuration group, or does nothing
                // when the group is missing.
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.ExecuteAddressUpdateVerification();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void ExecuteBaudRateUpdateVerification()
        {
            try
            {
                // Runs baud rate update verification on the configuration group, or does nothing
                // when the group is missing.
                if (this.DetailsViewModel.CaseConfigParameters != null)
                {
                    this.DetailsViewModel.CaseConfigParameters.ExecuteBaudRateUpdateVerification();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public void UpdateTemperatureLabel(List<string> TempLabels)
        {
            try
            {
                // Copies the first nine labels in order to Temperature0Label through
                // Temperature8Label. A null list, a list shorter than nine or a missing monitoring
                // group changes nothing at all. A list of twelve sets all nine labels and leaves
                // items 9 to 11 to the default case, where they are ignored.
                if (TempLabels != null)
                {
                    if(TempLabels.Count >=9) 
                    {
                        if (CaseMonitoringParameters.BasicParameters != null) 
                        {
                            for (int i = 0; i < TempLabels.Count; i++) 
                            {
                                switch (i) 
                                {
                                    case 0:
                                      CaseMonitoringParameters.BasicParameters.Temperature0Label = TempLabels[i];
                                      break;
                                    case 1:
                                      CaseMonitoringParameters.BasicParameters.Temperature1Label = TempLabels[i];
                                      break;
                                    case 2:
                                      CaseMonitoringParameters.BasicParameters.Temperature2Label = TempLabels[i];
                                      break;
                                    case 3:
                                      CaseMonitoringParameters.BasicParameters.Temperature3Label = TempLabels[i];
                                      break;
                                    case 4:
                                      CaseMonitoringParameters.BasicParameters.Temperature4Label = TempLabels[i];
                                      break;
                                    case 5:
                                      CaseMonitoringParameters.BasicParameters.Temperature5Label = TempLabels[i];
                                      break;
                                    case 6:
                                      CaseMonitoringParameters.BasicParameters.Temperature6Label = TempLabels[i];
                                      break;
                                    case 7:
                                      CaseMonitoringParameters.BasicParameters.Temperature7Label = TempLabels[i];
                                      break;
                                    case 8:
                                      CaseMonitoringParameters.BasicParameters.Temperature8Label = TempLabels[i];
                                      break;
                                    default:
                                      break;
                                }
                            
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Refresh display based on new sample data from hardware
        /// </summary>
        public void RefreshDisplay(Command command)
        {
            try
            {
                // Samples are applied only while the monitoring tab is selected. On other tabs the
                // view model is not updated at all.
                if (this.mainTabControl.SelectedItem == this.tabMonitoring)
                {
                    if (command != null)
                    {
                        // A register from 0 to 255 refreshes the basic parameters, and one from
                        // 112 to 120 also redraws the status registers. For example, register 115
                        // does both, while register 200 only refreshes the basic data.
                        if ((command.Register >= 0) && (command.Register <= 255))
                        {
                            // refresh basic data
                            // VINPercentage, Vinmax, Vinmin, Vlfaulthresh,
                            // IOUTPercentage, Ioutmax, Ioutmin, Iofaulthresh,
                            // FRef, Freq, Freqmax, Freqmin, 
                            // Efficiency,            
                            // IPKINPercentage, Ipeakin, Ipeakinmax,
                            // PinPercentage, Pin, Pinmax, Pinhold,
                            // PoutPercentage, Pout, Poutmax,
                            // OTP Temperature, Inlet Temperature, Outlet Temperature, Tfaulthresh, 
                            // Fan Speed, fanspeedmax, 
                            // AC Synchronization
                            this.DetailsViewModel.CaseBasicParameters.RefreshParameters(command);

                            // refresh status
                            // Output Sequence Time, Remaining Holdup Time, 
                            // state machine, hardware status, event status,
                            // alarm status, fault status, 
                            // quantity alarm, quantity irreg, 
                            // Comm status, Comm Attention Count, 
                            // Comm Irregularity Count, Comm Checksum Count, 
                            // Wattage Irregularity Count, Wattage shutdown Count, 
                            // Overheat Count, Everheat Count, 
                            // ACOK high OTP, PGOOD high OTP, 
                            // Output OVP High OTP, Output OCP High OTP, 
                            // FW Watchdog Latch,	 FW Stack Size Latch, 
                            // FW Entry Alert Latch, Remaining output sequence life time,
                            // SAFE mode, AC Interruption mode, LED Name
                            if ((command.Register >= 112) && (command.Register <= 120))
                            {
                                this.CaseMonitoringParameters.RefreshStatusRegisterDisplay();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void RefreshCaseDisplay()
        {
            try
            {
                // Replays every command in CaseCommandService.MonitoringCommands through the same
                // register ranges as RefreshDisplay, again only on the monitoring tab. The status
                // display is redrawn once for each command from 112 to 120, so several such
                // commands redraw it several times.
                if (this.mainTabControl.SelectedItem == this.tabMonitoring)
                {
                    foreach (CommandSequence command in CaseCommandService.MonitoringCommands)
                    {
                        if (command != null)
                        {
                            if ((command.Register >= 0) && (command.Register <= 255))
                            {
                                // refresh basic data
                                // VINPercentage, Vinmax, Vinmin, Vlfaulthresh,
                                // IOUTPercentage, Ioutmax, Ioutmin, Iofaulthresh,
                                // FRef, Freq, Freqmax, Freqmin, 
                                // Efficiency,            
                                // IPKINPercentage, Ipeakin, Ipeakinmax,
                                // PinPercentage, Pin, Pinmax, Pinhold,
                                // PoutPercentage, Pout, Poutmax,
                                // OTP Temperature, Inlet Temperature, Outlet Temperature, Tfaulthresh, 
                                // Fan Speed, fanspeedmax, 
                                // AC Synchronization
                                this.DetailsViewModel.CaseBasicParameters.RefreshParameters(command);

                                // refresh status
                                // Output Sequence Time, Remaining Holdup Time, 
                                // state machine, hardware status, event status,
                                // alarm status, fault status, 
                                // quantity alarm, quantity irreg, 
                                // Comm status, Comm Attention Count, 
                                // Comm Irregularity Count, Comm Checksum Count, 
                                // Wattage Irregularity Count, Wattage shutdown Count, 
                                // Overheat Count, Everheat Count, 
                                // ACOK high OTP, PGOOD high OTP, 
                                // Output OVP High OTP, Output OCP High OTP, 
                                // FW Watchdog Latch,	 FW Stack Size Latch, 
                                // FW Entry Alert Latch, Remaining output sequence life time,
                                // SAFE mode, AC Interruption mode, LED Name
                                if ((command.Register >= 112) && (command.Register <= 120))
                                {
                                    this.CaseMonitoringParameters.RefreshStatusRegisterDisplay();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void RefreshStaticInformation()
        {
            try
            {
                if (this.DetailsViewModel != null)
                {
                    if (this.DetailsViewModel.CaseStaticParameters != null)
                    {
                        // The view model's static information is refreshed first, so FWRevision
                        // below holds the newly read value.
                        this.DetailsViewModel.RefreshStaticInformation();
                        bool isCaseVersion6AndAbove = false;

                        // Update FW revision
                        String firmwareRevisionString = this.DetailsViewModel.CaseStaticParameters.FWRevision;

                        // An empty revision keeps the flag false. Otherwise the text before the
                        // first dot is parsed: "6.02" gives 6 and sets the flag, while "5.9" gives
                        // 5 and leaves it false. A non-numeric major part makes int.Parse throw.
                        if (firmwareRevisionString != String.Empty)
                        {
                            String[] firmwareRevisions = firmwareRevisionString.ToUpper().Split('.');
                            if (firmwareRevisions != null)
                            {
                                if (firmwareRevisions.Length >= 1)
                                {
                                    int major = int.Parse(firmwareRevisions[0]);

                                    if (major >= 6)
                                    {
                                        isCaseVersion6AndAbove = true;
                                    }
                                }
                            }
                        }

                        // show or hide unnecessary fields based on case version
                        this.CaseConfigurationParameters.SetCaseVersion6AndAbove(isCaseVersion6AndAbove);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// the configurable parameters will be updated
        /// </summary>
        public void RefreshCaseConfigurableParameters(bool includeGroupCommand = true)
        {
            // Reads configuration into the configuration group, then publishes the active group,
            // the per-module selection and the module-to-group values to CaseCommandService.
            // includeGroupCommand reaches only the basic refresh.
            try
            {
                if (this.DetailsViewModel != null)
                {
                    if (this.DetailsViewModel.CaseConfigParameters != null)
                    {
                        // This uses the same back-end-event bracket as the simulation refresh.
                        // Both controls are flagged before the module group initialization and
                        // cleared only after publishing.
                        this.CaseMonitoringParameters.IsBackEndEventRunning = this.CaseConfigurationParameters.IsBackEndEventRunning = true;

                        // initialized all command sequence, to avoid stateMachine being unstable
                        this.DetailsViewModel.CaseConfigParameters.InitializedSelectedModuleFromGroup();

                        // initialized active module group id
                        this.DetailsViewModel.CaseConfigParameters.InitializedActiveModuleGroup();

                        // initialized all command sequence, to avoid stateMachine being unstable
                        this.DetailsViewModel.CaseConfigParameters.InitializedModuleAssignedGroup();

                        // Basic parameters refresh before advance ones. Both run after the three
                        // module group initializations above.
                        this.DetailsViewModel.CaseConfigParameters.RefreshBasicConfigParameters(includeGroupCommand);
                        this.DetailsViewModel.CaseConfigParameters.RefreshAdvanceConfigParameters();

                        // Both data bindings are set after the refreshes and before the module
                        // group values are handed to the command service.
                        this.CaseConfigurationParameters.SetOneFaultShutdownDataBindings();

                        this.CaseConfigurationParameters.SetModuleGroupDataBindings();

                        // These three values are published only after the refreshes and bindings
                        // have run.
                        CaseCommandService.ActiveModuleGroup = this.DetailsViewModel.CaseConfigParameters.ActiveModuleGroup;

                        CaseCommandService.SelectedModuleFromGroup = this.DetailsViewModel.CaseConfigParameters.SelectedModuleFromGroup;

                        CaseCommandService.ModuleAssignedGroup = this.DetailsViewModel.CaseConfigParameters.ModuleAssignedGroup;

                        this.CaseMonitoringParameters.IsBackEndEventRunning = this.CaseConfigurationParameters.IsBackEndEventRunning = false;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// notice CaseConfiguration UI, read config read has completed
        /// </summary>
        public void ReadConfigRefreshSummaryDisplay()
        {
            try
            {
                // Exceptions from the configuration control's summary update are rethrown to the
                // caller.
                this.CaseConfigurationParameters.UpdateStringAfterReadConfigurationCompleted();

                }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// notice CaseConfiguration UI, save config has completed
        /// </summary>
        public void SaveConfigSummaryDisplay()
        {
            try
            {
                // Forwards the save-completed notice to the configuration control, whose summary
                // text changes accordingly.
                this.CaseConfigurationParameters.UpdateStringAfterSaveConfiguration();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Change active tab
        /// </summary>
        /// <param name="detailTab">Active tab to change to</param>
        public void ChangeDetailTab(DetailTab detailTab)
        {
            try
            {
                // Setting SelectedItem raises the tab control's SelectionChanged, which runs
                // TabControl_SelectionChanged, updates ActiveCaseDetailTab and raises
                // TabSelectionChanged. Choosing the tab already shown raises nothing. BasicConfig
                // maps to the configuration tab.
                if (detailTab == DetailTab.Monitoring)
                    this.mainTabControl.SelectedItem = this.tabMonitoring;
                else if (detailTab == DetailTab.Information)
                    this.mainTabControl.SelectedItem = this.tabInformation;
                else if (detailTab == DetailTab.BasicConfig)
                    this.mainTabControl.SelectedItem = this.tabConfiguration;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void CaseMonitoringParameters_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
