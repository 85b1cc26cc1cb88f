/*
 * Describes how a command's register bytes are read as a value, with StatusRegister handling the
 * 16-bit bit-map case. UpdateCommandRegister spreads a register value over the bit list, and
 * GetBitmapValue packs the bit states back into two bytes. ModbusDummyRegister supplies bit names
 * for the status word when a device file names none.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CytaLio
{
    /// <summary>
    /// How a command's register bytes read as a value.
    /// </summary>
    [XmlInclude(typeof(StatusRegister))]
    public class DataFormat
    {
        public enum mode { NUMERIC_MODE, ASCII_MODE, VERSION_MODE, UINT16_BIT_MAP_MODE }

        public mode Mode { get; set; }
    }

    /// <summary>
    /// A 16-bit register whose bits each carry a named state (index 0 is the lowest bit).
    /// </summary>
    public class StatusRegister : DataFormat
    {
        public StatusRegister()
        {
            Mode = mode.UINT16_BIT_MAP_MODE;
            BitmapRegisters = new List<Bitmapped>();
        }

        public List<Bitmapped> BitmapRegisters { get; set; }

        public void UpdateCommandRegister(byte[] data)
        {
            int value = Command.ConvertDataByteToHex(data);
            // Pads the list to 16 entries named "Bit i", so the loop below can index all 16 bits;
            // existing entries keep their names.
            for (int i = BitmapRegisters.Count; i < 16; i++)
                BitmapRegisters.Add(new Bitmapped() { BitName = "Bit " + i, Index = i });
            // Bit i goes to list position i, not to the entry's Index property; e.g. value 0x0005
            // sets entries 0 and 2.
            for (int i = 0; i < 16; i++)
                BitmapRegisters[i].State = (value >> i & 1) == 1;
        }

        public byte[] GetBitmapValue()
        {
            int value = 0;
            // Only the first 16 entries count; missing entries leave their bits 0.
            for (int i = 0; i < BitmapRegisters.Count && i < 16; i++)
                if (BitmapRegisters[i].State)
                    value |= 1 << i;
            // High byte first; e.g. bits 0 and 15 set give 0x8001, returned as {0x80, 0x01}.
            return new byte[] { (byte)(value >> 8), (byte)value };
        }
    }

    public class Bitmapped
    {
        public Bitmapped()
        {
            IsEnabled = true;
        }
        public string BitName { get; set; }
        public int Index { get; set; }
        public bool State { get; set; }
        public bool IsEnabled { get; set; }
    }
}

namespace CytaLio.Registers
{
    /// <summary>
    /// The bits of the case status word (register 0x70) for a device file that names none.
    /// </summary>
    public static class ModbusDummyRegister
    {
        private static readonly string[] statusWordBits = { "NONE OF THE ABOVE", "CML", "TEMPERATURE", "VIN UV", "IOUT OC", "VOUT OV", "OFF", "BUSY",
                                                             "UNKNOWN", "OTHER", "FANS", "POWER GOOD", "MFR", "INPUT", "IOUT/POUT", "VOUT" };

        public static List<Bitmapped> GetDummyBitmapRegister()
        {
            List<Bitmapped> bits = new List<Bitmapped>();
            // Each entry's Index equals its position, so bit 0 gets the first name.
            for (int i = 0; i < statusWordBits.Length; i++)
                bits.Add(new Bitmapped() { BitName = statusWordBits[i], Index = i });
            return bits;
        }
    }
}
