/*
 * Maps a Modbus exception code from a device reply to display text. Codes without a case, such as
 * 0x07 and 0x09, fall to the default text.
 */
namespace CytaLio.ModbusProtocol
{
    /// <summary>
    /// Texts of the Modbus exception codes a device answers with.
    /// </summary>
    public static class ModbusException
    {
        public static string IdentifyError(byte exceptionCode)
        {
            switch (exceptionCode)
            {
                case 0x01: return "Illegal function";
                case 0x02: return "Illegal data address";
                case 0x03: return "Illegal data value";
                case 0x04: return "Slave device failure";
                case 0x05: return "Acknowledge";
                case 0x06: return "Slave device busy";
                case 0x08: return "Memory parity error";
                case 0x0A: return "Gateway path unavailable";
                case 0x0B: return "Gateway target device failed to respond";
                // Example: 0x0C gives "Unknown exception 0x0C".
                default: return string.Format("Unknown exception 0x{0:X2}", exceptionCode);
            }
        }
    }
}
