using System;
using System.IO.Ports;
using System.Timers;
using System.Linq;



namespace CytaLio.ComInterface
{
    /// <summary>
    /// Modbus RTU
    /// </summary>
    public class DeviceRS485 : ICommInterface
    {
        //Variables
        private SerialPort serialPort = new SerialPort();
        private string errMessage = string.Empty;

        #region "Constructors"
        /// <summary>
        /// Initialize Modbus RTU
        /// </summary>
        public DeviceRS485()
        {

        }
        
        ~DeviceRS485()
        {
       
        } 
        #endregion


        #region "Properties"
        /// <summary>
        /// Error Message
        /// </summary>
        public String ErrMessage { get { return errMessage;} set { errMessage = value;} }

        /// <summary>
        /// Indicate if the Serial Device Port is connected
        /// </summary>
        public Boolean IsConnected { get; set; }

        /// <summary>
        /// Inidcate if the serial device has error.
        /// </summary>
        public Boolean IsError { get; set; }

        /// <summary>
        /// Serial port settings used to open the port
        /// </summary>
        public Comports PortSettings { get; set; }

        #endregion

        #region "Methods"

        /// <summary>
        /// Initialize the Serial Device Port
        /// </summary>
        /// <returns>Boolean - TRUE IF SUCCESS. FALSE IF FAIL.</returns>
        public bool Initialized()
        {
            try
            {
                // A fresh SerialPort replaces the field on every call; the instance it held before
                // is closed first.
                if (serialPort.IsOpen) serialPort.Close();
                serialPort = new SerialPort();
                if (PortSettings != null)
                {
                     // enableAsync is passed as false; every other line parameter and both
                     // timeouts come from PortSettings.
                     IsConnected = OpenPort(PortSettings.PortName, ref errMessage,
                                                                      PortSettings.Baudrate,
                                                                      PortSettings.PortParity,
                                                                      PortSettings.DataBits,
                                                                      PortSettings.PortStopBits,
                                                                      false,
                                                                      PortSettings.WriteTimeOut,
                                                                      PortSettings.ReadTimeOut);
                   
                    
                    IsError = !IsConnected;
                }
                else
                {
                    IsConnected = false;
                    IsError = true;
                    errMessage = "PortSettings equal to null. Please set value on this property first, before Initializing this device.";
                }
                
            }
            catch(Exception Ex)
            {

                IsError = true;
                errMessage = Ex.Message;
            }

            Console.WriteLine(errMessage);
            return IsConnected;
           
        }

