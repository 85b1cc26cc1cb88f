/*
 * Builds the main window state when constructed. It reads application settings from an XML file,
 * or builds default settings and writes them back to disk, and fills in any empty reference
 * tables. It then loads the active device and its command list from the selected configuration
 * file. Failures of the settings load, the device load and the settings save are recorded in
 * IsError and ErrorMessage. Bound properties such as IsPowerOn, AppVersion and StatusString raise
 * change notifications, and the refresh methods set IsPowerOn from bit 7 of register 132 in
 * control commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaLio;
using CytaLio.XDb;
using RenreFen.Commands;
using RenreFen.Services;
using static RenreFen.Services.MainCommandServices;
using static RenreFen.Services.AutoDetection;
using RenreFen.Models;
using System.IO;
using System.Reflection;
using System.Windows;


namespace RenreFen.ViewModels
{
    public class MainViewModel : ViewModelBase, IPageViewModel
    {
        #region Fields

        /// <summary>
        /// The constructor replaces this instance with the loaded or default settings.
        /// </summary>
        private AppSettings _MainAppSetting = new AppSettings();
        private List<Device> _Devices;
        private DeviceConfiguration _ActiveConfiguration;

        /// <summary>
        /// Device address written into the default settings when no settings could be loaded.
        /// </summary>
        private byte _Address = 192;
        /// <summary>
        /// The constructor replaces this with the saved SelectedConfigurationFile whenever settings
        /// exist after loading.
        /// </summary>
        private string _DefaultConfigName = $"NPSeries-Config_V00.09.mbsx";
        /// <summary>
        /// Folder of the executing assembly's first module; the default configuration path and the
        /// device file path are built under it.
        /// </summary>
        private string _DefaultConfigPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        private string _AppDefaultName = $"AppConfig.mconfig";
        /// <summary>
        /// One flag per module slot, sized by Device.MaxModule.
        /// </summary>
        private bool[] _activeModules = new bool[Device.MaxModule];

        #endregion

        #region UiBoundedProperty
        /// <summary>
        /// Members take consecutive values from 0 in declaration order, so HelpCenter is 10.
        /// </summary>
        public enum Pages
        {
            Dashboard = 0,

            CaseDetails,

            ModuleDetails,

            Datalogging,

            FWDUpdate,

            DeviceSettings,

            DebugUtilities,

            TableReference,

            ConfigFileSetup,

            Blacbox,

            HelpCenter
        }

        public AppSettings MainAppSetting
        {
            get
            {
                return _MainAppSetting;
            }
            set
            {
                _MainAppSetting = value;
            }
        }

        /// <summary>
        /// Set by LoadSelectedDevice; stays null when the configuration file yields no device.
        /// </summary>
        public Device ActiveDevice { get; internal set; }
        /// <summary>
        /// Taken from ActiveDevice.Commands only after a successful device load; otherwise null.
        /// </summary>
        public List<Command> CommandList { get; internal set; }

        /// <summary>
        /// Null until LoadDevicesFromLibrary runs.
        /// </summary>
        public List<Device> Devices => _Devices;

        public bool IsError { get; set; }

        public string ErrorMessage { get; set; }

        public string CompleteConfigPath { get; set; }

        /// <summary>
        /// The refresh methods set this from the device's power-on control bit; each set raises a
        /// change notification for bindings.
        /// </summary>
        public bool IsPowerOn
        {
            get
            {
                return m_IsPowerOn;
            }
            set
            {
                m_IsPowerOn = value;
                OnPropertyChanged(nameof(IsPowerOn));
            }
        }

        private bool m_IsPowerOn = false;

        public string AppVersion
        {
            get
            {
                return m_AppVersion;
            }

            set
            {
                m_AppVersion = value;
                OnPropertyChanged(nameof(AppVersion));
            }
        }

        private string m_AppVersion = $"v00.12.00";
        
        public string StatusString
        {
            get
            {
                return m_StatusString;
            }

            set
            {
                m_StatusString = value;
                OnPropertyChanged(nameof(StatusString));
            }
        }
         
        private string m_StatusString = $"Please Wait...Auto Detection Ongoing...";

        public string ActionPageString
        {
            get
            {
                return m_ActionPageString;
            }

            set
            {
                m_ActionPageString = value;
                OnPropertyChanged(nameof(ActionPageString));
            }
        }

        

        private string m_ActionPageString = $"Dashboard";

        /// <summary>
        /// Plain flags with no change notification, so bindings are not told when they change.
        /// </summary>
        public bool IsReadControlCommandPolled { get; set; } = false;
         public bool IsWriteMainOperationPolled { get; set; } = false;
        public bool IsWriteModuleOperationPolled { get; set; } = false;


        #endregion

        #region Constructor

        public MainViewModel()
        {
            // Read App Configuration Setting
            try
            {
                // Set before the load, so it is already true whichever path follows.
                IsPowerOn = true;
                // If this throws, the catch builds default settings; if it returns null, the
                // finally block does.
                _MainAppSetting = (AppSettings)XMLSerializer.LoadXMLDocumentfromFile(new AppSettings().GetType(), _AppDefaultName);
            }
            catch (Exception Ex)
            {
                // The initializer's empty settings are dropped, so the defaults below are built
                // when the load threw.
                _MainAppSetting = null;
                IsError = true;
                if (_MainAppSetting == null)
                {
                    _MainAppSetting = new AppSettings();
                    _MainAppSetting.DeviceAddress = _Address;
                    _MainAppSetting.SelectedConfigurationFile = _DefaultConfigName;
                    _MainAppSetting.ConfigList = new List<DeviceConfiguration>();
                    _MainAppSetting.ConfigList.Add(new DeviceConfiguration { Name = _DefaultConfigName, ConfigPath = Path.Combine(_DefaultConfigPath, "config") });
                    _MainAppSetting.NPReferenceTables = new NPCaseModuleTables();
                    _MainAppSetting.NPReferenceTables.CreateDummyCaseReferenceTable();
                    _MainAppSetting.NPReferenceTables.CreateDummyModuleReferenceTable();
                    _MainAppSetting.NPReferenceTables.CreateDummyOutputVoltageReferenceTable();

                    // The defaults are written under the same file name that the load reads.
                    string serialized = XMLSerializer.SerializeObject(_MainAppSetting);
                    XMLSerializer.SaveXMLDocumentToFile(serialized, _AppDefaultName);
                }
                // The load error stays recorded even though defaults now exist.
                ErrorMessage = Ex.Message;
            }
            finally
            {
                // Reached with null only when the load returned null without throwing; it builds
                // and saves the same defaults as the catch.
                if (_MainAppSetting == null)
                {
                    _MainAppSetting = new AppSettings();
                    _MainAppSetting.DeviceAddress = _Address;
                    _MainAppSetting.SelectedConfigurationFile = _DefaultConfigName;
                    _MainAppSetting.ConfigList = new List<DeviceConfiguration>();
                    _MainAppSetting.ConfigList.Add(new DeviceConfiguration { Name = _DefaultConfigName, ConfigPath = Path.Combine(_DefaultConfigPath, "config") });
                    _MainAppSetting.NPReferenceTables = new NPCaseModuleTables();
                    _MainAppSetting.NPReferenceTables.CreateDummyCaseReferenceTable();
                    _MainAppSetting.NPReferenceTables.CreateDummyModuleReferenceTable();
                    _MainAppSetting.NPReferenceTables.CreateDummyOutputVoltageReferenceTable();

                    string serialized = XMLSerializer.SerializeObject(_MainAppSetting);
                    XMLSerializer.SaveXMLDocumentToFile(serialized, _AppDefaultName);
                }
                else
                {
                    // Runs after a successful load and also after the catch built defaults; the
                    // active configuration name then comes from the settings.
                    _DefaultConfigName = _MainAppSetting.SelectedConfigurationFile;
                }
            }

            // Saved settings may carry missing or empty tables. Each of the three tables is
            // rebuilt with its dummy contents when it is null or has a count of zero, and is left
            // as loaded otherwise.
            if (_MainAppSetting.NPReferenceTables != null)
            {
                if (_MainAppSetting.NPReferenceTables.CaseReferenceTable == null)
                    _MainAppSetting.NPReferenceTables.CreateDummyCaseReferenceTable();
                else
                {
                    if (_MainAppSetting.NPReferenceTables.CaseReferenceTable.Count <= 0)
                        _MainAppSetting.NPReferenceTables.CreateDummyCaseReferenceTable();
                }

                if (_MainAppSetting.NPReferenceTables.ModuleReferenceTable == null)
                    _MainAppSetting.NPReferenceTables.CreateDummyModuleReferenceTable();
                else
                {
                    if (_MainAppSetting.NPReferenceTables.ModuleReferenceTable.Count <= 0)
                        _MainAppSetting.NPReferenceTables.CreateDummyModuleReferenceTable();
                }

                if (_MainAppSetting.NPReferenceTables.OutputVoltageCodes == null)
                    _MainAppSetting.NPReferenceTables.CreateDummyOutputVoltageReferenceTable();
                else
                {
                    if (_MainAppSetting.NPReferenceTables.OutputVoltageCodes.Count <= 0)
                        _MainAppSetting.NPReferenceTables.CreateDummyOutputVoltageReferenceTable();
                }
            }
            else
            {
                _MainAppSetting.NPReferenceTables = new NPCaseModuleTables();
                _MainAppSetting.NPReferenceTables.CreateDummyCaseReferenceTable();
                _MainAppSetting.NPReferenceTables.CreateDummyModuleReferenceTable();
                _MainAppSetting.NPReferenceTables.CreateDummyOutputVoltageReferenceTable();
            }

            // Picks the configuration entry whose name equals the selected file name;
            // FirstOrDefault gives null when no entry matches.
            var dev = from d in _MainAppSetting.ConfigList
                      where d.Name == _DefaultConfigName
                      select d;

            if (dev != null)
            {
                _ActiveConfiguration = dev.FirstOrDefault();
            }

            // For the default name this is the assembly folder, then conf, then
            // NPSeries-Config_V00.09.mbsx.
            CompleteConfigPath = Path.Combine(Path.Combine(_DefaultConfigPath, "conf"), _DefaultConfigName);

            // Load Device from configuration file
            if (LoadSelectedDevice(CompleteConfigPath))
            {
                // CommandList is set only after a successful load, so it stays null after a failed
                // one.
                if (ActiveDevice != null)
                {
                    CommandList = ActiveDevice.Commands;
                }
            }
        }

        #endregion

        #region public Method
        /// <summary>
        /// Returns true only when the file opens and yields a Device. On an exception the file is
        /// closed and the error is recorded in ErrorMessage.
        /// </summary>
        private bool LoadSelectedDevice(string configFilePath )
        {
            bool isCorrectLoaded = false;

            try
            {
                XDbBase.OpenDb(configFilePath);

                    ActiveDevice = XDbBase.GetSingle<Device>("//*");
                            
                if (ActiveDevice != null)
                {
                    isCorrectLoaded = true;
                }

                // The database is closed on both the normal path and the exception path.
                XDbBase.CloseDb();
            }
            catch (Exception ex)
            {
                XDbBase.CloseDb();
                IsError = true;
                ErrorMessage = ex.Message;
            }
            return isCorrectLoaded;
        }

        public void LoadDevicesFromLibrary()
        {
            try
            {
                XDbBase.OpenDb("aemod.libx");
                // Assigned before the search, so _Devices is an empty list rather than null if the
                // search throws.
                _Devices = new List<Device>();

                _Devices = XDbBase.Search<Device>("//*");

                XDbBase.CloseDb();
            }

            catch (Exception ex)
            {
                XDbBase.CloseDb();
                // Only the message is recorded here; IsError is left unchanged.
                ErrorMessage = "Scan Device: " + ex.Message;
            }

        }

        /// <summary>
        /// Returns false, with IsError set, when the save fails.
        /// </summary>
        public bool ApplicationSettingSave()
        {
            bool isSaved = true;

            try
            {
                // Writes to the same file the constructor reads, so changes made to MainAppSetting
                // are read back at the next construction.
                string serialized = XMLSerializer.SerializeObject(_MainAppSetting);

                XMLSerializer.SaveXMLDocumentToFile(serialized, _AppDefaultName);
            }
            catch (Exception ex)
            {
                isSaved = false;
                IsError = true;
                ErrorMessage = ex.Message;
            }


            return isSaved;
        }


        public void RefreshMainOperationControlCommand()
        {
            try
            {
                // Each control command is checked in turn, so when several are for register 132
                // the last one decides IsPowerOn.
                foreach (Command tempCommand in MainCommandServices.CaseCommandService.ControlCommands)
                {
                    if (tempCommand != null)
                    {
                        if ((tempCommand.Register == 132))
                            IsPowerOn = GetBitRegisterValue(tempCommand, 132, 7); /*Control_Bit_7/Device_PWRON */
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same update for a single command, such as one just polled; a command for another
        /// register leaves IsPowerOn unchanged.
        /// </summary>
        public void RefreshMainOperationControlCommand(Command tempCommand)
        {
            try
            {
                if (tempCommand != null)
                {
                    if ((tempCommand.Register == 132))
                        IsPowerOn = GetBitRegisterValue(tempCommand, 132, 7); /*Control_Bit_7/Device_PWRON */
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region privateMethod

        /// <summary>
        /// Returns false unless the command matches the register, carries data and decodes to at
        /// least 16 bitmap entries; in that case it returns the State of the entry at bitLocation.
        /// </summary>
        private bool GetBitRegisterValue(Command tempCommand, ushort register, int bitLocation)
        {
            bool retVal = false;

            if (tempCommand != null)
            {
                if (tempCommand.Register == register)
                {
                    StatusRegister dataFormat = (tempCommand.DataFormat as StatusRegister);
                    if (tempCommand.Data != null)
                    {
                        // The bitmap is refreshed from the command's raw data before the bit is
                        // read, so the result reflects the current data.
                        dataFormat.UpdateCommandRegister(tempCommand.Data);

                        // Sixteen entries cover one 16-bit register, so bit 7, as read by the
                        // refresh methods, is in range.
                        if (dataFormat.BitmapRegisters.Count >= 16)
                        {
                            var bitmap = dataFormat.BitmapRegisters;
                            retVal = bitmap[bitLocation].State;

                        }
                    }

                }
            }

            return retVal;
        }
        #endregion
    }
}
