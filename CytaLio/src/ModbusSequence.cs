/*
 * Holds a saved sequence as a list of ModbusAttribute steps, each with the same address, register,
 * data, access, order and delay fields as a CommandSequence.
 */
using System.Collections.Generic;

namespace CytaLio
{
    /// <summary>
    /// A saved list of register reads and writes (the .mseq file).
    /// </summary>
    public class ModbusSequence
    {
        public ModbusSequence()
        {
            // The list starts empty rather than null.
            ModbusRegisterList = new List<ModbusAttribute>();
        }
        public List<ModbusAttribute> ModbusRegisterList { get; set; }
    }

    public class ModbusAttribute
    {
        public bool Select { get; set; }
        public byte Address { get; set; }
        public int SequenceNumber { get; set; }
        public CommandSequence.Access Transaction { get; set; }
        public ushort Register { get; set; }
        public byte[] Data { get; set; }
        public int Delay { get; set; }
    }
}
