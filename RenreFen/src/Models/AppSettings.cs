/*
 * Holds the application's persisted settings: device address, serial or TCP/IP link settings,
 * polling delay, configuration file choice and reference tables. Every property setter stores the
 * value and then raises PropertyChanged with that property's name, so bound views or other
 * listeners refresh. Construction fills PortSettings with a default serial setup and leaves most
 * other members at their type defaults.
 */
using System.Collections.Generic;
using System.IO.Ports;
using CytaLio;
using CytaLio.XDb;
using RenreFen.Models;

namespace RenreFen.Models
{
    public class AppSettings : XDbBase, System.ComponentModel.INotifyPropertyChanged
    {
        private byte _DeviceAddress;
        private CytaLio.Comports _PortSettings;
        /// <summary>
        /// Starts at the enum's zero value until a caller picks an interface.
        /// </summary>
        private CytaLio.DataCom.ComType _ComInterface = default(DataCom.ComType);
        private string _SelectedConfigurationFile;
        /// <summary>
        /// No list is allocated here, so ConfigList is null until something assigns one.
        /// </summary>
        private List<DeviceConfiguration> _ConfigList;
        private int _PollingDelay;
        private bool _EnableAdvanceConfigUpdate;
        /// <summary>
        /// Unlike PortSettings, this gets no default and stays null until assigned.
        /// </summary>
        private TCPIPSettings _TCPIPSettings;
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Because of this call, PortSettings is non-null right after construction. The change
        /// event still fires, but nothing can have subscribed yet.
        /// </summary>
        public AppSettings()
        {
            CreateDefaultComportSettings();
        }
        
        public byte DeviceAddress
        {
            get => _DeviceAddress;
            set
            {
                _DeviceAddress = value;
                // Raised on every assignment, even when the new value equals the old one. Each
                // setter below follows the same pattern.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(DeviceAddress)));
            }
        }

        public CytaLio.Comports PortSettings
        {
            get => _PortSettings;
            set
            {
                _PortSettings = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PortSettings)));
            }
        }

        public DataCom.ComType ComInterface
        {
            get => _ComInterface;
            set {
                _ComInterface = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ComInterface)));
            }
        }
        
        public string SelectedConfigurationFile
        {
            get => _SelectedConfigurationFile;
            set
            {
                _SelectedConfigurationFile = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(SelectedConfigurationFile)));
            }
        }

        public List<DeviceConfiguration> ConfigList
        {
            get => _ConfigList;
            set
            {
                _ConfigList = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ConfigList)));
            }
        }

        public int PollingDelay
        {
            get => _PollingDelay;
            set
            {
                _PollingDelay = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PollingDelay)));
            }
        }

        /// <summary>
        /// Created at field initialisation, so NPReferenceTables is never null unless a caller
        /// assigns null.
        /// </summary>
        private NPCaseModuleTables m_NPReferenceTables = new NPCaseModuleTables();
        public NPCaseModuleTables NPReferenceTables
        { 
            get => m_NPReferenceTables;
            set
            {
                m_NPReferenceTables = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(NPReferenceTables)));
            }
        }
        
        public bool EnableAdvanceConfigUpdate
        {
            get => _EnableAdvanceConfigUpdate;
            set
            {
                _EnableAdvanceConfigUpdate = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(EnableAdvanceConfigUpdate)));
            }
        }

        public TCPIPSettings TCPIPSettings
        {
            get => _TCPIPSettings;
            set
            {
                _TCPIPSettings = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(TCPIPSettings)));
            }
        }


        /// <summary>
        /// Goes through the PortSettings setter, so listeners are notified. Holders of the previous
        /// Comports object keep their old values. The defaults are COM1 at 115200 baud with 8 data
        /// bits, even parity and one stop bit.
        /// </summary>
        public void CreateDefaultComportSettings()
        {
            PortSettings = new CytaLio.Comports
            {
                PortName = "COM1",
                Baudrate = 115200,
                DataBits = 8,
                PortParity = Parity.Even,
                PortStopBits = StopBits.One,
            };
        }
    }
}
