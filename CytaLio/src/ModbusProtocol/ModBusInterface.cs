/*
 * Builds Modbus request frames, sends them over the static DataCom link and checks the replies,
 * for a program that reads and writes device registers and file records. Each public request
 * method clears the status and log strings, builds a frame with one BuildMessage overload and
 * sends it through DataCom.SendRequest, most of them in a retry loop bounded by maxCommandRetry.
 * It then tests the exception bit and the CRC before decoding the reply. A CRC-16 with the 0xA001
 * polynomial is added only when DataCom.DeviceComType is RS485; on other link types frames go
 * without it, and a reply counts as good unless DataCom.isError is set. Results reach callers
 * through ref arguments, the bool return, and the shared strings modbusStatus, SendMessagesString,
 * ReadMessagesString and ErrorMessageLog, which the next call overwrites.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Collections.Generic;

namespace CytaLio.ModbusProtocol
{
    //Modbus uses a cross-platform binary protocol that has been adapted for use over serial lines 
    //by adding a checksum that covers the entire message.
    public class ModBusInterface
    {
        /// <summary>
        /// Outcome text of the last request, Open or Close. Each request method clears it first.
        /// DataCom.SendRequest also receives it by reference and may write into it.
        /// </summary>
        public string modbusStatus;

        public enum DataAccess
        {
            Input_Discrete,
            Coils,
            Input_Registers,
            Holding_Registers
        }

        public bool IsConnected = false;
        public bool blnDataReady = false;
        private bool blnTimeOut = false;

        /// <summary>
        /// Upper bound on how many times the retry loops send one frame while DataCom.isError stays
        /// set. The loop body always runs once, so 0 and 1 both mean a single attempt, and the
        /// default of 5 means at most five.
        /// </summary>
        public int maxCommandRetry = 5;
        /// <summary>
        /// Hex dump of the last frame sent, prefixed "TX: ". SendRequest and Func20_ReadFileRecord
        /// also append the reply here as an "RX: " line. The other request methods write the reply
        /// to ReadMessagesString instead.
        /// </summary>
        public string SendMessagesString = string.Empty;
        public string ReadMessagesString = string.Empty;
        /// <summary>
        /// Reset to empty at the start of each request method, then grown by lines that each start
        /// with Environment.NewLine, so a non-empty value begins with a line break.
        /// </summary>
        public string ErrorMessageLog = string.Empty;

        /// <summary>
        /// Function-code byte placed at index 1 of most frames. DirectSerialWrite (0x00) only
        /// selects the DirectSerialWrite path in Write, and that path's frame carries no
        /// function-code byte.
        /// </summary>
        public enum FunctionCode : byte
        {
            DirectSerialWrite = 0x00,
            ReadHoldingRegisters = 0x3,
            ReadInputRegister = 0x04,
            WriteSingleCoil = 0x05,
            WriteSingleRegister = 0x06,
            WriteMultipleRegister = 0x10,
            /// <summary>
            /// Decimal 20 and 21, i.e. 0x14 and 0x15.
            /// </summary>
            ReadFileRecord = 20,
            /// <summary>
            /// Selects the write branch of the file-record BuildMessage overload, which sizes each
            /// record as Length * 2 + 7 bytes.
            /// </summary>
            WriteFileRecord = 21
        }

        public ModBusInterface()
        {

        }

        ~ModBusInterface()
        {

        }
        /// <summary>
        /// Reads and writes maxCommandRetry directly, so the property and the field always hold the
        /// same value.
        /// </summary>
        public int RetryLimit
        {
            get { return maxCommandRetry; }
            set { maxCommandRetry = value; }
        }
        /// <summary>
        /// Computes the Modbus CRC-16 over every byte except the last two, which callers reserve
        /// for the CRC itself. It starts at 0xFFFF and XORs each byte into the low half. It then
        /// shifts right eight times, XORing 0xA001 whenever the bit shifted out was 1. For 01 03 00
        /// 00 00 01 plus two placeholder bytes the result is 84 0A. With fewer than three bytes no
        /// byte is summed, and both CRC bytes become 0xFF.
        /// </summary>
        private void GetCRC(byte[] message, ref byte[] CRC)
        {
            //Function to calculate CRC
            ushort CRCFull = 0xFFFF;
            char CRCLSB;

            for (int i = 0; i < (message.Length) - 2; i++)
            {
                // First step of the example above: 0xFFFF ^ 0x01 gives 0xFFFE.
                CRCFull = (ushort)(CRCFull ^ message[i]);

                for (int j = 0; j < 8; j++)
                {
                    // Captures the bit about to leave. From 0xFFFE, the first pass sees 0 and only
                    // shifts to 0x7FFF. The second sees 1, shifts to 0x3FFF and XORs to 0x9FFE.
                    CRCLSB = (char)(CRCFull & 0x0001);
                    // The 0x7FFF mask clears bit 15 after the shift, so the top bit is always zero
                    // before the conditional XOR.
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);

                    if (CRCLSB == 1)
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                }
            }
            // CRC[1] takes the high byte and CRC[0] the low byte. Every builder writes CRC[0]
            // before CRC[1] and CheckResponse compares them in that order, so the low byte travels
            // first.
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }

        /// <summary>
        /// Produces a four-byte frame, address and type followed by two zero bytes, on both link
        /// types.
        /// </summary>
        private void BuildMessage(byte address, byte type, ref byte[] message)
        {
            if (DataCom.DeviceComType == DataCom.ComType.RS485)
            {
                byte[] CRC = new byte[2];

                message = new byte[4];

                message[0] = address;
                message[1] = type;

                this.GetCRC(message, ref CRC);

                if (message.Length > 6)
                {
                    message[message.Length - 1] = CRC[1];
                    message[message.Length - 2] = CRC[0];
                }
            }
            else
            {
                message = new byte[4];
                message[0] = address;
                message[1] = type;
            }
        }
        /// <summary>
        /// Frame for DirectSerialWrite: address, the 16-bit register address big-endian, then
        /// dataBytes unchanged, with no function-code byte. A null dataBytes adds nothing. Example:
        /// address 0x05, regAddress 0x0102 and data {0xAA} give 05 01 02 AA, followed by the CRC on
        /// RS485.
        /// </summary>
        private void BuildMessage(byte address, ushort regAddress, byte[] dataBytes, ref byte[] message)
        {
            byte[] CRC = new byte[2];
            List<byte> messageList = new List<byte>();
            message = new byte[4];

            messageList.Add(address);
            messageList.Add((byte)(regAddress >> 8));
            messageList.Add((byte)regAddress);

            if (dataBytes != null)
            {
                messageList.AddRange(dataBytes);
            }

            if (DataCom.DeviceComType == DataCom.ComType.RS485)
            {
                // Two zero placeholders must be appended before GetCRC runs, because GetCRC skips
                // the last two bytes. That way the checksum covers exactly the payload, and the
                // placeholders are then overwritten in place with the CRC.
                messageList.Add(0);
                messageList.Add(0);

                GetCRC(messageList.ToArray(), ref CRC);
                messageList[messageList.Count - 1] = CRC[1];
                messageList[messageList.Count - 2] = CRC[0];
            }
            message = messageList.ToArray();
        }
        /// <summary>
        /// Builds the file-record frame for function 20 or 21: address, type, one byte count, then
        /// the bytes RecordFile supplies for each record, plus the CRC on RS485. With a null list,
        /// or a type that is neither 20 nor 21, only address and type (and the CRC) are sent.
        /// </summary>
        private void BuildMessage(byte address, byte type, List<RecordFile> recordFileParameter, ref byte[] message)
        {
            byte[] CRC = new byte[2];
            List<byte> messageList = new List<byte>();
            byte byteLength = 7;

            messageList.Add(address);
            messageList.Add(type);

            if (recordFileParameter != null)
            {
                if (type == (byte)FunctionCode.ReadFileRecord)
                {
                    // Each read sub-request counts as 7 bytes, so three records give 21. The byte
                    // cast wraps above 255: 37 records give 259, stored as 3.
                    byteLength = (byte)(recordFileParameter.Count * 7);

                    messageList.Add(byteLength);
                    foreach (var recordFile in recordFileParameter)
                    {
                        messageList.AddRange(recordFile.GetRecordParameterDataForReadRecord());                        
                    }
                }
                else if (type == (byte)FunctionCode.WriteFileRecord)
                {
                    byteLength = 0;

                    List<byte> recordDataList = new List<byte>();
                    foreach (var recordFile in recordFileParameter)
                    {
                        // Each write record adds Length * 2 + 7 bytes: a record of 3 words adds
                        // 13. The sum is kept in a byte, so two records of Length 60 reach 254 and
                        // a third wraps the total to 125.
                        byteLength += (byte)(recordFile.Length * 2 + 7);                        
                        recordDataList.AddRange(recordFile.GetRecordParameterDataForWriteRecord());
                    }
                    // The byte count must precede the record data, so the records are gathered in
                    // recordDataList first and appended once the total is known.
                    messageList.Add(byteLength);
                    messageList.AddRange(recordDataList);
                }               
            }

            if (DataCom.DeviceComType == DataCom.ComType.RS485)
            {
                messageList.Add(0);
                messageList.Add(0);

                GetCRC(messageList.ToArray(), ref CRC);
                messageList[messageList.Count - 1] = CRC[1];
                messageList[messageList.Count - 2] = CRC[0];
            }
            message = messageList.ToArray();
        }
        /// <summary>
        /// Builds a fixed six-byte request: address, type, start and a second 16-bit word, both
        /// big-endian. On RS485 the CRC makes it eight bytes. Reads pass a register count as the
        /// second word, while the single-write methods pass the value to write. Example: address 1,
        /// type 3, start 0, count 1 give 01 03 00 00 00 01 84 0A on RS485, and only the first six
        /// bytes otherwise.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message)
        {
            byte[] CRC = new byte[2];
            List<byte> messageList = new List<byte>();

            messageList.Add(address);
            messageList.Add(type);
            messageList.Add((byte)(start >> 8));
            messageList.Add((byte)start);
            messageList.Add((byte)(registers >> 8));
            messageList.Add((byte)registers);

            if(DataCom.DeviceComType == DataCom.ComType.RS485)
            {
                messageList.Add(0);
                messageList.Add(0);

                GetCRC(messageList.ToArray(), ref CRC);
                messageList[messageList.Count - 1] = CRC[1];
                messageList[messageList.Count - 2] = CRC[0];
            }
           
            message = messageList.ToArray();
        }
        /// <summary>
        /// Builds the write-multiple-registers frame: address, type, start, quantity, a byte count
        /// of quantity * 2, then each value high byte first, plus the CRC on RS485. The count is
        /// cast to byte, so a quantity of 128 gives 0. Example: address 1, start 0x0010, quantity 2
        /// and values {0x000A, 0x0102} give 01 10 00 10 00 02 04 00 0A 01 02 before the CRC.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ushort outputQuantity, ushort[] registerValue, ref byte[] message)
        {
            byte[] CRC = new byte[2];
            byte outputCount = (byte)(outputQuantity * 2);
            List<byte> messageList = new List<byte>();

            messageList.Add(address);
            messageList.Add(type);
            messageList.Add((byte)(start >> 8));
            messageList.Add((byte)start);

            messageList.Add((byte)(outputQuantity >> 8));
            messageList.Add((byte)outputQuantity);
            messageList.Add(outputCount);

            // A null array sends quantity zero words. A non-null array shorter than quantity sends
            // no values, though the header still announces them. Entries beyond quantity are
            // ignored.
            if (registerValue != null)
            {
                if (registerValue.Length>=outputQuantity)
                {
                    for (int i = 0; i < outputQuantity; i++)
                    {
                        ushort temp = registerValue[i];

                        messageList.Add((byte)(temp >> 8));
                        messageList.Add((byte)temp);
                    }
                }
            }
            else
            {
                ushort[] register = new ushort[outputQuantity];
                for (int i = 0; i < outputQuantity; i++)
                {
                    ushort temp = register[i];

                    messageList.Add((byte)(temp >> 8));
                    messageList.Add((byte)temp);
                }
            }
            if (DataCom.DeviceComType == DataCom.ComType.RS485)
            {
                messageList.Add(0);
                messageList.Add(0);

                GetCRC(messageList.ToArray(), ref CRC);
                messageList[messageList.Count - 1] = CRC[1];
                messageList[messageList.Count - 2] = CRC[0];
            }            
            message = messageList.ToArray();
        }
        /// <summary>
        /// Only type 68 gets a payload: each configCode word, then configValue, all big-endian. Any
        /// other type gives just address and type, plus the CRC on RS485. Example: type 68, codes
        /// {0x0001, 0x0203} and value 0x0405 give address, 44, 00 01 02 03 04 05.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort[] configCode, ushort configValue, ref byte[] message)
        {
            byte[] CRC = new byte[2];
            List<byte> messageList = new List<byte>();

            messageList.Add(address);
            messageList.Add(type);

            if (type == 68)
            {
                //Build for once.

                if (configCode != null)
                {
                    foreach (ushort param in configCode)
                    {
                        messageList.Add((byte)(param >> 8));
                        messageList.Add((byte)param);
                    }
                }
                messageList.Add((byte)(configValue >> 8));
                messageList.Add((byte)configValue);
            }
            if (DataCom.DeviceComType == DataCom.ComType.RS485)
            {
                messageList.Add(0);
                messageList.Add(0);

                GetCRC(messageList.ToArray(), ref CRC);
                messageList[messageList.Count - 1] = CRC[1];
                messageList[messageList.Count - 2] = CRC[0];
            }            
            message = messageList.ToArray();
        }
        /// <summary>
        /// Builds the frame from address, type, start, quantity and byteCount, followed by the
        /// first byteCount bytes of outputValue unchanged. outputValue must hold at least byteCount
        /// bytes, or the copy throws IndexOutOfRangeException. A null outputValue throws as soon as
        /// byteCount is above 0.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ushort outputQuantity, byte byteCount, byte[] outputValue, ref byte[] message)
        {
            byte[] CRC = new byte[2];
            List<byte> messageList = new List<byte>();

            messageList.Add(address);
            messageList.Add(type);
            messageList.Add((byte)(start >> 8));
            messageList.Add((byte)start);

            messageList.Add((byte)(outputQuantity >> 8));
            messageList.Add((byte)outputQuantity);
            messageList.Add(byteCount);            

            for (int i = 0; i < byteCount; i++)
            {
                messageList.Add(outputValue[i]);
            }

            if (DataCom.DeviceComType == DataCom.ComType.RS485)
            {
                messageList.Add(0);
                messageList.Add(0);

                GetCRC(messageList.ToArray(), ref CRC);
                messageList[messageList.Count - 1] = CRC[1];
                messageList[messageList.Count - 2] = CRC[0];
            }
            message = messageList.ToArray();
        }
        /// <summary>
        /// On RS485, recomputes the CRC over all but the last two bytes of the buffer and compares
        /// it with those two, low byte first. The buffer length set by the caller therefore decides
        /// where the CRC is looked for, and a buffer under two bytes throws. On other link types it
        /// only returns the opposite of DataCom.isError.
        /// </summary>
        private bool CheckResponse(byte[] response)
        {
            if (DataCom.DeviceComType == DataCom.ComType.RS485)
            {
                //Perform a basic CRC check
                byte[] CRC = new byte[2];
                GetCRC(response, ref CRC);

                if (CRC[0] == response[response.Length - 2] && CRC[1] == response[response.Length - 1])
                    return true;
                else
                    return false;
            }
            else
            {
                if (DataCom.isError)
                {
                    return false;
                }
                else
                    return true; 
            }
        }
        /// <summary>
        /// Turns bytes into upper-case hex pairs, each followed by a space: {0x01, 0x0A} gives "01
        /// 0A ". An empty array gives an empty string, and a null array throws.
        /// </summary>
        private string GetBytesString(byte[] bytesValue)
        {
            string value = string.Empty;

            if (bytesValue.Length != 0)
            {
                foreach (byte by in bytesValue)
                {
                    value += by.ToString("X").PadLeft(2, '0') + " ";
                }
            }

            return value;
        }
        /// <summary>
        /// Tests bit 7 of the reply's function byte, which a Modbus device sets in an exception
        /// reply: 0x83 gives true and 0x03 gives false.
        /// </summary>
        private bool IsErrorFound(byte functionCode)
        {
            int bitNumber = 7;

            if (bitNumber < 0 || bitNumber > 7)
            {
                throw new ArgumentOutOfRangeException("bitNumber", bitNumber, "bitNumber must be 0..7");
            }

            return ((functionCode & (1 << bitNumber)) != 0);
        }
        /// <summary>
        /// General request for any FunctionCode whose frame fits the start/quantity layout, sent
        /// once with no retry loop. The reply buffer is 5 + 2 * quantityRegister bytes, e.g. 9 for
        /// two registers, or 8 bytes for the two single-write codes. After the exception and CRC
        /// checks, the reply words go into responseValues; for single writes the echo is also
        /// compared with the request.
        /// </summary>
        public bool SendRequest(byte address, FunctionCode functionCode, ushort startAddress, ushort quantityRegister, ref short[] responseValues)
        {
            SendMessagesString = string.Empty;
            ErrorMessageLog = string.Empty;
            modbusStatus = string.Empty;


            //Initialize SendMessages
            if (DataCom.IsConnected)
            {

                bool returnValue = true;

                //Serial data( modbus RS232 )
                byte[] message = new byte[8];                       //Message by PLC
                byte[] response = new byte[5 + 2 * quantityRegister];     //Response by device

                if (functionCode == FunctionCode.WriteSingleCoil || functionCode == FunctionCode.WriteSingleRegister)
                    response = new byte[8];

                this.BuildMessage(address, (byte)functionCode, startAddress, quantityRegister, ref message);

                //Display Sent Data
                SendMessagesString = "TX: " + this.GetBytesString(message);

                try
                {
                    // The last argument is 10 here, as in most callers; only Func20_ReadFileRecord
                    // passes a larger value. An exception from the link ends the call with the
                    // status and log already set.
                    DataCom.SendRequest(message, ref response, ref modbusStatus, 10);
                }
                catch (Exception exc)
                {
                    this.modbusStatus = "Error in read event: " + exc.Message;
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

                //Display Received Data
                SendMessagesString += Environment.NewLine + "RX: " + GetBytesString(response);

                // With no retry here, a link error is only logged, and the reply buffer is still
                // evaluated below.
                if (DataCom.isError)
                    ErrorMessageLog += Environment.NewLine + DataCom.tempErrorLog;

                //Evaluate message
                if (!this.IsErrorFound(response[1]))
                {
                    if (this.CheckResponse(response))
                    {
                        //Packet starts with Address ,Function number & CRC
                        //Next byte is number of bytes of data
                        //..: ex: address(1) + Function(1) + start Address(2) + Register(4) + CRC(2)
                        for (int i = 0; i < (response.Length - 5) / 2; i++)
                        {
                            // Each value joins reply bytes 3+2i (high) and 4+2i (low). As a short,
                            // a word of 0x8000 and above is negative. responseValues must hold at
                            // least (response.Length - 5) / 2 entries.
                            responseValues[i] = response[(2 * i) + 3];
                            responseValues[i] <<= 8;
                            responseValues[i] += response[(2 * i) + 4];
                        }

                        // In an 8-byte RS485 frame, bytes 6 and 7 are the CRC, so equal CRCs mean
                        // the echo repeats the request. On other link types the request has only 6
                        // bytes, the comparison is skipped and returnValue stays true.
                        if (functionCode == FunctionCode.WriteSingleCoil || functionCode == FunctionCode.WriteSingleRegister)
                        {
                            if (response.Length >= 8)//other wise receive buffer is single array of 8 byte
                            {
                                short returnValue0 = response[6];
                                short returnValue1 = response[7];

                                if (message.Length >= 8)
                                {
                                    if (returnValue0 == message[6] && returnValue1 == message[7])
                                    {
                                        returnValue = true;
                                        this.modbusStatus = "Write successful";
                                    }
                                    else
                                    {
                                        this.modbusStatus = "Write Failed. Response not the same from responce data.";
                                        ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                                        returnValue = false;
                                    }
                                }
                            }
                            else
                            {
                                this.modbusStatus = "Write Failed. Response lenght recevied is less the 8 bytes.";
                                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                                returnValue = false;
                            }
                        }
                        return returnValue;
                    }
                    else
                    {
                        this.modbusStatus = "CRC error";
                        ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                        return false;
                    }
                }
                else
                {
                    this.modbusStatus = ModbusException.IdentifyError(response[2]);
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

            }
            else
            {
                this.modbusStatus = "Serial port not open";
                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                return false;
            }
        }
        /// <summary>
        /// Reads registerCount holding registers and copies the data bytes of the reply into
        /// responseValues, replacing the caller's array. The reply buffer holds address, function,
        /// byte count, the data and two CRC bytes, e.g. 9 bytes for two registers. This retry loop
        /// also stops when DataCom.IsConnected turns false.
        /// </summary>
        public bool Func03_ReadHoldingRegisters(byte address, ushort startAddress, ushort registerCount, ref byte[] responseValues) //SEND_GET_HOLD_REG_MULT
        {
            SendMessagesString = string.Empty;
            ErrorMessageLog = string.Empty;
            modbusStatus = string.Empty;

            //Initialize SendMessages
            if (DataCom.IsConnected)
            {                
                //Serial data( modbus RS232 )
                byte[] message = new byte[8];      //Message by PLC
                byte[] response = new byte[5 + 2 * registerCount];        //Response by device

                this.BuildMessage(address, (byte)FunctionCode.ReadHoldingRegisters, startAddress, registerCount, ref message);

                //Display Sent Data
                SendMessagesString = "TX: " + this.GetBytesString(message);

                try
                {
                    // Sends the same frame until DataCom.isError clears, retryCount reaches
                    // maxCommandRetry or the link drops. With the default of 5, a device that
                    // fails every time receives five copies. Only the last attempt's reply and
                    // status are evaluated afterwards.
                    int retryCount = 0;
                    do
                    {
                        modbusStatus = string.Empty;
                        DataCom.SendRequest(message, ref response, ref modbusStatus, 10);
                        Console.WriteLine("Retries =" + retryCount +" | Communication Error: " + DataCom.isError.ToString() + "| Response Lenght: " + response.Length);
                        retryCount++;
                    }
                    while (DataCom.isError && retryCount < maxCommandRetry && DataCom.IsConnected);

                    // The log entry depends on whether the link is still up: DataCom.ErrorMsg
                    // while connected, DataCom.tempErrorLog after a drop. Evaluation continues
                    // either way.
                    if (DataCom.isError)
                    {
                        if (DataCom.IsConnected)
                            ErrorMessageLog += Environment.NewLine + DataCom.ErrorMsg;
                        else
                            ErrorMessageLog += Environment.NewLine + DataCom.tempErrorLog;
                    }
                }
                catch (Exception exc)
                {
                    this.modbusStatus = "Error in read event: " + exc.Message;
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    Console.WriteLine(this.modbusStatus);
                    return false;
                }
                //Display Received Data
                ReadMessagesString = "RX: " + this.GetBytesString(response);

                //Evaluate message
                if (!this.IsErrorFound(response[1]))
                {
                    if (this.CheckResponse(response))
                    {
                        //Packet starts with Address ,Function number & bytecount

                        var byteCount = response[2];
                        // The count must fit in what follows the three header bytes, so a 9-byte
                        // buffer accepts up to 6. A larger count would make the copy below read
                        // past the buffer.
                        if (byteCount > response.Length - 3)
                        {
                            this.modbusStatus = "Invalid byte count in response";
                            ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                            return false;
                        }
                        // The new array is sized from the device's count, so the caller's
                        // preallocated array only survives when the method returns before this
                        // point.
                        responseValues = new byte[byteCount];
                        for (int i = 0; i < byteCount; i++)
                        {
                            responseValues[i] = response[i + 3];
                        }

                        this.modbusStatus = "Read Successful";
                        return true;
                    }
                    else
                    {
                        // Only RS485 sets a "CRC error" status here. On other link types this
                        // failure comes from DataCom.isError, and the status keeps whatever
                        // DataCom.SendRequest wrote.
                        if (DataCom.DeviceComType == DataCom.ComType.RS485)
                        {
                            this.modbusStatus = "CRC error";
                        }
                        ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                        return false;
                    }
                }
                else
                {
                    // On an exception reply the caller still gets a zero-filled array of
                    // registerCount * 2 bytes, not its old contents.
                    responseValues = new byte[registerCount * 2];
                    this.modbusStatus = ModbusException.IdentifyError(response[2]);
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }
            }
            else
            {
                this.modbusStatus = "Serial port not open";
                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                Console.WriteLine(this.modbusStatus);
                return false;
            }
        }
        /// <summary>
        /// Follows the same steps as Func03_ReadHoldingRegisters with function code 04, with three
        /// differences. The retry loop does not check DataCom.IsConnected. An exception from the
        /// link sets only the status. A CRC failure sets "CRC error" on every link type.
        /// </summary>
        public bool Func04_ReadInputRegisters(byte address, ushort startAddress, ushort registerCount, ref byte[] responseValues) //SEND_INPUT_REG_MULT
        {
            SendMessagesString = string.Empty;
            ErrorMessageLog = string.Empty;
            modbusStatus = string.Empty;

            //Initialize SendMessages
            if (DataCom.IsConnected)
            {               

                //Serial data( modbus RS232 )
                byte[] message = new byte[8];   //Message by PLC
                byte[] response = new byte[5 + 2 * registerCount];  //Response by device

                this.BuildMessage(address, (byte)FunctionCode.ReadInputRegister, startAddress, registerCount, ref message);

                //Display Sent Data
                SendMessagesString = "TX: " + this.GetBytesString(message);

                try
                {
                    int retryCount = 0;
                    do
                    {
                        this.modbusStatus = string.Empty;
                        DataCom.SendRequest(message, ref response, ref modbusStatus, 10);
                        Console.WriteLine("Retries =" + retryCount + " | Communication Error: " + DataCom.isError.ToString());
                        retryCount++;
                    }
                    while (DataCom.isError && retryCount < maxCommandRetry);

                    if (DataCom.isError)
                        ErrorMessageLog += Environment.NewLine + DataCom.tempErrorLog;
                }
                catch (Exception exc)
                {
                    this.modbusStatus = "Error in read event: " + exc.Message;
                    return false;
                }

                //Display Received Data
                ReadMessagesString = "RX: " + this.GetBytesString(response);

                //Evaluate message
                if (!this.IsErrorFound(response[1]))
                {
                    if (this.CheckResponse(response))
                    {
                        //Packet starts with Address ,Function number & bytecount

                        var byteCount = response[2];
                        if (byteCount > response.Length - 3)
                        {
                            this.modbusStatus = "Invalid byte count in response";
                            ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                            return false;
                        }
                        responseValues = new byte[byteCount];
                        for (int i = 0; i < byteCount; i++)
                        {
                            responseValues[i] = response[i + 3];
                        }

                        this.modbusStatus = "Read Successful";
                        return true;
                    }
                    else
                    {
                        this.modbusStatus = "CRC error";
                        ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                        return false;
                    }
                }
                else
                {
                    this.modbusStatus = ModbusException.IdentifyError(response[2]);
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }
            }
            else
            {
                this.modbusStatus = "Serial port not open";
                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                return false;
            }
        }

        /// <summary>
        /// Writes one coil: outputAddress and outputValue travel as the two 16-bit words, and the
        /// device is expected to echo the 8-byte request. Success needs CheckResponse to pass and,
        /// on RS485, the echo test on bytes 6 and 7.
        /// </summary>
        public bool Func05_WriteSingleCoil(byte address, ushort outputAddress, ushort outputValue, ref short[] responseValues) //SEND_FORCE_SINGLE_COIL
        {
            SendMessagesString = string.Empty;
            ErrorMessageLog = string.Empty;
            modbusStatus = string.Empty;

            //Initialize SendMessages
            if (DataCom.IsConnected)
            {
                bool returnValue = true;

                //Serial data( modbus RS232 )
                byte[] message = new byte[8];       //Message by PLC
                byte[] response = new byte[8];      //Response by device

                this.BuildMessage(address, (byte)FunctionCode.WriteSingleCoil, outputAddress, outputValue, ref message);

                //Display Sent Data
                SendMessagesString = "TX: " + this.GetBytesString(message);

                try
                {
                    int retryCount = 0;
                    do
                    {
                        this.modbusStatus = string.Empty;
                        DataCom.SendRequest(message, ref response, ref modbusStatus, 10);
                        Console.WriteLine("Retries =" + retryCount + " | Communication Error: " + DataCom.isError.ToString());
                        retryCount++;
                    }
                    while (DataCom.isError && retryCount < maxCommandRetry);

                    if (DataCom.isError)
                        ErrorMessageLog += Environment.NewLine + DataCom.tempErrorLog;
                }
                catch (Exception exc)
                {
                    this.modbusStatus = "Error in read event: " + exc.Message;
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

                //Display Received Data
                ReadMessagesString = "RX: " + this.GetBytesString(response);

                //Evaluate message
                if (!this.IsErrorFound(response[1]))
                {
                    if (this.CheckResponse(response))
                    {
                        // The buffer is created with 8 bytes, so this test fails only if
                        // DataCom.SendRequest hands back a shorter array.
                        if (response.Length >= 8)//other wise receive buffer is single array of 8 byte
                        {
                            short returnValue0 = response[6];
                            short returnValue1 = response[7];

                            // This is the same echo test as in SendRequest. It runs only for the
                            // 8-byte RS485 frame; the 6-byte frame of other link types skips it
                            // and stays successful.
                            if (message.Length >= 8)
                            {
                                if (returnValue0 == message[6] && returnValue1 == message[7])
                                {
                                    returnValue = true;
                                    this.modbusStatus = "Write successful";
                                }
                                else
                                {
                                    this.modbusStatus = "Write Failed. Response not the same from request data.";
                                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                                    returnValue = false;
                                }
                            }
                        }
                        else
                        {
                            this.modbusStatus = "Write Failed. Response lenght recevied is less the 8 bytes.";
                            ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                            returnValue = false;
                        }
                        return returnValue;
                    }
                    else
                    {
                        this.modbusStatus = "CRC error";
                        ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                        return false;
                    }
                }
                else
                {
                    this.modbusStatus = ModbusException.IdentifyError(response[2]);
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

            }
            else
            {
                this.modbusStatus = "Serial port not open";
                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                return false;
            }
        }

        /// <summary>
        /// Register counterpart of Func05_WriteSingleCoil: function 06 with registerAddress and
        /// registerValue as the two words. It uses the same 8-byte echo check and has the same
        /// outcomes.
        /// </summary>
        public bool Func06_WriteSingleRegister(byte address, ushort registerAddress, ushort registerValue, ref short[] responseValues) //SEND_PRESET_SINGLE_REG
        {
            SendMessagesString = string.Empty;
            ErrorMessageLog = string.Empty;
            modbusStatus = string.Empty;

            //Initialize SendMessages
            if (DataCom.IsConnected)
            {
                bool returnValue = true;

                //Serial data( modbus RS232 )
                byte[] message = new byte[8];       //Message by PLC
                byte[] response = new byte[8];      //Response by device

                this.BuildMessage(address, (byte)FunctionCode.WriteSingleRegister, registerAddress, registerValue, ref message);

                //Display Sent Data
                SendMessagesString = "TX: " + this.GetBytesString(message);

                try
                {
                    int retryCount = 0;
                    do
                    {
                        this.modbusStatus = string.Empty;
                        DataCom.SendRequest(message, ref response, ref modbusStatus, 10);
                        Console.WriteLine("Retries =" + retryCount + " | Communication Error: " + DataCom.isError.ToString());
                        retryCount++;
                    }
                    while (DataCom.isError && retryCount < maxCommandRetry);

                    if (DataCom.isError)
                        ErrorMessageLog += Environment.NewLine + DataCom.tempErrorLog;
                }
                catch (Exception exc)
                {
                    this.modbusStatus = "Error in read event: " + exc.Message;
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

                //Display Received Data
                ReadMessagesString = "RX: " + this.GetBytesString(response);

                //Evaluate message
                if (!this.IsErrorFound(response[1]))
                {
                    if (this.CheckResponse(response))
                    {
                        if (response.Length >= 8)//other wise receive buffer is single array of 8 byte
                        {
                            short returnValue0 = response[6];
                            short returnValue1 = response[7];

                            if (message.Length >= 8)
                            {
                                if (returnValue0 == message[6] && returnValue1 == message[7])
                                {
                                    returnValue = true;
                                    this.modbusStatus = "Write successful";
                                }
                                else
                                {
                                    this.modbusStatus = "Write Failed. Response not the same from request data.";
                                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                                    returnValue = false;
                                }
                            }

                        }
                        else
                        {
                            this.modbusStatus = "Write Failed. Response lenght recevied is less the 8 bytes.";
                            ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                            returnValue = false;
                        }
                        return returnValue;
                    }
                    else
                    {
                        this.modbusStatus = "CRC error";
                        ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                        return false;
                    }
                }
                else
                {
                    this.modbusStatus = ModbusException.IdentifyError(response[2]);
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

            }
            else
            {
                this.modbusStatus = "Serial port not open";
                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                return false;
            }
        }

        /// <summary>
        /// Sends a raw frame built from address, regAddress and dataBytes with no function-code
        /// byte, retrying like the other writes. The reply buffer is 5 + dataBytes.Length bytes.
        /// dataBytes must not be null, because its length is read here, before the try block.
        /// </summary>
        public bool DirectSerialWrite(byte address, ushort regAddress, byte[] dataBytes, ref short[] responseValues)
        {
            SendMessagesString = string.Empty;
            ErrorMessageLog = string.Empty;
            modbusStatus = string.Empty;

            //Initialize SendMessages
            if (DataCom.IsConnected)
            {

                bool returnValue = true;

                //Serial data( modbus RS232 )
                byte[] message = new byte[8];       //Message by PLC
                byte[] response = new byte[5+dataBytes.Length];      //Response by device

                this.BuildMessage(address, regAddress, dataBytes, ref message);


                //Display Sent Data
                SendMessagesString = "TX: " + this.GetBytesString(message);

                try
                {
                    int retryCount = 0;
                    do
                    {
                        this.modbusStatus = string.Empty;
                        DataCom.SendRequest(message, ref response, ref modbusStatus, 10);
                        Console.WriteLine("Retries =" + retryCount + " | Communication Error: " + DataCom.isError.ToString());
                        retryCount++;
                    }
                    while (DataCom.isError && retryCount < maxCommandRetry);

                    if (DataCom.isError)
                        ErrorMessageLog += Environment.NewLine + DataCom.tempErrorLog;
                }
                catch (Exception exc)
                {
                    this.modbusStatus = "Error in read event: " + exc.Message;
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

                //Display Received Data
                ReadMessagesString = "RX: " + this.GetBytesString(response);

                //Evaluate message
                if (!this.IsErrorFound(response[1]))
                {
                    // Only RS485 replies carry a CRC. On other link types a reply whose second byte
                    // lacks bit 7 counts as success unless DataCom flagged an error.
                    if (DataCom.DeviceComType == DataCom.ComType.RS485)
                    {
                        if (this.CheckResponse(response))
                        {
                            returnValue = true;
                            this.modbusStatus = "Write successful";
                            ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                            return returnValue;
                        }
                        else
                        {
                            this.modbusStatus = "CRC error";
                            ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                            return false;
                        }
                    }
                    else
                        return this.CheckResponse(response);
                }
                else
                {
                    this.modbusStatus = ModbusException.IdentifyError(response[2]);
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

            }
            else
            {
                this.modbusStatus = "Serial port not open";
                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                return false;
            }
        }

        /// <summary>
        /// Writes quantityOfRegister registers from registerValue with function 16. The 8-byte
        /// reply buffer holds address, function, start address, quantity and the CRC. On RS485,
        /// success means a valid CRC and a start address in reply bytes 2 and 3 equal to the
        /// request's; the quantity is not compared.
        /// </summary>
        public bool Func16_WriteMultipleRegister(byte address, ushort registerAddress, ushort quantityOfRegister, ushort[] registerValue, ref short[] responseValues)
        {
            SendMessagesString = string.Empty;
            ErrorMessageLog = string.Empty;
            modbusStatus = string.Empty;

            //Initialize SendMessages
            if (DataCom.IsConnected)
            {

                bool returnValue = true;

                //Serial data( modbus RS232 )
                byte[] message = new byte[8];       //Message by PLC
                byte[] response = new byte[8];      //Response by device

                this.BuildMessage(address, (byte)FunctionCode.WriteMultipleRegister, registerAddress, quantityOfRegister,registerValue, ref message);


                //Display Sent Data
                SendMessagesString = "TX: " + this.GetBytesString(message);

                try
                {
                    int retryCount = 0;
                    do
                    {
                        this.modbusStatus = string.Empty;
                        DataCom.SendRequest(message, ref response, ref modbusStatus, 10);
                        Console.WriteLine("Retries =" + retryCount + " | Communication Error: " + DataCom.isError.ToString());
                        retryCount++;
                    }
                    while (DataCom.isError && retryCount < maxCommandRetry);

                    if (DataCom.isError)
                        ErrorMessageLog += Environment.NewLine + DataCom.tempErrorLog;
                }
                catch (Exception exc)
                {
                    this.modbusStatus = "Error in read event: " + exc.Message;
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

                //Display Received Data
                ReadMessagesString = "RX: " + this.GetBytesString(response);

                //Evaluate message
                if (!this.IsErrorFound(response[1]))
                {
                    // On a link type other than RS485 the reply is not examined further; the write
                    // fails only when DataCom flagged an error.
                    if (DataCom.DeviceComType == DataCom.ComType.RS485)
                    {
                        if (this.CheckResponse(response))
                        {
                            if (response.Length >= 8)//other wise receive buffer is single array of 8 byte
                            {
                                short returnValue0 = response[2];
                                short returnValue1 = response[3];

                                if (message.Length >= 8)
                                {
                                    if (returnValue0 == message[2] && returnValue1 == message[3])
                                    {
                                        returnValue = true;
                                        this.modbusStatus = "Write successful";
                                    }
                                    else
                                    {
                                        this.modbusStatus = "Write Failed. Start address return value not received.";
                                        ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                                        returnValue = false;
                                    }
                                }
                            }
                            else
                            {
                                this.modbusStatus = "Write Failed. Response lenght recevied is less the 8 bytes.";
                                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                                returnValue = false;
                            }
                            return returnValue;
                        }
                        else
                        {
                            this.modbusStatus = "CRC error";
                            ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                            return false;
                        }                        
                    }
                    else
                        return this.CheckResponse(response);
                }
                else
                {
                    this.modbusStatus = ModbusException.IdentifyError(response[2]);
                    ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                    return false;
                }

            }
            else
            {
                this.modbusStatus = "Serial port not open";
                ErrorMessageLog += Environment.NewLine + this.modbusStatus;
                return false;
            }
        }

        //Larger packet response may timeout if the timeout is too small
        public bool Func20_ReadFileRecord(byte address, List<RecordFile> recordFileParameters, ref byte[] responseValues)
        {
            // Reads file records with function 20. responseValues receives the reply's byte-count
            // byte followed by the record data. This path is the only one that passes 500 rather
            // than 10 to DataCom.SendRequest.
            SendMessagesString = string.Empty;
            ErrorMessageLog = string.Empty;
            modbusStatus = string.Empty;

            if (DataCom.IsConnected)
            {
                // With a list, dataLength sums the record lengths in words and totalRecord counts
                // the records. A null list falls back to 100 words for one record, giving a
                // 207-byte buffer. Example: one record of length 4 gives 5 + 8 + 2 = 15 bytes:
                // address, function, byte count, record length, reference type, 8 data bytes and 2
                // CRC bytes.
                int dataLength = 100;
                int totalRecord = 1;
                if (recordFileParameters != null)
                {
                    dataLength = 0;
                    totalRecord = 0;
                    foreach (var recordFile in recordFileParameters)
                    {
                        dataLength += recordFile.Length;
                        totalRecord++;
                    }                    
                }

                byte[] message = new byte[8];       //Message by PLC
                byte[] response = new byte[5 + (2 * dataLength) + (2*totalRecord)];      //Response by device


                this.BuildMessage(address, (byte)FunctionCode.ReadFileRecord, recordFileParameters, ref message);


                //Display Sent Data
                SendMessagesString = "TX: " + GetBytesString(message);

                try
                {
                    int retryCount = 0;
                    do
                    {
                        modbusStatus = string.Empty;
                        DataCom.SendRequest(message, ref response, ref modbusStatus, 500);
                        Console.WriteLine("Retries =" + retryCount + " | Communication Error: " + DataCom.isError.ToString());
                        retryCount++;
                    }
                    while (DataCom.isError && retryCount < maxCommandRetry);

                    if (DataCom.isError)
                        ErrorMessageLog += Environment.NewLine + DataCom.tempErrorLog;
                }
                catch (Exception exc)
                {
                    modbusStatus = "Error in read event: " + exc.Message;
                    ErrorMessageLog += Environment.NewLine + modbusStatus;
                    return false;
                }

                //Display Received Data
                SendMessagesString += Environment.NewLine + "RX: " + GetBytesString(response);

                //Evaluate message
                if (!this.IsErrorFound(response[1]))
                {
                    //Next Byte after Function number gives total data byte count
                    //Packet starts with Address ,Function number

                    int totalData = response[2];

                    if (this.CheckResponse(response))
                    {
                        // The limit is Length - 2 because the copy below starts at the count byte
                        // itself: a 15-byte buffer accepts a count of up to 13.
                        if (totalData > response.Length - 2)
                        {
                            modbusStatus = "Invalid byte count in response";
                            ErrorMessageLog += Environment.NewLine + modbusStatus;
                            return false;
                        }
                        //Byte from 2 (the byte count itself) to the end of the data is relevant data
                        responseValues = new byte[totalData+1];
                        // Copies totalData + 1 bytes starting at index 2, so responseValues[0] is
                        // the count and the record bytes follow it. With a count of 10 in a
                        // 15-byte buffer, bytes 2 to 12 are copied. ReadSingleFileRecord relies on
                        // this layout.
                        for (int i = 0; i < totalData + 1; i++)
                        {
                            responseValues[i] = response[i + 2];
                        }
                        modbusStatus = "Read Successful";
                        return true;
                    }
                    else
                    {
                        modbusStatus = "CRC error";
                        ErrorMessageLog += Environment.NewLine + modbusStatus;
                        return false;
                    }
                }
                else
                {
                    modbusStatus = ModbusException.IdentifyError(response[2]);
                    ErrorMessageLog += Environment.NewLine + modbusStatus;
                    return false;
                }
            }
            else
            {
                modbusStatus = "Serial port not open";
                ErrorMessageLog += Environment.NewLine + modbusStatus;
                return false;
            }


        }

        /// <summary>
        /// Routes a write by function code. For 06 and 05, the first two bytes of writeData form
        /// the value, high byte first, so writeData needs at least two bytes. For 16 the quantity
        /// is fixed at 2, so writeData should hold four bytes; with fewer, the converted array is
        /// too short and no register values are sent. DirectSerialWrite receives writeData
        /// unchanged.
        /// </summary>
        public bool Write(FunctionCode writeFunctionCode, byte address, ushort registerAddress, byte[] writeData, ref short[] responseValues)
        {
            bool returnStatus = true;
            if (writeFunctionCode == FunctionCode.WriteSingleRegister)
            {
                returnStatus = Func06_WriteSingleRegister(address, registerAddress, ConvertDataByteToHex(writeData), ref responseValues);
            }
            else if (writeFunctionCode == FunctionCode.WriteSingleCoil)
            {
                returnStatus = Func05_WriteSingleCoil(address, registerAddress, ConvertDataByteToHex(writeData), ref responseValues);
            }
            else if (writeFunctionCode == FunctionCode.WriteMultipleRegister)
            {
                returnStatus = Func16_WriteMultipleRegister(address, registerAddress, 2, ConvertDataByteToHexArray(writeData), ref responseValues);
            }
            else if(writeFunctionCode == FunctionCode.DirectSerialWrite)
            {
                returnStatus = DirectSerialWrite(address, registerAddress, writeData, ref responseValues);
            }
            return returnStatus;
        }

        /// <summary>
        /// Routes a read to Func03 or Func04 by function code. responseValue receives the reply's
        /// data bytes, two per register, high byte first.
        /// </summary>
        public bool Read(FunctionCode readFunctionCode, byte address, ushort startAddress, ushort registerCount, ref byte[] responseValue)
        {
            bool returnStatus = true;
            if (readFunctionCode == FunctionCode.ReadHoldingRegisters)
            {
                returnStatus = Func03_ReadHoldingRegisters(address, startAddress, registerCount, ref responseValue);
            }
            else if (readFunctionCode == FunctionCode.ReadInputRegister)
            {
                returnStatus = Func04_ReadInputRegisters(address, startAddress, registerCount, ref responseValue);
            }
            else if (readFunctionCode == FunctionCode.ReadFileRecord)
            {

            }
            return returnStatus;
        }


        /// <summary>
        /// Opens the serial line as the application's link.
        /// </summary>
        public bool Open(string portName, int baudrate, int dataBits, Parity parity, StopBits stopBits)
        {
            // The device is always registered as RS485 with the given port settings, so every
            // later frame carries a CRC. On failure, the status takes DataCom.ErrorMsg.
            DataCom.SetDevice(DataCom.ComType.RS485, new Comports() { PortName = portName, Baudrate = baudrate, DataBits = dataBits, PortParity = parity, PortStopBits = stopBits });
            bool isOpen = DataCom.Initialized();
            modbusStatus = isOpen ? portName + " opened" : DataCom.ErrorMsg;
            return isOpen;
        }

        public bool Close()
        {
            // The status is set to "Port closed" and the result is true whatever DataCom.Close
            // does.
            DataCom.Close();
            modbusStatus = "Port closed";
            return true;
        }

        /// <summary>
        /// Writes one register (function 06).
        /// </summary>
        public bool SendFc6(byte address, ushort register, ushort value, ref short[] responseValues)
        {
            return Func06_WriteSingleRegister(address, register, value, ref responseValues);
        }

        /// <summary>
        /// Reads count holding registers (function 03) and gives back the first one; value is left
        /// unchanged when the read fails.
        /// </summary>
        public bool SendFc3(byte address, ushort register, ushort count, ref short value)
        {
            // Func03 replaces this buffer with an array sized by the reply's byte count. The first
            // register is read high byte first as a signed value: bytes 01 2C give 300 and FF FE
            // give -2.
            byte[] data = new byte[count * 2];
            bool isRead = Func03_ReadHoldingRegisters(address, register, count, ref data);
            if (isRead && data.Length >= 2)
                value = (short)(data[0] << 8 | data[1]);
            return isRead;
        }

        /// <summary>
        /// Reads registerCount holding registers and returns them as unsigned words; a failed read
        /// gives an empty array. Bytes 00 0A 01 00 give {10, 256}.
        /// </summary>
        public ushort[] ReadBlockRegisters(byte address, ushort startAddress, ushort registerCount)
        {
            List<ushort> readData = new List<ushort>();

            // The size of this buffer does not limit the read, because Func03 replaces the array
            // once a reply has been evaluated.
            byte[] responseValues = new byte[256];

            if (this.Func03_ReadHoldingRegisters(address, startAddress, registerCount, ref responseValues))
            {
                Console.WriteLine("Func03_ReadHoldingRegisters Return Byte Count: " + responseValues.Length);
                if (responseValues != null)
                {
                    // Every reply of at least one register is decoded; failed reads return an
                    // empty array. A trailing odd byte is dropped.
                    if (responseValues.Length > 1)
                    {
                        for (int i = 0; i + 1 < responseValues.Length; i += 2)
                        {
                            ushort valueHigh = responseValues[i];
                            ushort valueLow = responseValues[i + 1];
                            valueHigh <<= 8;
                            var value = (ushort)(valueHigh | valueLow);
                            readData.Add(value);
                        }
                    }
                }
            }
            return readData.ToArray();
        }

        /// <summary>
        /// Reads one file record with function 20 and returns its data words. In the buffer, index
        /// 0 is the total byte count, index 1 the record length, index 2 the reference type, and
        /// the words start at index 3. A null recordFile gives an empty array without sending
        /// anything.
        /// </summary>
        public ushort[] ReadSingleFileRecord(byte address, RecordFile recordFile)
        {
            List<ushort> readData = new List<ushort>();

            byte[] responseValues = new byte[256];

            List<RecordFile> recordFileList = new List<RecordFile>() { recordFile };

            if (recordFile != null)
            {
                if (this.Func20_ReadFileRecord(address, recordFileList, ref responseValues))
                {
                    if (responseValues != null)
                    {
                        // A record of one register gives 5 bytes: data length, record length,
                        // reference type and one word.
                        if (responseValues.Length > 4)
                        {
                            byte totalByte = responseValues[1];
                            // Runs while i stays within the record length byte, which counts the
                            // reference type plus the data. A length of 5 means i = 3 and i = 5,
                            // so two words are read. The second test stops the loop at the end of
                            // the buffer.
                            for (int i = 3; i <= totalByte && i + 1 < responseValues.Length; i += 2)
                            {
                                ushort valueHigh = responseValues[i];
                                ushort valueLow = responseValues[i + 1];
                                valueHigh <<= 8;
                                var value = (ushort)(valueHigh | valueLow);
                                readData.Add(value);
                            }
                        }
                    }
                }
            }
            return readData.ToArray();
        }
        /// <summary>
        /// Joins the first two bytes, data[0] high and data[1] low: {0x12, 0x34} gives 0x1234. The
        /// array needs at least two bytes; any further bytes are ignored.
        /// </summary>
        public static ushort ConvertDataByteToHex(byte[] data)
        {
            ushort lowValue,highValue;
            lowValue = data[1];
            highValue = data[0];
            highValue <<= 8;
            return (ushort)(highValue | lowValue);
        }
        /// <summary>
        /// Joins bytes pairwise, high byte first: {0x00, 0x0A, 0x01, 0x02} gives {0x000A, 0x0102}.
        /// An odd last byte is dropped, and an empty array gives an empty result.
        /// </summary>
        public static ushort[] ConvertDataByteToHexArray(byte[] data)
        {
            List<ushort> convertedData = new List<ushort>();

            int totalLength = data.Length / 2;

            for (int i = 0; i < totalLength; i++)
            {
                int index = i * 2;                
                ushort lowValue, highValue;
                highValue = data[index];
                lowValue = data[index + 1];
                highValue <<= 8;

                convertedData.Add((ushort)(highValue | lowValue));
            }

            return convertedData.ToArray();
        }
    }
}
