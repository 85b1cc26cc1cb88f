/*
 * Holds one device's readings as change-notifying properties for WPF binding: nine temperatures,
 * two fan speeds, status words and an OTP sync-rect flag. RefreshParameters is the entry point. It
 * routes each polled Command by its Register to a status decoder, a numeric parse or
 * GetTemperatures. GetTemperatures writes the matching TemperatureN property and the same slot of
 * tempArray, and MaxTemperature is then recomputed. The status word register also drives BackColor
 * through SetButtonBackColor, which reads the connection and error flags from DataCom.
 */
using System;
using System.Windows.Media;
using CytaLio;

namespace RenreFen.Models
{
    public class CaseBasicParameters : IBasicParameters
    {
        #region Properties

        /// <summary>
        /// Backing fields for Temperature0 to Temperature8. Each property's index matches the
        /// tempArray slot GetTemperatures writes, e.g. Temperature6 goes to tempArray[6].
        /// </summary>
        private double m_Temp0 = 0.0;
        private double m_Temp1 = 0.0;
        private double m_Temp2 = 0.0;
        private double m_Temp3 = 0.0;
        private double m_Temp4 = 0.0;
        private double m_Temp5 = 0.0;
        private double m_Temp6 = 0.0;
        private double m_Temp7 = 0.0;
        private double m_Temp8 = 0.0;
        /// <summary>
        /// Fan speeds parsed from registers 0x00BE and 0x00BF; every value here stays at zero until
        /// a matching poll arrives.
        /// </summary>
        private int m_FanSpeed1 = 0;
        private int m_FanSpeed2 = 0;
        /// <summary>
        /// Starts as a fresh, unfrozen brush, which SetButtonBackColor relies on when it changes
        /// Color in place instead of replacing the brush.
        /// </summary>
        private SolidColorBrush m_BackColor = new SolidColorBrush(Colors.DarkGray);
        /// <summary>
        /// Only the Name is set here. RefreshParameters passes that Name to SetActiveStatusFault
        /// when register 119 arrives and replaces this instance with the result.
        /// </summary>
        private ActiveStatusFault m_StatusFan = new ActiveStatusFault{Name = "Fan"};

