using RenreFen.Models;
using static RenreFen.Services.AutoDetection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RenreFen.Components
{
    /// <summary>
    /// Interaction logic for CaseInformationUserControl.xaml
    /// </summary>
    public partial class CaseInformationUserControl : UserControl
    {
        #region Definition
        /// <summary>
        /// Starts in online mode, so module checkbox changes raise no event until SetGUIMode
        /// switches to simulation mode.
        /// </summary>
        UIMode m_ActiveMode= UIMode.OnlineMode;
        /// <summary>
        /// Replaced with a new collection on each simulation-mode setup, so the combo box must be
        /// rebound after any replacement.
        /// </summary>
        ObservableCollection<CaseNPModel> m_CaseReferenceTable = new ObservableCollection<CaseNPModel>();
        CaseStaticParameters m_BasicParameters = new CaseStaticParameters();
        // Declare the delegate
        public delegate void ModelIDSelectionChangeHandler(object sender, EventArgs e);
        // Declare the event using the delegate
        public event ModelIDSelectionChangeHandler ModelIDSelectionChanged;

        // Define the protected virtual method to raise the event
        protected virtual void OnModelIDSelectionChanged(object sender, EventArgs e)
        {
            ModelIDSelectionChanged?.Invoke(sender, e);
        }


        // Declare the delegate
        public delegate void ActiveModuleSelectionChangeHandler(object sender, EventArgs e);
        // Declare the event using the delegate
        public event ActiveModuleSelectionChangeHandler ModuleSelectionChanged;

        // Define the protected virtual method to raise the event
        protected virtual void OnModuleSelectionChanged(object sender, EventArgs e)
        {
            ModuleSelectionChanged?.Invoke(sender, e);
        }

        #endregion
        #region Constructor
        public CaseInformationUserControl()
        {
            InitializeComponent();
            // Set the basic parameters as the datacontext
            this.DataContext = BasicParameters;
            // Initialized case module group selection
            SetModuleGroupDataBindings();
        }
        #endregion
        #region Members
        /// <summary>
        /// Get or set the basic case parameters
        /// </summary>
        public CaseStaticParameters BasicParameters { 
            get{ return m_BasicParameters; }
            set {
                // The new object becomes the data context for the bindings, but the module
                // checkbox list stays bound to the previous object's bitmap until
                // SetModuleGroupDataBindings is called again.
                m_BasicParameters=value;
                this.DataContext = m_BasicParameters; 
            } 
        }
        #endregion
        #region Local methods
        /// <summary>
        /// A null table is ignored and the previous table and combo box items are kept; an empty
        /// table clears the choices.
        /// </summary>
        void SetCaseReferenceTable(List<CaseNPModel> caseReferenceTable)
        {
            try
            {
                if (caseReferenceTable != null)
                {
                    // Set the case reference table 
                    m_CaseReferenceTable = new ObservableCollection<CaseNPModel>();
                    foreach (CaseNPModel caseModel in caseReferenceTable)
                    {
                        m_CaseReferenceTable.Add(caseModel);                        
                    }
                    // Set the case information reference table items
                    InitializedCaseModelSelectionItems();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Set the selected user GUI mode as true or false gui mode \n
        /// </summary>
        /// <param name="newGUIMode"></param>
        public void SetGUIMode(UIMode newGUIMode, List<CaseNPModel> caseReferenceTable)
        {
            try
            {
                // Cache the active mode
                m_ActiveMode = newGUIMode;
                // Enable simulation mode 
                bool enableSimulationModeDisplay = (m_ActiveMode == UIMode.SimulationMode);
                // Enable/disable simulation mode
                EnableSimulationDisplay(enableSimulationModeDisplay);
                // If simulation mode,  set the case information reference table 
                if (enableSimulationModeDisplay)                
                        SetCaseReferenceTable(caseReferenceTable);               
            }
            catch (Exception ex)
            {
                throw ex;
            }
        } 
        public void SetSimulationModeModel(string model)
        {
            try
            {
                // Embedded null characters are stripped before trimming, so a padded value read
                // from the unit compares equal to a reference part number.
                string newModel=model?.Replace("\0", string.Empty).Trim();
                if (m_ActiveMode == UIMode.SimulationMode)
                {
                    // Null, blank and the "Data=Null" placeholder all fall back to the first
                    // reference entry; this needs at least one entry in the table or the cast
                    // yields null and the next line throws.
                    if ((newModel == "")||(newModel==" ")||newModel==null||newModel== "Data=Null")
                    {
                        cmbModelID.SelectedIndex = 0;
                        BasicParameters.Model=((CaseNPModel)cmbModelID.SelectedValue).PartNumber;
                    }
                    else
                    {
                        // A model with no match in the table selects entry 1 below; when that
                        // changes the selection, the handler puts entry 1's part number in its place.
                        BasicParameters.Model = newModel;
                        // The matched entry's ID is used as the combo box index, which only lines
                        // up when IDs equal the positions in the reference table.
                        int modelIndex = GetModelIndex(newModel);
                        cmbModelID.SelectedIndex = modelIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the ID of the first entry whose part number matches exactly, or -1 (no selection,
        /// so the model text is kept) when nothing matches; a null part number throws.
        /// </summary>
        int GetModelIndex(string modelPartnumber)
        {
            int modelIndex = 0;
           try
            {
                string cleanedModel = modelPartnumber.Replace("\0", string.Empty).Trim();
                var matchedModel = m_CaseReferenceTable.Where(caseModel => caseModel.PartNumber == cleanedModel).FirstOrDefault();
                if(matchedModel!=null)
                {
                    modelIndex = matchedModel.ID;
                }
                else
                  modelIndex = -1;    
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modelIndex;
        }
        public void InitializedCaseModelSelectionItems()
        {
            try
            {
                if (m_CaseReferenceTable != null)
                {
                    // Replaces the combo box items, which raises SelectionChanged and can update
                    // the model text fields.
                    cmbModelID.ItemsSource = m_CaseReferenceTable;
                    cmbModelID.DisplayMemberPath = "ProductName";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void SetModuleGroupDataBindings()
        {
            try
            {
                if (BasicParameters != null)
                {
                    // Binds the checkboxes to the bitmap of the current parameters; this throws if
                    // ActiveModuleSelection is null.
                    itemModuleOptions.ItemsSource = BasicParameters.ActiveModuleSelection.ModuleBitmap;

                    // Refresh the ItemsControl to generate containers
                    itemModuleOptions.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        void EnableSimulationDisplay(bool enable)
        {
            try
            {
                // Enable or disable the simulation puplic visibility
                ActiveModuleSelectionPanel.Visibility = enable ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        string TemporarySelectModelFromModelID() {
            string tmodel = "";
            try {
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return tmodel;
        }        

        private void ChkModuleGroupBitMap_Checked(object sender, RoutedEventArgs e)
        {
            try
            { 
                // Checkbox changes made while not in simulation mode, such as during binding, are
                // not forwarded.
                if(m_ActiveMode== UIMode.SimulationMode)
            {
                Console.WriteLine(sender.ToString());
                // Raise the event
                OnModuleSelectionChanged(sender, e);
            }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ChkModuleGroupBitMap_Unchecked(object sender, RoutedEventArgs e)
        {
            try { 
            if (m_ActiveMode == UIMode.SimulationMode)
            {
                Console.WriteLine();
                // Raise the event
                OnModuleSelectionChanged(sender, e);
            }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void ComboBoxItem_Selected(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Selection can become null when the items are replaced; that case leaves the text fields
        /// unchanged and raises no event.
        /// </summary>
        private void CmbModelID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {                
                // SelectedValue returns the whole CaseNPModel here because no SelectedValuePath is
                // set.
                CaseNPModel selectedModel = ((CaseNPModel)cmbModelID.SelectedValue);
                if (selectedModel != null)
                {
                    // Synchronize part number
                    BasicParameters.Model = selectedModel.PartNumber;
                    // Synchronize product name
                    BasicParameters.ModelID = selectedModel.ProductName;
                    // Raise the event
                    OnModelIDSelectionChanged(sender, e);
                }
            }
            catch (Exception ex)
            {               
                throw ex;
            }
        }
        #endregion
    }
}
