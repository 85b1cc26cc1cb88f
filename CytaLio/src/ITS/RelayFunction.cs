/*
 * Drives relay modules over Modbus through one shared ModBusInterface and a static Settings
 * object. Each public operation checks that settings, its PortSettings and the transaction object
 * exist, then opens the port with the stored baud rate, data bits, parity and stop bits. It sends
 * a single function 6 write or function 3 read to settings.DeviceAddress at a fixed register,
 * copies the interface's message and status strings into two public static fields, and closes the
 * port again. When a check or the open fails, an "Error: ..." text goes into _MessagesString and
 * readers return 0. The "All_ITS" methods repeat an operation for each unit port listed in
 * PortSettings.UnitsInfo, or use the single configured port when the first unit is inactive.
 */
using CytaLio.ModbusProtocol;
using System;
using System.IO.Ports;
using System.Text;
using System.Timers;



namespace CytaLio.ITS
{
    public static class RelayFunction
    {
        #region "Class Instance of Modbus"
        /// <summary>
        /// Shared by every method except the ReadModuleStatus overload that takes its own
        /// interface. Each operation opens and closes it within the call, so no connection is held
        /// between calls.
        /// </summary>
        private static ModBusInterface modBusTransaction = new ModBusInterface();
        /// <summary>
        /// Read at call time by every method for PortSettings and DeviceAddress; replacing this
        /// object changes the port and node used by all later calls.
        /// </summary>
        public static Settings settings = new Settings();
        /// <summary>
        /// Set from modbusStatus after each exchange and by CloseSerial. The error paths never
        /// touch it, so after a failed open it still holds the status of the previous call.
        /// </summary>
        public static string _MessageCommStatus = string.Empty;
        /// <summary>
        /// After an exchange it holds SendMessagesString for writes or ReadMessagesString for
        /// reads; each failed check writes its own fixed "Error: ..." text here instead.
        /// </summary>
        public static string _MessagesString = string.Empty;
        #endregion

        #region "Device Node Address Settings"
        /// <summary>
        /// Sixteen consecutive node addresses, 0xD0 through 0xDF. ChangeAddress sends the value as
        /// a ushort, so DeviceAddress_DA goes out as 0x00DA.
        /// </summary>
        public enum DeviceAddress { DeviceAddress_D0 = 0XD0,DeviceAddress_D1 = 0XD1,DeviceAddress_D2 = 0XD2,DeviceAddress_D3 = 0XD3,
                                    DeviceAddress_D4 = 0XD4, DeviceAddress_D5 = 0XD5,DeviceAddress_D6 = 0XD6,DeviceAddress_D7 = 0XD7,
                                    DeviceAddress_D8 = 0XD8,DeviceAddress_D9 = 0XD9,DeviceAddress_DA = 0XDA,DeviceAddress_DB = 0XDB,
                                    DeviceAddress_DC = 0XDC, DeviceAddress_DD = 0XDD, DeviceAddress_DE = 0XDE,DeviceAddress_DF = 0XDF  }

        /// <summary>
        /// Maps an index 0 to 15 onto 0xD0 plus that index, e.g. 10 gives DeviceAddress_DA (0xDA)
        /// and 15 gives DeviceAddress_DF.
        /// </summary>
        public static DeviceAddress GetDeviceAddress(byte address)
        {
            DeviceAddress device;
            switch (address)
            {
                case 0:
                    device = DeviceAddress.DeviceAddress_D0;
                    break;

                case 1:
                    device = DeviceAddress.DeviceAddress_D1;
                    break;


                case 2:
                    device = DeviceAddress.DeviceAddress_D2;
                    break;

                case 3:
                    device = DeviceAddress.DeviceAddress_D3;
                    break;

                case 4:
                    device = DeviceAddress.DeviceAddress_D4;
                    break;

                case 5:
                    device = DeviceAddress.DeviceAddress_D5;
                    break;

                case 6:
                    device = DeviceAddress.DeviceAddress_D6;
                    break;

                case 7:
                    device = DeviceAddress.DeviceAddress_D7;
                    break;

                case 8:
                    device = DeviceAddress.DeviceAddress_D8;
                    break;

                case 9:
                    device = DeviceAddress.DeviceAddress_D9;
                    break;

                case 10:
                    device = DeviceAddress.DeviceAddress_DA;
                    break;

                case 11:
                    device = DeviceAddress.DeviceAddress_DB;
                    break;

                case 12:
                    device = DeviceAddress.DeviceAddress_DC;
                    break;

                case 13:
                    device = DeviceAddress.DeviceAddress_DD;
                    break;

                case 14:
                    device = DeviceAddress.DeviceAddress_DE;
                    break;

                case 15:
                    device = DeviceAddress.DeviceAddress_DF;
                    break;


                // Any index above 15 gives DeviceAddress_D0, the same result as index 0, with no
                // error reported.
                default:
                    device = DeviceAddress.DeviceAddress_D0;
                    break;
            }

            return device;
        }
        #endregion

