/*
 * Holds the fixed values for one module slot as private fields behind notifying properties, ready
 * for a view to bind to. RefreshParameters fills them from the static module command service list
 * that MainCommandServices shares: it picks the entry at the given slot, and only if that module
 * is present does it walk the entry's static commands. Each command's register is matched on its
 * low byte, and the command's ActualData text is kept as a string or parsed to a double or an int.
 * The values therefore come from ActualData as it stands when the method is called. Each matched
 * command raises one property notification.
 */
using CytaLio;
using RenreFen.Models;
using RenreFen.Services;
using System;

namespace RenreFen.Models
{
    /// <summary>
    /// Fixed data for one module slot; each setter raises PropertyChanged so bound views update.
    /// </summary>
    public class ModuleStaticParameters : IStaticParameters
    {
        /// <summary>
        /// SlotNumber is one-based; RefreshParameters sets it to the slot index plus one.
        /// </summary>
        private int m_SlotNumber = 1;

        /// <summary>
        /// Defaults to 1 before any refresh; the setter has no range check, so zero or negative
        /// values are stored as given.
        /// </summary>
        public int SlotNumber
        {
            get
            {
                return m_SlotNumber;
            }
            set
            {
                m_SlotNumber = value;
                // No equality check comes before this call, so assigning the current value again
                // still raises a notification; every setter in this class follows the same
                // pattern.
                OnPropertyChanged("SlotNumber");
            }
        }

        /// <summary>
        /// Filled from the VOUT_MIN register; stays at zero until a refresh meets that register.
        /// </summary>
        private double m_MfrVoutMin = 0;

        public double MfrVoutMin
        {
            get
            {
                return m_MfrVoutMin;
            }
            set
            {
                m_MfrVoutMin = value;
                OnPropertyChanged("MfrVoutMin");
            }
        }

        /// <summary>
        /// Filled from the VOUT_MAX register; it is independent of VoutMax, which comes from a
        /// different register, so the two can differ.
        /// </summary>
        private double m_MfrVoutMax = 0;

        public double MfrVoutMax
        {
            get
            {
                return m_MfrVoutMax;
            }
            set
            {
                m_MfrVoutMax = value;
                OnPropertyChanged("MfrVoutMax");
            }
        }

        /// <summary>
        /// Filled from the IOUT_MAX register as a double.
        /// </summary>
        private double m_MfrIoutMax = 0;

        public double MfrIoutMax
        {
            get
            {
                return m_MfrIoutMax;
            }
            set
            {
                m_MfrIoutMax = value;
                OnPropertyChanged("MfrIoutMax");
            }
        }

        /// <summary>
        /// Filled from the POUT_MAX register; separate from PoutMax, which is taken from
        /// POUT_SETTING.
        /// </summary>
        private double m_MfrPoutMax = 0;


        public double MfrPoutMax
        {
            get
            {
                return m_MfrPoutMax;
            }
            set
            {
                m_MfrPoutMax = value;
                OnPropertyChanged("MfrPoutMax");
            }
        }

        /// <summary>
        /// Kept as text and empty by default; RefreshParameters has no case that assigns it, so it
        /// keeps whatever the setter was last given.
        /// </summary>
        private string m_CalibrationDate = "";


        public string CalibrationDate
        {
            get
            {
                return m_CalibrationDate;
            }
            set
            {
                m_CalibrationDate = value;
                OnPropertyChanged("CalibrationDate");
            }
        }

        private double m_VoutMax = 0;

        public double VoutMax
        {
            get
            {
                return m_VoutMax;
            }
            set
            {
                m_VoutMax = value;
                OnPropertyChanged("VoutMax");
            }
        }

        /// <summary>
        /// Filled from the POUT_SETTING register, not from POUT_MAX.
        /// </summary>
        private double m_PoutMax = 0;
        public double PoutMax
        {
            get
            {
                return m_PoutMax;
            }
            set
            {
                m_PoutMax = value;
                OnPropertyChanged("PoutMax");
            }
        }

        /// <summary>
        /// Limit is a double, while the matching response below is an int, so the two registers are
        /// parsed differently.
        /// </summary>
        private double m_OTFaultLimit = 0;

