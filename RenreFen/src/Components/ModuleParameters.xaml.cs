using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenreFen.Models;

namespace RenreFen.Components
{
    /// <summary>
    /// Dashboard tile of one module slot (or of output 2 of a dual-output module).
    /// </summary>
    public partial class ModuleParameters : UserControl, INotifyPropertyChanged
    {
        #region Definition
        ModuleBasicParameters m_BasicParameters = new ModuleBasicParameters();
        DeviceConfiguration.ModuleState m_ModuleState = DeviceConfiguration.ModuleState.Active;

        /// <summary>
        /// Raised with "IsModuleEnableClicked" when the enable button is clicked and with
        /// "IsBasicParametersClicked" when the tile is clicked; only while the slot is Active.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Constructor
        public ModuleParameters()
        {
            InitializeComponent();
            // The setter for BasicParameters resets DataContext too, so bindings follow the
            // instance that is assigned later.
            this.DataContext = BasicParameters;
        }
        #endregion

        #region Members
        public ModuleBasicParameters BasicParameters
        {
            get { return m_BasicParameters; }
            set
            {
                m_BasicParameters = value;
                this.DataContext = m_BasicParameters;
            }
        }

        /// <summary>
        /// The on/off state the enable button was toggled to by the last click.
        /// </summary>
        public bool EnableButtonState
        {
            get { return btnEnable.IsChecked == true; }
        }

        /// <summary>
        /// Active shows the readings, EmptySlot shows "EMPTY", Filler is greyed out and Unused is
        /// hidden (it keeps its place in the grid).
        /// </summary>
        public DeviceConfiguration.ModuleState ModuleState
        {
            get { return m_ModuleState; }
            set
            {
                m_ModuleState = value;
                this.Visibility = (m_ModuleState == DeviceConfiguration.ModuleState.Unused) ? Visibility.Hidden : Visibility.Visible;
                this.IsEnabled = (m_ModuleState != DeviceConfiguration.ModuleState.Filler);
                pnlParameters.Visibility = (m_ModuleState == DeviceConfiguration.ModuleState.EmptySlot) ? Visibility.Collapsed : Visibility.Visible;
                txtEmptySlot.Visibility = (m_ModuleState == DeviceConfiguration.ModuleState.EmptySlot) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region Listeners
        private void BtnEnable_Click(object sender, RoutedEventArgs e)
        {
            if (m_ModuleState == DeviceConfiguration.ModuleState.Active)
                OnPropertyChanged("IsModuleEnableClicked");
        }

        /// <summary>
        /// The enable button handles its own mouse press, so a click on it does not get here.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_ModuleState == DeviceConfiguration.ModuleState.Active)
                OnPropertyChanged("IsBasicParametersClicked");
        }
        #endregion
    }
}
