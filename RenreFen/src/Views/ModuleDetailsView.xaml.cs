/*
 * A WPF user control that shows one module of a case in three tabs (monitoring, information and
 * configuration) and keeps three child controls in step with the parameter sets of a single view
 * model. Callers pick the module with SetActiveModule, set the UI mode with SetUIMode and say
 * whether it has a second output; each of these writes the slot, mode or output choice into the
 * view model or the child controls before the refresh methods read it back. Monitoring commands
 * are matched to the active module by splitting their register into an address byte and a
 * sub-index byte. Part-number, module-code, dual-output and tab changes from the children are
 * handled here and then raised again as this control's own events.
 */
using CytaLio;
using static RenreFen.Models.DeviceConfiguration;
using RenreFen.Services;
using static RenreFen.Services.AutoDetection;
using RenreFen.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenreFen.Models;
using System.Linq;

namespace RenreFen.Views {
    /// <summary>
    /// Interaction logic for ModuleDetailsView.xaml
    /// </summary>
    public partial class ModuleDetailsView : UserControl {
        /// <summary>
        /// Starts true, so TabSelectionChanged is not raised outward until a caller sets this to
        /// false.
        /// </summary>
        public bool IsEventInternal { get; set; }= true;

        #region Constructors

        /// <summary>
        /// InitializeComponent has to run first because the named children and the dual-output
        /// panel and checkbox used below are created by it. The view model field is already built
        /// by its initializer when this body starts.
        /// </summary>
        public ModuleDetailsView() {
            try {
                InitializeComponent();
                // The monitoring child gets both the live module parameters and the output-trim
                // parameters, so later refreshes on the view model are seen there.
                this.ModuleMonitoringParameters.BasicParameters = moduleDetailsViewModel.ModuleBasicParameters;
                this.ModuleMonitoringParameters.BasicOutputTrimConfigParameters = moduleDetailsViewModel.BasicOutputTrimConfigParameters;
                this.ModuleInformationParameters.BasicParameters = moduleDetailsViewModel.ModuleStaticParameters;
                // The handler types are written out in full because this class declares delegates
                // with the same names, and a bare name would resolve to this class's own delegate.
                this.ModuleInformationParameters.ModulePartNumberSelectionChanged += new Components.ModuleInformationUserControl.ModulePartNumberSelectionChangeHandler(this.ModuleInformationUserControl_ModulePartNumberSelectionChanged);
                this.ModuleInformationParameters.ModuleCodeTextChanged += new Components.ModuleInformationUserControl.ModuleCodeTextChangeHandler(this.ModuleInformationUserControl_ModuleCodeTextChanged);

                this.ModuleConfigurationParameters.BasicParameters = moduleDetailsViewModel.ModuleConfigurableParameters;
                // Enum.GetValues lists the members in order of their numeric value, so index i is
                // the i-th smallest address. RefreshDisplay and RefreshModuleDisplay rely on this
                // when they index the array by slot, or by 16 plus slot.
                this.moduleAddresses = ((IEnumerable<ModuleAddress>)Enum.GetValues(typeof(ModuleAddress))).ToArray<ModuleAddress>();
                // Each of these two setters calls SetDualOutputSelection, so the panel starts
                // hidden and both children start with the second output switched off.
                this.IsModuleDualOutput = false;
                this.IsSecondOutputActive = false;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// All four delegates share the (object, EventArgs) shape. Each On... method below raises
        /// its event only when at least one handler is attached.
        /// </summary>
        public delegate void TabSelectionChangedHandler(object sender, EventArgs e);

        public delegate void ModulePartNumberSelectionChangeHandler(object sender, EventArgs e);

        public delegate void DualOutputModuleSelectOutputChangeHandler(object sender, EventArgs e);

        public delegate void ModuleCodeTextChangeHandler(object sender, EventArgs e);

        public event TabSelectionChangedHandler TabSelectionChanged;

        protected virtual void OnTabSelectionChanged(object sender, EventArgs e) {
            TabSelectionChanged?.Invoke(sender, e);
        }

        public event ModulePartNumberSelectionChangeHandler ModulePartNumberSelectionChanged;

        protected virtual void OnModulePartNumberSelectionChanged(object sender, EventArgs e) {
                ModulePartNumberSelectionChanged?.Invoke(sender, e);
        }

        public event ModuleCodeTextChangeHandler ModuleCodeTextChanged;

        protected virtual void OnModuleCodeTextChanged(object sender, EventArgs e) {
            ModuleCodeTextChanged?.Invoke(sender, e);
        }

        public event DualOutputModuleSelectOutputChangeHandler DualOutputModuleSelectOutputChanged;

        protected virtual void OnDualOutputModuleSelectOutputChanged(object sender, EventArgs e) {
            DualOutputModuleSelectOutputChanged?.Invoke(sender, e);
        }

        #endregion

        #region Properties

        #region Public

        /// <summary>
        /// Set by TabControl_SelectionChanged to a label built from the one-based slot number.
        /// </summary>
        public string ActiveModuleDetailTab {
            get;
            set;
        }

        /// <summary>
        /// Un/Check whether the currently select module is Dual Output Module
        /// before start of any other UI processing.
        /// </summary>
        public bool IsModuleDualOutput {
            // The setter writes the field and then reapplies the whole dual-output state, so
            // assigning the same value again still redraws the panel and pushes the flags to the
            // children.
            get => this.m_IsModuleDualOutput;
            set {
                this.m_IsModuleDualOutput = value;
                this.SetDualOutputSelection(this.m_IsModuleDualOutput, this.m_IsSecondOutputActive);
            }
        }

        /// <summary>
        /// Un/Check second output as an active output of Dual Output Module
        /// before start of any other UI processing.
        /// </summary>
        public bool IsSecondOutputActive {
            // A change here also runs SetDualOutputSelection. When the module is not dual output,
            // the children and the checkbox are forced to false whatever value was assigned.
            get => this.m_IsSecondOutputActive;
            set {
                this.m_IsSecondOutputActive = value;
                SetDualOutputSelection(this.m_IsModuleDualOutput, this.m_IsSecondOutputActive);
            }
        }

        /// <summary>
        /// Write configuration periodically using thread in Simulation Mode to monitor configuration change trigger goes high
        /// </summary>
        public bool IsWriteConfigPolled {
            // When the configurable parameter set is null the getter reports false and the setter
            // drops the value. The other polling and advance-write properties below work the same
            // way.
            get {
                var isWriteConfigPolled = false;
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    isWriteConfigPolled = this.moduleDetailsViewModel.ModuleConfigurableParameters.IsWritePolled;
                }
                return isWriteConfigPolled;
            }
            set {
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    this.moduleDetailsViewModel.ModuleConfigurableParameters.IsWritePolled = value;
                }
            }
        }