        public double OTFaultLimit
        {
            get
            {
                return m_OTFaultLimit;
            }
            set
            {
                m_OTFaultLimit = value;
                OnPropertyChanged("OTFaultLimit");
            }
        }

        /// <summary>
        /// Parsed with int.Parse, so text like "1.5" throws FormatException, and text beyond the
        /// int range throws OverflowException.
        /// </summary>
        private int m_OTFaultResponse = 0;

        public int OTFaultResponse
        {
            get
            {
                return m_OTFaultResponse;
            }
            set
            {
                m_OTFaultResponse = value;
                OnPropertyChanged("OTFaultResponse");
            }
        }

        /// <summary>
        /// Warning limit from OT_WARN_LIMIT, parsed as a double like the fault limit.
        /// </summary>
        private double m_OTWarnLimit = 0;

        public double OTWarnLimit
        {
            get
            {
                return m_OTWarnLimit;
            }
            set
            {
                m_OTWarnLimit = value;
                OnPropertyChanged("OTWarnLimit");
            }
        }

        /// <summary>
        /// Warning response from OT_WARN_RESPONSE, parsed as an int like the fault response.
        /// </summary>
        private int m_OTWarnResponse = 0;

        public int OTWarnResponse
        {
            get
            {
                return m_OTWarnResponse;
            }
            set
            {
                m_OTWarnResponse = value;
                OnPropertyChanged("OTWarnResponse");
            }
        }

        /// <summary>
        /// Filled from VOUT_RISE_SETTINGS as a double, so fractional text is accepted here, unlike
        /// the integer-parsed registers.
        /// </summary>
        private double m_VoltageRiseSettings = 0;
        public double VoltageRiseSettings
        {
            get
            {
                return m_VoltageRiseSettings;
            }
            set
            {
                m_VoltageRiseSettings = value;
                OnPropertyChanged("VoltageRiseSettings");
            }
        }

        /// <summary>
        /// Filled from IOUT_RISE_SETTINGS as a double.
        /// </summary>
        private double m_CurrentRiseSettings = 0;
        public double CurrentRiseSettings
        {
            get
            {
                return m_CurrentRiseSettings;
            }
            set
            {
                m_CurrentRiseSettings = value;
                OnPropertyChanged("CurrentRiseSettings");
            }
        }

        /// <summary>
        /// Stored as a plain int, so any integer text is accepted; no set of allowed values is
        /// enforced here.
        /// </summary>
        private int m_IOActiveLevelLogic = 0;
        public int IOActiveLevelLogic
        {
            get
            {
                return m_IOActiveLevelLogic;
            }
            set
            {
                m_IOActiveLevelLogic = value;
                OnPropertyChanged("IOActiveLevelLogic");
            }
        }

        /// <summary>
        /// Filled from LOAD_TYPE with int.Parse; the number is stored without mapping it to any
        /// named value.
        /// </summary>
        private int m_LoadType = 0;
        public int LoadType
        {
            get
            {
                return m_LoadType;
            }
            set
            {
                m_LoadType = value;
                OnPropertyChanged("LoadType");
            }
        }

        /// <summary>
        /// Held as an int rather than a bool, so any integer text parses, not only 0 or 1.
        /// </summary>
        private int m_AnalogFilterEnable = 0;
        public int AnalogFilterEnable
        {
            get

            {
                return m_AnalogFilterEnable;
            }
            set
            {
                m_AnalogFilterEnable = value;
                OnPropertyChanged("AnalogFilterEnable");
            }
        }

        /// <summary>
        /// Kept as text, so no numeric parse can fail for this value; it is set from OPTOTAL
        /// through GetTotalOperationalTime.
        /// </summary>
        private string m_OperationTimeTotal = "";

        public string OperationTimeTotal
        {
            get
            {
                return m_OperationTimeTotal;
            }
            set
            {
                m_OperationTimeTotal = value;
                OnPropertyChanged("OperationTimeTotal");
            }
        }