        /// <summary>
        /// A new brush reaches bindings through this setter's notification. A change made to
        /// BackColor.Color directly reaches the view through the brush itself, without
        /// OnPropertyChanged being raised.
        /// </summary>
        public SolidColorBrush BackColor
        {
            get => m_BackColor;
            set
            {
                m_BackColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Parsed with int.Parse, so fractional text such as "1200.5" throws FormatException
        /// instead of being rounded.
        /// </summary>
        public int FanSpeed1
        {
            get => m_FanSpeed1;
            set
            {
                m_FanSpeed1 = value;
                OnPropertyChanged();
            }
        }

        public int FanSpeed2
        {
            get => m_FanSpeed2;
            set
            {
                m_FanSpeed2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every setter in this class stores the value and raises OnPropertyChanged with no
        /// equality check, so assigning the same reading again still notifies listeners.
        /// </summary>
        public double Temperature0
        {
            get => m_Temp0;
            set
            {
                m_Temp0 = value;
                OnPropertyChanged();
            }
        }

        public double Temperature1
        {
            get => m_Temp1;
            set
            {
                m_Temp1 = value;
                OnPropertyChanged();
            }
        }

        public double Temperature2
        {
            get => m_Temp2;
            set
            {
                m_Temp2 = value;
                OnPropertyChanged();
            }
        }

        public double Temperature3
        {
            get => m_Temp3;
            set
            {
                m_Temp3 = value;
                OnPropertyChanged();
            }
        }

        public double Temperature4
        {
            get => m_Temp4;
            set
            {
                m_Temp4 = value;
                OnPropertyChanged();
            }
        }

        public double Temperature5
        {
            get => m_Temp5;
            set
            {
                m_Temp5 = value;
                OnPropertyChanged();
            }
        }

        public double Temperature6
        {
            get => m_Temp6;
            set
            {
                m_Temp6 = value;
                OnPropertyChanged();
            }
        }

        public double Temperature7
        {
            get => m_Temp7;
            set
            {
                m_Temp7 = value;
                OnPropertyChanged();
            }
        }

        public double Temperature8
        {
            get => m_Temp8;
            set
            {
                m_Temp8 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Display captions for the nine temperatures. They default to Temp0 through Temp8, and no
        /// method in this class changes them.
        /// </summary>
        private string m_Temperature0Label = "Temp0";
        public string Temperature0Label
        {
            get => m_Temperature0Label;
            set
            {
                m_Temperature0Label = value;
                OnPropertyChanged();
            }
        }

        private string m_Temperature1Label = "Temp1";
        public string Temperature1Label
        {
            get => m_Temperature1Label;
            set
            {
                m_Temperature1Label = value;
                OnPropertyChanged();
            }
        }

        private string m_Temperature2Label = "Temp2";
        public string Temperature2Label
        {
            get => m_Temperature2Label;
            set
            {
                m_Temperature2Label = value;
                OnPropertyChanged();
            }
        }

        private string m_Temperature3Label = "Temp3";
        public string Temperature3Label
        {
            get => m_Temperature3Label;
            set
            {
                m_Temperature3Label = value;
                OnPropertyChanged();
            }
        }

        private string m_Temperature4Label = "Temp4";
        public string Temperature4Label
        {
            get => m_Temperature4Label;
            set
            {
                m_Temperature4Label = value;
                OnPropertyChanged();
            }
        }

        private string m_Temperature5Label = "Temp5";
        public string Temperature5Label
        {
            get => m_Temperature5Label;
            set
            {
                m_Temperature5Label = value;
                OnPropertyChanged();
            }
        }

        private string m_Temperature6Label = "Temp6";
        public string Temperature6Label
        {
            get => m_Temperature6Label;
            set
            {
                m_Temperature6Label = value;
                OnPropertyChanged();
            }
        }

        private string m_Temperature7Label = "Temp7";
        public string Temperature7Label
        {
            get => m_Temperature7Label;
            set
            {
                m_Temperature7Label = value;
                OnPropertyChanged();
            }
        }

        private string m_Temperature8Label = "Temp8";
        public string Temperature8Label
        {
            get => m_Temperature8Label;
            set
            {
                m_Temperature8Label = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The whole object is replaced on each fan status poll. Bindings to its inner properties
        /// pick up the new instance through this notification.
        /// </summary>
        public ActiveStatusFault StatusFan
        {
            get => m_StatusFan;
            set
            {
                m_StatusFan = value;
                OnPropertyChanged();
            }
        }

        private bool m_Enable_OTPSyncRect = false;
        /// <summary>
        /// Set from register 0x00BA: a parsed value above zero gives true, and zero or below gives
        /// false.
        /// </summary>
        public bool OTPSyncRectEnabled
        {
            get => m_Enable_OTPSyncRect;
            set
            {
                m_Enable_OTPSyncRect = value;
                OnPropertyChanged();
            }
        }

        #endregion
        
        #region Public Methods
        /// <summary>
        /// Routes one polled command. A null command is ignored, and registers not listed fall
        /// through with no effect. A parse failure, such as non-numeric ActualData, propagates to
        /// the caller through the catch block.
        /// </summary>
        public void RefreshParameters(Command tempCommand)
        {
            try
            {
                if (tempCommand != null)
                {
                    // Register is compared as given, with no conversion, against the values below.
                    switch (tempCommand.Register)
                    {
                        // Only the status word changes the button color; the other status
                        // registers update just their own status objects.
                        case 0x0070:
                            StatusWord = SetActiveStatusFault(m_StatusWord.Name, tempCommand);
                            SetButtonBackColor(StatusWord);
                            break;
                        case 0x0071:
                            StatusInput = SetActiveStatusFault(m_StatusInput.Name, tempCommand);
                            break;
                        case 0x0072:
                            StatusVout = SetActiveStatusFault(m_StatusVout.Name, tempCommand);
                            break;
                        case 0x0073:
                            StatusIout = SetActiveStatusFault(m_StatusIout.Name, tempCommand);
                            break;
                        case 0x0074:
                            StatusMfrSpecific = SetActiveStatusFault(m_StatusMfrSpecific.Name, tempCommand);
                            break;
                        case 0x0076:
                            StatusTemperature = SetActiveStatusFault(m_StatusTemperature.Name, tempCommand);
                            break;
                        // 119 equals 0x0077, so the fan status sits with the other status
                        // registers, between 0x0076 and 0x0078.
                        case 119:
                            StatusFan = SetActiveStatusFault(m_StatusFan.Name, tempCommand);
                            break;
                        case 0x0078:
                            StatusCML = SetActiveStatusFault(m_StatusCml.Name, tempCommand);
                            break;
                        case 0x00B4:
                            // double.Parse(string) uses the current culture, so the decimal
                            // separator in ActualData must match that culture.
                            Voltage = double.Parse(tempCommand.ActualData);
                            break;
                        case 0x00B5:
                            Current = double.Parse(tempCommand.ActualData);
                            break;
                        case 0x00B6:    //Power
                            Power = double.Parse(tempCommand.ActualData);
                            break;
                        // These eight registers are temperatures; 0x00BA, which falls between
                        // them, is handled separately as the OTP flag. MaxTemperature is
                        // recomputed after each single update from whatever tempArray holds at
                        // that point.
                        case 0x00B7:
                        case 0x00B8:
                        case 0x00B9:
                        case 0x00BB:
                        case 0x00BC:
                        case 0x00BD:
                        case 0x00C0:
                        case 0x00C1:
                            GetTemperatures(tempCommand);
                            MaxTemperature = GetMaxTemperature();
                            break;
                        case 0x00BA:
                            // Example: "1" parses to 1 and gives true, "0" or "-1" gives false,
                            // and non-integer text throws FormatException.
                            int isActive = int.Parse(tempCommand.ActualData);
                            OTPSyncRectEnabled = bool.Parse(isActive <= 0 ? "false" : "true");
                            break;
                        case 0x00BE://Fan speed 1
                            FanSpeed1 = int.Parse(tempCommand.ActualData);
                            break;

                        case 0x00BF: //Fan speed 2
                            FanSpeed2 = int.Parse(tempCommand.ActualData);
                            break;

                        // Recognized and ignored, with the same effect as an unlisted register.
                        case 0x0075:
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes one temperature and its tempArray slot but leaves MaxTemperature to the caller,
        /// as RefreshParameters does. The mapping is not in register order: 0x00C0 fills slot 0 and
        /// 0x00C1 fills slot 4. No case writes Temperature5 or tempArray[5].
        /// </summary>
        public void GetTemperatures(Command command)
        {
            try
            {
                if (command != null)
                {
                    switch (command.Register)
                    {
                        // Each case parses once into the property, then copies the property into
                        // tempArray, so both hold the same number after a successful parse. A
                        // failed parse leaves both unchanged.
                        case 0x00B7:
                            Temperature1 = double.Parse(command.ActualData);
                            tempArray[1] = Temperature1;
                            break;
                        case 0x00B8:
                            Temperature2 = double.Parse(command.ActualData);
                            tempArray[2] = Temperature2;
                            break;
                        case 0x00B9:
                            Temperature3 = double.Parse(command.ActualData);
                            tempArray[3] = Temperature3;
                            break;
                        case 0x00BB:
                            Temperature6 = double.Parse(command.ActualData);
                            tempArray[6] = Temperature6;
                            break;
                        case 0x00BC:
                            Temperature7 = double.Parse(command.ActualData);
                            tempArray[7] = Temperature7;
                            break;
                        case 0x00BD:
                            Temperature8 = double.Parse(command.ActualData);
                            tempArray[8] = Temperature8;
                            break;
                        case 0x00C0:
                            Temperature0 = double.Parse(command.ActualData);
                            tempArray[0] = Temperature0;
                            break;
                        case 0x00C1:
                            Temperature4 = double.Parse(command.ActualData);
                            tempArray[4] = Temperature4;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks in order. A null fault gives DarkGray. Not connected, or a DataCom error, gives
        /// DarkRed. Connected and error-free gives green (255, 88, 209, 52) when no fault is
        /// present and DarkRed when one is.
        /// </summary>
        private void SetButtonBackColor(ActiveStatusFault activeFault)
        {
            if (activeFault != null)
            {
                if (DataCom.IsConnected)
                {
                    if (!DataCom.isError)
                    {
                        // The red paths change the current brush's Color, while the green path
                        // assigns a new brush, so after a green update the red path edits that new
                        // brush. A frozen brush assigned to BackColor from outside would make
                        // these Color writes throw.
                        if (activeFault.IsFaultPresent)
                            BackColor.Color = Colors.DarkRed;
                        else
                            BackColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 88, 209, 52));
                    }
                    else
                    {
                        BackColor.Color = Colors.DarkRed;
                    }
                }
                else
                {
                    BackColor.Color = Colors.DarkRed;
                }
            }
            else
            {
                BackColor.Color = Colors.DarkGray;
            }
        }
        #endregion
    }
}
