/*
 * Polls registers 190 and 191 and shows them as two fan speeds. ExtractCommand builds the two read
 * commands. Execute reads them on a BackgroundWorker thread and passes each to ReportProgress.
 * RefreshDisplay forwards each reported command to UpdateDisplay, which parses ActualData into
 * FanSpeed1 or FanSpeed2, whose setters write straight to the text boxes. Errors are caught and
 * stored in isError and ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using RenreFen.Models;
using RenreFen.Services;
using CytaLio;

namespace RenreFen.Components
{
    /// <summary>
    /// Interaction logic for xaml
    /// </summary>
    public partial class FanSpeedParameters : UserControl, IBaseControl
    {
        public FanSpeedParameters()
        {
            InitializeComponent();
        }

        #region Properties
        int _FanSpeed1 = 0;
        int _FanSpeed2 = 0;
        public int FanSpeed1
        {
            get { return _FanSpeed1; }
            set
            {
                _FanSpeed1 = value;
                // The "{0:0}" format on an int yields its plain digits, so 1450 shows as "1450".
                txtFanSpeed1.Text = string.Format("{0:0}", _FanSpeed1);
            }
        }

        public int FanSpeed2
        {
            get { return _FanSpeed2; }
            set
            {
                _FanSpeed2 = value;
                txtFanSpeed2.Text = string.Format("{0:0}", _FanSpeed2);
            }
        }

        public int MaximumWarningLimit { get; set; }
        public int MinimumWarningLimit { get; set; }

        #endregion

        #region IBaseControl
        public byte DeviceAddress { get; set; }
        public bool IsPolled { get; set; }
        public bool IsAbort { get; set; }
        public bool isError { get; set; }
        public int PollingDelay { get; set; }
        public string ErrorMessage { get; set; }
        public List<Command> Commands { get; set; }

        public void InitializedDisplay()
        {
        }

        /// <summary>
        /// Runs off the UI thread; the UI is touched only through the progress event that reaches
        /// RefreshDisplay.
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
                    // With two commands the step is 50, so progress reports 50 and then 100.
                    double progressStep = 100.0 / iCount;
                    foreach (Command cmd in Commands)
                    {
                        cmd.Address = DeviceAddress;

                        // Checked before each read; on abort the loop ends, the message is set and
                        // isError stays false.
                        if (IsAbort)
                        {
                            ErrorMessage = "Case FanSpeed Parameters Abort Detected";
                            break;
                        }
                        iProgress = iProgress + 1;
                        cmd.ExecuteRead();
                        percentComplete = (int)(progressStep * iProgress);
                        worker.ReportProgress(percentComplete, cmd);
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

        public void RefreshDisplay(ProgressChangedEventArgs e)
        {
            try
            {
                // The cast expects the Command passed by Execute; any other type throws into the
                // catch.
                Command cmd = (Command)e.UserState;
                UpdateDisplay(cmd);
            }
            catch (Exception ex)
            {
                isError = true;
                ErrorMessage = ex.Message;
            }
        }

        public void UpdateDisplay(Command command)
        {
            try
            {
                if (command != null)
                {
                    // Only registers 190 and 191 change a value; other registers are ignored.
                    switch (command.Register)
                    {
                        case 190: // FanSpeed1
                            // A non-integer ActualData makes int.Parse throw, which leaves the fan
                            // speed and its text unchanged and sets isError.
                            FanSpeed1 = int.Parse(command.ActualData);                            
                            break;
                        case 191: //FanSpeed2
                            FanSpeed2 = int.Parse(command.ActualData);                            
                            break;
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
                List<ushort> reglist = new List<ushort>() {
                    190,
                    191 };
                // The order in this list is the read order in Execute: fan 1, then fan 2.
                Commands = CommandGenerator.GetCommands(reglist);
            }
            catch (Exception ex)
            {
                isError = true;
                ErrorMessage = ex.Message;
            }
        }


        #endregion
    }
}