        /// <summary>
        /// The setter writes to both the configuration set and the output-trim set so they agree.
        /// The getter reads only the configuration set.
        /// </summary>
        public bool IsModuleMemberOfGroup {
            get {
                var isModuleMemberOfGroup = false;
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    isModuleMemberOfGroup = this.moduleDetailsViewModel.ModuleConfigurableParameters.IsModuleMemberOfGroup;
                }
                return isModuleMemberOfGroup;
            }
            set {
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    this.moduleDetailsViewModel.ModuleConfigurableParameters.IsModuleMemberOfGroup = value;
                }
                if (this.moduleDetailsViewModel.BasicOutputTrimConfigParameters != null) {
                    this.moduleDetailsViewModel.BasicOutputTrimConfigParameters.IsModuleMemberOfGroup = value;
                }
            }
        }

        /// <summary>
        /// Read configuration periodically using thread in Simulation Mode to simulate configuration processing delay
        /// </summary>
        public bool IsReadConfigPolled {
            get {
                var isReadConfigPolled = false;
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    isReadConfigPolled = this.moduleDetailsViewModel.ModuleConfigurableParameters.IsReadPolled;
                }
                return isReadConfigPolled;
            }
            set {
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    this.moduleDetailsViewModel.ModuleConfigurableParameters.IsReadPolled = value;
                }
            }
        }
        
        /// <summary>
        /// Same pattern as the configuration polling flags, but it acts on the output-trim
        /// parameter set instead.
        /// </summary>
        public bool IsWriteOutputTrimConfigPolled {
            get {
                var isWriteOutputTrimConfigPolled = false;
                if (this.moduleDetailsViewModel.BasicOutputTrimConfigParameters != null) {
                    isWriteOutputTrimConfigPolled = this.moduleDetailsViewModel.BasicOutputTrimConfigParameters.IsWritePolled;
                }
                return isWriteOutputTrimConfigPolled;
            }
            set {
                if (this.moduleDetailsViewModel.BasicOutputTrimConfigParameters != null) {
                    this.moduleDetailsViewModel.BasicOutputTrimConfigParameters.IsWritePolled = value;
                }
            }
        }

        public bool IsReadOutputTrimConfigPolled {
            get {
                var isReadOutputTrimConfigPolled = false;
                if (this.moduleDetailsViewModel.BasicOutputTrimConfigParameters != null) {
                    isReadOutputTrimConfigPolled = this.moduleDetailsViewModel.BasicOutputTrimConfigParameters.IsReadPolled;
                }
                return isReadOutputTrimConfigPolled;
            }
            set {
                if (this.moduleDetailsViewModel.BasicOutputTrimConfigParameters != null) {
                    this.moduleDetailsViewModel.BasicOutputTrimConfigParameters.IsReadPolled = value;
                }
            }
        }

        /// <summary>
        /// Allow Advance Configuration update to support writing Reserved Bit Other than LSB - Logical Control Lock
        /// </summary>
        public bool IsAdvanceWriteConfigEnabled {
            // Reads and writes the advance-update flag on the configurable parameter set.
            // SetDualOutputSelection separately enables advance configuration in the child control
            // only for single-output modules.
            get {
                var isAdvanceConfigUpdateEnable = false;
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    isAdvanceConfigUpdateEnable = this.moduleDetailsViewModel.ModuleConfigurableParameters.IsAdvanceConfigUpdateEnable;
                }
                return isAdvanceConfigUpdateEnable;
            }
            set {
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    this.moduleDetailsViewModel.ModuleConfigurableParameters.IsAdvanceConfigUpdateEnable = value;
                }
            }
        }

        #endregion

        #region Private

		/// <summary>
		/// ActiveCaseSlot is zero-based, and the view model field is never null in the code shown,
		/// so the 0 fallback applies only if that changes.
		/// </summary>
		public int ActiveModule
		{
			get
			{
				if (moduleDetailsViewModel != null)
				{
					return moduleDetailsViewModel.ActiveCaseSlot;
				}
				return 0;
			}
		}

		public bool IsMonitoringUpdateEnabled { get; set; }

		public bool IsStaticUpdateEnabled { get; set; }

		/// <summary>
		/// These three pass straight through to the information child. ActiveModuleModel and
		/// ActiveModuleModelCode read its BasicParameters without a null check.
		/// </summary>
		public int SimulationSelectedModuleModelIndex => ModuleInformationParameters.SelectedModuleModelIndex;

		public string ActiveModuleModel => ModuleInformationParameters.BasicParameters.Model;

		public string ActiveModuleModelCode => ModuleInformationParameters.BasicParameters.ModelID;

		/// <summary>
		/// Unlike the polling properties, neither flag list is null-guarded, so both throw if the
		/// configurable parameter set is missing.
		/// </summary>
		public List<BasicConfigurationChangeFlag> BasicConfigurationChangeFlags
		{
			get
			{
				return moduleDetailsViewModel.ModuleConfigurableParameters.BasicConfigurationChangeFlags;
			}
			set
			{
				moduleDetailsViewModel.ModuleConfigurableParameters.BasicConfigurationChangeFlags = value;
			}
		}

		public List<BasicConfigurationChangeFlag> AdvanceConfigurationChangeFlags
		{
			get
			{
				return moduleDetailsViewModel.ModuleConfigurableParameters.AdvanceConfigurationChangeFlags;
			}
			set
			{
				moduleDetailsViewModel.ModuleConfigurableParameters.AdvanceConfigurationChangeFlags = value;
			}
		}

		/// <summary>
		/// Return Status of IsConfigDataUpdated in ModuleCommandService Output1/Output2.
		/// IsConfigDataUpdated is true after Read Configuration is completed.
		/// False in start of Write Configuration, so module action can be done after write configuration command completed.
		/// </summary>
		public bool GetConfigCommandStatusUpdate()
		{
			// Only the output-1 service list is checked for null here, even when the output-2
			// service is the one being queried.
			if (MainCommandServices.ModuleCommandService != null)
			{
				// The service list of the output shown is indexed by ActiveModule, which is 0 when
				// there is no view model, so slot 0 is queried in that case.
				var command = MainCommandServices.GetModuleService(ActiveModule, this.IsSecondOutputActive);
				if (command != null)
				{
					return command.IsConfigDataUpdated;
				}
			} return false;
		}

        #endregion

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// An empty failString is passed on unchanged. How it is shown is left to the configuration
        /// child.
        /// </summary>
        public void UpdateConfigurationStatusString(string failString = "")
        {
            try {
                this.ModuleConfigurationParameters.UpdateStatusString(failString);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The configuration and monitoring children both reset their change flags for the same
        /// slot, which is read once from the view model.
        /// </summary>
        public void InitializedBasicConfigurationChangeFlags() {
            try {
                int activeCaseSlot = this.moduleDetailsViewModel.ActiveCaseSlot;
                this.ModuleConfigurationParameters.InitializedChangeFlag(activeCaseSlot);
                this.ModuleMonitoringParameters.InitializedChangeFlag(activeCaseSlot);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Only the monitoring child holds output-trim change flags, so only it is reset.
        /// </summary>
        public void ResetOutputTrimChangesFlags() {
            try {
                this.ModuleMonitoringParameters.ResetOutputTrimChangesFlags();
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        /// <summary>
        /// Set Active Module from serial Number Scan for online and simulation mode
        /// </summary>
        public void SetActiveModule(int activeCaseSlot) {
            // The slot has to be stored first because every refresh call that follows reads
            // ActiveCaseSlot. Note that RefreshConfigurableParameters reloads the trim parameters
            // as well, so trim is refreshed twice on this path.
            try {
                this.moduleDetailsViewModel.ActiveCaseSlot = activeCaseSlot;
                this.InitializedBasicConfigurationChangeFlags();
                this.RefreshStaticInformation();
                this.RefreshOutputTrimParameters();
                this.RefreshConfigurableParameters();
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        public void SetActiveModuleOffline(int activeCaseSlot) {
            try {
                // Unlike SetActiveModule, this stores the slot and clears change flags but reads
                // no parameters, so the displayed values stay as they were.
                this.moduleDetailsViewModel.ActiveCaseSlot = activeCaseSlot;
                this.InitializedBasicConfigurationChangeFlags();
            }
            catch (Exception ex) {
                throw ex;
            }
        }


        /// <summary>
        /// Configuration Data Refresh For Only Simulation Mode Based On 
        /// Selected PartNumber is Dual/Single OutPut Module on UI.
        /// </summary>
        public void UpdateSimulationModeConfigurationData(bool IsBackEndEventEnabled = true) {
            // The back-end flag on the configuration child brackets the update, and it is lowered
            // only if nothing throws in between. The part-number listener passes false, so for
            // that path the flag is left alone.
            try {
                if (IsBackEndEventEnabled)
                    this.ModuleConfigurationParameters.IsBackEndEventRunning = true;

                // The monitoring model text is taken from the information child's voltage/power
                // range, and then the simulated command services are rebuilt from that child's
                // default values.
                this.ModuleMonitoringParameters.BasicParameters.Model = this.ModuleInformationParameters.ModelVoltagePowerRange;
                this.ModuleConfigurationParameters.BasicParameters.UpdateCommandServicesSimulationMode(false, this.ModuleInformationParameters.ModuleModelDefaultValues);

                // The part number is upper-cased and compared with five fixed prefixes. A match
                // sets dual output, and setting dual output shows the panel and disables advance
                // configuration through SetDualOutputSelection.
                if(this.ModuleInformationParameters.ModuleModelDefaultValues.PartNumber.ToUpper().StartsWith("83-021-0505M") || this.ModuleInformationParameters.ModuleModelDefaultValues.PartNumber.ToUpper().StartsWith("83-021-1205M") || this.ModuleInformationParameters.ModuleModelDefaultValues.PartNumber.ToUpper().StartsWith("83-021-1212M") || this.ModuleInformationParameters.ModuleModelDefaultValues.PartNumber.ToUpper().StartsWith("83-021-2405M") || this.ModuleInformationParameters.ModuleModelDefaultValues.PartNumber.ToUpper().StartsWith("83-021-2424M"))
                    this.IsModuleDualOutput = true;
                else
                    this.IsModuleDualOutput = false;

                if (IsBackEndEventEnabled)
                    this.ModuleConfigurationParameters.IsBackEndEventRunning = false;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Refresh module model in monitoring tab during serial number processing of 
        /// module present in case from log event and part number selection changed in 
        /// Simulation Mode
        /// </summary>
        public void RefreshModuleModel(string Model) {
            // A null model, or a missing basic parameter set, leaves the current model unchanged.
            try {
                if (Model != null) {
                    if (this.moduleDetailsViewModel.ModuleBasicParameters != null) {
                        this.moduleDetailsViewModel.ModuleBasicParameters.Model = Model;
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Only the monitoring tab reacts; the configuration and information branches are empty.
        /// Commands with Register of 255 or less have a zero high byte and are skipped.
        /// </summary>
        public void RefreshDisplay(Command command) {
            try {
                if (this.mainTabControl.SelectedItem == this.tabMonitoring) {
                    if (command != null) {
						if (command.Register > 255)
						{
							var addressValue = command.Register;
							// For example, register 0x0574 splits into index 0x05 and sub-index
							// 0x74. Index 0x05 is cast to ModuleAddress and compared with the
							// entry for the active slot.
							var commandIndex = (byte)((addressValue >> 8) & 0xff);
							var commandSubIndex = (byte)(addressValue & 0xff);

							var module = (ModuleAddress)commandIndex;
							if (moduleDetailsViewModel != null) {
								// Only the output-1 address of the slot is compared here, whatever
								// IsSecondOutputActive says.
								if (module == this.moduleAddresses[moduleDetailsViewModel.ActiveCaseSlot]) {
									moduleDetailsViewModel.ModuleBasicParameters.RefreshModuleParameters(command);
									// With the sub-index 0x74 from the example above, the value
									// falls in 0x70..0x78, so the status register display is
									// redrawn as well as the parameters.
									if (commandSubIndex >= 0x70 && commandSubIndex <= 0x78) {
										this.ModuleMonitoringParameters.RefreshStatusRegisterDisplay();
									}
								}
							}
						}
					}
				}
				else if (this.mainTabControl.SelectedItem == this.tabConfiguration) {

				}
				else if (this.mainTabControl.SelectedItem == this.tabInformation) {

				}
            }
            catch (Exception ex) {
                throw ex;
            }

        }

        /// <summary>
        /// Unlike RefreshDisplay, this pulls every monitoring command held by the active slot's
        /// service and replays each one. The service list is chosen by which output is active.
        /// </summary>
        public void RefreshModuleDisplay() {
            try {
                if (this.mainTabControl.SelectedItem == this.tabMonitoring) {
                    if (!this.IsSecondOutputActive) {
                        if (MainCommandServices.ModuleCommandService != null) {
                            var activeCaseSlot = this.moduleDetailsViewModel.ActiveCaseSlot;
                            // The slot indexes the service list directly, so the list must have an
                            // entry for every slot in use. A null entry, or a module that is not
                            // present, skips the refresh.
                            var commandService = MainCommandServices.ModuleCommandService[activeCaseSlot];
                            if (commandService != null) {
                                if (commandService.IsPresent) {
                                    foreach (var item in commandService.MonitoringCommands) {
                                        if (item != null) {
                                            if (item.Register > 255) {
                                                var addressValue = item.Register;
                                                var commandIndex = (byte)((addressValue >> 8) & 0xff);
                                                var commandSubIndex = (byte)(addressValue & 0xff);

                                                var module = (ModuleAddress)commandIndex;
                                                if (this.moduleDetailsViewModel != null) {

                                                    // Each command is decoded the same way as in
                                                    // RefreshDisplay and matched against the output-1
                                                    // address of the slot.
                                                    if (module == this.moduleAddresses[this.moduleDetailsViewModel.ActiveCaseSlot]) {
                                                        this.moduleDetailsViewModel.ModuleBasicParameters.RefreshModuleParameters(item);
                                                        if (commandSubIndex >= 0x70 && commandSubIndex <= 0x78) {
                                                            this.ModuleMonitoringParameters.RefreshStatusRegisterDisplay();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else {
                        if (MainCommandServices.ModuleCommandServiceOutput2 != null) {
                            var activeCaseSlot = this.moduleDetailsViewModel.ActiveCaseSlot;
                            // Same walk as the output-1 branch, but over the output-2 service
                            // list.
                            var commandService = MainCommandServices.ModuleCommandServiceOutput2[activeCaseSlot];
                            if (commandService != null) {
                                if (commandService.IsPresent) {
                                    foreach (var item in commandService.MonitoringCommands) {
                                        if (item != null) {
                                            if (item.Register > 255) {
                                                var addressValue = item.Register;
                                                var commandIndex = (byte)((addressValue >> 8) & 0xff);
                                                var commandSubIndex = (byte)(addressValue & 0xff);

                                                var module = (ModuleAddress)commandIndex;
                                                if (this.moduleDetailsViewModel != null) {

                                                    // The output-2 address of a slot sits 16 entries
                                                    // after its output-1 address in moduleAddresses.
                                                    if (module == this.moduleAddresses[16 + this.moduleDetailsViewModel.ActiveCaseSlot]) {
                                                        this.moduleDetailsViewModel.ModuleBasicParameters.RefreshModuleParameters(item);
                                                        if (commandSubIndex >= 0x70 && commandSubIndex <= 0x78) {
                                                            this.ModuleMonitoringParameters.RefreshStatusRegisterDisplay();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.mainTabControl.SelectedItem == this.tabConfiguration) {

                }
                else if (this.mainTabControl.SelectedItem == this.tabInformation) {
                    // On the information tab the static parameters are re-read from the backing
                    // store for the active slot.
                    this.RefreshStaticInformation();
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Advance configuration is allowed only for single-output modules. The panel is hidden
        /// rather than collapsed, so it keeps its layout space.
        /// </summary>
        private void SetDualOutputSelection(bool isDualOutputPresent, bool isSecondOutputActivated) {
            this.ModuleConfigurationParameters.SetAdvanceConfiguration(!isDualOutputPresent);
            this.DuaOutputPanel.Visibility = (isDualOutputPresent) ? Visibility.Visible : Visibility.Hidden;
            if (isDualOutputPresent) {
                this.chkDualOutput.IsChecked = isSecondOutputActivated;
                this.ModuleConfigurationParameters.IsModuleDualOutput = isDualOutputPresent;
            }
            else {
                // For a single-output module the local parameter and the checkbox are cleared
                // together, so both children below receive false. The field m_IsSecondOutputActive
                // itself is not changed here.
                this.chkDualOutput.IsChecked = isSecondOutputActivated = false;
                this.ModuleConfigurationParameters.IsModuleDualOutput = false;
            }
            this.ModuleConfigurationParameters.IsSecondOutputActive = isSecondOutputActivated;
            this.ModuleMonitoringParameters.IsSecondOutputActive = isSecondOutputActivated;
        }

        /// <summary>
        /// Reads static data for the active slot. Nothing happens when the static parameter set is
        /// null.
        /// </summary>
        private void RefreshStaticInformation() {
            try {
                if (this.moduleDetailsViewModel != null) {
                    if (this.moduleDetailsViewModel.ModuleStaticParameters != null) {
                        this.moduleDetailsViewModel.ModuleStaticParameters.RefreshParameters(this.moduleDetailsViewModel.ActiveCaseSlot);
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The monitoring child's back-end flag is raised only for the length of the reload, and
        /// the output choice is copied to that child after the trim data is reloaded.
        /// </summary>
        public void RefreshOutputTrimParameters() {
            try {
                if (this.moduleDetailsViewModel != null) {
                    if (this.moduleDetailsViewModel.BasicOutputTrimConfigParameters != null) {
                        this.ModuleMonitoringParameters.IsBackEndEventRunning = true;
                        this.moduleDetailsViewModel.BasicOutputTrimConfigParameters.RefreshOutputTrimConfigParameters(this.moduleDetailsViewModel.ActiveCaseSlot, this.IsSecondOutputActive);
                        this.ModuleMonitoringParameters.IsSecondOutputActive = this.IsSecondOutputActive;
                        this.ModuleMonitoringParameters.IsBackEndEventRunning = false;
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Both children are flagged while the trim, basic and advance parameter sets are reloaded,
        /// in that order, for the active slot and output. The trim set is used without a null check
        /// of its own.
        /// </summary>
        public void RefreshConfigurableParameters() {
            try {
                if (this.moduleDetailsViewModel != null) {
                    if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                        this.ModuleMonitoringParameters.IsBackEndEventRunning = this.ModuleConfigurationParameters.IsBackEndEventRunning = true;
                        this.moduleDetailsViewModel.BasicOutputTrimConfigParameters.RefreshOutputTrimConfigParameters(this.moduleDetailsViewModel.ActiveCaseSlot, this.IsSecondOutputActive);
                        this.moduleDetailsViewModel.ModuleConfigurableParameters.RefreshBasicConfigParameters(this.moduleDetailsViewModel.ActiveCaseSlot, this.IsSecondOutputActive);
                        this.moduleDetailsViewModel.ModuleConfigurableParameters.RefreshAdvanceConfigParameters(this.moduleDetailsViewModel.ActiveCaseSlot, this.IsSecondOutputActive);
                        this.ModuleMonitoringParameters.IsBackEndEventRunning = this.ModuleConfigurationParameters.IsBackEndEventRunning = false;
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The view-model method is given both dual-output flags, so verification can tell which
        /// output's settings are checked.
        /// </summary>
        public void ExecuteConfigVerification() {
            try {
                if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                    this.moduleDetailsViewModel.ModuleConfigurableParameters.ExecuteConfigVerification(this.IsModuleDualOutput, this.IsSecondOutputActive);
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Set Configuration Download/Upload Summary Status Message.
        /// </summary>
        public void ReadConfigRefreshSummaryDisplay() {
            // Sets the summary text on the configuration child once a read is complete. It reads
            // nothing from the module.
            try {
                this.ModuleConfigurationParameters.UpdateStringAfterReadConfigurationCompleted();
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The enum order does not need to match the tab order; each value is mapped to its tab
        /// item by name in ChangeDetailTab.
        /// </summary>
        public enum DetailTab {
            Monitoring,
            Information,
            BasicConfig
        }

        /// <summary>
        /// Any value other than the three named ones leaves the current tab selected.
        /// </summary>
        public void ChangeDetailTab(DetailTab detailTab) {
            try {
                if (detailTab == DetailTab.Monitoring)
                    this.mainTabControl.SelectedItem = this.tabMonitoring;
                else if (detailTab == DetailTab.Information)
                    this.mainTabControl.SelectedItem = this.tabInformation;
                else if (detailTab == DetailTab.BasicConfig)
                    this.mainTabControl.SelectedItem = this.tabConfiguration;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// The mode is stored in the view model before the children are told, so handlers that read
        /// ActiveMode see the new value.
        /// </summary>
        public void SetUIMode(UIMode uiMode, NPCaseModuleTables npCaseModuleTable) {
            try {
                this.moduleDetailsViewModel.ActiveMode = uiMode;
                // If a table is given but its ModuleReferenceTable is null, the information child
                // is not updated at all. Only a null table leads to a call with null.
                if (npCaseModuleTable != null) {
                    if (npCaseModuleTable.ModuleReferenceTable != null)
                        this.ModuleInformationParameters.SetGUIMode(uiMode, npCaseModuleTable.ModuleReferenceTable);
                }
                else
                    this.ModuleInformationParameters.SetGUIMode(uiMode, null);
                this.ModuleConfigurationParameters.SetGUIMode(uiMode);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Both simulation setters just forward the value to the information child and add no
        /// checks of their own.
        /// </summary>
        public void SetSimulationModeModel(string model) {
            try {
                this.ModuleInformationParameters.SetSimulationModeModel(model);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        public void SetModuleCodeSimulationMode(string modelCode) {
            try {
                this.ModuleInformationParameters.SetModuleCodeSimulationMode(modelCode);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Same flag bracketing as RefreshConfigurableParameters, but the trim and output values
        /// come from the simulation update methods for the active slot, not from a read.
        /// </summary>
        public void UpdateModuleConfigDisplaySimulationMode() {
            try {
                if (this.moduleDetailsViewModel != null) {
                    if (this.moduleDetailsViewModel.ModuleConfigurableParameters != null) {
                        this.ModuleMonitoringParameters.IsBackEndEventRunning = this.ModuleConfigurationParameters.IsBackEndEventRunning = true;
                        this.moduleDetailsViewModel.BasicOutputTrimConfigParameters.UpdateOutputTrimConfigParametersSimulation(this.moduleDetailsViewModel.ActiveCaseSlot);
                        this.moduleDetailsViewModel.ModuleConfigurableParameters.UpdateOutputConfigParametersAtSimulationMode(this.moduleDetailsViewModel.ActiveCaseSlot);
                        this.ModuleMonitoringParameters.IsBackEndEventRunning = this.ModuleConfigurationParameters.IsBackEndEventRunning = false;
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        #endregion
        #endregion

        #region Listeners

        #region TabControl

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A selection made in a list or combo box inside a tab bubbles up here: only the tab
            // control's own change is a tab change.
            if (e.OriginalSource != this.mainTabControl)
                return;
            // For example, with ActiveCaseSlot 2 the label becomes "Module 3 Details".
            this.ActiveModuleDetailTab = $"Module {this.moduleDetailsViewModel.ActiveCaseSlot + 1} Details";
            System.Console.WriteLine("Module Tab Change: " + this.ActiveModuleDetailTab);
            // The static information is re-read on entering the information tab only in online
            // mode. Other modes keep what is shown.
            if (this.moduleDetailsViewModel.ActiveMode == UIMode.OnlineMode) {
                if (this.mainTabControl.SelectedItem == this.tabInformation) {
                    this.RefreshStaticInformation();
                }
                else if (this.mainTabControl.SelectedItem == this.tabConfiguration) {
                    // Not required to refersh on graph selection
                }
            }
            // Raised outward only when IsEventInternal is false, which keeps tab changes made from
            // code out of the external event.
            if(!IsEventInternal)
                OnTabSelectionChanged(sender, e);
        }

        #endregion

        #region ModuleInformationUserControl
        /// <summary>
        /// In any mode other than simulation mode, and when the monitoring parameters are null, the
        /// change is neither handled nor raised outward.
        /// </summary>
        private void ModuleInformationUserControl_ModulePartNumberSelectionChanged(object sender, System.EventArgs e) {
            // the listener for Simulation Mode
            try {
                if (this.moduleDetailsViewModel.ActiveMode == UIMode.SimulationMode) {
                    if (this.ModuleMonitoringParameters.BasicParameters != null) {
                        // Block Event Upload and Send In Back End Process, Event Data will be refreshed in UI as required.
                        this.UpdateSimulationModeConfigurationData(false);

                        // Raised after the dual-output state has been set, so subscribers see the
                        // updated IsModuleDualOutput.
                        OnModulePartNumberSelectionChanged(sender, e);
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the part-number listener, this runs in every mode. It copies the model range into
        /// the monitoring parameters before raising ModuleCodeTextChanged.
        /// </summary>
        private void ModuleInformationUserControl_ModuleCodeTextChanged(object sender, System.EventArgs e) {
            try {
                this.ModuleMonitoringParameters.BasicParameters.Model = this.ModuleInformationParameters.ModelVoltagePowerRange;
                OnModuleCodeTextChanged(sender, e);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        #endregion

        #region Module Configuration

        private void ChkEnable_MouseDown(object sender, MouseButtonEventArgs e) {

        }

        #endregion

        #region Dual Output Modules 

        /// <summary>
        /// A click only raises the outward event. The field and the children are updated by the
        /// Checked and Unchecked handlers.
        /// </summary>
        private void ChkDualOutput_Click(object sender, RoutedEventArgs e) {
            this.OnDualOutputModuleSelectOutputChanged(sender, e);
        }

        private void ChkDualOutput_MouseDown(object sender, MouseButtonEventArgs e) {
        }

        private void ChkDualOutput_Checked(object sender, RoutedEventArgs e) {
            // The field is written directly, not through IsSecondOutputActive, so
            // SetDualOutputSelection does not run and does not set the checkbox again from inside
            // its own event.
            this.m_IsSecondOutputActive = true;
            this.ModuleConfigurationParameters.IsSecondOutputActive = this.m_IsSecondOutputActive;
            this.ModuleMonitoringParameters.IsSecondOutputActive = this.m_IsSecondOutputActive;
        }

        private void ChkDualOutput_Unchecked(object sender, RoutedEventArgs e) {
            // Mirrors the Checked handler: the field and both children are cleared without going
            // through the property setter.
            this.m_IsSecondOutputActive = false;
            this.ModuleConfigurationParameters.IsSecondOutputActive = this.m_IsSecondOutputActive;
            this.ModuleMonitoringParameters.IsSecondOutputActive = this.m_IsSecondOutputActive;
        }

        #endregion

        #region Empty Handlers
        
        private void ModuleConfigurationParameters_Loaded(object sender, System.Windows.RoutedEventArgs e) {

        }

        private void RbtnDualOutput_Click(object sender, RoutedEventArgs e) {

        }

        private void RbtnDualOutput_MouseDown(object sender, MouseButtonEventArgs e) {

        }

        private void RbtnDualOutput_Checked(object sender, RoutedEventArgs e) {

        }

        private void RbtnDualOutput_Unchecked(object sender, RoutedEventArgs e) {

        }

		#endregion 

		#endregion

		#region Fields

		/// <summary>
		/// Created once with the control. The code shown never replaces it, so the three children
		/// keep the same parameter objects that were passed to them in the constructor.
		/// </summary>
		private ModuleDetailsViewModel moduleDetailsViewModel = new ModuleDetailsViewModel();

		/// <summary>
		/// Filled once in the constructor. Index slot holds the output-1 address and index 16 plus
		/// slot the output-2 address, so the enum needs at least 16 plus the highest slot plus one
		/// members.
		/// </summary>
		private ModuleAddress[] moduleAddresses;

		private bool m_IsModuleDualOutput = false;

        /// <summary>
        /// Written by the IsSecondOutputActive setter and also directly by the checkbox Checked and
        /// Unchecked handlers.
        /// </summary>
        private bool m_IsSecondOutputActive = false;

        #endregion
    }
}
