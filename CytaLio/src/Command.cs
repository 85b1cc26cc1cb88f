/*
 * Holds one register definition read from XML and converts its raw big-endian Data bytes to text
 * and back according to the data format mode, scaling numbers by Multiplier. ActualData is the
 * text view, and both directions size the buffer to DataSize registers of two bytes each.
 * ExecuteRead and ExecuteWrite open the shared DataCom link if needed, run a new ModBusInterface
 * request, and store the outcome in the ignored status fields that IsErrorFromComInterface and
 * CommandSequence read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using CytaLio.ModbusProtocol;

namespace CytaLio
{
    /// <summary>
    /// One register (or run of registers) of the device as the device definition file describes
    /// it: where it is, how it is read and written, and how its bytes read as text.
    /// </summary>
    [XmlInclude(typeof(CommandSequence))]
    public class Command
    {
        public enum Transactions { SingleRead, SingleWrite }
        public enum CommandServicesCategory { monitoring, staticinfo, configurable, controls, advanceConfig, BLACKBOX }

        /// <summary>
        /// XmlSerializer runs this constructor before it fills elements, so a definition that
        /// leaves an element out keeps these defaults: one register, no scaling, a holding-register
        /// read and a single-register write.
        /// </summary>
        public Command()
        {
            Enabled = true;
            DataSize = 1;
            Multiplier = 1;
            ReadFunctionCode = ModBusInterface.FunctionCode.ReadHoldingRegisters;
            WriteFunctionCode = ModBusInterface.FunctionCode.WriteSingleRegister;
        }

        public string Name { get; set; }
        public string GroupCategory { get; set; }
        public byte Address { get; set; }
        public ushort Register { get; set; }
        public bool Enabled { get; set; }
        public Transactions Transaction { get; set; }
        public CommandServicesCategory ServicesCategory { get; set; }
        public DataFormat DataFormat { get; set; }
        [XmlIgnore]
        public DataFormat.mode DataFormatMode { get { return DataFormat == null ? DataFormat.mode.NUMERIC_MODE : DataFormat.Mode; } }
        public ushort DataSize { get; set; }
        public double Multiplier { get; set; }
        public ModBusInterface.FunctionCode ReadFunctionCode { get; set; }
        public ModBusInterface.FunctionCode WriteFunctionCode { get; set; }
        public bool DisableTwosComplement { get; set; }
        public byte[] Data { get; set; }

        [XmlIgnore]
        public string RegisterHex { get { return Register.ToString("X4"); } }

        [XmlIgnore]
        public string RawData { get { return Data == null ? string.Empty : BitConverter.ToString(Data).Replace("-", " "); } }

        [XmlIgnore]
        public bool IsError { get; set; }
        [XmlIgnore]
        public string _SendString { get; set; }
        [XmlIgnore]
        public string _ResponseString { get; set; }
        [XmlIgnore]
        public string _MessageCommStatus { get; set; }

        /// <summary>
        /// Data as text in the command's format; setting it puts the encoded value into Data.
        /// </summary>
        [XmlIgnore]
        public string ActualData
        {
            get { return Decode(GetDataBytes()); }
            set { Data = Encode(value); }
        }

        private byte[] GetDataBytes()
        {
            // Always gives DataSize * 2 bytes: shorter Data is zero-filled at the end, longer Data
            // is cut, and null Data reads as all zeros.
            byte[] bytes = new byte[DataSize * 2];
            if (Data != null)
                Array.Copy(Data, bytes, Math.Min(Data.Length, bytes.Length));
            return bytes;
        }

        private string Decode(byte[] bytes)
        {
            switch (DataFormatMode)
            {
                case DataFormat.mode.ASCII_MODE:
                    // The registers pad short text with NUL; the text ends at the padding.
                    return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
                case DataFormat.mode.VERSION_MODE:
                    return string.Join(".", bytes.Select(b => b.ToString("00")));
                case DataFormat.mode.UINT16_BIT_MAP_MODE:
                    // Base 2 padded to 16 digits; fewer than two bytes give 0, which is sixteen
                    // zeros.
                    return Convert.ToString(ConvertDataByteToHex(bytes), 2).PadLeft(16, '0');
                default:
                    ulong raw = 0;
                    // Big-endian over at most the first 8 bytes; the sign bit is the top bit of
                    // those bytes, and at 8 bytes the bits < 64 test leaves the value unsigned.
                    foreach (byte b in bytes.Take(8))
                        raw = raw << 8 | b;
                    int bits = Math.Min(bytes.Length, 8) * 8;
                    double value = raw;
                    if (!DisableTwosComplement && bits > 0 && bits < 64 && (raw >> (bits - 1) & 1) == 1)
                        value = raw - Math.Pow(2, bits);
                    // Rounded to six decimals and written in the current culture, the same culture
                    // Encode parses with.
                    return Math.Round(value * Multiplier, 6).ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Text that does not parse throws from the parse call, and the ActualData setter then
        /// leaves Data unchanged because the assignment never runs.
        /// </summary>
        private byte[] Encode(string text)
        {
            byte[] bytes = new byte[DataSize * 2];
            text = text ?? string.Empty;
            switch (DataFormatMode)
            {
                case DataFormat.mode.ASCII_MODE:
                    byte[] ascii = Encoding.ASCII.GetBytes(text);
                    // Longer text is cut at DataSize * 2 bytes; shorter text leaves NUL padding,
                    // which Decode trims.
                    Array.Copy(ascii, bytes, Math.Min(ascii.Length, bytes.Length));
                    break;
                case DataFormat.mode.VERSION_MODE:
                    string[] parts = text.Split('.');
                    // Parts beyond the buffer are ignored and missing parts stay zero; each part
                    // must fit 0 to 255.
                    for (int i = 0; i < parts.Length && i < bytes.Length; i++)
                        bytes[i] = byte.Parse(parts[i]);
                    break;
                case DataFormat.mode.UINT16_BIT_MAP_MODE:
                    ushort bitmap = Convert.ToUInt16(text, 2);
                    // Only the first register gets the bitmap, high byte first; any further
                    // registers stay zero.
                    bytes[0] = (byte)(bitmap >> 8);
                    bytes[1] = (byte)bitmap;
                    break;
                default:
                    // A Multiplier of 0 is treated as 1, and Math.Round rounds halves to even, so
                    // 2.5 gives 2. Example: "-0.2" with Multiplier 0.1 gives -2.
                    long raw = (long)Math.Round(double.Parse(text, CultureInfo.CurrentCulture) / (Multiplier == 0 ? 1 : Multiplier));
                    // Fills from the last byte back, one byte per shift, so -2 in one register
                    // becomes FF FE; higher bytes that do not fit are dropped.
                    for (int i = bytes.Length - 1; i >= 0; i--, raw >>= 8)
                        bytes[i] = (byte)raw;
                    break;
            }
            return bytes;
        }

        public bool ExecuteRead()
        {
            ModBusInterface modbus = new ModBusInterface();
            byte[] bytes = new byte[DataSize * 2];
            DataCom.Initialized();
            bool isRead = modbus.Read(ReadFunctionCode, Address, Register, DataSize, ref bytes);
            // Data changes only on success; a failed read keeps the previous bytes.
            if (isRead)
                Data = bytes;
            SetResult(modbus, isRead);
            return isRead;
        }

        /// <summary>
        /// Sends Data as it is; a multiple-register write sends all DataSize registers.
        /// </summary>
        public bool ExecuteWrite()
        {
            ModBusInterface modbus = new ModBusInterface();
            short[] response = new short[DataSize + 4];
            // Sends the padded DataSize * 2 bytes, so Data shorter than DataSize registers goes
            // out zero-filled.
            byte[] bytes = GetDataBytes();
            DataCom.Initialized();
            bool isWritten = WriteFunctionCode == ModBusInterface.FunctionCode.WriteMultipleRegister
                ? modbus.Func16_WriteMultipleRegister(Address, Register, DataSize, ModBusInterface.ConvertDataByteToHexArray(bytes), ref response)
                : modbus.Write(WriteFunctionCode, Address, Register, bytes, ref response);
            SetResult(modbus, isWritten);
            return isWritten;
        }

        private void SetResult(ModBusInterface modbus, bool isDone)
        {
            IsError = !isDone;
            _SendString = modbus.SendMessagesString;
            _ResponseString = modbus.ReadMessagesString;
            _MessageCommStatus = modbus.modbusStatus;
        }

        /// <summary>
        /// True when the last failure came from the link itself, not from the device's answer.
        /// </summary>
        public bool IsErrorFromComInterface()
        {
            // DataCom.IsConnected turns false only when opening the link fails, so a request that
            // fails on an already open link gives false here.
            return IsError && !DataCom.IsConnected;
        }

        public static int ConvertDataByteToHex(byte[] data)
        {
            if (data == null || data.Length < 2)
                return 0;
            return ModBusInterface.ConvertDataByteToHex(data);
        }

        public static uint ConvertDataByteHexValue(byte[] data)
        {
            // Big-endian over at most four bytes: {0x12, 0x34} gives 0x1234 (4660), and null or
            // empty gives 0.
            uint value = 0;
            if (data != null)
                foreach (byte b in data.Take(4))
                    value = value << 8 | b;
            return value;
        }
    }

    /// <summary>
    /// A command with its place in a saved sequence; the XmlInclude on Command lets it be written
    /// and read wherever a Command is expected.
    /// </summary>
    public class CommandSequence : Command
    {
        public enum Access { Read, Write }

        public Access CommandTransaction { get; set; }
        public bool Select { get; set; }
        public int Delay { get; set; }
        public int SequenceNumber { get; set; }

        [XmlIgnore]
        public bool IsWrite
        {
            get { return CommandTransaction == Access.Write; }
            set { CommandTransaction = value ? Access.Write : Access.Read; }
        }

        [XmlIgnore]
        public string MessageStatus { get { return _MessageCommStatus; } }
    }
}
