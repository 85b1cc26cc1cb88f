using CytaLio;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenreFen.Models
{
    /// <summary>
    /// Module Group for storing the bitmap and hex values to join into the actual module register 
    /// </summary>
    public class ModuleGroup
    {
        /// <summary>
        /// Builds the bit collection at once, so ModuleBitmap is never null after construction.
        /// </summary>
        public ModuleGroup(int bitmapLength = 16, String bitName = "Module")
        {
            InitializedBitmap(bitmapLength, bitName);
        }

        private ushort m_HexValue = 0;

        /// <summary>
        /// Toggling this property or associated control will persist the module bitmaps to the module command byte array
        /// </summary>
        public bool Select { get; set; }

        /// <summary>
        /// Name associated with this Module Group
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Register associated with this Module Group
        /// </summary>
        public int Register { get; set; }

        /// <summary>
        /// Two byte hex value associated with the Module Group register
        /// </summary>
        public ushort HexValue
        {
            get
            {
                return m_HexValue;
            }
            set
            {
                m_HexValue = value;
            }
        }

        /// <summary>
        /// Collection of bitmapped values that are represented for the entirety of a two byte module register
        /// </summary>
        public ObservableCollection<Bitmapped> ModuleBitmap { get; set; }



        /// <summary>
        /// Initalize the collection of bits based on the inputted bitmap length
        /// </summary>
        /// <param name="bitmapLength">Number of bits to assign to the collection</param>
        private void InitializedBitmap(int bitmapLength, String baseBitName = "Module")
        {
            ModuleBitmap = new ObservableCollection<Bitmapped>();
            for (int i = 0; i < bitmapLength; i++)
            {
                // Bit names start at one, so index 0 becomes "Module1".
                string name = baseBitName + (i + 1);
                ModuleBitmap.Add(new Bitmapped() { BitName = name, Index = i, State = false });
                // Writes one console line for every bit created.
                Console.WriteLine("Naming Bitmap: " + name);
            }
        }

        /// <summary>
        /// Static Converter from Bitmap to a 2 byte array for writing to register of the same value input
        /// </summary>
        /// <param name="value">Bitmapped value in byte array form to convert to local bitmapped collection</param>
        /// <param name="BitmapRegisters">Bitmapped collection to convert and represent the input value</param>
        /// <returns>Byte array with the bitmap represented</returns>
        /// <exception cref="Exception">Error in conversion or input</exception>
        public static byte[] ConvertHexValueToBitmap(byte[] value, ObservableCollection<Bitmapped> BitmapRegisters)
        {
            byte[] convertedValue = new byte[2];

            byte[] tmp2;

            try
            {
                // convert enable bitmap to byte array
                uint uConvertedValue = 0;



                if (BitmapRegisters != null)
                {
                    // Collections shorter than 16 bits are skipped and convert to zero, giving
                    // {0x00, 0x00}.
                    if (BitmapRegisters.Count >= 16)
                    {
                        tmp2 = new byte[16];

                        // Bit order follows the collection order, so element 0 ends up as the
                        // least significant bit.
                        bool[] BitArray = BitmapRegisters.Select(bit => bit.State).ToArray();

                        string[] conversionArray = new string[BitArray.Length];

                        for (int i = 0; i < BitArray.Length; i++)
                        {
                            conversionArray[i] = Convert.ToInt16(BitArray[i]).ToString();

                        }

                        // Reversed so the last element becomes the leading binary digit; for
                        // example, with only bits 0 and 9 set, the string gives 0x0201.
                        Array.Reverse(conversionArray);

                        string convertedBinaryToNumeric = string.Join("", conversionArray);

                        // A collection longer than 16 bits still parses here, but only the low 16
                        // bits survive the ushort cast below.
                        uConvertedValue = Convert.ToUInt32(convertedBinaryToNumeric, 2);

                    }

                }

                ushort temp = (ushort)uConvertedValue;

                // Low byte goes in the second element, so the array is big-endian: 0x0201 gives
                // {0x02, 0x01}.
                convertedValue[1] = (byte)(255 & uConvertedValue);

                temp >>= 8;

                convertedValue[0] = (byte)temp;

            }

            catch (Exception e)
            {
                // Rethrowing this way resets the stack trace to this method.
                throw e;
            }

            return convertedValue;

        }

        public static void ConvertBitMapToHexValue()
        {

        }

    }
}
