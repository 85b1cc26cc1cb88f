/*
 * Backs a data-logging page where the user builds an ordered list of register reads and writes for
 * a device, saves and loads that list, and logs results to a CSV file. InitializedCommandList
 * fills ReferenceSupportedCommand from CommandGenerator and builds the "RegisterHex : Name"
 * strings that the search box filters. AddSelectedRegisterToSequenceList and
 * LoadSequenceListFromFile both look registers up in that reference list, so it must be filled
 * first. The sequence is not stored here: CommandSequenceList reads and writes the list held by
 * the shared MainCommandServices.MainCommandSequenceService. For logging,
 * CreateHeaderForMultipleRegister builds the column names, SaveHeaderToLogCSVFile starts a fresh
 * file with them, and AppendDataToFile adds each further line.
 */
using CytaLio;
using CytaLio.XDb;
using RenreFen.Commands;
using RenreFen.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace RenreFen.ViewModels
{
    public class DataLoggingViewModel : ViewModelBase, IPageViewModel
    {
        ICommand _goToDashboard;

        public ICommand GoToDashboard
        {
            get
            {
                // Built once and cached in _goToDashboard, so every read returns the same command;
                // running it only sends "GoToDashboardScreen" through the Mediator with an empty
                // argument.
                return _goToDashboard ?? (_goToDashboard = new RelayCommand(x =>
                {
                    Commands.Mediator.Notify("GoToDashboardScreen", "");
                }));
            }
        }

        #region Properties
        /// <summary>
        /// Full, unfiltered list of "RegisterHex : Name" strings built by InitializedCommandList;
        /// the search filter starts from this list, and ModbusCommandList holds either this same
        /// instance or a filtered copy of it.
        /// </summary>
        private List<string> commandList = new List<string>();
        private bool m_IsAppOnline = false;

        //Maximum rows for log file to display on screen
        public int m_DataLogGridRowDisplayLimit = 1000;

        //Maximum total log file to write to file for saving
        public int m_DataLogRowLimit = 10000;

        /// <summary>
        /// The default device address is 0xC0. The Address setter falls back to it when parsing
        /// fails. Newly added sequence entries are given this address (the detected unit's once
        /// SetDeviceAddress has run).
        /// </summary>
        private byte m_Address = 0xC0;
        /// <summary>
        /// Rows for the log grid; nothing in this class fills it, it is only exposed through
        /// DataLogTable.
        /// </summary>
        private DataTable m_DataLogTable = new DataTable();
        /// <summary>
        /// SetPollingToAllSequenceCommand copies the current value into the Delay of every entry.
        /// </summary>
        private int m_PollingDelay = 50;
        /// <summary>
        /// Position of the selected entry in CommandSequenceList; duplicate and remove index the
        /// list with it directly, so it must lie within 0..Count-1 when they run.
        /// </summary>
        private int m_ActiveIndex = 0;
        /// <summary>
        /// Kept as the int of a Visibility value and cast back by Visible; starts as Hidden.
        /// </summary>
        private int m_Visible = (int)Visibility.Hidden;
        private List<string> m_ModbusCommandList = new List<string>();
        private bool m_IsSearchActive = false;
        private string m_SearchCommandString = "";
        private bool m_EnableDataLogToFile = false;
        /// <summary>
        /// A relative name, so the log file lands in the process's current working directory unless
        /// a full path is assigned.
        /// </summary>
        private string m_LogFileName = "DataLog.csv";
        private string m_SequenceFileName = "Untitiled_RegisterSequenceList.mseq";
        /// <summary>
        /// LoadSequenceListFromFile and AppendDataToFile write this field directly rather than
        /// through StatusMessage, so their messages raise no PropertyChanged.
        /// </summary>
        private string m_StatusMessage = "";

        public DataLoggingViewModel()
        {
        }

        public bool IsAppOnline
        {
            get
            {
                return m_IsAppOnline;
            }
            set
            {
                m_IsAppOnline = value;
                OnPropertyChanged("IsAppOnline");

            }
        }

        /// <summary>
        /// Full command definitions for the device, filled by InitializedCommandList and null until
        /// then; register lookups when adding or loading sequence entries go through it.
        /// </summary>
        public List<Command> ReferenceSupportedCommand { get; set; }
        /// <summary>
        /// Column names for the CSV log, set by CreateHeaderForMultipleRegister and joined with
        /// commas by SaveHeaderToLogCSVFile.
        /// </summary>
        public List<string> DataLogHeader { get; set; }
        public bool IsHeaderChangeDetected { set; get; }

        /// <summary>
        /// Proxy for the list on the shared MainCommandServices.MainCommandSequenceService; reads
        /// return null while that service does not exist.
        /// </summary>
        public List<CommandSequence> CommandSequenceList
        {
            get
            {
                if (MainCommandServices.MainCommandSequenceService != null)
                    return MainCommandServices.MainCommandSequenceService.CommandSequenceList;
                else
                    return null;
            }
            // Creates the shared service if it is missing, then stores value as given, so
            // assigning null leaves the service holding a null list.
            set
            {
                if (MainCommandServices.MainCommandSequenceService == null)
                {
                    MainCommandServices.MainCommandSequenceService = new SequenceCommandServices(0xE0);
                    MainCommandServices.MainCommandSequenceService.CommandSequenceList = new List<CommandSequence>();
                }
                else
                {
                    if (MainCommandServices.MainCommandSequenceService.CommandSequenceList == null)
                        MainCommandServices.MainCommandSequenceService.CommandSequenceList = new List<CommandSequence>();
                }

                MainCommandServices.MainCommandSequenceService.CommandSequenceList = value;
                OnPropertyChanged("CommandSequenceList");
            }
        }

        public int DataLogGridRowDisplayLimit
        {
            get
            {
                return m_DataLogGridRowDisplayLimit;
            }
            set
            {
                m_DataLogGridRowDisplayLimit = value;
                OnPropertyChanged("DataLogGridRowDisplayLimit");

            }
        }

        public int DataLogRowLimit
        {
            get
            {
                return m_DataLogRowLimit;
            }
            set
            {
                m_DataLogRowLimit = value;
                OnPropertyChanged("DataLogRowLimit");

            }
        }

        /// <summary>
        /// Value should be in Hex Format
        /// </summary>
        public string Address
        {
            // Uppercase hex padded to two digits, e.g. 0x0A reads "0A" and 0xC0 reads "C0".
            get
            {
                return m_Address.ToString("X").PadLeft(2, '0');
            }
            // Only the first two characters count: "C0FF" becomes "C0", "0xC0" becomes "0x", which
            // fails the hex check and sets 0, and null becomes "00". Any input failing the check
            // sets 0, not the 0xC0 default.
            set
            {
                string newValue = "00";
                if (value != null)
                {
                    if (value.Length > 2)
                    {
                        newValue = value.Substring(0, 2);
                    }
                    else
                    {
                        newValue = value;
                    }

                }

                if (IsStringInHexFormat(newValue))
                {
                    try
                    {
                        // Two hex digits always fit in a byte; if parsing still throws, the
                        // address falls back to 0xC0 and the exception goes to the caller, so no
                        // PropertyChanged is raised for that attempt.
                        m_Address = byte.Parse(newValue, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception ex)
                    {
                        //Error on Parsing Reset to Default data
                        m_Address = 0xC0;
                        throw ex;
                    }
                }
                else
                {
                    m_Address = 0;
                }

                OnPropertyChanged("Address");
            }
        }        

        public DataTable DataLogTable
        {
            get
            {
                return m_DataLogTable;
            }
            set
            {
                m_DataLogTable = value;
                OnPropertyChanged("DataLogTable");

            }
        }

        public int PollingDelay
        {
            get
            {
                return m_PollingDelay;
            }
            set
            {
                m_PollingDelay = value;
                OnPropertyChanged("PollingDelay");
            }
        }

        public int ActiveIndex
        {
            get
            {
                return m_ActiveIndex;
            }
            set
            {
                m_ActiveIndex = value;
                OnPropertyChanged("ActiveIndex");
            }
        }

        public Visibility Visible
        {
            get
            {
                return (Visibility)m_Visible;
            }
            set
            {
                m_Visible = (int)value;
                OnPropertyChanged("Visible");
            }
        }

        public List<string> ModbusCommandList
        {
            get
            {
                return m_ModbusCommandList;
            }
            set
            {
                m_ModbusCommandList = value;
                OnPropertyChanged("ModbusCommandList");

            }
        }

        public bool IsSearchActive
        {
            get
            {
                return m_IsSearchActive;
            }
            set
            {
                m_IsSearchActive = value;
                OnPropertyChanged("IsSearchActive");

            }
        }

        public string SeachCommandString
        {
            get
            {
                return m_SearchCommandString;
            }
            set
            {
                //Update Module Command List
                m_SearchCommandString = value;
                // The filter runs before this property's own change notice, so ModbusCommandList
                // is already replaced when "SeachCommandString" is announced.
                UpdateModbusCommandListBasedOnSearchString(m_SearchCommandString);

                OnPropertyChanged("SeachCommandString");

            }
        }

        public bool EnableDataLogToFile
        {
            get
            {
                return m_EnableDataLogToFile;
            }
            set
            {
                m_EnableDataLogToFile = value;
                OnPropertyChanged("EnableDataLogToFile");
            }
        }

        public string LogFileName
        {
            get
            {
                return m_LogFileName;
            }

            set
            {
                m_LogFileName = value;
                // A new log file starts with the header line: the next run writes it.
                IsHeaderChangeDetected = true;
                OnPropertyChanged("LogFileName");
            }
        }

        public string SequenceFileName
        {
            get
            {
                return m_SequenceFileName;
            }

            set
            {
                m_SequenceFileName = value;
                OnPropertyChanged("SequenceFileName");
            }
        }

        public string StatusMessage
        {
            get
            {
                return m_StatusMessage;
            }

            set
            {
                m_StatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }
        #endregion

        #region Helper Method

        /// <summary>
        /// Deletes any existing log file and starts a new one with the header line. Returns false
        /// when DataLogHeader is null or the header line is not written. An empty header returns
        /// true without touching the file.
        /// </summary>
        public bool SaveHeaderToLogCSVFile()
        {
            bool retVal = true;
            if (DataLogHeader != null)
            {
                if (DataLogHeader.Count > 0)
                {
                    // LogFileName is resolved against the current working directory, and
                    // AppendDataToFile uses the same relative name, so the delete and the
                    // write both hit the same file.
                    string fileFullPath = Path.GetFullPath(LogFileName);
                    // E.g. ["Date","Time","Loop"] gives the line "Date,Time,Loop"; names are
                    // joined as they are, with no quoting of commas.
                    string HeaderToAppend = string.Join(",", DataLogHeader);
                    // Deleting first makes AppendDataToFile take its create branch, so the header
                    // becomes the first line of a new file.
                    if (File.Exists(fileFullPath))
                        File.Delete(fileFullPath); //Clear Existing Log File

                    //Append Data to File
                    retVal = AppendDataToFile(HeaderToAppend);
                }
            }
            else
                retVal = false;
            return retVal;
        }

        /// <summary>
        /// Rebuilds DataLogHeader as Date, Time and Loop, followed by one column per entry with
        /// Select set, in list order, written as Name(Address-RegisterHex-R), or -W when IsWrite is
        /// set. If CommandSequenceList is null, the previous header (possibly null) is kept.
        /// </summary>
        public void CreateHeaderForMultipleRegister()
        {
            try
            {
                if (CommandSequenceList != null)
                {
                    //CSV Header
                    DataLogHeader = new List<string>();
                    DataLogHeader.Add("Date");
                    DataLogHeader.Add("Time");
                    DataLogHeader.Add("Loop");

                    foreach (CommandSequence cmdSequence in CommandSequenceList)
                    {
                        if (cmdSequence.Select)
                        {
                            string readWriteAccess = "R";
                            if (cmdSequence.IsWrite)
                                readWriteAccess = "W";
                            DataLogHeader.Add(string.Format("{0}({1}-{2}-{3})", cmdSequence.Name, cmdSequence.Address, cmdSequence.RegisterHex, readWriteAccess));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// True only for one or more hex digits and nothing else: "1f" and "C0" pass, while "0x1F",
        /// "" and " C0" fail. A null argument makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public static bool IsStringInHexFormat(string dataString)
        {
            return Regex.IsMatch(dataString, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        /// <summary>
        /// Replaces ReferenceSupportedCommand with the generator's list for the given slot and
        /// rebuilds the display strings. When the generator returns nothing, commandList and
        /// ModbusCommandList keep their old contents while ReferenceSupportedCommand is left empty.
        /// </summary>
        public void InitializedCommandList(int caseCoveredSlot)
        {
            try
            {
                ReferenceSupportedCommand = new List<Command>();
                ReferenceSupportedCommand.AddRange(CommandGenerator.GetAllCommandList(caseCoveredSlot, false));

                if (ReferenceSupportedCommand.Count > 0)
                {
                    commandList = new List<string>();
                    foreach (Command command in ReferenceSupportedCommand)
                    {
                        commandList.Add(command.RegisterHex + " : " + command.Name);
                    }
                    // Assigns the same instance as commandList; text still in SeachCommandString
                    // is not reapplied, so the full list shows until the search changes.
                    ModbusCommandList = commandList;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as the slot overload, but the command set comes from the arrays of detected modules
        /// and dual-output modules.
        /// </summary>
        public void InitializedCommandList(bool[] detectedModule, bool[] detectedDualOutputModule)
        {
            try
            {
                ReferenceSupportedCommand = new List<Command>();
                ReferenceSupportedCommand.AddRange(CommandGenerator.GetAllCommandList(detectedModule, detectedDualOutputModule));

                if (ReferenceSupportedCommand.Count > 0)
                {
                    commandList = new List<string>();
                    foreach (Command command in ReferenceSupportedCommand)
                    {
                        commandList.Add(command.RegisterHex + " : " + command.Name);
                    }
                    ModbusCommandList = commandList;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Case-insensitive substring match, as both sides are upper-cased, so "temp" matches
        /// entries containing "Temp" or "TEMP". Only "" and a single space count as an empty
        /// search; two spaces still filter.
        /// </summary>
        private void UpdateModbusCommandListBasedOnSearchString(string searchString)
        {
            try
            {
                if (searchString != "" && searchString != " ")
                {
                    var newList = commandList.Where(cmd => cmd.ToUpper().Contains(searchString.ToUpper())).ToList();
                    if (newList != null)
                    {
                        ModbusCommandList = newList;
                    }
                    else
                    {
                        ModbusCommandList.Clear();
                    }
                    IsSearchActive = true;
                }
                else
                {
                    // Restores the shared full list instance and ends the search state.
                    ModbusCommandList = commandList;
                    IsSearchActive = false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Saves CommandSequenceList to XML File with * .mseq Format
        /// </summary>
        public void SaveSequenceListToFile()
        {
            try
            {
                // An empty name skips saving without any message.
                if (SequenceFileName != "")
                {
                    //Clear Sequence and create a copy in MultipleSequence Object
                    ModbusSequence multipleSequence = new ModbusSequence
                    {
                        ModbusRegisterList = new List<ModbusAttribute>()
                    };

                    // A null sequence still writes a file, with an empty register list.
                    if (CommandSequenceList != null)
                    {
                        foreach (CommandSequence cmdSeq in CommandSequenceList)
                        {
                            // Transaction in the file holds the entry's access mode
                            // (CommandTransaction), not the command's own Transaction, and loading
                            // reads it back the same way. Read entries store a zeroed buffer of
                            // DataSize * 2 bytes instead of their data, e.g. DataSize 2 gives four
                            // zero bytes; write entries keep their Data.
                            multipleSequence.ModbusRegisterList.Add(new ModbusAttribute
                            {
                                Select = cmdSeq.Select,
                                Address = cmdSeq.Address,
                                SequenceNumber = cmdSeq.SequenceNumber,
                                Transaction = cmdSeq.CommandTransaction,
                                Register = cmdSeq.Register,
                                Data = cmdSeq.CommandTransaction == CommandSequence.Access.Write ? cmdSeq.Data : new byte[cmdSeq.DataSize * 2],
                                Delay = cmdSeq.Delay
                            });

                        }
                    }

                    //Save Modbus Register List in file
                    var multipleSequenceXML = XMLSerializer.SerializeObject(multipleSequence);
                    XMLSerializer.SaveXMLDocumentToFile(multipleSequenceXML, SequenceFileName);
                    System.Console.WriteLine("Save Sequence List to " + SequenceFileName);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the sequence from SequenceFileName. Select, order, address, access, delay and
        /// data come from the file; name, format, size, function codes, multiplier and the rest
        /// come from the matching command in ReferenceSupportedCommand. Returns false if the file
        /// gives no object or no register list, if ReferenceSupportedCommand is null, or if any
        /// register is unknown. Unknown registers are skipped and the rest still load. An empty
        /// SequenceFileName returns true and changes nothing.
        /// </summary>
        public bool LoadSequenceListFromFile()
        {
            bool retVal = true;
            try
            {
                if (SequenceFileName != "")
                {
                    ModbusSequence multipleSequence = (ModbusSequence)XMLSerializer.LoadXMLDocumentfromFile((new ModbusSequence()).GetType(), SequenceFileName);
                    if (multipleSequence != null)
                    {
                        if (multipleSequence.ModbusRegisterList != null)
                        {
                            //Clear Sequence and create a copy in MultipleSequence Object
                            CommandSequenceList = new List<CommandSequence>();

                            if (ReferenceSupportedCommand != null)
                            {
                                CommandSequenceList = new List<CommandSequence>();
                                foreach (var refRegister in multipleSequence.ModbusRegisterList)
                                {
                                    // Matching is by register number only, and the first command
                                    // with that register wins.
                                    int foundCommandIndex = ReferenceSupportedCommand.FindIndex(c => c.Register == refRegister.Register);

                                    if (!(foundCommandIndex < 0))
                                    {
                                        Command refModbusCmd = ReferenceSupportedCommand[foundCommandIndex];

                                        CommandSequenceList.Add(new CommandSequence
                                        {
                                            Select = refRegister.Select,
                                            SequenceNumber = refRegister.SequenceNumber,
                                            Register = refRegister.Register,
                                            Address = refRegister.Address,
                                            CommandTransaction = refRegister.Transaction,
                                            Delay = refRegister.Delay,
                                            Data = refRegister.Data,
                                            DataFormat = refModbusCmd.DataFormat,
                                            DataSize = refModbusCmd.DataSize,
                                            GroupCategory = refModbusCmd.GroupCategory,
                                            Transaction = refModbusCmd.Transaction,
                                            Name = refModbusCmd.Name,
                                            ReadFunctionCode = refModbusCmd.ReadFunctionCode,
                                            WriteFunctionCode = refModbusCmd.WriteFunctionCode,
                                            Multiplier = refModbusCmd.Multiplier,
                                            Enabled = refModbusCmd.Enabled,
                                            DisableTwosComplement = refModbusCmd.DisableTwosComplement
                                        });
                                    }
                                    else
                                    {
                                        retVal = false;
                                        // E.g. register 0x1A gives "Register 0x001A not found
                                        // ..."; when several are missing, only the last message
                                        // remains.
                                        m_StatusMessage = "Register 0x" + refRegister.Register.ToString("X").PadLeft(4, '0') + " not found in device command list. Make sure command sequence loaded match the device configuration.";
                                    }
                                }
                            }
                            else
                                retVal = false;

                        }
                        else
                            retVal = false;
                    }
                    else
                        retVal = false;

                    // Printed whether or not the load succeeded.
                    System.Console.WriteLine("Load Sequence List from " + SequenceFileName);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retVal;

        }

        /// <summary>
        /// Moves the active entry one place up and keeps it selected; does nothing at index 0 or
        /// when there is no list.
        /// </summary>
        public void MoveSequenceUp()
        {
            try
            {
                if (CommandSequenceList != null) // Object is create else don't run any further
                {
                    if (ActiveIndex > 0)
                    {
                        int index = ActiveIndex;

                        if (CommandSequenceList.Count > 0)
                        {
                            //Swap Sequence Variable with Another Sequence
                            //Temporary Hold A
                            CommandSequence tmp = CommandSequenceList[index];
                            //Remove Selected Row with index
                            CommandSequenceList.RemoveAt(index--);
                            //Update index to position - 1
                            CommandSequenceList.Insert(index, tmp);

                            ActiveIndex = index;

                            UpdateSequenceNumber();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public void MoveSequenceDown()
        {
            try
            {
                // Only the upper bound is checked, so with 4 entries ActiveIndex must be 0..2 to
                // move. There is no null check here, so a null list throws NullReferenceException
                // to the caller.
                if (ActiveIndex < CommandSequenceList.Count - 1)
                {
                    int index = ActiveIndex;

                    if (CommandSequenceList.Count > 0)
                    {
                        //Swap Sequence Variable with Another Sequence
                        //Temporary Hold A
                        CommandSequence tmp = CommandSequenceList[index];
                        //Remove Selected Row with index
                        CommandSequenceList.RemoveAt(index++);
                        //Update index to position + 1
                        CommandSequenceList.Insert(index, tmp);

                        ActiveIndex = index;

                        UpdateSequenceNumber();
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void DuplicateSequenceCommand()
        {
            try
            {
                if (CommandSequenceList != null)
                {
                    if (CommandSequenceList.Count > 0)
                    {
                        var dupModbusSeq = XMLSerializer.CreateObjectDeepCopy(CommandSequenceList[ActiveIndex]);
                        // Inserting at ActiveIndex puts the copy in front of the original;
                        // ActiveIndex is unchanged, so the selection lands on the copy and the
                        // original shifts down one.
                        CommandSequenceList.Insert(ActiveIndex, dupModbusSeq);
                        UpdateSequenceNumber();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetAddressToAllSequenceCommand()
        {
            try
            {
                if (CommandSequenceList != null)
                {
                    if (CommandSequenceList.Count > 0)
                    {
                        for (int i = 0; i < CommandSequenceList.Count; i++)
                        {
                            // Applies the parsed Address to every entry, selected or not.
                            CommandSequenceList[i].Address = m_Address;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetPollingToAllSequenceCommand()
        {
            try
            {
                if (CommandSequenceList != null)
                {
                    if (CommandSequenceList.Count > 0)
                    {
                        for (int i = 0; i < CommandSequenceList.Count; i++)
                        {
                            // Copies PollingDelay into every entry's Delay, selected or not.
                            CommandSequenceList[i].Delay = PollingDelay;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void RemoveSelectedSequenceCommand()
        {
            try
            {
                if (CommandSequenceList != null)
                {
                    if (CommandSequenceList.Count > 0)
                    {
                        // Removing index 2 of 3 entries selects the new last entry, 1; removing
                        // index 0 keeps 0, which now holds the former second entry.
                        CommandSequenceList.RemoveAt(ActiveIndex);
                        if (ActiveIndex > 0)
                            ActiveIndex--;
                        UpdateSequenceNumber();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ClearCommandSequenceList()
        {
            try
            {
                if (CommandSequenceList != null)
                {
                    if (CommandSequenceList.Count > 0)
                    {
                        // Clears the shared list in place; ActiveIndex is left as it was.
                        CommandSequenceList.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds one Read entry for each register, with the Address field's address and a 50 ms delay.
        /// The new entries go right after the active row, or at the end if the last row is active.
        /// The active index then points at the first or last inserted entry.
        /// </summary>
        public void AddSelectedRegisterToSequenceList(int[] registers)
        {
            try
            {
                if (registers != null)
                {
                    if (registers.Length > 0)
                    {
                        // Assigning through the setter also creates the shared service if needed.
                        if (CommandSequenceList == null)
                            CommandSequenceList = new List<CommandSequence>();

                        var newCommandSequenceList = new List<CommandSequence>();
                        foreach (int reg in registers)
                        {
                            if (ReferenceSupportedCommand != null)
                            {
                                var cmdSearch = ReferenceSupportedCommand.Where(cmd => cmd.Register == reg);
                                if (cmdSearch != null)
                                {
                                    // First() throws if no reference command has the register, and
                                    // that exception reaches the caller before anything from this
                                    // call is inserted. When ReferenceSupportedCommand is null,
                                    // every register is skipped.
                                    Command cmd = cmdSearch.First();
                                    if (cmd != null)
                                    {
                                        var commandSequence = new CommandSequence
                                        {
                                            Address = m_Address,
                                            Name = cmd.Name,
                                            Register = cmd.Register,
                                            Transaction = cmd.Transaction,
                                            CommandTransaction = CommandSequence.Access.Read,
                                            DataFormat = cmd.DataFormat,
                                            DataSize = cmd.DataSize,
                                            GroupCategory = cmd.GroupCategory,
                                            Delay = 50,
                                            Data = new byte[cmd.DataSize * 2],
                                            Multiplier = cmd.Multiplier,
                                            Enabled = true,
                                            ReadFunctionCode = cmd.ReadFunctionCode,
                                            WriteFunctionCode = cmd.WriteFunctionCode,
                                            Select = true,
                                            DisableTwosComplement = cmd.DisableTwosComplement
                                        };
                                        newCommandSequenceList.Add(commandSequence);
                                    }
                                }
                            }
                        }

                        // E.g. with 5 entries and ActiveIndex 4, the new entries are appended and
                        // the last one is selected. With ActiveIndex 1 and two new entries,
                        // ActiveIndex becomes 2, the new entries take positions 2 and 3, and the
                        // former entry 2 moves to 4.
                        if (CommandSequenceList.Count > 0)
                        {
                            if (ActiveIndex == CommandSequenceList.Count - 1)
                            {
                                CommandSequenceList.AddRange(newCommandSequenceList);
                                ActiveIndex = CommandSequenceList.Count - 1;
                            }
                            else
                            {
                                ActiveIndex++;
                                CommandSequenceList.InsertRange(ActiveIndex, newCommandSequenceList);
                            }
                        }
                        else
                        {
                            CommandSequenceList.AddRange(newCommandSequenceList);
                            ActiveIndex = CommandSequenceList.Count - 1;

                        }

                        UpdateSequenceNumber();

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Numbers the entries 1..Count in list order, so SequenceNumber matches position after
        /// each move, insert or removal; loading keeps the numbers from the file instead.
        /// </summary>
        private void UpdateSequenceNumber()
        {
            try
            {
                for (int i = 0; i < CommandSequenceList.Count; i++)
                {
                    CommandSequenceList[i].SequenceNumber = i + 1;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the text and a line break to LogFileName, creating the file if it is absent.
        /// Exceptions are caught: the method returns false and puts the message in m_StatusMessage
        /// instead of throwing.
        /// </summary>
        public bool AppendDataToFile(string dataToAppend)
        {
            bool retVal = true;
            try
            {
                if (string.IsNullOrEmpty(LogFileName))
                {
                    retVal = false;
                    m_StatusMessage = "Error: LogFileName is Empty. Make sure you select correct CSV File.";
                }
                else
                {
                    if (!File.Exists(LogFileName))
                    {
                        using (StreamWriter sw = File.CreateText(LogFileName))
                        {
                            sw.WriteLine(dataToAppend);
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = File.AppendText(LogFileName))
                        {
                            sw.WriteLine(dataToAppend);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                retVal = false;
                m_StatusMessage = "Error: " + ex.Message;
            }

            return retVal;

        }
        #endregion
    }
}
