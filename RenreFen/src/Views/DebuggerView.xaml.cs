/*
 * Hosts a WPF debug panel that sends single read or write commands to a device and keeps a rolling
 * on-screen log, with optional CSV capture. UploadCommands hands a command list to a
 * DebuggerViewModel, which supplies the case and module commands that fill two combo boxes. The
 * send buttons stamp DeviceAddress on the selected Command, and for module commands also a
 * module-derived high address byte. They then run ExecuteRead or ExecuteWrite and log the
 * exchange. Both UpdateSerialOutput overloads share the view model's displayed line list and its
 * pending CSV buffer, which AppendDataToFile writes to the file chosen through the log-to-file
 * checkbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;
using CytaLio;
using RenreFen.Models;
using RenreFen.ViewModels;
using Microsoft.Win32;

namespace RenreFen.Views
{    
    /// <summary>
    /// Interaction logic for DebuggerView.xaml
    /// </summary>
    public partial class DebuggerView : UserControl
    {
        /// <summary>
        /// Created in the constructor and set as DataContext, so the XAML bindings and this
        /// code-behind work on the same view model instance and share its log state.
        /// </summary>
        private DebuggerViewModel debuggerViewModel;
        /// <summary>
        /// Displayed line count above which both UpdateSerialOutput overloads clear the list. The
        /// test is Count &gt; 500, so it fires once the list holds 501 lines.
        /// </summary>
        private int resetLogLimit = 500;
        /// <summary>
        /// Counts messages logged by the string overload while CSV saving is on, and decides when
        /// that overload flushes the buffer. The Command overload never touches it.
        /// </summary>
        private int logCounter = 0;

        public DebuggerView()
        {
            this.InitializeComponent();
            debuggerViewModel = new DebuggerViewModel();
            this.DataContext = debuggerViewModel;
            // Every send handler copies this value into Command.Address before executing.
            this.DeviceAddress = 224;            
        }

        public byte DeviceAddress { get; set; }

        /// <summary>
        /// Read-only view of the view model flag; both UpdateSerialOutput overloads log nothing
        /// while it is false.
        /// </summary>
        public bool IsSerialOutputLogEnable { get { return debuggerViewModel.EnableSerialOutputLog; } }

        public void UploadCommands(List<Command> CommandList)
        {
            if (debuggerViewModel != null)
            {
                // The combo boxes are filled only when LoadCommands reports success. The
                // initializers read element 0, so CaseCommands and ModuleCommands must then each
                // hold at least one command.
                if (debuggerViewModel.LoadCommands(CommandList))
                {
                    this.InitializedCaseCommand(debuggerViewModel.CaseCommands);
                    this.InitializedModuleCommand(debuggerViewModel.ModuleCommands);
                }
            }
        }

        public void UpdateSerialOutput(string Message)
        {
            try
            {
                // Only the empty string is filtered out here.
                if(Message != "")
                {
                    if (debuggerViewModel != null)
                    {
                        if (debuggerViewModel.EnableSerialOutputLog)
                        {
                            string convertedstring = "";
                            // TimeSpan prints as hh:mm:ss with a seven-digit fraction, for example
                            // 13:05:07.1234567, so each line starts with the time of day and no
                            // date.
                            string currentDateTime = DateTime.Now.TimeOfDay.ToString();
                            string message = string.Format("{0} | {1} ", currentDateTime, Message);

                            if (debuggerViewModel.SerialOutputBinding != null)
                            {
                                // Once more than resetLogLimit (500) lines are shown, the list is
                                // cleared and reseeded with one banner line. The message that
                                // triggered the reset is then shown and buffered as any other.
                                if (debuggerViewModel.SerialOutputBinding.Count > this.resetLogLimit)
                                {
                                    debuggerViewModel.SerialOutputBinding.Clear();
                                    debuggerViewModel.SerialOutputBinding.Add("Welcome to AE BelvaRen GUI");
                                }
                                {
                                    // For example, "Hello" is shown as "13:05:07.1234567 | Hello "
                                    // and buffered as "13:05:07.1234567 , Hello ".
                                    convertedstring = message.Replace("|", ",");
                                    Console.WriteLine("Converted datalog for csv: " + convertedstring);
                                    // SerialOutputTemporaryString holds the CSV lines not yet
                                    // written; each append to the file writes them and empties it.
                                    debuggerViewModel.SerialOutputTemporaryString += convertedstring + "\n";
                                    debuggerViewModel.SerialOutputBinding.Add(message);
                                }

                                //Will append on file if enable
                                if (debuggerViewModel.EnableSaveSerialOutputToCSVFile)
                                {
                                    // The file is written only on every 101st qualifying message,
                                    // and the counter resets even when no file name is set. The
                                    // " | " separators were turned into commas above; a '|' inside
                                    // the message text also becomes a comma and shifts the columns.
                                    if (logCounter > 100)
                                    {
                                        // With no file chosen, the buffer is kept and keeps
                                        // growing until a later flush finds a file name.
                                        if (debuggerViewModel.LogFileName != "")
                                        {
                                            this.AppendDataToFile(debuggerViewModel.LogFileName, debuggerViewModel.SerialOutputTemporaryString);
                                            debuggerViewModel.SerialOutputTemporaryString = "";
                                        }

                                        logCounter = 0;
                                    }

                                    // logCounter starts at 0 and is tested before this increment,
                                    // so the first write comes on the 102nd message (counter 101).
                                    // After a write it is reset to 0 and raised to 1 here, so
                                    // later writes come 101 messages apart.
                                    logCounter++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including one from AppendDataToFile, is added straight to the
                // list, bypassing the log-enabled check and the CSV buffer.
                debuggerViewModel.SerialOutputBinding.Add(string.Format("Error: [{0}]", ex.Message));
            }
        }

        public void UpdateSerialOutput(Command command)
        {            
            try
            {
                if (command != null)
                {
                    if (debuggerViewModel.EnableSerialOutputLog)
                    {
                        string convertedstring = "";
                        string currentDateTime = DateTime.Now.TimeOfDay.ToString();
                        // One line with seven " | "-separated fields: time, register hex, name,
                        // sent string, response string, actual data and comm status.
                        string strMessage = string.Format("{0} | {1} | {2} | {3} | {4} | {5} | {6} ", currentDateTime, command.RegisterHex, command.Name, command._SendString, command._ResponseString, command.ActualData, command._MessageCommStatus);
                        debuggerViewModel.SerialOutputBinding.Add(strMessage);

                        // Unlike the string overload, the line is added before the limit test.
                        // When it brings the count to 501, it is cleared from view with the rest
                        // and only the banner remains.
                        if (debuggerViewModel.SerialOutputBinding.Count > this.resetLogLimit)
                        {
                            debuggerViewModel.SerialOutputBinding.Clear();
                            debuggerViewModel.SerialOutputBinding.Add("Welcome to BelvaRen GUI");

                            //Will append on file if enable
                            if (debuggerViewModel.EnableSaveSerialOutputToCSVFile)
                            {
                                // This overload writes the file only here, when the list
                                // overflows; between overflows each line just accumulates in
                                // SerialOutputTemporaryString in the else branch below.
                                if (debuggerViewModel.LogFileName != "")
                                {
                                    // At overflow, the current line reaches the buffer only when
                                    // CSV saving is on and a file name is set. Otherwise it is in
                                    // neither the list nor the buffer.
                                    convertedstring = strMessage.Replace("|", ",");
                                    debuggerViewModel.SerialOutputTemporaryString += convertedstring + "\n";
                                    this.AppendDataToFile(debuggerViewModel.LogFileName, debuggerViewModel.SerialOutputTemporaryString);
                                    debuggerViewModel.SerialOutputTemporaryString = "";
                                }
                            }
                        }
                        else
                        {
                            convertedstring = strMessage.Replace("|", ",");
                            Console.WriteLine("Converted datalog for csv: " + convertedstring);
                            debuggerViewModel.SerialOutputTemporaryString += convertedstring + "\n";
                        }
                    }

                    command = null;
                }      
            }
            catch (Exception ex)
            {
                debuggerViewModel.SerialOutputBinding.Add(string.Format("Update Serial Output Error: [{0}]", ex.Message));                
            }
        }
        
        private void AppendDataToFile(string filename, string dataToAppend)
        {
            // Null and one-character names are ignored silently, yet both callers empty their
            // buffer after this returns, even though nothing was written.
            if (filename == null || !(filename.Length > 1)) 
                return;

            // File.AppendText creates the file if it is missing and appends otherwise. An
            // exception while opening happens outside the try below and reaches the caller.
            StreamWriter writer = File.AppendText(filename);
            try
            {
                try
                {
                    // WriteLine adds a newline after the buffer, whose lines already end in "\n",
                    // so each flushed batch is followed by an empty line in the file.
                    writer.WriteLine(dataToAppend);
                }
                catch (Exception ex)
                {
                    // Write errors go to the on-screen log, which shows them only while serial
                    // output logging is enabled.
                    this.UpdateSerialOutput(string.Format("Error: [{0}]", ex.Message));
                }
            }
            finally
            {
                // Closing in finally releases the file even if reporting the error throws.
                writer.Close();
            }
        }

        private ushort GetModuleAddress(int ModuleSelectedIndex, int modRegister)
        {
            // Enum.GetValues returns the values ordered by their underlying value, and
            // ModuleSelectedIndex is used as a position in that array. The module combo box must
            // therefore list modules in the same order; an index past the end throws.
            DeviceConfiguration.ModuleAddress[] moduleAddresses = Enum.GetValues(typeof(DeviceConfiguration.ModuleAddress)).Cast<DeviceConfiguration.ModuleAddress>().ToArray();

            byte m_RegLO = (byte)(modRegister & 0xFF);

            // The module value becomes the high byte and only the register's low byte is kept. A
            // module value of 0x12 with register 0x0345 gives 0x12 * 256 + 0x45 = 0x1245.
            int ModuleAddress = (byte)moduleAddresses[ModuleSelectedIndex] * 256;
            return (ushort)(ModuleAddress + m_RegLO);
        }

        private void InitializedCaseCommand(ObservableCollection<Command> caseCommands)
        {
            this.cmbCaseCommand.ItemsSource = caseCommands;
            this.cmbCaseCommand.DisplayMemberPath = "Name";
            this.cmbCaseCommand.SelectedIndex = 0;
            // caseCommands[0] throws on an empty collection.
            this.txtCaseHexAddress.Text = caseCommands[0].RegisterHex;
            this.cmbCaseTransaction.SelectedIndex = 0;
        }

        private void InitializedModuleCommand(ObservableCollection<Command> moduleCommands )
        {
            this.cmbModuleCommand.ItemsSource = moduleCommands;
            this.cmbModuleCommand.DisplayMemberPath = "Name";
            this.cmbModuleCommand.SelectedIndex = 0;
            this.txtModuleHexAddress.Text = moduleCommands[0].RegisterHex;
            // Changing this index raises CmbModuleAddress_SelectionChanged, which reads the
            // selected module command and overwrites the hex box with the combined address. That
            // handler depends on the command being selected above.
            this.cmbModuleAddress.SelectedIndex = 0;
            this.cmbModuleTransaction.SelectedIndex = 0;
        }

        private void BtnLoadConfig_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // The filter's display text is "*.mbsx" but its pattern is "*.*", so every file is
                // listed.
                openFileDialog.Filter = "*.mbsx|*.*";
                openFileDialog.FileName = "*.mbsx";
                openFileDialog.Title = "Load Configuration File";

                if (openFileDialog.ShowDialog() == true)
                {
                    string ConfigName = openFileDialog.FileName;                    
                }
            }
            catch (Exception ex)
            {
                this.UpdateSerialOutput(string.Format("Load Config Error: [{0}]", ex.Message));
            }
        }

        private void ContextMenu_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           
        }
        
        private void BtnSendCaseCommand_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.cmbCaseCommand.SelectedItem != null)
                {
                    Command selectedCommand = this.cmbCaseCommand.SelectedItem as Command;
                    // The Command objects in the shared lists are reused, so the target device is
                    // assigned on every send.
                    selectedCommand.Address = this.DeviceAddress;

                    // The transaction text is compared upper-cased, so "Read" and "read" both
                    // match. Any other text sends nothing, and a null selection throws into the
                    // catch below.
                    if (this.cmbCaseTransaction.SelectedItem.ToString().ToUpper() == "READ")
                    {
                        selectedCommand.ExecuteRead();
                        // After ExecuteRead, ActualData is copied into the value box; for writes
                        // the box is copied into ActualData first.
                        this.txtCaseActualValue.Text = selectedCommand.ActualData;

                        // The string overload is used, so the exchange also goes into the CSV
                        // buffer, where "||" becomes ",,".
                        this.UpdateSerialOutput(string.Format("[{0}] {1} --> {2} || {3}", selectedCommand.RegisterHex, selectedCommand.Name, selectedCommand._SendString, selectedCommand._ResponseString));
                    }
                    else if (this.cmbCaseTransaction.SelectedItem.ToString().ToUpper() == "WRITE")
                    {
                        selectedCommand.ActualData = this.txtCaseActualValue.Text;
                        selectedCommand.ExecuteWrite();

                        this.UpdateSerialOutput(string.Format("[{0}] {1} --> {2} || {3}", selectedCommand.RegisterHex, selectedCommand.Name, selectedCommand._SendString, selectedCommand._ResponseString));
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is forced into the log by enabling logging for this one call and then
                // restoring the previous flag.
                bool isSerialOutputEnable = debuggerViewModel.EnableSerialOutputLog;

                if (!debuggerViewModel.EnableSerialOutputLog)
                    debuggerViewModel.EnableSerialOutputLog = true;

                this.UpdateSerialOutput("Case Command Error Encounter: " + ex.Message);
                debuggerViewModel.EnableSerialOutputLog = isSerialOutputEnable;
            }
        }
        
        private void BtnSendModuleCommand_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.cmbModuleCommand.SelectedItem != null)
                {
                    Command selectedCommand = this.cmbModuleCommand.SelectedItem as Command;
                    
                    if (cmbModuleAddress.SelectedIndex >= 0)
                    {
                        // Only the low byte of Register is used, so overwriting the shared
                        // command's Register with the combined address still gives the right
                        // result when another module is chosen later.
                        ushort fullAddress = GetModuleAddress(cmbModuleAddress.SelectedIndex, selectedCommand.Register);
                        selectedCommand.Register = fullAddress;
                    }
                    
                    selectedCommand.Address = this.DeviceAddress;

                    if (this.cmbModuleTransaction.SelectedItem.ToString().ToUpper() == "READ")
                    {
                        selectedCommand.ExecuteRead();
                        this.txtModuleActualValue.Text = selectedCommand.ActualData;
                        this.UpdateSerialOutput(string.Format("[{0}] {1} --> {2} || {3}", selectedCommand.RegisterHex, selectedCommand.Name, selectedCommand._SendString, selectedCommand._ResponseString));
                    }
                    else if (this.cmbModuleTransaction.SelectedItem.ToString().ToUpper() == "WRITE")
                    {
                        selectedCommand.ActualData = this.txtModuleActualValue.Text;
                        selectedCommand.ExecuteWrite();
                        this.UpdateSerialOutput(string.Format("[{0}] {1} --> {2} || {3}", selectedCommand.RegisterHex, selectedCommand.Name, selectedCommand._SendString, selectedCommand._ResponseString));
                    }
                }
            }
            catch (Exception ex)
            {
                // Same forced-logging pattern as the case handler: enable, log, restore.
                bool isSerialOutputEnable = debuggerViewModel.EnableSerialOutputLog;

                if (!debuggerViewModel.EnableSerialOutputLog)
                    debuggerViewModel.EnableSerialOutputLog = true;

                this.UpdateSerialOutput("Module Command Error: " + ex.Message);
                debuggerViewModel.EnableSerialOutputLog = isSerialOutputEnable;
            }
        }
        
        private void CbxLogToFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                //Check if checked
                if((bool)this.cbxLogToFile.IsChecked)
                {
                    Console.WriteLine("Log to File enable");
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    
                    saveFileDialog.DefaultExt = "*.csv";
                    saveFileDialog.Filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*";
                    saveFileDialog.FileName = "DebugLogFile.csv";
                    
                    if(saveFileDialog.ShowDialog() == true)
                    {
                        if (this.debuggerViewModel != null)
                        {
                            this.debuggerViewModel.LogFileName = saveFileDialog.FileName;
                            this.txtLogFilePath.Text = this.debuggerViewModel.LogFileName;
                            Console.WriteLine("Save Filename: " + this.debuggerViewModel.LogFileName);                            
                        }                            
                    }
                }
                else
                {

                }
            }
            catch (Exception ex)
            {
                this.UpdateSerialOutput(string.Format("Enable Log To File Error: [{0}]", ex.Message));
            }
        }

        private void CbxEnableDataLog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Turning data logging off clears and unlocks the log-to-file box, and turning it
                // on locks that box, so the CSV file can be picked only while data logging is off.
                // Setting IsChecked in code does not raise CbxLogToFile_Click.
                if(!(bool)this.cbxEnableDataLog.IsChecked)
                {
                    this.cbxLogToFile.IsChecked = false;
                    this.cbxLogToFile.IsEnabled = true;
                }
                else
                {
                    this.cbxLogToFile.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                this.UpdateSerialOutput(string.Format("Eanble Data Log Error: [{0}]", ex.Message));
            }
        }

        private void LsvSerialOutput_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer;

            // ExtentHeightChange is non-zero only when the content height changes, as when a line
            // is added or the list is cleared. Plain user scrolling leaves it at 0 and does not
            // snap back.
            bool isAutoScroll = ((scrollViewer = e.OriginalSource as ScrollViewer) != null &&
                                  Math.Abs(e.ExtentHeightChange) > 0.0);

            if (isAutoScroll)
            {
                scrollViewer.ScrollToBottom();
            }
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void CmbModuleAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Needs a selected module command; with SelectedIndex -1, as before commands are
            // loaded, the indexer throws and nothing catches it here.
            Command selectedCommand =  this.debuggerViewModel.ModuleCommands[cmbModuleCommand.SelectedIndex];

            ushort fullAddress = GetModuleAddress(cmbModuleAddress.SelectedIndex, selectedCommand.Register);            

            // Shown as upper-case hex padded to four digits; for example, 0x345 becomes "0345".
            this.txtModuleHexAddress.Text = fullAddress.ToString("X").PadLeft(4, '0');
        }

        private void CmbModuleCommand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the command's own RegisterHex, not the address combined with the chosen module
            // as CmbModuleAddress_SelectionChanged does.
            this.txtModuleHexAddress.Text = this.debuggerViewModel.ModuleCommands[cmbModuleCommand.SelectedIndex].RegisterHex;
        }

        private void CmbCaseCommand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1 makes this indexer throw.
            Command command = this.debuggerViewModel.CaseCommands[cmbCaseCommand.SelectedIndex];
            this.txtCaseHexAddress.Text = command.RegisterHex;
        }
    }
}
