/*
 * Keeps a fixed-size block of 16-bit words and hands out a requested run of them as bytes. Each
 * word is split high byte first, so the caller gets the big-endian byte form of a range of words.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenreFen.Services
{
    public class CommandDataServer
    {
        public CommandDataServer(ushort extendedLocationAddress = 0, ushort dataStorageLimit = 256)
        {
            ExtendedLocationAddress = extendedLocationAddress;
            // The array length is the word capacity. The default of 256 gives addresses 0 to 255.
            DataStorage = new ushort[dataStorageLimit];
        }

        public ushort ExtendedLocationAddress { get; set; }

        public ushort[] DataStorage { get; set; }

        public byte[] GetDataBytes(ushort startAddress, ushort dataLength)
        {
            List<byte> dataBytes = new List<byte>();

            if (DataStorage != null)
            {
                int loopLimit = startAddress + dataLength;
                // A range that runs past the end gives an empty array, not a partial one. For
                // example, start 250 with length 10 on 256 words gives a limit of 260 and no
                // bytes.
                if (loopLimit <= DataStorage.Length)
                {
                    for (int count = startAddress; count < loopLimit; count++)
                    {
                        var buffer = DataStorage[count];
                        byte lowerByte = (byte)(0xff & buffer);
                        byte higherByte = (byte)(buffer >> 8 & 0xff);
                        // High byte first: word 0x1234 becomes 0x12 then 0x34, so the result holds
                        // two bytes per word.
                        dataBytes.Add(higherByte);
                        dataBytes.Add(lowerByte);
                    }
                }
            }

            return dataBytes.ToArray();
        }
    }
}
