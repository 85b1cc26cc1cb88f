using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Controls;
using CytaLio;

namespace RenreFen.Components
{
    /// <summary>
    /// Edits the serial line settings object it is handed, in place.
    /// </summary>
    public partial class SerialSettingsUserControl : UserControl
    {
        #region Definition
        List<string> m_ComPortList;
        Comports m_PortSettings;
        #endregion

        #region Constructor
        public SerialSettingsUserControl()
        {
            InitializeComponent();
            // Baud rates of the case baud rate codes; another rate can still be typed
            cmbBaudrate.ItemsSource = Models.CaseConfigurableParameters.BaudRates;
            cmbDataBits.ItemsSource = new int[] { 7, 8 };
            cmbParity.ItemsSource = Enum.GetValues(typeof(Parity));
            cmbStopBits.ItemsSource = Enum.GetValues(typeof(StopBits));
        }
        #endregion

        #region Members
        /// <summary>
        /// The port names offered; another name can still be typed.
        /// </summary>
        public List<string> ComPortList
        {
            get { return m_ComPortList; }
            set
            {
                m_ComPortList = value;
                cmbPortName.ItemsSource = m_ComPortList;
            }
        }

        /// <summary>
        /// The settings object that is edited, not a copy.
        /// </summary>
        public Comports PortSettings
        {
            get { return m_PortSettings; }
            set
            {
                m_PortSettings = value;
                this.DataContext = m_PortSettings;
            }
        }
        #endregion
    }
}
