using System;
using CytaLio.ModbusProtocol;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;

namespace CytaLio.ComInterface
{
    /// <summary>
    /// Modbus TCP/IP 
    /// </summary>
    public class DeviceTCPIP : ICommInterface
    {
        //Variables
        private Socket modbusTCPDevice;
        private byte[] modbusTCPDefaultPacketData;
        private IPEndPoint IPEndPointDefault;
        public string errMessage = string.Empty;


        /// <summary>
        /// Initialize Modbus TCP/IP
        /// </summary>
        public DeviceTCPIP()
        {
            // Fixed start of the Modbus TCP (MBAP) header: transaction id 0x0001, then protocol id
            // 0x0000, both big-endian. Every request reuses transaction id 1.
            modbusTCPDefaultPacketData = new byte[] { 0, 1, 0, 0 };
            Settings = new TCPIPSettings();
            
        }

        ~DeviceTCPIP()
        {
           
        }
        #region "Properties"
        /// <summary>
        /// Error Message
        /// </summary>
        public String ErrMessage { get { return errMessage; } set { errMessage = value; } }

        public TCPIPSettings Settings { get; set; }

        /// <summary>
        /// Indicate if the TCP device is connected
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Inidcate if the TCP device has error.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// TCPIP Error Code
        /// </summary>
        public byte ErrorCode { get; set; }

        /// <summary>
        /// Get the last send message.
        /// </summary>
        public string SendMessagesString { get; set; }

        /// <summary>
        /// Get the last read information message.
        /// </summary>
        public string ReadMessagesString { get; set; }
        #endregion

        #region "Methods"

        /// <summary>
        /// Initialize the TCP socket connection
        /// </summary>
        /// <returns>TRUE IF SUCCESS. FALSE IF FAIL.</returns>
        public bool Initialized()
        {
            // status stays true when the socket is already connected or when Settings is null.
            // Check IsConnected to know whether a connection exists.
            bool status = true;
            try
            {
                if (modbusTCPDevice == null)
                {
                    modbusTCPDevice = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }

                if (!modbusTCPDevice.Connected)
                {
                    // A socket that is bound but not connected is closed and replaced by a fresh one
                    // rather than reconnected.
                    if(modbusTCPDevice.IsBound)
                    {
                        modbusTCPDevice.Close();
                        modbusTCPDevice = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    }

                    if (Settings != null)
                    {
                        // The endpoint is built once, so later changes to Settings.IpAddress or
                        // Settings.Port are not picked up by this instance. A malformed IpAddress
                        // throws FormatException, caught below.
                        if (IPEndPointDefault == null)
                            IPEndPointDefault = new IPEndPoint(IPAddress.Parse(Settings.IpAddress), Settings.Port);

                        Console.WriteLine(string.Format("TCP IP Address: {0} | Port: {1}", Settings.IpAddress, Settings.Port));
                        modbusTCPDevice.Connect(IPEndPointDefault);
                        // These 1000 ms timeouts are set after Connect, so they govern Send and
                        // Receive but not the connect itself.
                        modbusTCPDevice.SendTimeout = 1000;
                        modbusTCPDevice.ReceiveTimeout = 1000;
                        IsConnected = modbusTCPDevice.Connected;
                    }


                }
            }
            catch (Exception ex)
            {
                status = false;
                ErrMessage = "TCP Socket initialization failed." + ex.Message;
                IsError = true;
                IsConnected = false;
            }
            return status;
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
            bool status = true;
            List<byte> tcpIPRequest;
            try
            {
                tcpIPRequest = new List<byte>();
                tcpIPRequest.AddRange(modbusTCPDefaultPacketData);


                if (WriteArray != null)
                {
                    // The MBAP length field counts every byte that follows it, which here is the
                    // whole WriteArray. As a ushort, it wraps for arrays of 65536 bytes or more.
                    ushort size = (ushort)WriteArray.Length;
                    byte[] arraySize = BitConverter.GetBytes(size);
                    // BitConverter gives the low byte first on a little-endian host; reversing
                    // puts the high byte first, as the header field expects. Example: a 6-byte
                    // WriteArray adds 0x00 0x06.
                    tcpIPRequest.AddRange(arraySize.Reverse<byte>());
                    tcpIPRequest.AddRange(WriteArray);

                    if (modbusTCPDevice != null)
                    {
                        nbrWritten = modbusTCPDevice.Send(tcpIPRequest.ToArray());
                    }
                    else
                    {
                        status = false;
                        ErrMessage = ErMsg = "TCP Socket not initialized.";
                        IsError = true;
                    }
                }
                else
                {
                    status = false;
                    ErrMessage = ErMsg = "Write Data Byte Empty.";
                    IsError = true;
                }
            }
            catch (Exception Ex)
            {
                status = false;
                ErrMessage = ErMsg = Ex.Message;
                IsError = true;
            }
            return status;
        }

