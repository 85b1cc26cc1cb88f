/*
 * Reads one status register (112) from a device and shows which of its fault bits are set in a
 * tree view. ExtractCommand builds the command list. Execute then runs on a BackgroundWorker
 * thread, reads each command and hands it on through ReportProgress. RefreshDisplay, fed by the
 * progress event, rebuilds the tree under trvMainHeader from that command. Errors in each step are
 * caught and recorded in isError and ErrorMessage. ExtractCommand must run before Execute, or
 * Commands stays null and Execute does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using RenreFen.Services;
using CytaLio;
using CytaLio.ModbusProtocol;
using CytaLio.Registers;
using DataFormat = CytaLio.DataFormat;

namespace RenreFen.Components
{
    /// <summary>
    /// Interaction logic for xaml
    /// </summary>
    public partial class CaseStatusRegister : UserControl, IBaseControl
    {
        public CaseStatusRegister()
        {
            InitializeComponent();
            // Clears the items and re-adds the header, so trvMainHeader is the only root item;
            // fault entries are later added beneath it.
            trvStatusFault.Items.Clear();
            trvStatusFault.Items.Add(trvMainHeader);
        }

        public Command CommandRegister { get; set; }
        public byte DeviceAddress { get; set; }
        public bool IsPolled { get; set; }
        public bool IsAbort { get; set; }
        public List<Command> Commands { get; set; }
        public bool isError { get; set; }
        public int PollingDelay { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Runs off the UI thread; each read command reaches the UI only through ReportProgress,
        /// whose event leads to RefreshDisplay.
        /// </summary>
        public void Execute(BackgroundWorker worker)
        {
            try
            {
                isError = false;
                if (Commands != null)
                {
                    int iCount = Commands.Count();
                    int iProgress = 0;
                    int percentComplete = 0;                   
                    // With the single command the step is 100, so the one report is 100 percent.
                    // An empty list gives infinity as a double, but the loop then never runs.
                    double progressStep = 100.0 / iCount;
                    foreach (Command cmd in Commands)
                    {
                        // Each command is stamped with the current device address just before it
                        // is sent, so a changed DeviceAddress takes effect on the next pass.
                        cmd.Address = DeviceAddress;

                        // Abort is checked before each read, so only a read already in progress
                        // completes; the message is set but isError stays false.
                        if (IsAbort)
                        {
                            ErrorMessage = "Case Status Registers Abort Detected"; 
                            break;
                        }
                        iProgress = iProgress + 1;
                        cmd.ExecuteRead();
                        percentComplete = (int)(progressStep * iProgress);
                        worker.ReportProgress(percentComplete, cmd);
                        // Pauses PollingDelay milliseconds after every read, including the last.
                        System.Threading.Thread.Sleep(PollingDelay);
                    }
                }
            }
            catch (Exception ex)
            {
                isError = true;
                ErrorMessage = ex.Message;
            }
        }

        public void ExtractCommand()
        {
            try
            {
                // Only register 112 is polled by this control.
                List<ushort> reglist = new List<ushort>() { 112 };
                Commands = CommandGenerator.GetCommands(reglist);
            }
            catch (Exception ex)
            {
                isError = true;
                ErrorMessage = ex.Message;
            }
        }

        public void InitializedDisplay()
        {
            try
            {

            }
            catch (Exception ex)
            {
                isError = true;
                ErrorMessage = ex.Message;
            }
        }

        public void RefreshDisplay(ProgressChangedEventArgs e)
        {
            try
            {
                // UserState carries the Command passed by Execute; a different type makes the cast
                // throw, which the catch records.
                CommandRegister = (Command)e.UserState;                
                if (CommandRegister != null)
                {
                    if (CommandRegister.Register == 112)
                    {
                        if (CommandRegister.DataFormatMode == DataFormat.mode.UINT16_BIT_MAP_MODE)
                        {
                            StatusRegister statusregister = CommandRegister.DataFormat as StatusRegister;
                            // If the command's DataFormat is not a StatusRegister, a new one with
                            // the bit list from ModbusDummyRegister.GetDummyBitmapRegister is used
                            // and Data is not applied; otherwise the received Data updates the bit
                            // states.
                            if (statusregister == null) { statusregister = new StatusRegister() { Mode = DataFormat.mode.UINT16_BIT_MAP_MODE, BitmapRegisters = ModbusDummyRegister.GetDummyBitmapRegister() }; }
                            else { if (CommandRegister.Data != null) { statusregister.UpdateCommandRegister(CommandRegister.Data); } }
                            // Cleared on each refresh so the tree shows only the latest read.
                            trvMainHeader.Items.Clear();
                            // Any non-zero register value is treated as a fault condition; zero
                            // produces the single "No Faults" entry instead.
                            int iValue = Command.ConvertDataByteToHex(CommandRegister.Data);
                            if (iValue > 0)
                            {
                                trvMainHeader.Foreground = Brushes.Red;
                                foreach (var reglist in statusregister.BitmapRegisters) 
                                { 
                                    // Only bits whose State is true get a child item, while every
                                    // bit name is written to the console.
                                    if (reglist.State) { TreeViewItem statusitem = new TreeViewItem(); statusitem.Header = reglist.BitName; statusitem.Foreground = Brushes.White;  trvMainHeader.Items.Add(statusitem); }
                                    Console.WriteLine($"Status Register: {reglist.BitName}");
                                }
                            }
                            else { trvMainHeader.Foreground = Brushes.LightBlue; TreeViewItem noFaultItem = new TreeViewItem(); noFaultItem.Header = "No Faults"; noFaultItem.Foreground = Brushes.White; trvMainHeader.Items.Add(noFaultItem); }
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                isError = true;
                ErrorMessage = ex.Message;
            }
        }

        public void UpdateDisplay(Command command)
        {
            try { }
            catch (Exception ex)
            {
                isError = true;
                ErrorMessage = ex.Message;
            }
        }
    }
}
