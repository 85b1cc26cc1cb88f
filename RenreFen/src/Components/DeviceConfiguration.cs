/*
 * Describes a device configuration file by its folder and name, and combines the two into one
 * path. It maps a model string to a case type by prefix. It also defines the enums used for case
 * types, module bus addresses, slot categories and slot states.
 */
using System;


namespace RenreFen.Models
{
    public class DeviceConfiguration
    {
        public string Name { get; set; }
        public string ConfigPath { get; set; }

        /// <summary>
        /// Path.Combine joins the two with a separator, so ConfigPath "cfg" and Name "a.xml" give
        /// "cfg\a.xml" on Windows. A rooted Name replaces ConfigPath entirely.
        /// </summary>
        public string CompletePath()
        {
            return System.IO.Path.Combine(ConfigPath, Name);
        }

        /// <summary>
        /// Upper-casing makes the prefix test case-insensitive: "np08-x" maps to NP8SlotCase. A
        /// null string or a prefix that matches none, such as "NP5", returns None.
        /// </summary>
        public static CaseStandardModel GetCaseStandardModel(string model)
        {
            CaseStandardModel result = CaseStandardModel.None;
            if (model != null)
            {
                if (model.ToUpper().StartsWith("NP05")) result = CaseStandardModel.NP5SlotCase;
                else if (model.ToUpper().StartsWith("NP08")) result = CaseStandardModel.NP8SlotCase;
                else if (model.ToUpper().StartsWith("NP10")) result = CaseStandardModel.NP10SlotCase;                
                else if (model.ToUpper().StartsWith("NP16")) result = CaseStandardModel.NP16SlotCase;
            }
            return result;
        }

        #region Public enum types

        public enum CaseStandardModel
        {
            None = 0,
            NP5SlotCase = 1,
            NP8SlotCase = 2,
            NP10SlotCase = 3,            
            NP16SlotCase = 4            
        }

        // 0x00----0x0F. It's the communication address of the certain slot. 0x10---0x1F. Like 0x01, it only responses the broardcast command.
        // The following address are using in new version converter, new version communication component and communication box.
        // Attention: User need to upgrade communication box, newest version communication component and newest version converter together.
        public enum ModuleAddress : byte
        {
            /// <summary>
            /// Each address is a base plus slot number minus one. For example, Module5 is 0x10 + 4
            /// = 0x14, and Module5_V2 is 0x60 + 4 = 0x64.
            /// </summary>
            Module1 = 0x10,
            Module2 = 0x11,
            Module3 = 0x12,
            Module4 = 0x13,
            Module5 = 0x14,
            Module6 = 0x15,
            Module7 = 0x16,
            Module8 = 0x17,
            Module9 = 0x18,
            Module10 = 0x19,
            Module11 = 0x1A,
            Module12 = 0x1B,
            Module13 = 0x1C,
            Module14 = 0x1D,
            Module15 = 0x1E,
            Module16 = 0x1F,
            Module1_V2 = 0x60,
            Module2_V2 = 0x61,
            Module3_V2 = 0x62,
            Module4_V2 = 0x63,
            Module5_V2 = 0x64,
            Module6_V2 = 0x65,
            Module7_V2 = 0x66,
            Module8_V2 = 0x67,
            Module9_V2 = 0x68,
            Module10_V2 = 0x69,
            Module11_V2 = 0x6A,
            Module12_V2 = 0x6B,
            Module13_V2 = 0x6C,
            Module14_V2 = 0x6D,
            Module15_V2 = 0x6E,
            Module16_V2 = 0x6F
        }

        public enum ModuleCategory
        {
            /// <summary>
            /// Each value equals the slot count in its member name, from 1 to 4.
            /// </summary>
            Module1Slot = 1,
            Module2Slot = 2,
            Module3Slot = 3,
            Module4Slot = 4
        }

        public enum ModuleState
        {
            Active = 0,
            Filler = 1,
            EmptySlot = 2,
            Unused = 3
        }

        #endregion
    }  
}
