using System;
using System.Linq;

namespace RenreFen.Models
{
    /// <summary>
    /// Describes one plug-in output module. Numbers default to 0 and strings to null, except
    /// OptionCode.
    /// </summary>
    public class ModuleNPModel : NPModel
    {
        public string StringCode{ get; set; }                                       // StringCode property
        public string ModelID { get; set; }                                         // ModelID property
        public string VoltageCode { get; set; }                                     // VoltageCode property
        public double Voltage { get; set; }                                         // Voltage property
        public double Current { get; set; }                                         // Current property
        public double VRefMaxLimit { get; set; }                                    // Vmax property。Attention It is the double value from pages, not hexadecimal value. For example, 13.2V is not 0x1E0
        public double IRefMaxLimit { get; set; }                                    // Imax property
        /// <summary>
        /// Example: with a 12 V nominal output, the CV value has to stay below 13.2 V.
        /// </summary>
        public double CVLimit { get; set; }                                         // CV must smaller 110% of nominal voltage
        /// <summary>
        /// Example: for a 12 V nominal output, PGOOD_ON lies between 10.8 V and 13.2 V.
        /// </summary>
        public double PGOOD_ON { get; set; }                                        // PGOOD_ON property (Range: 90% to 110% of Vout_nominal)
        /// <summary>
        /// For the same 12 V output, PGOOD_OFF lies between 10.2 V and 12 V.
        /// </summary>
        public double PGOOD_OFF { get; set; }                                       // PGOOD_OFF property (Range: 85% to 100% of Vout_nominal)
        public double VriseSetting { get; set; }                                    // Vrise parameters
        public double IriseSetting { get; set; }                                    // Irise parameters
        /// <summary>
        /// Defaults to the string "0" rather than null, so a module without options still carries a
        /// code.
        /// </summary>
        public string OptionCode { get; set; } = "0";                               // Option code
        public int VProgIProgProfile { get; set; }                                  // 0-Linear; 1-Linear with TP; 2-Nonlinear; 3-Nonlinear with Floor
        public double VprogRescaleMin { get; set; }                                 // Vprog Rescale min
        public double VprogRescaleMax { get; set; }                                 // Vprog Rescale max         
        public double VprogRescalePt1 { get; set; }                                 // Vprog Rescale pt1       
        public double VprogRescalePt2 { get; set; }                                 // Vprog Rescale pt2       
        /// <summary>
        /// This is typed as double even though it carries the 00 or 01 code listed alongside.
        /// </summary>
        public double VProgTurnOnPoint { get; set; }                                // 00-There is a turn on point  01-No need for turn on point        

        public double IprogRescaleMin { get; set; }                                 // Iprog Rescale min      
        public double IprogRescaleMax { get; set; }                                 // Iprog Rescale max       
        public double IprogRescalePt1 { get; set; }                                 // Iprog Rescale pt1                   
        public double IprogRescalePt2 { get; set; }                                 // Iprog Rescale pt2
        /// <summary>
        /// Same as VProgTurnOnPoint: a double that carries the 00 or 01 code.
        /// </summary>
        public double IProgTurnOnPoint { get; set; }                                // 00-There is a turn on point  01-No need for turn on point

        public double VoutOVFaultLimitMultiplier { get; set; }                      // Multiplier for the overvoltage protection fault limit
        public double VoutOVWarnLimitMultiplier { get; set; }                       // Multiplier for the overvoltage protection warning limit
        public double VoutUVFaultLimitMultiplier { get; set; }                      // Multiplier for the undervoltage protection fault limit
        public double VoutUVWarnLimitMultiplier { get; set; }                       // Multiplier for the undervoltage protection warning limit
        public double  OCFaultLimitMultiplier { get; set; }                         // Multiplier for the overcurrent protection fault limit
        public int OverCurrentProtectionMode { get; set; }                          // 0-ConstantCurrentHiccup    01-OverCurrentProtection              02-ConstantPowerOverCurrentProtection   03-ConstantPower

        // The following five values need to be configured to 1 digital by default.
        public int OutputOperationMode { get; set; }                                // 00-VCCI        01-VCCP   02-CCCV    03-CVCC      04-CCPP        05-LOAD Impedance
        public int OutputControlMode { get; set; }                                   // 00-Signal mode     01-External Analog   02-Communication mode
        public int INHIBITActiveHigh { get; set; }                                  // 00-START/INHIBIT Inactive High(Need to be 0)   01-Active High
        public int PGOODActiveHigh { get; set; }                                    // 00-PGOOD Inactive High   01-PGOOD Active High(Need to be 1)
        
        //These two values need to be configured by external parameters
        public int VoutRelatedMultiplier { get; set; }                              // Vout value relateded multiplier
        /// <summary>
        /// This stays 0 until assigned from outside, like VoutRelatedMultiplier, because the class
        /// gives it no default.
        /// </summary>
        public int IoutRelatedMultiplier { get; set; }                              // Iout value relateded multiplier
        public string ProductNameOutput2 { get; set; }

        public ModuleNPModel() : base()
        {
        }
    }
}
