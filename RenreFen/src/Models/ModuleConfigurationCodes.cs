/*
 * Builds a short module code string from slot count, module type, voltage code and option setting.
 * Each private helper maps one enum value to a single character, and GetModuleFileNameCode joins
 * them in a fixed order with the caller-supplied voltage code placed between the type and option
 * characters.
 */
using System;

namespace RenreFen.Models
{
    public class ModuleConfigurationCodes
    {

        public enum ModuleNumberOfSlots
        {
            Single,
            Dual, 
            Triple,
            Quadrople,
            SingleDualOutput,
            SingleTripleOutput
        }

        public enum ModuleTypes
        {
            Medical,
            LowNoise
        }

        public enum ModuleOptionCodes
        {
            Standard,
            ModuleEnable,
            ModI
        }

        public ModuleNumberOfSlots ModuleSlotCount { get; set; }

        public ModuleTypes ModuleType { get; set; }

        public string VoltageCode { get; set; }

        public ModuleOptionCodes ModuleOptionCode { get; set; }

        /// <summary>
        /// Digits 1 to 4 stand for one to four slots, while D and T stand for the single
        /// dual-output and triple-output variants; any unlisted value falls back to 1.
        /// </summary>
        private string GetNumberOfSlotCode()
        {
            string tmp = "1";
            switch(ModuleSlotCount)
            {

                case ModuleNumberOfSlots.Dual:
                    tmp = "2";
                    break;

                case ModuleNumberOfSlots.Triple:
                    tmp = "3";
                    break;

                case ModuleNumberOfSlots.Quadrople:
                    tmp = "4";
                    break;

                case ModuleNumberOfSlots.SingleDualOutput:
                    tmp = "D";
                    break;

                case ModuleNumberOfSlots.SingleTripleOutput:
                    tmp = "T";
                    break;

                case ModuleNumberOfSlots.Single:
                default:
                    tmp = "1";
                    break;
            }

            return tmp;

        }


        /// <summary>
        /// LowNoise gives L; Medical and any unlisted value give M.
        /// </summary>
        private string GetModuleTypeCode()
        {
            string tmp = "M";
            switch(ModuleType)
            {
                case ModuleTypes.LowNoise:
                    tmp = "L";
                    break;

                case ModuleTypes.Medical:
                default:
                    tmp = "M";
                    break;
                    
            }
            return tmp;
        }


        /// <summary>
        /// ModuleEnable gives 1 and ModI gives Z; Standard and any unlisted value give 0.
        /// </summary>
        private string GetOptionCodes()
        {
            string tmp = "0";

            switch(ModuleOptionCode)
            {

                case ModuleOptionCodes.ModuleEnable:
                    tmp = "1";
                    break;

                case ModuleOptionCodes.ModI:
                    tmp = "Z";
                    break;

                case ModuleOptionCodes.Standard:
                default:
                    tmp = "0";
                    break;
            }

            return tmp;

        }

        /// <summary>
        /// Example: Dual, LowNoise, VoltageCode "12" and ModuleEnable give "2" + "L" + "12" + "1" =
        /// "2L121". A null VoltageCode adds nothing, leaving three characters.
        /// </summary>
        public string GetModuleFileNameCode()
        {
            string code = "XYZO";

            // Plain assignment, not append, so the result always starts with the slot character.
            code = GetNumberOfSlotCode();
            code += GetModuleTypeCode();
            code += this.VoltageCode;
            code += GetOptionCodes();
            return code;
        }
    }
}