        /// <summary>
        /// Send reading request response for the slave device.
        /// </summary>
        /// <param name="response">Accepts reference response data in a from a slave</param>
        /// <param name="ErMsg">Accepts error meesage if is there</param>
        /// <returns>Returns TRUE if response from a device. Returns FALSE if no response or an error is encountered.</returns>
        public bool Read(ref byte[] response, ref string ErMsg)
        {
            bool status = true;
            // Leaves room for the six header bytes ahead of the expected reply. response must be
            // non-null, because its Length is read outside the try and a null throws to the
            // caller.
            byte[] tcpIPResponse = new byte[response.Length + 6];
            try
            {
                if (modbusTCPDevice != null)
                {
                    // The reply may come in several segments: receive until the count of bytes the
                    // header's length field gives has come (a short exception reply ends there).
                    int received = 0;
                    int expected = tcpIPResponse.Length;
                    do
                    {
                        int count = modbusTCPDevice.Receive(tcpIPResponse, received, tcpIPResponse.Length - received, SocketFlags.None);
                        if (count == 0)
                            break;
                        received += count;
                        if (received >= 6)
                            expected = Math.Min(tcpIPResponse.Length, 6 + ((tcpIPResponse[4] << 8) | tcpIPResponse[5]));
                    }
                    while (received < expected);

                    if (tcpIPResponse != null)
                    {
                        // A reply shorter than the Modbus TCP header or than its length field is an
                        // error: a peer that closed the connection gives 0 bytes.
                        if (received > 6 && received >= expected)
                        {
                            List<byte> responseData = new List<byte>();
                            // Drops the six header bytes and replaces response with a new array of
                            // its original length.
                            for (int i = 6; i < tcpIPResponse.Length; i++)
                            {
                                responseData.Add(tcpIPResponse[i]);
                            }

                            response = responseData.ToArray();
                        }
                        else
                        {
                            status = false;
                            ErrMessage = ErMsg = "TCP Response Data Length Incorret.";
                            IsError = true;
                        }
                    }
                }
                else
                {
                    status = false;
                    ErrMessage = ErMsg = "TCP Socket not initialized.";
                    IsError = true;
                }
            }
            catch (Exception Ex)
            {
                status = false;
                ErrMessage = ErMsg = Ex.Message;
                IsError = true;
            }
            return status;

        }
        
        /// <summary>
        /// Get a response from a specified slave device.
        /// </summary>
        /// <param name="writeArray">Accepts the packet command to send a Slave Device</param>
        /// <param name="readArray">Accepts reference response data in a from a slave</param>
        /// <param name="errorMessage">Accepts reference string to obtain the error message</param>
        /// <param name="timeIntervalms">Accepts delay time to each request in miliseconds</param>
        /// <returns>Returns TRUE if send request and receive a response from the slave device.. Returns FALSE if no response or an error is encountered.</returns>
        public bool SendRequest(byte[] writeArray, ref byte[] readArray, ref string errorMessage, int timeIntervalms = 10)
        {

            int _nbrWritten = 0;
            bool status = true;
            // The field is cleared first, so it tells of this request alone.
            errMessage = string.Empty;
            try
            {
                if (IsConnected)
                {
                    if (Write(writeArray, ref _nbrWritten, ref errorMessage))
                    {


                        if (!Read(ref readArray, ref errorMessage))
                        {
                            status = false;
                            errMessage = "TCP Device Get Request Response Failed.";
                            IsError = true;
                        }
                    }
                    else
                    {
                        status = false;
                        errMessage = "Send TCP Device Request Failed.";
                        IsError = true;
                    }
                }
                else
                {
                    status = false;
                    IsError = true;
                    errMessage = "TCP Device Port Not Connected.";
                }
                // errorMessage is overwritten with the errMessage field on exit, empty after success.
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
        /// Close the TCP socket
        /// </summary>
        public void Uninitialized()
        {

            if (modbusTCPDevice != null)
            {
                try
                {
                    modbusTCPDevice.Close();
                    IsConnected = false;
                    IsError = false;

                }
                catch (Exception Ex)
                {
                    errMessage = Ex.Message;
                    IsError = true;
                }
            }
        }
        #endregion
    }
}

namespace CytaLio
{
    public class TCPIPSettings
    {
        public TCPIPSettings()
        {
            IpAddress = "192.168.2.100";
            // 502 is the standard Modbus TCP port.
            Port = 502;

        }
        public string IpAddress { get; set; }
        public int Port { get; set; }

    }
}
