/*
 * Code-behind for a WPF control that edits one shared CaseConfigurableParameters model and turns
 * user actions into change flags and request flags on it. Input handlers, such as text boxes,
 * check boxes, radio buttons and combo boxes, call the model's Update...Flag methods through a
 * guard on IsBackEndEventRunning, so values that other code writes into the model are not recorded
 * as user edits. The Read, Update, Save, Set Address and Set BaudRate buttons act only when
 * CaseCommandService.IsPolled is true: they clear or set flags such as IsReadPolled,
 * IsWritePolled, IsSaveCommandPolled, IsAddressUpdateEnable and IsBaudRateUpdateEnable, and
 * otherwise report through UpdateStatusString. The public Update...StatusString methods later read
 * IsUpdateSuccessful to show the outcome and reset the matching change flags. The module-group
 * list and the module option list are bound by hand rather than inherited, so they must be rebound
 * whenever the model or the selected group changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CytaLio;

namespace RenreFen.Components
{
    public partial class CaseConfigurationUserControl : UserControl
    {
        /// <summary>
        /// Relative URIs, loaded into picUpdateStatus as BitmapImage sources for the success and
        /// failure states.
        /// </summary>
        private const string SuccessIconPath = "/ImageIcon/CheckGreen_64x64.png";
        private const string FailIconPath = "/ImageIcon/failIcon_64x64.png";

        /// <summary>
        /// Index of the module group whose modules are shown; OnModuleGroupBitMapChanged sends it
        /// to UpdateModuleGroupConfigFlag, so it must match itemModuleGroups.SelectedIndex whenever
        /// a module check box can be clicked.
        /// </summary>
        private int _ActiveModuleGroupIndex = 0;
        /// <summary>
        /// Read only by OnModuleGroupBitMapChanged, where SimulationMode adds a refresh of the
        /// simulation parameters; it changes only through SetGUIMode.
        /// </summary>
        private Services.AutoDetection.UIMode m_ActiveMode = Services.AutoDetection.UIMode.OnlineMode;
        /// <summary>
        /// Starts as a new model, so BasicParameters is not null until the setter is given null,
        /// which is why the binding methods still test for null.
        /// </summary>
        private Models.CaseConfigurableParameters m_BasicParameters = new Models.CaseConfigurableParameters();

        public CaseConfigurationUserControl()
        {
            // Each step below depends on the one before: the group list is bound, a group is
            // selected, then the modules of that group are bound; any exception is rethrown, so
            // construction fails as a whole.
            try
            {
                InitializeComponent();
                // The handler is attached to the model created by the field initializer; a model
                // assigned later through the setter gets no handler from this class.
                BasicParameters.PropertyChanged += BasicParameters_PropertyChanged;
                // The group list must have items before SelectedIndex is set, or selecting index 0
                // would find nothing to select.
                SetModuleGroupDataBindings();
                // Selecting the first group raises ItemModuleGroups_SelectionChanged when the
                // index actually changes, which binds group 0's modules and sets the caption to
                // "Group 1 Module Selection".
                itemModuleGroups.SelectedIndex = 0;
                SetOneFaultShutdownDataBindings();
                // This call finds SelectedIndex already equal to _ActiveModuleGroupIndex, so it only
                // rebinds the module options and leaves the selection as it is.
                SetModuleGroupDataBindings(_ActiveModuleGroupIndex);
                SetModuleGroupCommandDataBindings();
                // Starts with the group command panel visible and the one-fault-shutdown panel
                // hidden.
                SetGroupCommandVisibility(true);
                // Picks the fourth baud rate entry; CmbCaseBaudRateConfig_SelectionChanged is
                // empty, so this flags nothing until BtnSetBaudrate_Click runs.
                cmbCaseBaudRateConfig.SelectedIndex = 3;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only logs to the console; no model state changes when the model raises PropertyChanged.
        /// </summary>
        private void BasicParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Console.WriteLine("Property Changed Detected");
        }

        private void Group1Command_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Console.WriteLine("Group Command Changed Detected");
        }

        /// <summary>
        /// The setter also sets the control's DataContext so XAML bindings follow the new model,
        /// but itemModuleGroups and itemOneFaultShutdown have their own DataContext set explicitly,
        /// so after assigning a new model SetModuleGroupDataBindings and
        /// SetOneFaultShutdownDataBindings must be called again or those lists keep the old
        /// collections.
        /// </summary>
        public Models.CaseConfigurableParameters BasicParameters
        {
            get { return m_BasicParameters; }
            set
            {
                m_BasicParameters = value;
                DataContext = m_BasicParameters;
            }
        }

        /// <summary>
        /// While true, every input handler in this class skips its Update...Flag call, so values
        /// written by code into bound controls are not recorded as user changes; callers must set
        /// it back to false afterwards.
        /// </summary>
        public bool IsBackEndEventRunning { get; set; }

        /// <summary>
        /// Read together with ActiveDualOutputModule in SetModuleGroupDataBindings: when true,
        /// modules marked true there are disabled in the option list.
        /// </summary>
        public bool IsDualOutputPresent { get; set; }

        /// <summary>
        /// When IsDualOutputPresent is true this array must hold at least Device.MaxModule entries,
        /// because SetModuleGroupDataBindings indexes it up to that count.
        /// </summary>
        public bool[] ActiveDualOutputModule { get; set; }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the global enable element keeps its layout space
        /// when turned off.
        /// </summary>
        public void SetCaseVersion6AndAbove(bool enable)
        {
            try
            {
                BasicParameters.GlobalEnableSetToVisible = enable ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Wraps the write in IsBackEndEventRunning so the module-config combo handler does not
        /// record it as a user change, then calls the same register update that handler would call
        /// (16394) exactly once; if either call throws, the flag is left true and later input
        /// handlers keep skipping.
        /// </summary>
        public void UpdateAdvanceConfigFlagModuleConfigValid(int moduleConfigValid)
        {
            try
            {
                IsBackEndEventRunning = true;
                BasicParameters.ModuleConfigValid = moduleConfigValid;
                BasicParameters.UpdateAdvanceConfigFlagNumericParameters(16394);
                IsBackEndEventRunning = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only stores the mode; the sole reader here is OnModuleGroupBitMapChanged.
        /// </summary>
        public void SetGUIMode(Services.AutoDetection.UIMode newGUIMode)
        {
            try
            {
                m_ActiveMode = newGUIMode;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the model's change-flag lists from the command service's configurable and
        /// advance configurable commands, one flag per command, each holding the result of
        /// CreateObjectDeepCopy rather than the service's own command object. Both lists are
        /// replaced with new empty lists even when the service lists are null, so after this call
        /// neither list is null.
        /// </summary>
        public void InitializedChangeFlag()
        {
            try
            {
                if (m_BasicParameters == null)
                    return;

                m_BasicParameters.BasicConfigurationChangeFlags = new List<Models.BasicConfigurationChangeFlag>();
                if (Services.MainCommandServices.CaseCommandService.ConfigurableCommands != null)
                {
                    foreach (CommandSequence command in Services.MainCommandServices.CaseCommandService.ConfigurableCommands)
                    {
                        CommandSequence copy = CytaLio.XDb.XMLSerializer.CreateObjectDeepCopy<CommandSequence>(command);
                        // Commands with Register 170 and 171 go into single flag properties rather
                        // than the basic list; if the service holds two commands with the same one
                        // of these registers, the later one replaces the earlier, and if it holds
                        // none, the property keeps whatever flag it had before this call.
                        if (copy.Register == 170)
                        {
                            m_BasicParameters.AddressConfigChangeFlags = new Models.BasicConfigurationChangeFlag { CommandReference = copy };
                        }
                        else if (copy.Register == 171)
                        {
                            m_BasicParameters.BaudRateConfigChangeFlags = new Models.BasicConfigurationChangeFlag { CommandReference = copy };
                        }
                        else
                        {
                            var flag = new Models.BasicConfigurationChangeFlag { CommandReference = copy };
                            m_BasicParameters.BasicConfigurationChangeFlags.Add(flag);
                        }
                    }
                }

                // Advance commands are not split by register; every one becomes an entry in
                // AdvanceConfigurationChangeFlags in service order.
                m_BasicParameters.AdvanceConfigurationChangeFlags = new List<Models.BasicConfigurationChangeFlag>();
                if (Services.MainCommandServices.CaseCommandService.AdvanceConfigurableCommands != null)
                {
                    foreach (CommandSequence command in Services.MainCommandServices.CaseCommandService.AdvanceConfigurableCommands)
                    {
                        CommandSequence copy = CytaLio.XDb.XMLSerializer.CreateObjectDeepCopy<CommandSequence>(command);
                        var flag = new Models.BasicConfigurationChangeFlag { CommandReference = copy };
                        m_BasicParameters.AdvanceConfigurationChangeFlags.Add(flag);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the group list's DataContext to the model's ModuleGroups and refreshes its view;
        /// does nothing when the model is null.
        /// </summary>
        public void SetModuleGroupDataBindings()
        {
            try
            {
                if (BasicParameters != null)
                {
                    itemModuleGroups.DataContext = BasicParameters.ModuleGroups;
                    itemModuleGroups.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern as the group binding, for the OneFaultShutdownGroupEnable collection.
        /// </summary>
        public void SetOneFaultShutdownDataBindings()
        {
            try
            {
                if (BasicParameters != null)
                {
                    itemOneFaultShutdown.DataContext = BasicParameters.OneFaultShutdownGroupEnable;
                    itemOneFaultShutdown.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Brings the selection and the module option list in line with one group index. A negative
        /// index, such as -1 when the list selection is cleared, returns before anything changes.
        /// The method can be re-entered: setting SelectedIndex raises SelectionChanged, which calls
        /// back here with the same index, and that inner call finds the selection already equal and
        /// goes straight to binding.
        /// </summary>
        public void SetModuleGroupDataBindings(int activeModuleGroup)
        {
            try
            {
                if (activeModuleGroup < 0)
                    return;

                if (itemModuleGroups.SelectedIndex != activeModuleGroup)
                {
                    _ActiveModuleGroupIndex = activeModuleGroup;
                    itemModuleGroups.SelectedIndex = _ActiveModuleGroupIndex;
                }

                // Fewer than eight groups leaves itemModuleOptions bound to whatever it showed
                // before; with eight or more, activeModuleGroup must still be below
                // ModuleGroups.Count or the indexer throws.
                if (BasicParameters == null || BasicParameters.ModuleGroups == null || BasicParameters.ModuleGroups.Count < 8)
                    return;

                ObservableCollection<Bitmapped> modules = BasicParameters.ModuleGroups[activeModuleGroup].ModuleBitmap;
                bool[] selectedModules = BasicParameters.SelectedModuleFromGroup;
                // If either collection is null or shorter than Device.MaxModule, the enable pass
                // is skipped but the modules are still bound below.
                if (modules != null && selectedModules != null && modules.Count >= Device.MaxModule && selectedModules.Length >= Device.MaxModule)
                {
                    for (int index = 0; index < Device.MaxModule; index++)
                    {
                        // Modules whose State is true keep their current IsEnabled untouched.
                        if (modules[index].State)
                            continue;

                        // For the rest, a dual-output module is always disabled; otherwise a
                        // module is enabled only when SelectedModuleFromGroup does not mark it,
                        // for example State false and selectedModules[2] true gives module 2
                        // IsEnabled false.
                        if (IsDualOutputPresent && ActiveDualOutputModule[index])
                            modules[index].IsEnabled = false;
                        else
                            modules[index].IsEnabled = !selectedModules[index];

                        // The logged value is IsEnabled, despite the "Selected" wording.
                        Console.WriteLine(string.Format("Module {0} Selected: {1}", index.ToString(), modules[index].IsEnabled.ToString()));
                    }
                }

                // Binds even when modules is null, which empties the option list.
                itemModuleOptions.ItemsSource = modules;
                itemModuleOptions.Items.Refresh();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetModuleGroupCommandDataBindings()
        {
        }

        /// <summary>
        /// Shows the outcome of a configuration write. When polled, IsUpdateSuccessful picks the
        /// label, the icon and the summary text; success resets the update flags and enables the
        /// save button, and failure appends failstring to the summary. When not polled, failstring
        /// becomes the label with the fail icon, and picUpdateStatus visibility is left as it was,
        /// so the icon shows only if it was already visible. The button handlers use this second
        /// branch to show their offline messages.
        /// </summary>
        public void UpdateStatusString(string failstring = "")
        {
            try
            {
                if (Services.MainCommandServices.CaseCommandService.IsPolled)
                {
                    bool success = BasicParameters.IsUpdateSuccessful;
                    lblUpdateStatus.Content = success ? "Configuration Completed" : "Configuration Update Failed";
                    picUpdateStatus.Visibility = Visibility.Visible;
                    borderSummaryUpdate.Visibility = Visibility.Visible;
                    txtSummaryStatusDisplay.Text = BasicParameters.GetUpdateSummaryStatus();

                    if (success)
                    {
                        picUpdateStatus.Source = new BitmapImage(new Uri(SuccessIconPath, UriKind.Relative));
                        BasicParameters.ResetConfigurationUpdateFlags();
                        btnSaveUpdateToCase.IsEnabled = true;
                    }
                    else
                    {
                        picUpdateStatus.Source = new BitmapImage(new Uri(FailIconPath, UriKind.Relative));
                        // failstring is used only on failure; a non-empty failstring passed after
                        // a successful write is ignored.
                        if (failstring != "")
                            txtSummaryStatusDisplay.Text += Environment.NewLine + failstring;
                    }
                }
                else
                {
                    picUpdateStatus.Source = new BitmapImage(new Uri(FailIconPath, UriKind.Relative));
                    lblUpdateStatus.Content = failstring;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same flow as UpdateStatusString, but with the address summary and address label texts;
        /// success resets only the address change flags and does not touch the save button.
        /// </summary>
        public void UpdateAddressStatusString(string failstring = "")
        {
            try
            {
                if (Services.MainCommandServices.CaseCommandService.IsPolled)
                {
                    bool success = BasicParameters.IsUpdateSuccessful;
                    lblUpdateStatus.Content = success ? "Address Update Completed" : "Address Update Failed";
                    picUpdateStatus.Visibility = Visibility.Visible;
                    borderSummaryUpdate.Visibility = Visibility.Visible;
                    txtSummaryStatusDisplay.Text = BasicParameters.GetUpdateAddressSummaryStatus();

                    if (success)
                    {
                        picUpdateStatus.Source = new BitmapImage(new Uri(SuccessIconPath, UriKind.Relative));
                        BasicParameters.ResetAddressChangeFlags();
                    }
                    else
                    {
                        picUpdateStatus.Source = new BitmapImage(new Uri(FailIconPath, UriKind.Relative));
                        if (failstring != "")
                            txtSummaryStatusDisplay.Text += Environment.NewLine + failstring;
                    }
                }
                else
                {
                    picUpdateStatus.Source = new BitmapImage(new Uri(FailIconPath, UriKind.Relative));
                    lblUpdateStatus.Content = failstring;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same flow again for the baud rate summary; success resets only the baud rate change
        /// flags and leaves the save button as it is.
        /// </summary>
        public void UpdateBaudRateStatusString(string failstring = "")
        {
            try
            {
                if (Services.MainCommandServices.CaseCommandService.IsPolled)
                {
                    bool success = BasicParameters.IsUpdateSuccessful;
                    lblUpdateStatus.Content = success ? "BaudRate Update Completed" : "BaudRate Update Failed";
                    picUpdateStatus.Visibility = Visibility.Visible;
                    borderSummaryUpdate.Visibility = Visibility.Visible;
                    txtSummaryStatusDisplay.Text = BasicParameters.GetUpdateBaudRateSummaryStatus();

                    if (success)
                    {
                        picUpdateStatus.Source = new BitmapImage(new Uri(SuccessIconPath, UriKind.Relative));
                        BasicParameters.ResetBaudrateChangeFlags();
                    }
                    else
                    {
                        picUpdateStatus.Source = new BitmapImage(new Uri(FailIconPath, UriKind.Relative));
                        if (failstring != "")
                            txtSummaryStatusDisplay.Text += Environment.NewLine + failstring;
                    }
                }
                else
                {
                    picUpdateStatus.Source = new BitmapImage(new Uri(FailIconPath, UriKind.Relative));
                    lblUpdateStatus.Content = failstring;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends to the summary text without clearing it, so it adds to whatever the last status
        /// method wrote there.
        /// </summary>
        public void UpdateStringAfterReadConfigurationCompleted()
        {
            try
            {
                txtSummaryStatusDisplay.Text += Environment.NewLine + "Read Configuration Completed.";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Also appends a new line; calling it twice shows the message twice.
        /// </summary>
        public void UpdateStringAfterSaveConfiguration()
        {
            try
            {
                txtSummaryStatusDisplay.Text += Environment.NewLine + "NP Configuration Save Completed.";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the two panels mutually exclusive: true shows the group command panel and hides
        /// one-fault-shutdown, false does the reverse.
        /// </summary>
        private void SetGroupCommandVisibility(bool enable)
        {
            try
            {
                BasicParameters.GroupCommandVisible = enable ? Visibility.Visible : Visibility.Hidden;
                BasicParameters.OneFaultShutdownVisible = enable ? Visibility.Hidden : Visibility.Visible;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Starts a read by raising IsReadPolled and discards pending address, basic and advance
        /// edits by resetting their change flags. The status area is reset to "Ready To Update"
        /// with an empty summary and the success icon, though the icon's visibility is not changed
        /// here.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Services.MainCommandServices.CaseCommandService.IsPolled)
                {
                    if (BasicParameters != null)
                    {
                        // Clearing IsReadCompleted before raising IsReadPolled keeps a stale
                        // completed state from being seen for the new read.
                        BasicParameters.IsReadCompleted = false;
                        BasicParameters.IsReadPolled = true;
                        BasicParameters.ResetAddressChangeFlags();
                        BasicParameters.ResetBasicConfigurationFlags();
                        BasicParameters.ResetAdvanceConfigurationFlags();
                        lblUpdateStatus.Content = "Ready To Update";
                        txtSummaryStatusDisplay.Text = "";
                        picUpdateStatus.Source = new BitmapImage(new Uri(SuccessIconPath, UriKind.Relative));
                    }
                }
                else
                {
                    // Offline, UpdateStatusString takes its not-polled branch and shows this text
                    // as the label with the fail icon.
                    UpdateStatusString("Read Configuration feature disable during Disconnected/Simulation mode.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Queues a configuration write. IsConfigurationExecutionComplete is cleared on every
        /// click, but the rest runs only while no write is pending, so a second click during a
        /// write starts nothing new.
        /// </summary>
        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Services.MainCommandServices.CaseCommandService.IsPolled)
                {
                    if (BasicParameters != null)
                    {
                        Services.MainCommandServices.CaseCommandService.IsConfigurationExecutionComplete = false;
                        if (!BasicParameters.IsWritePolled)
                        {
                            borderSummaryUpdate.Visibility = Visibility.Hidden;
                            picUpdateStatus.Visibility = Visibility.Hidden;
                            lblUpdateStatus.Content = "Please wait.. Configuration Update Ongoing..";
                            // Pending basic and advance flags are copied into the command
                            // parameters before IsWritePolled is raised, so the write sees the
                            // edited values.
                            BasicParameters.UpdateConfigFlagToConfigurableCommandParameters();
                            BasicParameters.UpdateAdvanceConfigFlagToAdvanceConfigurableCommandParameters();
                            // IsUpdateSuccessful starts true before the write; UpdateStatusString
                            // later reads it to choose the message, so a failed step must set it
                            // to false.
                            BasicParameters.IsUpdateSuccessful = true;
                            BasicParameters.IsWritePolled = true;
                        }
                    }
                }
                else
                {
                    UpdateStatusString("Configuration feature is disable during Disconnected/Simulation mode.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The PGOOD radio handlers all make the same call on both Checked and Unchecked and do not
        /// pass the new state, so the update must give the same result however many times it runs
        /// for one click.
        /// </summary>
        private void RbtnPGOODHigh_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateIOPolarityConfigFlagPGOOD();
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RbtnPGOODHigh_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateIOPolarityConfigFlagPGOOD();
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RbtnPGOODActiveLow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateIOPolarityConfigFlagPGOOD();
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RbtnPGOODActiveLow_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateIOPolarityConfigFlagPGOOD();
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ACOK handlers follow the same rule as the PGOOD ones, with the ACOK update.
        /// </summary>
        private void RbtnACOKHigh_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                    BasicParameters.UpdateIOPolarityConfigFlagACOK();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RbtnACOKHigh_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                    BasicParameters.UpdateIOPolarityConfigFlagACOK();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RbtnACOKActiveLow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                    BasicParameters.UpdateIOPolarityConfigFlagACOK();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RbtnACOKActiveLow_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                    BasicParameters.UpdateIOPolarityConfigFlagACOK();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void TxtDeviceAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TxtDeviceAddress_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Goes through UpdateNumericParameter with register 130, so it is skipped while
        /// IsBackEndEventRunning is true.
        /// </summary>
        private void TxtFanSpeedOverride_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(130);
        }

        /// <summary>
        /// Requests a save by raising IsSaveCommandPolled and clearing IsSaveCompleted; the button
        /// itself is enabled by UpdateStatusString after a successful write.
        /// </summary>
        private void BtnSaveUpdateToCase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Services.MainCommandServices.CaseCommandService.IsPolled)
                {
                    if (BasicParameters != null)
                    {
                        BasicParameters.IsSaveCommandPolled = true;
                        BasicParameters.IsSaveCompleted = false;
                    }
                }
                else
                {
                    // Offline, the message appears through the not-polled branch of
                    // UpdateStatusString.
                    UpdateStatusString("Save Configuration feature disable during Disconnected/Simulation mode.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Register 310, with the same back-end guard as the other numeric fields.
        /// </summary>
        private void TxtHoldUpTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(310);
        }

        private void TxtHoldUpTime_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Keeps _ActiveModuleGroupIndex in step with the list and rebinds that group's modules;
        /// index 2 gives the caption "Group 3 Module Selection", while a cleared selection (-1)
        /// gives "Group 0 Module Selection" and leaves the module list unchanged.
        /// </summary>
        private void ItemModuleGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                _ActiveModuleGroupIndex = itemModuleGroups.SelectedIndex;
                SetModuleGroupDataBindings(_ActiveModuleGroupIndex);
                lblSelectModuleCaption.Content = "Group " + (_ActiveModuleGroupIndex + 1).ToString() + " Module Selection";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same register, 16394, as UpdateAdvanceConfigFlagModuleConfigValid, which raises
        /// IsBackEndEventRunning so this handler stays quiet during its own write.
        /// </summary>
        private void CmbModuleConfigValid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(16394);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checked and Unchecked share one path and do not pass the new state.
        /// </summary>
        private void ChkModuleGroupBitMap_Checked(object sender, RoutedEventArgs e)
        {
            OnModuleGroupBitMapChanged();
        }

        private void ChkModuleGroupBitMap_Unchecked(object sender, RoutedEventArgs e)
        {
            OnModuleGroupBitMapChanged();
        }

        /// <summary>
        /// Records a module membership change for the group currently shown. In SimulationMode it
        /// also refreshes the simulation advance parameters and then copies the model's
        /// ModuleAssignedGroup to the command service, in that order, so the service gets the
        /// refreshed assignment. Nothing happens while IsBackEndEventRunning is true.
        /// </summary>
        private void OnModuleGroupBitMapChanged()
        {
            try
            {
                if (IsBackEndEventRunning)
                    return;

                BasicParameters.UpdateModuleGroupConfigFlag(_ActiveModuleGroupIndex);
                if (m_ActiveMode == Services.AutoDetection.UIMode.SimulationMode)
                {
                    BasicParameters.RefreshSimulationAdvanceConfigParameters();
                    Services.MainCommandServices.CaseCommandService.ModuleAssignedGroup = BasicParameters.ModuleAssignedGroup;
                }
                Console.WriteLine("Radio button Check");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checked and Unchecked share one path and do not pass the new state.
        /// </summary>
        private void ChkOneFaultShutdown_Checked(object sender, RoutedEventArgs e)
        {
            OnOneFaultShutdownChanged();
        }

        private void ChkOneFaultShutdown_Unchecked(object sender, RoutedEventArgs e)
        {
            OnOneFaultShutdownChanged();
        }

        /// <summary>
        /// Same guard as the other handlers; the model works out the one-fault-shutdown change
        /// itself, since no index or state is passed.
        /// </summary>
        private void OnOneFaultShutdownChanged()
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateOneFaultShutdownConfigFlag();
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Choosing a baud rate records nothing; the change is taken only when BtnSetBaudrate_Click
        /// runs.
        /// </summary>
        private void CmbCaseBaudRateConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Queues a device address change. UpdateAddressFlag runs on every polled click, even while
        /// an address update is pending; the parameters are prepared and IsAddressUpdateEnable is
        /// raised only when no update is pending, with IsUpdateSuccessful set true for
        /// UpdateAddressStatusString to read later.
        /// </summary>
        private void BtnSetAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Services.MainCommandServices.CaseCommandService.IsPolled)
                {
                    if (BasicParameters != null)
                    {
                        Services.MainCommandServices.CaseCommandService.IsConfigurationExecutionComplete = false;
                        BasicParameters.UpdateAddressFlag();
                        if (!BasicParameters.IsAddressUpdateEnable)
                        {
                            borderSummaryUpdate.Visibility = Visibility.Hidden;
                            picUpdateStatus.Visibility = Visibility.Hidden;
                            lblUpdateStatus.Content = "Please wait.. Changing Device Address Ongoing..";
                            BasicParameters.UpdateCaseAddressParameters();
                            BasicParameters.IsUpdateSuccessful = true;
                            BasicParameters.IsAddressUpdateEnable = true;
                        }
                    }
                }
                else
                {
                    UpdateStatusString("Updating Address feature is disable during disconnected mode.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The left and right icons switch between the group command panel and the
        /// one-fault-shutdown panel.
        /// </summary>
        private void ImgMoveLeftIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetGroupCommandVisibility(true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ImgMoveRightIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetGroupCommandVisibility(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Common path for the numeric text boxes and the group operation check boxes: passes only
        /// a register to the model, and skips it while IsBackEndEventRunning is true.
        /// </summary>
        private void UpdateNumericParameter(int register)
        {
            try
            {
                if (!IsBackEndEventRunning)
                    BasicParameters.UpdateConfigFlagNumericParameters(register);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Group registers are spaced 16 apart from 8448, with Vref trim at offset 0, Iref trim at
        /// 1 and operation at 2; for example group 3 uses 8480, 8481 and 8482, and group 8 uses
        /// 8560, 8561 and 8562.
        /// </summary>
        private void TxtGroup1VrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8448);
        }

        private void TxtGroup1IrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8449);
        }

        private void TxtGroup2VrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8464);
        }

        private void TxtGroup2IrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8465);
        }

        private void TxtGroup3VrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8480);
        }

        private void TxtGroup3IrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8481);
        }

        private void TxtGroup4VrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8496);
        }

        private void TxtGroup4IrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8497);
        }

        private void TxtGroup5VrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8512);
        }

        private void TxtGroup5IrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8513);
        }

        private void TxtGroup6VrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8528);
        }

        private void TxtGroup6IrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8529);
        }

        private void TxtGroup7VrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8544);
        }

        private void TxtGroup7IrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8545);
        }

        private void ChkModuleEnable_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ChkModuleEnable_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checked and Unchecked send the same register; the new check state is not passed.
        /// </summary>
        private void ChkGroup1Operation_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8450);
        }

        private void ChkGroup1Operation_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8450);
        }

        private void ChkGroup2Operation_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8466);
        }

        private void ChkGroup2Operation_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8466);
        }

        private void ChkGroup3Operation_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8482);
        }

        private void ChkGroup3Operation_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8482);
        }

        private void ChkGroup4Operation_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8498);
        }

        private void ChkGroup4Operation_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8498);
        }

        private void ChkGroup5Operation_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8514);
        }

        private void ChkGroup5Operation_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8514);
        }

        private void ChkGroup6Operation_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8530);
        }

        private void ChkGroup6Operation_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8530);
        }

        private void ChkGroup7Operation_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8546);
        }

        private void ChkGroup7Operation_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8546);
        }

        /// <summary>
        /// Group 8 follows the same spacing: 8448 + 7 × 16 = 8560.
        /// </summary>
        private void TxtGroup8VrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8560);
        }

        private void TxtGroup8IrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumericParameter(8561);
        }

        private void ChkGroup8Operation_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8562);
        }

        private void ChkGroup8Operation_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateNumericParameter(8562);
        }

        private void TxtGroup3IrefTrim_TextChanged_1(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// PreviewTextInput fires before the text box takes the typed characters, so each filter
        /// sees input ahead of the TextChanged handlers that push registers.
        /// </summary>
        private void TxtGroupVrefTrim_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            baseControlFilter.AllowDecimalValueOnly(sender, e);
        }

        private void TxtGroupIrefTrim_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            baseControlFilter.AllowDecimalValueOnly(sender, e);
        }

        private void TxtHoldUpTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            baseControlFilter.AllowDecimalValueOnly(sender, e);
        }

        private void TxtCaseFanSpeedOverride_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            baseControlFilter.AllowDecimalValueOnly(sender, e);
        }

        /// <summary>
        /// The device address box uses the hexadecimal filter, while the other numeric fields use
        /// the decimal one.
        /// </summary>
        private void TxtCaseDeviceAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            baseControlFilter.AllowHexaDecimalValueOnly(sender, e);
        }

        /// <summary>
        /// Key presses go to HandleDecimalSeparator before the text box handles them.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            baseControlFilter.HandleDecimalSeparator(sender, e);
        }

        /// <summary>
        /// Queues a baud rate change in the same way as BtnSetAddress_Click: UpdateBaudRateFlag
        /// runs on every polled click, and the parameters, IsUpdateSuccessful and
        /// IsBaudRateUpdateEnable are set only when no baud rate update is pending.
        /// </summary>
        private void BtnSetBaudrate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Services.MainCommandServices.CaseCommandService.IsPolled)
                {
                    if (BasicParameters != null)
                    {
                        Services.MainCommandServices.CaseCommandService.IsConfigurationExecutionComplete = false;
                        BasicParameters.UpdateBaudRateFlag();
                        if (!BasicParameters.IsBaudRateUpdateEnable)
                        {
                            borderSummaryUpdate.Visibility = Visibility.Hidden;
                            picUpdateStatus.Visibility = Visibility.Hidden;
                            lblUpdateStatus.Content = "Please wait.. Changing Device BaudRate Ongoing..";
                            BasicParameters.UpdateCaseBaudRateParameters();
                            BasicParameters.IsUpdateSuccessful = true;
                            BasicParameters.IsBaudRateUpdateEnable = true;
                        }
                    }
                }
                else
                {
                    UpdateStatusString("Updating BaudRate feature disable during offline mode.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Records a global enable polarity change through the same back-end guard as the PGOOD and
        /// ACOK handlers.
        /// </summary>
        private void CmbCaseGlobalEnable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                    BasicParameters.UpdateIOPolarityConfigFlagGlobalEnable();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
