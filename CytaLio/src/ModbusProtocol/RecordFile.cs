using System.Collections.Generic;

namespace CytaLio.ModbusProtocol
{
    /// <summary>
    /// One sub-request of a Modbus read (FC20) or write (FC21) file record.
    /// </summary>
    public class RecordFile
    {
        private const byte ReferenceType = 0x06;

        public ushort FileNumber { get; set; }
        public ushort RecordNumber { get; set; }
        /// <summary>
        /// Number of registers of the record.
        /// </summary>
        public ushort Length { get; set; }
        /// <summary>
        /// Register values sent by a write record.
        /// </summary>
        public ushort[] RecordData { get; set; }

        public IEnumerable<byte> GetRecordParameterDataForReadRecord()
        {
            return new byte[] { ReferenceType, (byte)(FileNumber >> 8), (byte)FileNumber,
                                (byte)(RecordNumber >> 8), (byte)RecordNumber, (byte)(Length >> 8), (byte)Length };
        }

        public IEnumerable<byte> GetRecordParameterDataForWriteRecord()
        {
            List<byte> data = new List<byte>(GetRecordParameterDataForReadRecord());
            for (int i = 0; i < Length; i++)
            {
                ushort value = (RecordData != null && i < RecordData.Length) ? RecordData[i] : (ushort)0;
                data.Add((byte)(value >> 8));
                data.Add((byte)value);
            }
            return data;
        }
    }
}