        /// <summary>
        /// Send packet to a slave device
        /// </summary>
        /// <param name="WriteArray">Accepts the packet command to send a Slave Device</param>
        /// <param name="nbrWritten">Accepts reference integer to write the number of writen byte</param>
        /// <param name="ErMsg">Accepts reference string to obtain the error message</param>
        /// <returns>Returns TRUE if the packet command was send. Otherwise it will return FALSE</returns>
        public bool Write(byte[] WriteArray, ref int nbrWritten, ref string ErMsg)
        {
            // WriteArray must be non-null: Count() runs outside the try, so a null throws to the
            // caller.
            nbrWritten = WriteArray.Count();
            try
            {
                serialPort.Write(WriteArray, 0, WriteArray.Count());
            }
            catch (Exception Ex)
            {

                IsError = true;
                ErMsg = string.Format("Communication Port {0} was either not opened or instance not created.", serialPort.PortName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Send reading request response for the slave device.
        /// </summary>
        /// <param name="response">Accepts reference response data in a from a slave</param>
        /// <param name="ErMsg">Accepts error meesage if is there</param>
        /// <returns>Returns TRUE if response from a device. Returns FALSE if no response or an error is encountered.</returns>
        public bool Read(ref byte[] response, ref string ErMsg)
        {
            try
            {
                for (int i = 0; i < response.Length; i++)
                {
                    // Each ReadByte waits up to ReadTimeout. A timeout on any byte fails the whole
                    // read, and bytes already stored stay in response.
                    response[i] = (byte)serialPort.ReadByte();
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error: " + Ex.Message);
                IsError = true;
                ErMsg = string.Format("Communication Port {0} was either not opened or instance not created.", serialPort.PortName);
                return false;
            }
            return true;

        }


        
        public bool ReadArray(ref byte[] response, ref string ErMsg)
        {
            
            try
            {
               // SerialPort.Read returns once at least one byte is available and may deliver fewer
               // than response.Length bytes: it is called again until the whole reply has come. A
               // ReadTimeout without a byte fails the read.
               int nbr = 0;
               while (nbr < response.Length)
               {
                   nbr += serialPort.Read(response, nbr, response.Length - nbr);
               }
                Console.WriteLine("Error Number: " + nbr);
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error: " + Ex.Message);
                IsError = true;
                ErMsg = string.Format("Communication Port {0} was either not opened or instance not created.", serialPort.PortName);
                return false;
            }
            return true;
        }



        /// <summary>
        /// Read information from a slave device.
        /// </summary>
        /// <param name="ReadArray">Accepts reference array to parse data</param>
        /// <param name="nbrToRead">Accepts reference integer to read the data size expected from a slave device</param>
        /// <param name="BytesRead">Accepts reference unsigned integer to get the total byte read from a slave device</param>
        /// <param name="ErMsg">Accepts the reference string where error messages will be notified when any</param>
        /// <returns>Returns TRUE if read a response from a slave device. Otherwise it will return FALSE</returns>
        public bool Read(ref byte[] ReadArray, ref int nbrToRead, ref uint BytesRead, ref string ErMsg)
        {
            try
            {
                // Replaces the caller's array with a new one of nbrToRead bytes. With nbrToRead 0,
                // nothing is read and the check below reports no response. A negative count throws
                // inside the try and returns false.
                ReadArray = new byte[nbrToRead];
                for (int i = 0; i < nbrToRead; i++)
                {
                    ReadArray[i] = (byte)serialPort.ReadByte();
                }
                BytesRead = Convert.ToUInt32(ReadArray.Length);
            }
            catch (Exception Ex)
            {
                IsError = true;
                ErMsg = string.Format("Communication Port {0} was either not opened or instance not created.", serialPort.PortName);
                return false;
            }

            if (BytesRead <= 0)
            {
                IsError = true;
                ErMsg = string.Format("Communication Port {0} did not send a response.\\t\\r Be sure the Port is correct and the message sent was correct.", serialPort.PortName);
                return false;
            }
            return true;

        }


        /// <summary>
        /// Get a response from a specified slave device.
        /// </summary>
        /// <param name="writeArray">Accepts the packet command to send a Slave Device</param>
        /// <param name="readArray">Accepts reference response data in a from a slave</param>
        /// <param name="errorMessage">Accepts reference string to obtain the error message</param>
        /// <param name="timeIntervalms">Accepts delay time to each request in miliseconds</param>
        /// <returns>Returns TRUE if send request and receive a response from the slave device.. Returns FALSE if no response or an error is encountered.</returns>
        public bool SendRequest(byte[] writeArray,ref byte[] readArray ,ref  string errorMessage, int timeIntervalms = 10)
        {

            int _nbrWritten = 0;
            bool status = true;
            // The field is cleared first, so it tells of this request alone.
            errMessage = string.Empty;
            try
            {
                if (IsConnected)
                {
                    // Discards leftover bytes so a late reply from an earlier exchange is not read
                    // as this one's response.
                    ClearBuffer();

                    if (Write(writeArray, ref _nbrWritten, ref errorMessage))
                    {

                        // Gives the device timeIntervalms (default 10) to start replying before
                        // reading begins.
                        System.Threading.Thread.Sleep(timeIntervalms);
                        System.Console.WriteLine("SEND SERIAL REQUEST [WRITE | READ] TIME INTERVAL =  " + timeIntervalms);
                        // Read fills exactly readArray.Length bytes, so the caller must size
                        // readArray to the expected reply.
                        if (!Read(ref readArray, ref errorMessage))
                        {
                            status = false;
                            errMessage = "Serial Device Get Request Response Failed.";
                        }
                    }
                    else
                    {
                        status = false;
                        errMessage = "Send Serial Device Request Failed.";
                    }
                }
                else
                {
                    status = false;
                    errMessage = "Serial Device Port Not open.";
                }
                errorMessage = errMessage;
            }
            catch (Exception ex)
            {
                IsError = true;
                errorMessage = errMessage = ex.Message;
                status = false;
            }
           
            return status;
               
        }

        
        public bool SendRequestForRecord(byte[] writeArray, ref byte[] readArray, ref string errorMessage, int timeIntervalms = 10)
        {

            int _nbrWritten = 0;
            bool status = true;
            // The field is cleared first, so it tells of this request alone.
            errMessage = string.Empty;
            try
            {
                if (IsConnected)
                {
                    ClearBuffer();

                    if (Write(writeArray, ref _nbrWritten, ref errorMessage))
                    {

                        System.Threading.Thread.Sleep(timeIntervalms);

                        if (!ReadArray(ref readArray, ref errorMessage))
                        {
                            status = false;
                            errMessage = "Serial Device Get Request Response Failed.";
                        }
                    }
                    else
                    {
                        status = false;
                        errMessage = "Send Serial Device Request Failed.";
                    }
                }
                else
                {
                    status = false;
                    errMessage = "Serial Device Port Not open.";
                }
                errorMessage = errMessage;
            }
            catch (Exception ex)
            {
                IsError = true;
                errorMessage = errMessage = ex.Message;
                status = false;
            }

            return status;

        }


        /// <summary>
        /// Uninitialize the Serial Port
        /// </summary>
        public void Uninitialized()
        {
            ClosePort(ref errMessage);
        }

        /// <summary>
        /// Clear the COM port and remove the data from its buffer
        /// </summary>
        /// <returns>Returns TRUE</returns>
        public bool ClearBuffer()
        {
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
           
            return true;
        }

        /// <summary>
        /// Get the available serial ports
        /// </summary>
        /// <returns>String Array of COM Ports</returns>
        public static string[] GetPortNames()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        /// <summary>
        /// Find the specified port.
        /// </summary>
        /// <param name="PortName"></param>
        /// <param name="ErMsg"></param>
        /// <param name="BaudRate"></param>
        /// <param name="NumberOfBits"></param>
        /// <returns></returns>
        public bool FindPort(string PortName, ref string ErMsg, uint BaudRate, StopBits NumberOfBits = StopBits.Two)
        {
            string[] AllPorts = SerialPort.GetPortNames();
            Array.Sort(AllPorts);
            bool bStatus = false;

            // serialPort is replaced before the search, whether or not a match is found; a port
            // opened earlier is closed first.
            if (serialPort.IsOpen) serialPort.Close();
            serialPort = new SerialPort();

            try
            {
                foreach (string currentPortName in AllPorts)
                {
                    // Exact, case-sensitive match against the names the system reports. The port
                    // is configured here (8 data bits, no parity, no handshake, 250 ms read
                    // timeout) but not opened.
                    if (currentPortName == PortName)
                    {

                        if (serialPort.IsOpen) serialPort.Close();

                        serialPort.BaudRate = Convert.ToInt32(BaudRate);
                        serialPort.StopBits = NumberOfBits;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.Handshake = Handshake.None;

                        //Set the Port found and store the value to global variable PortName
                        serialPort.PortName = currentPortName;
                        serialPort.ReadTimeout = 250;
                        serialPort.WriteTimeout = 1000;

                        bStatus = true;
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                ErMsg = string.Format("Problem Finding Serial Port Device.\\t\\r Error Code: {0}", Ex.Message);
                return false;
            }

            if (bStatus == false)
                ErMsg = string.Format("Port {0} was not found.\\t\\rPlease Select a different COM.", PortName);

            return (bStatus);

        }

        /// <summary>
        /// Determines if the com port is open.
        /// </summary>
        /// <param name="ErMsg"></param>
        /// <returns></returns>
        public bool IsOpen(ref string ErMsg)
        {

            if (serialPort == null)
            {
                IsError = true;
                ErMsg = "COM port not Found.";
                return false;
            }
            else
            {
                //If port is open, returns true else false.
                return (serialPort.IsOpen);
            }
        }

        /// <summary>
        /// Open the serial port and set this instance
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="ErMsg"></param>
        /// <param name="BaudRate"></param>
        /// <param name="NumberOfBits"></param>
        /// <returns></returns>
        private bool OpenPort(String portName, ref string ErMsg, int BaudRate = 115200, Parity parity = Parity.Even, int databits = 8, StopBits NumberOfBits = StopBits.One, Boolean enableAsync = true, int writeTimeout = 1000, int readTimeout = 1000)
        {
            try
            {
                // An already open port returns true without applying the new settings, so changing
                // settings requires ClosePort first.
                if (!serialPort.IsOpen)
                {

                    serialPort.PortName = portName;
                    serialPort.ReadTimeout = readTimeout;
                    serialPort.WriteTimeout = writeTimeout;
                    serialPort.BaudRate = BaudRate;
                    serialPort.StopBits = NumberOfBits;

                    serialPort.Parity = parity;
                    serialPort.DataBits = databits;

                    
                    serialPort.Open();
                    if (serialPort.IsOpen)
                    {
                        IsError = false;
                        return true;
                    }
                }
                else
                {
                    IsError = false;
                    ErMsg = portName + " already opened";
                    return true;
                }


            }
            catch (Exception ex)
            {
                IsError = true;
                ErMsg = string.Format("Error: {0}", ex.Message);
                System.Console.WriteLine(ErMsg);
                return false;
            }
            // Reached only when Open returned without the port reporting open.
            IsError = true;
            ErMsg = string.Format("Problem Opening the port. Check that {0} is the correct Port.", serialPort.PortName);
            return false;

        }

        /// <summary>
        /// Close the Serial Port
        /// </summary>
        /// <param name="ErMsg"></param>
        /// <returns></returns>
        private bool ClosePort(ref string ErMsg)
        {
            try
            {
                // Closing a port that is not open falls through to the failure path and returns
                // false.
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                    if (!serialPort.IsOpen)
                    {
                        IsError = false;
                        return true;
                    }

                }

            }
            catch (Exception Ex)
            {
                IsError = true;
                ErMsg = string.Format("Communication port {0} Threw an exception with the error: {1}", serialPort.PortName, Ex.Message);
                return false;
            }

            IsError = true;
            ErMsg = string.Format("Problem Closing the port. Check that {0} is the correct Port.", serialPort.PortName);
            return false;
        }

        private void OnTimedEvent(Object Source, ElapsedEventArgs e)
        {

        }

        /// <summary>
        /// Dispose com port
        /// </summary>
        public void DisposeCOM()
        {
            try
            {
                if (serialPort.IsOpen) serialPort.Close();
                // A disposed SerialPort cannot be reopened; Initialized or FindPort must create a
                // new one before further use.
                serialPort.Dispose();
            }
            catch (Exception Ex)
            {
                IsError = true;
                errMessage = Ex.Message;
            }
        }
        
        /// <summary>
        /// Convert bytes to a hex string
        /// </summary>
        /// <param name="bytesValue"></param>
        /// <returns></returns>
        private string GetBytesString(Byte[] bytesValue)
        {

            string strValue = string.Empty;
            if (bytesValue.Length > 0)
            {
                foreach(byte item in bytesValue)
                {
                    // Example: { 0x0A, 0xFF } gives "0A FF ", with a trailing space.
                    strValue += item.ToString("X").PadLeft(2, '0') + " ";
                }
            }

            return strValue;

        }

        #endregion




    }
}
