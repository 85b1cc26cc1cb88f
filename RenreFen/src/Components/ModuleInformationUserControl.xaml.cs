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
    /// Interaction logic for ModuleInformationUserControl.xaml
    /// </summary>
    public partial class ModuleInformationUserControl : UserControl
    {
        #region Definition
        /// <summary>
        /// Starts in online mode, so part number and module code changes raise no event until
        /// SetGUIMode switches to simulation mode.
        /// </summary>
        UIMode m_ActiveMode = UIMode.OnlineMode;
        ObservableCollection<ModuleNPModel> m_ModuleReferenceTable = new ObservableCollection<ModuleNPModel>();
        ModuleStaticParameters m_BasicParameters = new ModuleStaticParameters();

        // Declare the delegate
        public delegate void ModulePartNumberSelectionChangeHandler(object sender, EventArgs e);
        // Declare the event using the delegate
        public event ModulePartNumberSelectionChangeHandler ModulePartNumberSelectionChanged;

        protected virtual void OnModulePartNumberSelectionChanged(object sender, EventArgs e)
        {
            ModulePartNumberSelectionChanged?.Invoke(sender, e);
        }

        // Declare the delegate
        public delegate void ModuleCodeTextChangeHandler(object sender, EventArgs e);
        // Declare the event using the delegate
        public event ModuleCodeTextChangeHandler ModuleCodeTextChanged;

        protected virtual void OnModuleCodeTextChanged(object sender, EventArgs e)
        {
            ModuleCodeTextChanged?.Invoke(sender, e);
        }

        #endregion
        #region Constructor
        public ModuleInformationUserControl()
        {
            InitializeComponent();
            // Set the static parameters as the datacontext
            this.DataContext = BasicParameters;
        }
        #endregion
        #region Members
        /// <summary>
        /// Get or set the static module parameters
        /// </summary>
        public ModuleStaticParameters BasicParameters {
            get { return m_BasicParameters; }
            set {
                m_BasicParameters = value;
                this.DataContext = m_BasicParameters;
            }
        }

        /// <summary>
        /// Index of the selected part number in the module reference table (-1 when none).
        /// </summary>
        public int SelectedModuleModelIndex
        {
            get { return cmbModelID.SelectedIndex; }
        }

        /// <summary>
        /// The selected reference row, e.g. its PartNumber tells a dual-output module; null when
        /// nothing is selected.
        /// </summary>
        public ModuleNPModel ModuleModelDefaultValues
        {
            get { return (ModuleNPModel)cmbModelID.SelectedValue; }
        }

        /// <summary>
        /// Product name of the selected part number, e.g. "5V/400W" (the text the tiles show);
        /// empty when nothing is selected.
        /// </summary>
        public string ModelVoltagePowerRange
        {
            get
            {
                if (ModuleModelDefaultValues != null)
                    return ModuleModelDefaultValues.ProductName;
                return "";
            }
        }
        #endregion
        #region Local methods
        /// <summary>
        /// A null table is ignored and the previous table and combo box items are kept.
        /// </summary>
        void SetModuleReferenceTable(List<ModuleNPModel> moduleReferenceTable)
        {
            try
            {
                if (moduleReferenceTable != null)
                {
                    m_ModuleReferenceTable = new ObservableCollection<ModuleNPModel>();
                    foreach (ModuleNPModel moduleModel in moduleReferenceTable)
                    {
                        m_ModuleReferenceTable.Add(moduleModel);
                    }
                    cmbModelID.ItemsSource = m_ModuleReferenceTable;
                    cmbModelID.DisplayMemberPath = "ProductName";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Set the selected user GUI mode; the part number and module code editors are shown
        /// only in simulation mode.
        /// </summary>
        public void SetGUIMode(UIMode newGUIMode, List<ModuleNPModel> moduleReferenceTable)
        {
            try
            {
                m_ActiveMode = newGUIMode;
                bool enableSimulationModeDisplay = (m_ActiveMode == UIMode.SimulationMode);
                ActiveModuleSelectionPanel.Visibility = enableSimulationModeDisplay ? Visibility.Visible : Visibility.Hidden;
                if (enableSimulationModeDisplay)
                    SetModuleReferenceTable(moduleReferenceTable);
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
                string newModel = model?.Replace("\0", string.Empty).Trim();
                if (m_ActiveMode == UIMode.SimulationMode)
                {
                    // Null, blank, "EMPTY" and the "Data=Null" placeholder select the first
                    // reference entry ("SELECT MODULE").
                    if ((newModel == "") || (newModel == " ") || newModel == null || newModel == "EMPTY" || newModel == "Data=Null")
                    {
                        cmbModelID.SelectedIndex = 0;
                        BasicParameters.Model = ((ModuleNPModel)cmbModelID.SelectedValue).PartNumber;
                    }
                    else
                    {
                        BasicParameters.Model = newModel;
                        cmbModelID.SelectedIndex = GetModelIndex(newModel);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetModuleCodeSimulationMode(string modelCode)
        {
            try
            {
                if (m_ActiveMode == UIMode.SimulationMode)
                    txtModuleCode.Text = modelCode;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the ID of the first entry whose part number matches exactly (the IDs are the
        /// positions in the reference table), or 0 ("SELECT MODULE") when nothing matches.
        /// </summary>
        int GetModelIndex(string modelPartnumber)
        {
            int modelIndex = 0;
            try
            {
                var matchedModel = m_ModuleReferenceTable.Where(moduleModel => moduleModel.PartNumber == modelPartnumber).FirstOrDefault();
                if (matchedModel != null)
                    modelIndex = matchedModel.ID;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return modelIndex;
        }

        private void CmbModelID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ModuleNPModel selectedModel = (ModuleNPModel)cmbModelID.SelectedValue;
                if (selectedModel != null)
                {
                    if (m_ActiveMode == UIMode.SimulationMode)
                    {
                        BasicParameters.Model = selectedModel.PartNumber;
                        OnModulePartNumberSelectionChanged(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void TxtModuleCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (m_ActiveMode == UIMode.SimulationMode)
                {
                    BasicParameters.ModelID = txtModuleCode.Text;
                    OnModuleCodeTextChanged(sender, e);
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
