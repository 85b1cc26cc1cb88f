/*
 * Hosts a dashboard made of a case meter panel and sixteen slot controls, Module1 to Module16, and
 * binds each control to one parameter object owned by a single DashboardViewModel instance.
 * Outside code drives the display through the public Refresh and Set methods, each of which
 * forwards to the view model and lets any exception reach the caller. Data flows back the other
 * way in two paths. The view model's PropertyChanged copies the active module states into the slot
 * controls. Each slot control's PropertyChanged records the clicked slot and its output flags in
 * this view's fields. An enable click then raises ModuleEnableClicked, so subscribers read
 * ActiveModuleSlotParameterClicked, WriteModuleEnableState and IsModuleSecondOutputClicked only
 * after those values are stored.
 */
using CytaLio;
using RenreFen.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RenreFen.Models;
using System.Windows.Media.Animation;
using RenreFen.Components;

namespace RenreFen.Views
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// The single view model behind the whole dashboard. It is created with the view and never
        /// reassigned in this class, so every slot control, the case panel and every Refresh call
        /// share it.
        /// </summary>
        DashboardViewModel dashboardViewModel = new DashboardViewModel();

        /// <summary>
        /// Slot number of the last clicked module, exposed through
        /// ActiveModuleSlotParameterClicked. It holds 0 until a click handler finds non-null
        /// BasicParameters, and each later click overwrites it, whether enable or parameters.
        /// </summary>
        private int ActiveModuleClicked = 0;

        /// <summary>
        /// Same signature as EventHandler, so any method taking an object and EventArgs can
        /// subscribe.
        /// </summary>
        public delegate void ModuleEnableClickHandler(object sender, EventArgs e);
        public event ModuleEnableClickHandler ModuleEnableClicked;
        /// <summary>
        /// Called only from the slot handlers, after they have stored the click state. Being
        /// protected virtual, a derived view can override it to act before or instead of raising
        /// the event.
        /// </summary>
        protected virtual void OnModuleEnableClicked(object sender, EventArgs e)
        {
            // Raise the event in a thread-safe way using the ?. operator.
            ModuleEnableClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Order matters here. InitializeComponent creates the named controls from the XAML, so
        /// only the lines after it can reach CaseInputMeters and Module1 to Module16.
        /// InitializedModules writes slot numbers on whatever BasicParameters each control holds at
        /// that moment, and only then are the view model's per-slot objects assigned.
        /// </summary>
        public DashboardView()
        {
            InitializeComponent();
            InitializedModules();

            // Each control gets the view model's object for its own slot: the case panel takes
            // CaseBasicParameters, Module1 takes CaseSlot1BasicParameters, and so on up to
            // Module16 with CaseSlot16BasicParameters. Swapping two lines would show one slot's
            // data under another slot's control.
            CaseInputMeters.BasicParameters = dashboardViewModel.CaseBasicParameters;          
            Module1.BasicParameters = dashboardViewModel.CaseSlot1BasicParameters;
            Module2.BasicParameters = dashboardViewModel.CaseSlot2BasicParameters;
            Module3.BasicParameters = dashboardViewModel.CaseSlot3BasicParameters;
            Module4.BasicParameters = dashboardViewModel.CaseSlot4BasicParameters;
            Module5.BasicParameters = dashboardViewModel.CaseSlot5BasicParameters;
            Module6.BasicParameters = dashboardViewModel.CaseSlot6BasicParameters;
            Module7.BasicParameters = dashboardViewModel.CaseSlot7BasicParameters;
            Module8.BasicParameters = dashboardViewModel.CaseSlot8BasicParameters;
            Module9.BasicParameters = dashboardViewModel.CaseSlot9BasicParameters;
            Module10.BasicParameters = dashboardViewModel.CaseSlot10BasicParameters;
            Module11.BasicParameters = dashboardViewModel.CaseSlot11BasicParameters;
            Module12.BasicParameters = dashboardViewModel.CaseSlot12BasicParameters;
            Module13.BasicParameters = dashboardViewModel.CaseSlot13BasicParameters;
            Module14.BasicParameters = dashboardViewModel.CaseSlot14BasicParameters;
            Module15.BasicParameters = dashboardViewModel.CaseSlot15BasicParameters;
            Module16.BasicParameters = dashboardViewModel.CaseSlot16BasicParameters;

            // Subscribed after the parameter objects are in place, so the handler's writes to
            // ModuleState land on fully wired controls.
            dashboardViewModel.PropertyChanged += DashboardViewModel_PropertyChanged;

            // One handler per control, each naming its own control, so the click handlers never
            // inspect the sender to find the slot.
            Module1.PropertyChanged += Module1_PropertyChanged;
            Module2.PropertyChanged += Module2_PropertyChanged;
            Module3.PropertyChanged += Module3_PropertyChanged;
            Module4.PropertyChanged += Module4_PropertyChanged;
            Module5.PropertyChanged += Module5_PropertyChanged;
            Module6.PropertyChanged += Module6_PropertyChanged;
            Module7.PropertyChanged += Module7_PropertyChanged;
            Module8.PropertyChanged += Module8_PropertyChanged;
            Module9.PropertyChanged += Module9_PropertyChanged;
            Module10.PropertyChanged += Module10_PropertyChanged;
            Module11.PropertyChanged += Module11_PropertyChanged;
            Module12.PropertyChanged += Module12_PropertyChanged;
            Module13.PropertyChanged += Module13_PropertyChanged;
            Module14.PropertyChanged += Module14_PropertyChanged;
            Module15.PropertyChanged += Module15_PropertyChanged;
            Module16.PropertyChanged += Module16_PropertyChanged;
        }

        #region PROPERTIES
        /// <summary>
        /// Forwards straight to the view model; there is no backing field here.
        /// </summary>
        public bool IsAppOnline
        {
            get
            {
                // Reads false when no view model is present.
                if (dashboardViewModel != null)
                    return dashboardViewModel.IsAppOnline;
                else
                    return false;
            }
            set
            {
                if (dashboardViewModel != null)
                    dashboardViewModel.IsAppOnline = value;
                else
                    dashboardViewModel.IsAppOnline = false;
            }
        }

        /// <summary>
        /// Has no storage of its own: it reads and writes the flag on the case panel control, so a
        /// change made through either side is seen by both.
        /// </summary>
        public bool IsCaseParameterClicked
        {
            get { return CaseInputMeters.IsBasicParametersClicked; }
            set { CaseInputMeters.IsBasicParametersClicked = value; }
        }

        /// <summary>
        /// Set to true by every slot handler on a parameters click; no code in this class sets it
        /// back to false.
        /// </summary>
        public bool IsModuleParameterClicked
        {
            get; set;
        }

        /// <summary>
        /// Holds the enable button state of the control whose enable click came last. It is copied
        /// just before ModuleEnableClicked is raised.
        /// </summary>
        public bool WriteModuleEnableState
        {
            get; set;
        }

        /// <summary>
        /// This flag and the auto-properties after it, up to IsDualOutputPresentInCase, hold no
        /// logic, and this class neither reads nor writes them. Their meaning comes from the code
        /// that sets them.
        /// </summary>
        public bool IsCaseMonitoringUpdateEnabled
        {
            get; set;
        }

        public bool IsModuleMonitoringUpdateEnabled
        {
            get; set;
        }

        public bool IsModuleMonitoringUpdateCompleted
        {
            get; set;
        }

        public bool IsModuleOperationUpdateEnabled
        {
            get; set;
        }

        public bool IsUpdateSelectedCommandOnly
        {
            get; set;
        }

        public bool IsDualOutputPresentInCase
        {
            get; set;
        }

        /// <summary>
        /// Written on each parameters click from the clicked slot's IsModuleDualOutput. It decides
        /// whether that click also updates the second-output flag.
        /// </summary>
        public bool IsModuleClickedDualOutput
        {
            get; set;
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Numbers the slots 1 to 16 in control order, so Module1 is slot 1 and Module16 is slot
        /// 16; the click handlers copy these numbers into ActiveModuleClicked. A null
        /// BasicParameters on any control throws, the catch passes the exception on, and the
        /// constructor then fails.
        /// </summary>
        public void InitializedModules()
        {
            try
            {
                Module1.BasicParameters.SlotNumber = 1;
                Module2.BasicParameters.SlotNumber = 2;
                Module3.BasicParameters.SlotNumber = 3;
                Module4.BasicParameters.SlotNumber = 4;
                Module5.BasicParameters.SlotNumber = 5;
                Module6.BasicParameters.SlotNumber = 6;
                Module7.BasicParameters.SlotNumber = 7;
                Module8.BasicParameters.SlotNumber = 8;
                Module9.BasicParameters.SlotNumber = 9;
                Module10.BasicParameters.SlotNumber = 10;
                Module11.BasicParameters.SlotNumber = 11;
                Module12.BasicParameters.SlotNumber = 12;
                Module13.BasicParameters.SlotNumber = 13;
                Module14.BasicParameters.SlotNumber = 14;
                Module15.BasicParameters.SlotNumber = 15;
                Module16.BasicParameters.SlotNumber = 16;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This loads the dashboard command sets on the view model. An exception raised here goes
        /// to the caller, so a failed load is not taken for a loaded one.
        /// </summary>
        public void InitializedCommandServices()
        {
            try
            {
                // With no view model the call does nothing and reports no error.
                if (dashboardViewModel != null)
                {
                    // The dashboard command set is loaded before the control command set.
                    dashboardViewModel.InitializedCommandForDashboardOnly();
                    dashboardViewModel.InitializedControlCommandForDashboardOnly();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refresh the basic parameters with the updated information for casemoduleinfoes
        /// </summary>
        /// <param name="command"></param>
        public void RefreshDisplay(CytaLio.Command command)
        {
            try
            {
                // Hands the command object to the view model, which updates the parameter objects
                // the slot controls were given in the constructor. Any failure reaches the caller.
                dashboardViewModel.RefreshBasicParameters(command);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refresh the case parameters
        /// </summary>
        /// <param name="isUpdateSelectedCommandOnly"></param>
        public void RefreshCaseBasicParameters(bool isUpdateSelectedCommandOnly = true)
        {
            try
            {
                // The flag defaults to true when the caller omits it and is passed on unchanged.
                dashboardViewModel.RefreshCaseBasicParameters(isUpdateSelectedCommandOnly);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Refreh the module parameters
        /// </summary>
        /// <param name="isUpdateSelectedCommandOnly"></param>
        public void RefreshModuleBasicParameters(bool isUpdateSelectedCommandOnly = true, bool isDualOutputPresent = false)
        {
            try
            {
                // The first-output refresh always runs. The second-output refresh follows it only
                // when isDualOutputPresent is true, so with the default of false only the first
                // call is made. Both calls receive the same isUpdateSelectedCommandOnly value.
                dashboardViewModel.RefreshModuleBasicParameters(isUpdateSelectedCommandOnly);
                if (isDualOutputPresent)
                {
                    dashboardViewModel.RefreshModuleBasicParametersForNP05AndNP08(isUpdateSelectedCommandOnly);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refreh module output 2
        /// </summary>
        /// <param name="isUpdateSelectedCommandOnly"></param>
        public void RefreshModuleBasicParametersOutput2NP05AndNP08(bool isUpdateSelectedCommandOnly = true)
        {
            try
            {
                // Runs only the second-output refresh, the same call RefreshModuleBasicParameters
                // adds when isDualOutputPresent is true, without the first-output refresh before
                // it.
                dashboardViewModel.RefreshModuleBasicParametersForNP05AndNP08(isUpdateSelectedCommandOnly);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refresh the module basic parameters per slot
        /// </summary>
        /// <param name="activeModule"></param>
        /// <param name="isUpdateSelectedCommandOnly"></param>
        public void RefreshModuleBasicParametersPerSlot(int activeModule, bool isUpdateSelectedCommandOnly = true)
        {
            try
            {
                // Makes the same view-model call as the first step of
                // RefreshModuleBasicParameters, passing only the isUpdateSelectedCommandOnly flag.
                dashboardViewModel.RefreshModuleBasicParameters(isUpdateSelectedCommandOnly);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void RefreshModuleOperation(bool isDualOutputPresent = false)
        {
            try
            {
                // Passes the dual-output flag to the view model's operation refresh; false is used
                // when the caller omits it.
                dashboardViewModel.RefreshModuleOperation(isDualOutputPresent);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        public void UpdateOutputModuleLabelModuleModelForNP08AndNP05(bool[] dualOutputModuleDetection)
        {
            // An exception from the view model reaches the caller directly here, with no catch in
            // between. The array goes to the view model as given.
            dashboardViewModel.UpdateOutputModuleLabelModuleModelForNP08AndNP05(dualOutputModuleDetection);
        }

        /// <summary>
        /// Refresh the module name
        /// </summary>
        /// <param name="model"></param>
        public void RefreshModuleModel(string[] model, string caseModel, int[] moduleGroup)
        {
            try
            {
                // The three arguments go to the view model as given; this method adds no checks on
                // their lengths or on null.
                dashboardViewModel.RefreshModuleModel(model, caseModel, moduleGroup);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Refresh modulde output 2 used in dual module (NP05) and NP08
        /// </summary>
        /// <param name="model"></param>
        /// <param name="caseModel"></param>
        /// <param name="moduleGroup"></param>
        public void RefreshModule2ndOutput(string[] model, string caseModel, int[] moduleGroup)
        {
            try
            {
                // Takes the same arguments as RefreshModuleModel but routes them to the view
                // model's dual-output method.
                dashboardViewModel.RefreshModuleWithDualOutput(model, caseModel, moduleGroup);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetActiveModulesState(DeviceConfiguration.ModuleState[] activeModuleStates)
        {
            // Stores the array on the view model. The slot controls are updated from it whenever
            // the view model raises PropertyChanged, and at that point it needs at least sixteen
            // entries.
            dashboardViewModel.ActiveModuleStates = activeModuleStates;
        }

        public void SetActiveModulesGroup(DeviceConfiguration.ModuleState[] activeModuleStates)
        {
            // Makes the same assignment as SetActiveModulesState, storing the array as
            // ActiveModuleStates.
            dashboardViewModel.ActiveModuleStates = activeModuleStates;
        }

        /// <summary>
        /// Read-only view of ActiveModuleClicked. When ModuleEnableClicked fires, it names the slot
        /// whose click raised the event.
        /// </summary>
        public int ActiveModuleSlotParameterClicked
        {
            get
            {
                return ActiveModuleClicked;
            }
        }

        /// <summary>
        /// Read-only view of IsModuleSecondOutput, taken from the parameters of the last clicked
        /// slot.
        /// </summary>
        public bool IsModuleSecondOutputClicked
        {
            get
            {
                return IsModuleSecondOutput;
            }
        }

        #endregion

        private void CheckIfModuleParametersClick()
        {

        }

        /// <summary>
        /// Runs for every property change the view model raises, not only for ActiveModuleStates,
        /// and each time copies the whole array into the sixteen controls. Index 0 feeds Module1
        /// and index 15 feeds Module16, so an array shorter than sixteen throws
        /// IndexOutOfRangeException. A null array leaves the controls as they are.
        /// </summary>
        private void DashboardViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (dashboardViewModel.ActiveModuleStates != null)
            {
                Module1.ModuleState = dashboardViewModel.ActiveModuleStates[0];
                Module2.ModuleState = dashboardViewModel.ActiveModuleStates[1];
                Module3.ModuleState = dashboardViewModel.ActiveModuleStates[2];
                Module4.ModuleState = dashboardViewModel.ActiveModuleStates[3];
                Module5.ModuleState = dashboardViewModel.ActiveModuleStates[4];
                Module6.ModuleState = dashboardViewModel.ActiveModuleStates[5];
                Module7.ModuleState = dashboardViewModel.ActiveModuleStates[6];
                Module8.ModuleState = dashboardViewModel.ActiveModuleStates[7];
                Module9.ModuleState = dashboardViewModel.ActiveModuleStates[8];
                Module10.ModuleState = dashboardViewModel.ActiveModuleStates[9];
                Module11.ModuleState = dashboardViewModel.ActiveModuleStates[10];
                Module12.ModuleState = dashboardViewModel.ActiveModuleStates[11];
                Module13.ModuleState = dashboardViewModel.ActiveModuleStates[12];
                Module14.ModuleState = dashboardViewModel.ActiveModuleStates[13];
                Module15.ModuleState = dashboardViewModel.ActiveModuleStates[14];
                Module16.ModuleState = dashboardViewModel.ActiveModuleStates[15];
            }
        }

        /// <summary>
        /// Second-output flag of the last clicked slot. An enable click always overwrites it. A
        /// parameters click overwrites it only for a dual-output module, so after a parameters
        /// click on a single-output module it keeps the earlier value.
        /// </summary>
        private bool IsModuleSecondOutput = false;

        /// <summary>
        /// Module1 handler. The other fifteen handlers follow the same pattern for their own slot.
        /// An enable click stores the slot and the enable state before the event is raised, so
        /// ModuleEnableClicked subscribers can read ActiveModuleSlotParameterClicked,
        /// WriteModuleEnableState and IsModuleSecondOutputClicked for this click.
        /// </summary>
        private void Module1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared as plain strings, so renaming these properties on the
            // slot control must be matched here; any other name is ignored.
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                // Writes a trace line to the console on every enable click.
                Console.WriteLine("Module Enable Button Clicked");
                // With no parameters object, the slot and the second-output flag keep their values
                // from the previous click, yet the event below is still raised.
                if (Module1.BasicParameters != null)
                {
                    ActiveModuleClicked = Module1.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module1.BasicParameters.IsModuleSecondOutput;

                }

                // Stored before the event is raised, so subscribers see this click's state. For
                // example, an enable click on Module1 with SlotNumber 1 leaves ActiveModuleClicked
                // at 1 and WriteModuleEnableState equal to Module1.EnableButtonState when
                // ModuleEnableClicked fires.
                WriteModuleEnableState = Module1.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                // A parameters click raises no event here. Callers learn of it by reading
                // IsModuleParameterClicked and ActiveModuleSlotParameterClicked.
                IsModuleParameterClicked = true;

                if (Module1.BasicParameters != null)
                {
                    ActiveModuleClicked = Module1.BasicParameters.SlotNumber;
                    // Recorded even for single-output modules, where it becomes false.
                    IsModuleClickedDualOutput = Module1.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module1.BasicParameters.IsModuleSecondOutput;                     
                }
            }
        }

        /// <summary>
        /// Handler for Module2. With SlotNumber 2, an enable click stores 2 in ActiveModuleClicked
        /// before ModuleEnableClicked fires.
        /// </summary>
        private void Module2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module2.BasicParameters != null)
                {
                    ActiveModuleClicked = Module2.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module2.BasicParameters.IsModuleSecondOutput;

                }

                // Reads the enable state from Module2 itself, not from the sender argument.
                WriteModuleEnableState = Module2.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;

                if (Module2.BasicParameters != null)
                {
                    ActiveModuleClicked = Module2.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module2.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module2.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module3. A parameters click on a dual-output module sets
        /// IsModuleClickedDualOutput true and copies Module3's second-output flag; otherwise only
        /// the slot and the dual flag change.
        /// </summary>
        private void Module3_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module3.BasicParameters != null)
                {
                    ActiveModuleClicked = Module3.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module3.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module3.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;
                if (Module3.BasicParameters != null)
                {
                    ActiveModuleClicked = Module3.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module3.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module3.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module4. The enable branch and the parameters branch exclude each other,
        /// since one notification carries only one property name.
        /// </summary>
        private void Module4_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module4.BasicParameters != null)
                {
                    ActiveModuleClicked = Module4.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module4.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module4.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;
                if (Module4.BasicParameters != null)
                {
                    ActiveModuleClicked = Module4.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module4.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module4.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module5. Both branches write the shared fields, so whichever of the sixteen
        /// controls reports last decides what the public getters return.
        /// </summary>
        private void Module5_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module5.BasicParameters != null)
                {
                    ActiveModuleClicked = Module5.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module5.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module5.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;
                if (Module5.BasicParameters != null)
                {
                    ActiveModuleClicked = Module5.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module5.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module5.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module6. The sender and event args handed to ModuleEnableClicked are the
        /// ones this handler received.
        /// </summary>
        private void Module6_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module6.BasicParameters != null)
                {
                    ActiveModuleClicked = Module6.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module6.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module6.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;
                if (Module6.BasicParameters != null)
                {
                    ActiveModuleClicked = Module6.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module6.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module6.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module7. For example, a parameters click with SlotNumber 7 and
        /// IsModuleDualOutput true sets ActiveModuleClicked to 7, IsModuleClickedDualOutput to true
        /// and IsModuleSecondOutput to Module7's own flag.
        /// </summary>
        private void Module7_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module7.BasicParameters != null)
                {
                    ActiveModuleClicked = Module7.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module7.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module7.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;
                if (Module7.BasicParameters != null)
                {
                    ActiveModuleClicked = Module7.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module7.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module7.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module8. A parameters click with null BasicParameters still sets
        /// IsModuleParameterClicked, but leaves the slot and both output flags as earlier clicks
        /// left them.
        /// </summary>
        private void Module8_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module8.BasicParameters != null)
                {
                    ActiveModuleClicked = Module8.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module8.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module8.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;
                if (Module8.BasicParameters != null)
                {
                    ActiveModuleClicked = Module8.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module8.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module8.BasicParameters.IsModuleSecondOutput;
                }
            }

        }

        /// <summary>
        /// Handler for Module9. The slot number it reports comes from BasicParameters.SlotNumber at
        /// click time, not from the control's position in the view.
        /// </summary>
        private void Module9_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module9.BasicParameters != null)
                {
                    ActiveModuleClicked = Module9.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module9.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module9.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;
                if (Module9.BasicParameters != null)
                {
                    ActiveModuleClicked = Module9.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module9.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module9.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module10. The enable branch copies the second-output flag without checking
        /// IsModuleDualOutput, unlike the parameters branch.
        /// </summary>
        private void Module10_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module10.BasicParameters != null)
                {
                    ActiveModuleClicked = Module10.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module10.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module10.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;

                if (Module10.BasicParameters != null)
                {
                    ActiveModuleClicked = Module10.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module10.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module10.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module11. The event is raised synchronously on the thread that raised the
        /// control's PropertyChanged, so ModuleEnableClicked subscribers run there too.
        /// </summary>
        private void Module11_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module11.BasicParameters != null)
                {
                    ActiveModuleClicked = Module11.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module11.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module11.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;

                if (Module11.BasicParameters != null)
                {
                    ActiveModuleClicked = Module11.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module11.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module11.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module12. Nothing is reset on a click, so any field a branch does not touch
        /// keeps the value of an earlier click.
        /// </summary>
        private void Module12_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module12.BasicParameters != null)
                {
                    ActiveModuleClicked = Module12.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module12.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module12.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;

                if (Module12.BasicParameters != null)
                {
                    ActiveModuleClicked = Module12.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module12.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module12.BasicParameters.IsModuleSecondOutput;
                }
            }

        }

        /// <summary>
        /// Handler for Module13. An enable click does not set IsModuleParameterClicked, and a
        /// parameters click does not change WriteModuleEnableState.
        /// </summary>
        private void Module13_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module13.BasicParameters != null)
                {
                    ActiveModuleClicked = Module13.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module13.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module13.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;

                if (Module13.BasicParameters != null)
                {
                    ActiveModuleClicked = Module13.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module13.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module13.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module14. For example, an enable click with SlotNumber 14,
        /// IsModuleSecondOutput true and an enable state of true leaves ActiveModuleClicked at 14,
        /// IsModuleSecondOutputClicked true and WriteModuleEnableState true when the event fires.
        /// </summary>
        private void Module14_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module14.BasicParameters != null)
                {
                    ActiveModuleClicked = Module14.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module14.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module14.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;

                if (Module14.BasicParameters != null)
                {
                    ActiveModuleClicked = Module14.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module14.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module14.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module15. The console line is written before any state is stored, so it
        /// appears even when BasicParameters is null.
        /// </summary>
        private void Module15_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module15.BasicParameters != null)
                {
                    ActiveModuleClicked = Module15.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module15.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module15.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;

                if (Module15.BasicParameters != null)
                {
                    ActiveModuleClicked = Module15.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module15.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module15.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        /// <summary>
        /// Handler for Module16, the last slot, which matches index 15 of ActiveModuleStates in
        /// DashboardViewModel_PropertyChanged.
        /// </summary>
        private void Module16_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModuleEnableClicked")
            {
                Console.WriteLine("Module Enable Button Clicked");
                if (Module16.BasicParameters != null)
                {
                    ActiveModuleClicked = Module16.BasicParameters.SlotNumber;
                    IsModuleSecondOutput = Module16.BasicParameters.IsModuleSecondOutput;

                }

                WriteModuleEnableState = Module16.EnableButtonState;

                OnModuleEnableClicked(sender, e);
            }
            else if (e.PropertyName == "IsBasicParametersClicked")
            {
                IsModuleParameterClicked = true;

                if (Module16.BasicParameters != null)
                {
                    ActiveModuleClicked = Module16.BasicParameters.SlotNumber;
                    IsModuleClickedDualOutput = Module16.BasicParameters.IsModuleDualOutput;
                    if (IsModuleClickedDualOutput)
                        IsModuleSecondOutput = Module16.BasicParameters.IsModuleSecondOutput;
                }
            }
        }

        private void CaseThermalParameters_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
