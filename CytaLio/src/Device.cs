using System.Collections.Generic;
using System.Linq;
using CytaLio.XDb;

namespace CytaLio
{
    /// <summary>
    /// A device definition: its commands and what the program needs to reach and update it.
    /// </summary>
    public class Device
    {
        public const int MaxModule = 16;
        public const int MaxSlot = 16;

        public string ConfigDisplayName { get; set; }
        public byte Address { get; set; }
        public string FWConsoleFileName { get; set; }
        public string FWBinConsoleFileName { get; set; }
        public List<string> TemperatureLabels { get; set; }
        public List<BootloadOption> BootloadConfig { get; set; }
        public List<AddressRange> AssignAddressRange { get; set; }
        public List<Command> Commands { get; set; }

        /// <summary>
        /// A copy of the first command at the register, or null.
        /// </summary>
        public Command GetCommand(ushort register)
        {
            return XMLSerializer.CreateObjectDeepCopy(Commands?.FirstOrDefault(c => c.Register == register));
        }
    }

    public class AddressRange
    {
        public byte StartAddress { get; set; }
        public byte EndAddress { get; set; }
    }

    /// <summary>
    /// One choice of the firmware loader.
    /// </summary>
    public class BootloadOption
    {
        public string OptionName { get; set; }
    }
}
