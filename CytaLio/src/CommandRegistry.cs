/*
 * Names the byte offsets of module registers that hold static information. The values rise but
 * leave gaps, such as 0x02 to 0x0C, that no member names.
 */
namespace CytaLio
{
    /// <summary>
    /// Register offsets (low byte of a module register) of the module's static information.
    /// </summary>
    public static class CommandRegistry
    {
        public static class RegisterList
        {
            /// <summary>
            /// The byte base type keeps each offset within 0x00 to 0xFF.
            /// </summary>
            public enum ModuleCmd : byte
            {
                MODEL_ID = 0x00,
                MODEL_NO = 0x02,
                MFR_LOCATION = 0x0C,
                MFR_DATE = 0x16,
                SERIAL_NUMBER = 0x1A,
                MODULE_REV_CODE = 0x24,
                FIRMWARE_REV_CODE = 0x26,
                VOUT_MIN = 0x28,
                VOUT_MAX = 0x29,
                IOUT_MAX = 0x2A,
                POUT_MAX = 0x2B,
                VOUT_SETTING = 0x2C,
                POUT_SETTING = 0x2D,
                OT_FAULT_LIMIT = 0x2E,
                OT_FAULT_RESPONSE = 0x2F,
                OT_WARN_LIMIT = 0x30,
                OT_WARN_RESPONSE = 0x31,
                VOUT_RISE_SETTINGS = 0x32,
                IOUT_RISE_SETTINGS = 0x33,
                IO_ACTIVE_LEVEL_LOGIC = 0x34,
                LOAD_TYPE = 0x35,
                ANALOG_FILTER_ENABLE = 0x36,
                OPTOTAL = 0x37,
                OPTRIP = 0x39,
                HISTORY_DATA = 0x3B,
                /// <summary>
                /// FAULT_CONFIG at 0x3C is the highest offset named.
                /// </summary>
                FAULT_CONFIG = 0x3C
            }
        }
    }
}