        #region "Relay Status Settings"
        /// <summary>
        /// Backed by ushort so the cast in SetAllRelayModule passes the value to SendFc6 unchanged;
        /// only these three named values can be chosen.
        /// </summary>
        public enum RelayState : ushort
        {
            BothRelayOff = 0X0000,
            RelayA_ON = 0X5555,
            RelayB_ON = 0XAAAA
        }
        #endregion

        #region "Serial Device Login Register Address"
        /// <summary>
        /// Eight consecutive register addresses, 0x58 to 0x5F, passed as the register argument of
        /// SendFc3 by ReadModuleStatus.
        /// </summary>
        public enum Modules : ushort
        {
          Module1 = 0X58,
          Module2 = 0X59,
          Module3 = 0X5A,
          Module4 = 0X5b,
          Module5 = 0X5C,
          Module6 = 0X5D,
          Module7 = 0X5E,
          Module8 = 0X5F
        }
        #endregion

        #region "COMM ITS API Methods"

        
        /// <summary>
        /// Get the list of availabe serial port device.
        /// </summary>
        /// <returns>Retruns string Array of COMS</returns>
        public static string[] GetPortNames()
        {
            // Asks the operating system for port names and leaves modBusTransaction and the
            // message fields untouched.
            return System.IO.Ports.SerialPort.GetPortNames();
        }


        
        /// <summary>
        /// Close the Serial comm port
        /// </summary>
        /// <returns>RETURN TRUE IF PORT COULD BE CLOSED | OR RETURN FALSE IF PORT NOT CLOSED</returns>
        public static bool CloseSerial()
        {
            // Returns Close's result as it is; the status string is copied whether or not the
            // close worked.
            bool isPortClose = modBusTransaction.Close();
            _MessageCommStatus = modBusTransaction.modbusStatus;
            return isPortClose;
        }

        
        /// <summary>
        /// Set the ITS GUI all the relay state
        /// </summary>
        /// <param name="relayState">Relay Type</param>
        public static void SetAllRelayModule(RelayFunction.RelayState relayState)
        {
          
            // Each nested check that fails writes its own message and leaves the method without
            // opening the port.
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    if (modBusTransaction != null)
                    {
                        
                        // Opens the port named in settings; the argument order here is baud rate,
                        // data bits, parity, stop bits.
                        if (modBusTransaction.Open(port.PortName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            // Passed by ref to SendFc6, but its contents are not read afterwards.
                            short[] responseValue = new short[8];
                            // Writes relayState to register 172 of the configured node. The return
                            // value of SendFc6 is ignored, so the caller learns the outcome only
                            // from _MessageCommStatus and _MessagesString.
                            modBusTransaction.SendFc6(settings.DeviceAddress, 172, (ushort)relayState, ref responseValue);
                            _MessagesString = modBusTransaction.SendMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            // Close is only reached when Open succeeded, so a failed open is not
                            // followed by a close.
                            modBusTransaction.Close();
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }
                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";
                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }

        }

        /// <summary>
        /// Change the Server Device Address.
        /// </summary>
        /// <param name="NewAddress">Accepts a new Device Address parameter. </param>
        public static void ChangeAddress(RelayFunction.DeviceAddress NewAddress)
        {
           
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    if (modBusTransaction != null)
                    {

                        if (modBusTransaction.Open(port.PortName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            short[] responseValue = new short[8];
                            // Register 170 of the node at the current settings.DeviceAddress
                            // receives the new address. settings.DeviceAddress itself is not
                            // changed, so later calls still target the old node until
                            // SetDeviceAddress is called.
                            modBusTransaction.SendFc6(settings.DeviceAddress, 170, (ushort)NewAddress, ref responseValue);
                            _MessagesString = modBusTransaction.SendMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            modBusTransaction.Close();
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }
                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";
                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }
        }


        /// <summary>
        /// Read the current device address.
        /// </summary>
        /// <returns></returns>
        public static short ReadDeviceAddress(byte newDeviceAddress)
        {
            // Returned as 0 when any check or the open fails, so 0 can mean failure or a register
            // that really holds 0.
            short address = 0;
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    if (modBusTransaction != null)
                    {

                        if (modBusTransaction.Open(port.PortName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            // Reads register 170 from the node given by the argument rather than
                            // settings.DeviceAddress, so a caller can query a chosen node, e.g.
                            // ReadDeviceAddress(0xD3) asks node 0xD3.
                            modBusTransaction.SendFc3(newDeviceAddress, 170, 1, ref address);
                            _MessagesString = modBusTransaction.ReadMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            modBusTransaction.Close();
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }

                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";
                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }

            return address;
        }

        /// <summary>
        /// Set the ITS Relay module
        /// </summary>
        /// <param name="portName">Comport COM</param>
        /// <param name="relayState">Relay Type value</param>
        public static void SetAllRelayModule(string portName, RelayFunction.RelayState relayState)
        {
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    if (modBusTransaction != null)
                    {

                        // Opens the port passed in, while baud rate, data bits, parity and stop
                        // bits still come from settings.PortSettings; SetAll_ITSRelayModule uses
                        // this overload once for each unit port.
                        if (modBusTransaction.Open(portName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            short[] responseValue = new short[8];
                            modBusTransaction.SendFc6(settings.DeviceAddress, 172, (ushort)relayState, ref responseValue);
                            _MessagesString = modBusTransaction.SendMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            modBusTransaction.Close();
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }
                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";
                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }
        }

        /// <summary>
        /// Returns Reads a value, expecting the value change indicating a module is connected to the Serial Port.
        /// </summary>
        /// <returns>Returns A CONNECTED if a module connected</returns>
        public static short ModuleDetect()
        {
            
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    if (modBusTransaction != null)
                    {

                        // Declared inside the branch, so the value read is returned only after a
                        // successful open; every other path reaches the final return 0.
                        short value = 0;
                        if (modBusTransaction.Open(port.PortName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            // Register 85 is the same register the ModuleDetect(string) overload
                            // reads through ReadRegister.
                            modBusTransaction.SendFc3(settings.DeviceAddress, 85, 1, ref value);
                            _MessagesString = modBusTransaction.ReadMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            modBusTransaction.Close();
                            return value;
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }
                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";

                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }
            
            // Reached only on a failed check or failed open, with _MessagesString holding the
            // reason.
            return 0;
        }

        /// <summary>
        /// Set ITS Module Device Address. Useful when Multiple node use to identy each module.
        /// </summary>
        /// <param name="deviceAddress">New set address.</param>
        /// <returns>Returns TRUE if successfull else FALSE</returns>
        public static bool SetDeviceAddress(byte deviceAddress)
        {
            // Stores any byte, including values outside 0xD0 to 0xDF, with no bus traffic; the
            // result is always true.
            settings.DeviceAddress = deviceAddress;
            return true;
        }

        /// <summary>
        /// Read Device Address of the ITS Relay Module
        /// </summary>
        /// <returns>Device Address</returns>
        public static byte ReadDeviceAddress()
        {
            // Returns the stored address without contacting the device, unlike the
            // ReadDeviceAddress(byte) overload, which reads register 170.
            return settings.DeviceAddress;
        }


        /// <summary>
        /// Returns Reads a value, expecting the value change indicating a module is connected to the Serial Port.
        /// </summary>
        /// <param name="portName">Comport COM</param>
        /// <returns>Returns A CONNECTED if a module connected</returns>
        public static short ModuleDetect(string portName)
        {
            // Same register as ModuleDetect(), but on the named port through the shared
            // ReadRegister helper.
            return ReadRegister(portName, 85);
        }

        /// <summary>
        /// Reads one register of the node at settings.DeviceAddress on the given port; 0 on failure.
        /// </summary>
        private static short ReadRegister(string portName, ushort register)
        {
            // Same check sequence as the public methods; a failure leaves the reason in
            // _MessagesString and returns 0, so callers cannot tell a failure from a register
            // value of 0.
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    if (modBusTransaction != null)
                    {

                        short value = 0;
                        if (modBusTransaction.Open(portName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            modBusTransaction.SendFc3(settings.DeviceAddress, register, 1, ref value);
                            _MessagesString = modBusTransaction.ReadMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            modBusTransaction.Close();
                            // Only this path closes the port and returns the value that was read.
                            return value;
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }
                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";

                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }

            return 0;
        }

        /// <summary>
        /// Returns The Service Status of the Module
        /// </summary>
        /// <param name="value">The register value</param>
        /// <returns></returns>
        private static short GetModuleControlStatus(short value)
        {
            return 0;
        }

        /// <summary>
        /// Converts Hex string to Bit string
        /// </summary>
        /// <param name="hexValue">Accepts value in Hex Format</param>
        /// <returns>RETURN BINARY FORMAT [8] </returns>
        public static string HexToBitConverter(byte hexValue)
        {

            //Convert hex decimal value to string
            string value = Convert.ToString(hexValue, 2);

            //Convert To Bits And Format The Text Up To 8 Decimal Points
            return string.Format("{0:D8}", int.Parse(value));
        }

        /// <summary>
        /// Read the module relay status.
        /// </summary>
        /// <param name="ModuleRegisters">Target Module</param>
        /// <returns></returns>
        public static short ReadModuleStatus(Modules ModuleRegisters)
        {
            // result stays 0 when any check or the open fails, the same value as a status with
            // both bits clear.
            short value = 0,
                result = 0;
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    if (modBusTransaction != null)
                    {

                        if (modBusTransaction.Open(port.PortName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            // The module enum value is the register number, so Module1 reads
                            // register 0x58 and Module8 reads 0x5F.
                            modBusTransaction.SendFc3(settings.DeviceAddress, (ushort)ModuleRegisters, 1, ref value);
                            // BitConverter.GetBytes on a short always gives two bytes; on a
                            // little-endian machine valueBits[0] is the low byte of the register.
                            byte[] valueBits = BitConverter.GetBytes(value);
                            string stringBits = "00";

                            // Always true for a short, so the "00" default is always replaced by
                            // the eight-character string from HexToBitConverter.
                            if (valueBits.Length >= 2)
                            {
                                stringBits = HexToBitConverter(valueBits[0]);
                            }

                            // Takes characters 3 and 4 of the eight-character binary string, which
                            // are bits 4 and 3 of the low byte, read as a number from 0 to 3.
                            // Example: low byte 0x1C gives "00011100", the substring "11" and a
                            // result of 3; low byte 0x08 gives "00001000", the substring "01" and
                            // a result of 1.
                            result = Convert.ToInt16(stringBits.Substring(3, 2), 2);

                            _MessagesString = modBusTransaction.ReadMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            modBusTransaction.Close();
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }

                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";
                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }

            return result;
        }

        /// <summary>
        /// Read the module relay status.
        /// </summary>
        /// <param name="ModuleRegisters">Target Module</param>
        /// <returns></returns>
        public static short ReadModuleStatus(string portName, Modules ModuleRegisters)
        {
            short value = 0,
                  result = 0;
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    if (modBusTransaction != null)
                    {

                        // Same as the overload above, but opens the named port;
                        // ReadModuleStatusAll_ITS calls it for each unit.
                        if (modBusTransaction.Open(portName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            modBusTransaction.SendFc3(settings.DeviceAddress, (ushort)ModuleRegisters, 1, ref value);
                            byte[] valueBits = BitConverter.GetBytes(value);
                            string stringBits = "00";

                            if (valueBits.Length >= 2)
                            {
                                stringBits = HexToBitConverter(valueBits[0]);
                            }

                            result = Convert.ToInt16(stringBits.Substring(3, 2), 2);

                            _MessagesString = modBusTransaction.ReadMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            modBusTransaction.Close();
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }

                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";
                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }

            return result;
        }

        /// <summary>
        ///  Read the module relay status.
        /// </summary>
        /// <param name="modBusTransaction"> Accepts ModBus Class</param>
        /// <param name="portName">Accepts Com Port</param>
        /// <param name="ModuleRegisters">Accepts the specified module.</param>
        /// <returns>Returns the ON/OFF Status of the Relay A and Relay B</returns>
        public static short ReadModuleStatus(ModBusInterface modBusTransaction,string portName, Modules ModuleRegisters)
        {
            short value = 0,
                  result = 0;
            if (settings != null)
            {
                if (settings.PortSettings != null)
                {
                    Comports port = settings.PortSettings;
                    // This parameter hides the static field, so this overload opens, reads and
                    // closes the caller's interface object while still writing the shared static
                    // message fields.
                    if (modBusTransaction != null)
                    {

                        if (modBusTransaction.Open(portName, port.Baudrate, port.DataBits, port.PortParity, port.PortStopBits))
                        {
                            modBusTransaction.SendFc3(settings.DeviceAddress, (ushort)ModuleRegisters, 1, ref value);
                            byte[] valueBits = BitConverter.GetBytes(value);
                            string stringBits = "00";

                            if (valueBits.Length >= 2)
                            {
                                stringBits = HexToBitConverter(valueBits[0]);
                            }

                            result = Convert.ToInt16(stringBits.Substring(3, 2), 2);

                            _MessagesString = modBusTransaction.ReadMessagesString;
                            _MessageCommStatus = modBusTransaction.modbusStatus;
                            modBusTransaction.Close();
                        }
                        else
                        {
                            _MessagesString = "Error: Serial Port Open Initialization Failed.";
                        }
                    }
                    else
                    {
                        _MessagesString = "Error: ModBus Class Not Initialized.";
                    }

                }
                else
                {
                    _MessagesString = "Error: Serial Port Settings is empty.";

                }
            }
            else
            {
                _MessagesString = "Error: ITS GUI Settings is empty.";
            }

            return result;
        }
        #endregion

        #region "COMM ITS API Methods For Multiple Connection"


        /// <summary>
        /// Close all the ports opened.
        /// </summary>
        /// <returns>Returns TRUE If All ports Closed</returns>
        public static bool CloseAllSerial()
        {
            // Calls CloseSerial once on the shared interface, so it gives the same result as
            // CloseSerial.
            return CloseSerial();
        }

        /// <summary>
        /// Set All the Relay depending on the com port and settings loaded
        /// </summary>
        /// <param name="relayState">Accepts a Relay value State</param>
        /// 
        public static void SetAll_ITSRelayModule(RelayFunction.RelayState relayState)
        {
            // Only the first unit's IsUnitActive flag selects the mode; once it is true, every
            // unit with a usable port assignment is written, whatever its own flag says.
            Comports port = settings.PortSettings;
            if (port.UnitsInfo[0].IsUnitActive == true)
            {
                foreach (UnitInformation item in port.UnitsInfo)
                {
                    // Skips placeholder assignments: "SELECT" in any letter case, an empty string,
                    // or a single space. For example "select" is skipped and "COM3" is used.
                    if ((item.PortAssignment.ToUpper() == "SELECT" || item.PortAssignment == string.Empty) || item.PortAssignment == " ")
                    {
                        continue;
                    }
                    // Each listed port is opened and closed in turn, so two units that share a
                    // port are written twice.
                    SetAllRelayModule(item.PortAssignment, relayState);
                }
            }
            else
            {
                // The first unit is inactive, so one write goes out through the port named in
                // settings.PortSettings.
                SetAllRelayModule( relayState);
            }

        }

        /// <summary>
        /// Read if the Relay A and Relay B still operating state
        /// </summary>
        /// <returns>Returns A value on success else ZERO ON FAIL</returns>
        public static short ReadAll_ITSRelayStatus()
        {
            // Reads register 172, the same register SetAll_ITSRelayModule writes the relay state
            // to.
            return ReadAll_ITSUnits(portName => ReadRegister(portName, 172));
        }

        /// <summary>
        /// Reads every unit the way SetAll_ITSRelayModule writes them: each assigned port, or the
        /// configured port when the first unit is inactive. Returns the first non-zero answer.
        /// </summary>
        private static short ReadAll_ITSUnits(Func<string, short> readUnit)
        {
            // Uses the same unit selection as SetAll_ITSRelayModule, so reads go to the same ports
            // that writes went to.
            Comports port = settings.PortSettings;
            if (port.UnitsInfo[0].IsUnitActive == true)
            {
                foreach (UnitInformation item in port.UnitsInfo)
                {
                    if ((item.PortAssignment.ToUpper() == "SELECT" || item.PortAssignment == string.Empty) || item.PortAssignment == " ")
                    {
                        continue;
                    }
                    // Readers return 0 on failure, so a failed unit does not stop the search.
                    // Example: if COM3 gives 0 and COM4 gives 0x5555, the result is 0x5555 and no
                    // later unit is read.
                    short value = readUnit(item.PortAssignment);
                    if (value != 0)
                        return value;
                }
                // 0 here means that no listed unit returned a non-zero value, whether it failed or
                // really read 0.
                return 0;
            }
            // Falls back to the port in settings.PortSettings, matching the else branch of
            // SetAll_ITSRelayModule.
            return readUnit(port.PortName);
        }

        /// <summary>
        /// Returns Reads a value, expecting the value change indicating a module is connected to the Serial Port.
        /// </summary>
        /// <returns>Returns If a single module connected</returns>
        public static short ModuleDetectAll_ITS()
        {
            // The method group resolves to the ModuleDetect(string) overload, because
            // ReadAll_ITSUnits needs a function from port name to short.
            return ReadAll_ITSUnits(ModuleDetect);
        }

        
        /// <summary>
        /// Get the Modules Status of a Specific Module
        /// </summary>
        /// <param name="ModuleRegisters">Enum Value of a Modules</param>
        /// <returns></returns>
        public static short ReadModuleStatusAll_ITS(Modules ModuleRegisters)
        {
            // Each unit gives 0 to 3 from ReadModuleStatus; the first non-zero result is returned,
            // so a unit with both bits clear is passed over.
            return ReadAll_ITSUnits(portName => ReadModuleStatus(portName, ModuleRegisters));
        }
        #endregion

    }

    public class Settings : XDb.XDbBase
    {
        public Settings()
        {
            // Defaults to 0xD0, the address GetDeviceAddress gives for index 0.
            DeviceAddress = (byte)RelayFunction.DeviceAddress.DeviceAddress_D0;
            // A fresh Comports instance, so the null check on PortSettings only fails if a caller
            // sets it to null.
            PortSettings = new Comports();
            StartTime = "00:00:00";  
            // Each of the four timer settings starts at 12 * 60 = 720; no code in this file reads
            // the timers or StartTime.
            TimerSetting1 = 12 * 60;
            TimerSetting2 = 12 * 60;
            TimerSetting3 = 12 * 60;
            TimerSetting4 = 12 * 60;
        }
        public Comports PortSettings { get; set; }
        public byte DeviceAddress { get; set; }
        public long TimerSetting1 { get; set; }
        public long TimerSetting2 { get; set; }
        public long TimerSetting3 { get; set; }
        public long TimerSetting4 { get; set; }
        public string StartTime { get; set; }
        /// <summary>
        /// Left at its default of false by the constructor.
        /// </summary>
        public bool IsStartTimeEnable { get; set; }
    } 

}