        /// <summary>
        /// Set from the OPTRIP register through GetPresentOperationalTime.
        /// </summary>
        private string m_OperationTimePresent = "";
        public string OperationTimePresent
        {
            get
            {
                return m_OperationTimePresent;
            }
            set
            {
                m_OperationTimePresent = value;
                OnPropertyChanged("OperationTimePresent");
            }
        }

        /// <summary>
        /// Filled from HISTORY_DATA with int.Parse.
        /// </summary>
        private int m_HistoryData = 0;

        public int HistoryData
        {
            get
            {
                return m_HistoryData;
            }
            set
            {
                m_HistoryData = value;
                OnPropertyChanged("HistoryData");
            }
        }

        /// <summary>
        /// Filled from FAULT_CONFIG with int.Parse.
        /// </summary>
        private int m_FaultConfig = 0;

        public int FaultConfig
        {
            get
            {
                return m_FaultConfig;
            }
            set
            {
                m_FaultConfig = value;
                OnPropertyChanged("FaultConfig");
            }
        }

        /// <summary>
        /// activeCaseSlot is a zero-based index into the module service list; an index beyond the
        /// list throws ArgumentOutOfRangeException.
        /// </summary>
        public void RefreshParameters(int activeCaseSlot)
        {
            // Properties assigned before a failing command keep their new values; there is no
            // rollback, and the exception reaches the caller.
            try
            {
                // A null shared list means there is nothing to read, so the method returns without
                // changing anything or raising notifications.
                if (MainCommandServices.ModuleCommandService != null)
                {
                    // An empty service list leaves every property unchanged.
                    if (MainCommandServices.ModuleCommandService.Count > 0)
                    {

                        // The Count check above only guards the empty case; activeCaseSlot itself
                        // is not compared with Count before this lookup.
                        ModuleCommandService mService = MainCommandServices.ModuleCommandService[activeCaseSlot];
                        // A null entry at the slot is treated like an empty list: nothing changes.
                        if (mService != null)
                        {
                            // For an absent module all values are kept as they were, including
                            // SlotNumber.
                            if (mService.IsPresent)
                            {

                                // Converts the zero-based index to the one-based slot number shown
                                // to the user.
                                this.SlotNumber = activeCaseSlot + 1;


                                // Commands are handled in list order, and each match overwrites
                                // its property. If two commands map to the same low byte, the
                                // later one's value is what remains, and both raise notifications.
                                foreach (var command in mService.StaticCommands)
                                {
                                    // Null entries are skipped and the loop goes on with the next
                                    // command.
                                    if (command != null)
                                    {
                                        // Only the low byte of the register is compared, so
                                        // registers that differ only in the high byte map to the
                                        // same property.
                                        byte value = (byte)(command.Register & 0xFF);
                                        // Logs a line for every non-null command, including those
                                        // whose register matches no case below.
                                        Console.WriteLine("Mdoule Static Command = " + command.Name + "| Actual Value = " + command.ActualData);
                                        // Registers with no matching case are ignored.
                                        switch (value)
                                        {

                                            // Case labels are cast to byte as well, so both sides
                                            // are compared on their low 8 bits. For example, a
                                            // register of 0x0123 and an enum value of 0x0023 both
                                            // give 0x23 and match.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.MODEL_NO:
                                                this.Model = command.ActualData;
                                                break;

                                            // The identification cases up to FIRMWARE_REV_CODE
                                            // copy ActualData as raw text without parsing, so they
                                            // cannot throw a format error here.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.MODEL_ID:
                                                this.ModelID = command.ActualData;
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.MFR_LOCATION:
                                                this.ManufacturingLocation = command.ActualData;
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.MFR_DATE:
                                                this.ManufacturingDate = command.ActualData;
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.SERIAL_NUMBER:
                                                this.SerialNumber = command.ActualData;
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.MODULE_REV_CODE:
                                                this.HWRevision = command.ActualData;
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.FIRMWARE_REV_CODE:
                                                this.FWRevision = command.ActualData;
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.VOUT_MIN:
                                                // Uses the current culture, so a decimal point may
                                                // fail to parse under cultures that use a comma; a
                                                // parse failure stops the refresh part-way, keeping
                                                // the values already assigned.
                                                this.MfrVoutMin = double.Parse(command.ActualData);
                                                break;

                                            // Same double.Parse rules as VOUT_MIN; the result goes
                                            // to MfrVoutMax.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.VOUT_MAX:
                                                this.MfrVoutMax = double.Parse(command.ActualData);
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.IOUT_MAX:
                                                this.MfrIoutMax = double.Parse(command.ActualData);
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.POUT_MAX:
                                                this.MfrPoutMax = double.Parse(command.ActualData);
                                                break;


                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.VOUT_SETTING:
                                                // The VOUT_SETTING register fills VoutMax, not one
                                                // of the Mfr limits.
                                                this.VoutMax = double.Parse(command.ActualData);
                                                break;

                                            // Parsed as a double and stored in PoutMax, which is
                                            // kept apart from MfrPoutMax.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.POUT_SETTING:
                                                this.PoutMax = double.Parse(command.ActualData);
                                                break;

                                            // Parsed as a double, so a fractional limit such as
                                            // "85.5" is accepted.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.OT_FAULT_LIMIT:
                                                this.OTFaultLimit = double.Parse(command.ActualData);
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.OT_FAULT_RESPONSE:
                                                // Response, logic-level and config registers are
                                                // read as integers; text with a fraction throws
                                                // FormatException.
                                                this.OTFaultResponse = int.Parse(command.ActualData);
                                                break;

                                            // Parsed like OT_FAULT_LIMIT, but into the warning
                                            // limit.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.OT_WARN_LIMIT:
                                                this.OTWarnLimit = double.Parse(command.ActualData);
                                                break;

                                            // Parsed like OT_FAULT_RESPONSE, so fractional or
                                            // out-of-range text throws.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.OT_WARN_RESPONSE:
                                                this.OTWarnResponse = int.Parse(command.ActualData);
                                                break;

                                            // Rise settings for voltage and current both use
                                            // double.Parse.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.VOUT_RISE_SETTINGS:
                                                this.VoltageRiseSettings = double.Parse(command.ActualData);
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.IOUT_RISE_SETTINGS:
                                                this.CurrentRiseSettings = double.Parse(command.ActualData);
                                                break;



                                            // The I/O logic, load type and filter cases all use
                                            // int.Parse, so each fails on fractional text.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.IO_ACTIVE_LEVEL_LOGIC:
                                                this.IOActiveLevelLogic = int.Parse(command.ActualData);
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.LOAD_TYPE:
                                                this.LoadType = int.Parse(command.ActualData);
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.ANALOG_FILTER_ENABLE:
                                                this.AnalogFilterEnable = int.Parse(command.ActualData);
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.OPTOTAL:
                                                // Operation times go through their helpers: the
                                                // two-register count as the module keeps it.
                                                this.OperationTimeTotal = this.GetTotalOperationalTime(command);
                                                break;

                                            // Both operational-time helpers return ActualData
                                            // unchanged, so the two time properties hold the
                                            // module's raw text.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.OPTRIP:
                                                this.OperationTimePresent = this.GetPresentOperationalTime(command);
                                                break;

                                            // HistoryData and FaultConfig are the last
                                            // integer-parsed registers; any other low byte falls
                                            // through the switch untouched.
                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.HISTORY_DATA:
                                                this.HistoryData = int.Parse(command.ActualData);
                                                break;

                                            case (byte)CommandRegistry.RegisterList.ModuleCmd.FAULT_CONFIG:
                                                this.FaultConfig = int.Parse(command.ActualData);
                                                break;

                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Any parse error is passed on to the caller after the stack trace is reset.
                throw e;
            }
        }

        /// <summary>
        /// Returns the command's ActualData as it stands. It reads a member of command, so it needs
        /// a non-null command, which the loop's null check ensures.
        /// </summary>
        private string GetTotalOperationalTime(Command command)
        {
            return command.ActualData;
        }


        /// <summary>
        /// Same as GetTotalOperationalTime: returns the raw ActualData of the given non-null
        /// command.
        /// </summary>
        private string GetPresentOperationalTime(Command command)
        {
            return command.ActualData;
        }


    }
}
