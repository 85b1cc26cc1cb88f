/*
 * Polls seven temperature registers, 183 to 189, and shows the highest reading in
 * txtMaxTemperature, coloured against the warning limits. ExtractCommand builds the read commands.
 * Execute reads them on a BackgroundWorker thread and reports each one. RefreshDisplay passes each
 * reported command to UpdateDisplay, which stores the reading in tempArray and assigns Value. The
 * Value setter updates the text and calls ChangeColor, so every reading recolours the display.
 * Failures are caught and stored in isError and ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using RenreFen.Models;
using RenreFen.Services;
using CytaLio;

namespace RenreFen.Components
{
    /// <summary>
    /// Interaction logic for xaml
    /// </summary>
    public partial class CaseThermalParameters : UserControl, IBaseControl
    {
        public CaseThermalParameters()
        {
            InitializeComponent();
            // Shows 0 at start; ChangeColor is not called here, so the text keeps its XAML
            // foreground until Value is first set.
            txtMaxTemperature.Text = _Value.ToString();
            InNormalRangeColor = Brushes.White;
            InWarningRangeColor = Brushes.Orange;
            InAlertRangeColor = Brushes.Red;
        }

        #region Fields and Properties
        /// <summary>
        /// One slot per register, as mapped in UpdateDisplay: slot 0 is case temperature (187), 1
        /// to 3 are internal temps 1 to 3, 4 is the input inductor, and 5 and 6 are internal temps
        /// 4 and 5. Unread slots stay 0, so while any slot is unread the maximum shown is at least
        /// 0.
        /// </summary>
        private int[] tempArray = new int[7];
        int _Value = 0;

        public int Value
        {
            get { return _Value; }
            set
            {
                _Value = value;

                // The field is set before this because ChangeColor reads _Value, so each
                // assignment both rewrites the text and recolours it.
                txtMaxTemperature.Text = value.ToString();
                ChangeColor();
            }
        }


        public string Unit { get; set; }
        /// <summary>
        /// With both limits left at 0, a value of 0 or less is normal and anything above is an
        /// alert.
        /// </summary>
        public int MaximumWarningLimit { get; set; }
        public int MinimumWarningLimit { get; set; }
        public Brush InNormalRangeColor { get; set; }
        public Brush InWarningRangeColor { get; set; }
        public Brush InAlertRangeColor { get; set; }

        #endregion

        #region Member Methods
        /// <summary>
        /// Value &lt;= MinimumWarningLimit is normal. A value strictly between the two limits is a
        /// warning. A value at or above MaximumWarningLimit is an alert. With limits 60 and 80: 60
        /// is white, 70 is orange, 80 is red. If the maximum is not at least 2 above the minimum,
        /// the warning colour never appears.
        /// </summary>
        private void ChangeColor()
        {
            if (_Value <= MinimumWarningLimit)
            {
                txtMaxTemperature.Foreground = InNormalRangeColor;
            }
            else if (_Value > MinimumWarningLimit && _Value < MaximumWarningLimit)
            {
                txtMaxTemperature.Foreground = InWarningRangeColor;
            }
            else
                txtMaxTemperature.Foreground = InAlertRangeColor;

            // Logs both limits on every colour change.
            Console.WriteLine($"Temp Max: {MaximumWarningLimit} || Temp Min: {MinimumWarningLimit}");
        }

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
            // Only the text is reset; _Value and tempArray keep their last readings, so the next
            // update shows the maximum of those together with the new reading.
            txtMaxTemperature.Text = "0";
        }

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
                    // With seven commands each step is about 14.29, so after the third read
                    // (int)42.857 reports 42 percent.
                    double progressStep = 100.0 / iCount;
                    foreach (Command cmd in Commands)
                    {
                        cmd.Address = DeviceAddress;

                        // Checked before each read; on abort the loop stops, the message is set
                        // and isError stays false.
                        if (IsAbort)
                        {
                            ErrorMessage = "Case Thermal Parameters Abort Detected";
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
                // UserState is the Command that Execute passed to ReportProgress.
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
                    // Registers outside 183 to 189 leave tempArray unchanged, but Value is still
                    // recalculated from the stored slots.
                    switch (command.Register)
                    {
                        case 0xB7: //183 Internal Temp 1
                            // int.Parse throws on non-integer ActualData; the catch then runs
                            // before Value is assigned, so both the slot and the display keep
                            // their old values.
                            tempArray[1] = int.Parse(command.ActualData);                            
                            break;
                        case 0xB8: // 184 Internal Temp 2
                            tempArray[2] = int.Parse(command.ActualData);
                            break;
                        case 0xB9: //185 Internal Temp 3
                            tempArray[3] = int.Parse(command.ActualData);
                            break;
                        case 0xBA: //186 Input Temp Inductor
                            tempArray[4] = int.Parse(command.ActualData);
                            break;
                        case 0xBB: // 187 Case Temperature
                            tempArray[0] = int.Parse(command.ActualData);
                            break;
                        case 0xBC: // 188 Internal Temp 4
                            tempArray[5] = int.Parse(command.ActualData);
                            break;
                        case 0xBD: // 189 Internal Temp 5
                            tempArray[6] = int.Parse(command.ActualData);
                            break;
                    }
                    // Recomputed after every register, so the display can rise as each sensor
                    // arrives; for example slots {30, 45, 40, 0, 0, 0, 0} give 45.
                    Value = GetMaxTemperature();                    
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
                    183,
                    184,
                    185,
                    186,
                    187,
                    188,
                    189};
                // Commands come back in register order 183 to 189, which is the order Execute
                // reads them.
                Commands = CommandGenerator.GetCommands(reglist);
            }
            catch (Exception ex)
            {
                isError = true;
                ErrorMessage = ex.Message;
            }
        }

        private int GetMaxTemperature()
        {
            // tempArray always has seven elements, so this seed is always replaced by a real slot
            // value.
            int _maxvalue = int.MinValue;

            foreach (int temperature in tempArray)
            {
                if (temperature > _maxvalue)
                {
                    _maxvalue = temperature;
                }
            }

            return _maxvalue;
        }

        #endregion

    }
}
