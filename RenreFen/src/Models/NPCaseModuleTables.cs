/*
 * Holds in-memory reference tables of case models, module models and output-voltage letter codes,
 * and looks up rows by part number. The three lists start empty and get rows only when the
 * matching Create method runs. Until then, a lookup returns null, GetDetectModuleModels echoes its
 * input and GetDetectModuleModelsOutput2 gives "EMPTY". Each lookup removes NUL characters, trims,
 * drops non-ASCII characters with GetASCIIString, then takes the first row whose PartNumber equals
 * the result exactly. The two slot-array methods run the module lookup on each raw slot string and
 * return an array of Device.MaxSlot names.
 */
using CytaLio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RenreFen.Models
{
    /// <summary>
    /// Contains key data tables as Case table and Module tables.
    /// </summary>
    public class NPCaseModuleTables
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public NPCaseModuleTables()
        {
            // All three tables start as empty lists, so until the Create methods run every
            // part-number lookup finds no row and returns null.
            CaseReferenceTable = new List<CaseNPModel>();
            ModuleReferenceTable = new List<ModuleNPModel>();
            OutputVoltageCodes = new List<OutputVoltageCode>();
        }

        /// <summary>
        /// Searched by GetCaseProductModel. The public setter lets a caller swap in another list or
        /// null, and a null list makes that lookup return null instead of throwing.
        /// </summary>
        public List<CaseNPModel> CaseReferenceTable { get; set; }
        /// <summary>
        /// Searched by GetModuleProductModel and, through it, by both slot-array methods. Like the
        /// case table, a caller may replace it or set it to null.
        /// </summary>
        public List<ModuleNPModel> ModuleReferenceTable { get; set; }
        /// <summary>
        /// Filled by CreateDummyOutputVoltageReferenceTable; no method in this class reads it.
        /// </summary>
        public List<OutputVoltageCode> OutputVoltageCodes { get; set; }

        /// <summary>
        /// Create dummy case reference table
        /// </summary>
        public void CreateDummyCaseReferenceTable()
        {
            try
            {
                // A null table, possible because the setter is public, gets a fresh list.
                // Otherwise the existing list is emptied and refilled, so calling this twice
                // leaves eleven rows, not twenty-two, and anyone holding the old list reference
                // sees the new rows.
                if (CaseReferenceTable == null)
                {
                    CaseReferenceTable = new List<CaseNPModel>();
                }
                else
                {
                    CaseReferenceTable.Clear();
                }

                // Row 0 is a placeholder whose ProductName and PartNumber read SELECT; its
                // Description, CoveredSlot and flags copy the ID 2 row. ID in every row equals its
                // position in the list, and CoveredSlot is 5, 8, 10 or 16 by row. Passing "SELECT
                // CASE" to GetCaseProductModel matches this row like any other.
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "SELECT", ID = 0, ProductName = "SELECT", PartNumber = "SELECT CASE", Description = "CASE, 4000W, 1P NP08W1A", CoveredSlot = 8, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP2500W1P 
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP05W1", ID = 1, ProductName = "NP05W1A", PartNumber = "83-105-0001W", Description = "CASE, 2500W, 1P NP05W1A", CoveredSlot = 5, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP8000W1P 
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP08W1", ID = 2, ProductName = "NP08W1A", PartNumber = "83-108-0001W", Description = "CASE, 4000W, 1P NP08W1A", CoveredSlot = 8, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP8000W3P Low 
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP08M1", ID = 3, ProductName = "NP08L3A", PartNumber = "83-108-0001L", Description = "CASE, 4000W, 3P NP08L3A", CoveredSlot = 8, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP8000W3P HL
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP08H3", ID = 4, ProductName = "NP08H3A", PartNumber = "83-108-0001H", Description = "CASE, 4000W, 3P HL NP08H3A", CoveredSlot = 8, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP10W1P
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP10W1", ID = 5, ProductName = "NP10W1A", PartNumber = "83-110-0001W", Description = "CASE, 5000W, 1P NP10W1A", CoveredSlot = 10, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP10W3P Low 
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP10M3", ID = 6, ProductName = "NP10L3A", PartNumber = "83-110-0001L", Description = "CASE, 5000W, 3P NP10L3A", CoveredSlot = 10, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP10W3P HL
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP10H3", ID = 7, ProductName = "NP10H3A", PartNumber = "83-110-0001H", Description = "CASE, 5000W 3P HL NP10H3A", CoveredSlot = 10, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP16W1P
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP16W1", ID = 8, ProductName = "NP16W1A", PartNumber = "83-116-0001W", Description = "CASE, 8000W, 1P NP16W1A", CoveredSlot = 16, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP16W3P Low 
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP16M3", ID = 9, ProductName = "NP16L3A", PartNumber = "83-116-0001L", Description = "CASE, 6000W 3P NP16L3A", CoveredSlot = 16, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });

                // NP16W3P HL
                CaseReferenceTable.Add(new CaseNPModel() { StringCode = "NP16H3", ID = 10, ProductName = "NP16H3A", PartNumber = "83-116-0001H", Description = "CASE, 8000W 3P HL NP16H3A", CoveredSlot = 16, ACOKActiveHigh = OffOn.Off, PGOODActiveHigh = OffOn.Off, ModuleConfigValid = OffOn.Off, ProgrammableHoldUp = OffOn.Off, BaudRate = 3 });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Create Dummy Module Reference Table
        /// </summary>
        public void CreateDummyModuleReferenceTable()
        {
            try
            {
                // Same refill rule as the case table: a null list is replaced, an existing one is
                // cleared, so repeated calls leave exactly sixteen rows, IDs 0 to 15, each equal
                // to its list position.
                if (ModuleReferenceTable == null)
                {
                    ModuleReferenceTable = new List<ModuleNPModel>();
                }
                else
                {
                    ModuleReferenceTable.Clear();
                }
                // 400W Models
                // Output Voltage = 5V, Output Current = 56A, 
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "E", OptionCode = "0", ID = 0, ProductName = "SELECT", PartNumber = "SELECT MODULE", Description = "NP MODULE, 400W 1S 0005M", ModelID = "0000", CoveredSlot = 1, Voltage = 5.0, Current = 56.0, VRefMaxLimit = 6.0, IRefMaxLimit = 56.0, CVLimit = 5.0, PGOOD_ON = 90, PGOOD_OFF = 80, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.25, VprogRescaleMax = 6.0, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 56.0, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });

                // Rows 1 to 5 share a pattern worth keeping when adding a voltage. VRefMaxLimit
                // and VprogRescaleMax are 1.2 times Voltage and VprogRescaleMin is 0.05 times
                // Voltage, so 12 V gives 14.4 and 0.6. VoltageCode is the letter the
                // output-voltage table gives that voltage: E for 5, L for 12, N for 15, Q for 24,
                // W for 48. The ID 0 row above is a SELECT placeholder holding this row's
                // electrical values with ModelID 0000.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "E", OptionCode = "0", ID = 1, ProductName = "5V/400W", PartNumber = "83-011-0005M", Description = "NP MODULE, 400W 1S 0005M", ModelID = "R850", CoveredSlot = 1, Voltage = 5.0, Current = 56.0, VRefMaxLimit = 6.0, IRefMaxLimit = 56.0, CVLimit = 5.0, PGOOD_ON = 90, PGOOD_OFF = 80, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.25, VprogRescaleMax = 6.0, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 56.0, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });

                // Output Voltage = 12V, Output Current = 33.33A, 
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "L", OptionCode = "0", ID = 2, ProductName = "12V/400W", PartNumber = "83-011-0012M", Description = "NP MODULE, 400W 1S 0012M", ModelID = "R825", CoveredSlot = 1, Voltage = 12.0, Current = 33.33, VRefMaxLimit = 14.4, IRefMaxLimit = 41.66, CVLimit = 12.0, PGOOD_ON = 95, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.6, VprogRescaleMax = 14.4, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 33.33, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });

                // Output Voltage = 15V, Output Current = 26.66A, 
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "N", OptionCode = "0", ID = 3, ProductName = "15V/400W", PartNumber = "83-011-0015M", Description = "NP MODULE, 400W 1S 0015M", ModelID = "R907", CoveredSlot = 1, Voltage = 15.0, Current = 26.66, VRefMaxLimit = 18, IRefMaxLimit = 33.33, CVLimit = 15.0, PGOOD_ON = 98, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.75, VprogRescaleMax = 18.0, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 26.66, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });

                // Output Voltage = 24V, Output Current = 16.66A, 
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "Q", OptionCode = "0", ID = 4, ProductName = "24V/400W", PartNumber = "83-011-0024M", Description = "NP MODULE, 400W 1S 0024M", ModelID = "R953", CoveredSlot = 1, Voltage = 24.0, Current = 16.66, VRefMaxLimit = 28.8, IRefMaxLimit = 20.83, CVLimit = 24.0, PGOOD_ON = 98, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 1.2, VprogRescaleMax = 28.8, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 16.66, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });

                // Output Voltage = 48V, Output Current = 8.33A, 
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "W", OptionCode = "0", ID = 5, ProductName = "48V/400W", PartNumber = "83-011-0048M", Description = "NP MODULE, 400W 1S 0048M", ModelID = "R954", CoveredSlot = 1, Voltage = 48.0, Current = 8.33, VRefMaxLimit = 57.6, IRefMaxLimit = 10.41, CVLimit = 48.0, PGOOD_ON = 98, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 2.4, VprogRescaleMax = 57.6, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 8.33, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });

                // Rows 6 to 10 repeat rows 1 to 5 field for field, except for StringCode "1L", the
                // L suffix in PartNumber and Description, and the absence of a ModelID. A change
                // to one set's electrical values does not carry over to the other.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1L", VoltageCode = "E", OptionCode = "0", ID = 6, ProductName = "5V/400W", PartNumber = "83-011-0005L", Description = "NP MODULE, 400W 1S 0005L", CoveredSlot = 1, Voltage = 5.0, Current = 56.0, VRefMaxLimit = 6.0, IRefMaxLimit = 56.0, CVLimit = 5.0, PGOOD_ON = 90, PGOOD_OFF = 80, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.25, VprogRescaleMax = 6.0, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 56.0, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                // For the 12 V to 48 V rows, Voltage times Current is about 400, matching the 400W
                // in ProductName (12 × 33.33 ≈ 400). IRefMaxLimit is about 1.25 times Current
                // (33.33 × 1.25 ≈ 41.66). The 5 V rows instead use 56 for both Current and
                // IRefMaxLimit.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1L", VoltageCode = "L", OptionCode = "0", ID = 7, ProductName = "12V/400W", PartNumber = "83-011-0012L", Description = "NP MODULE, 400W 1S 0012L", CoveredSlot = 1, Voltage = 12.0, Current = 33.33, VRefMaxLimit = 14.4, IRefMaxLimit = 41.66, CVLimit = 12.0, PGOOD_ON = 95, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.6, VprogRescaleMax = 14.4, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 33.33, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                // IprogRescaleMax equals Current in each of these rows (26.66 here), while
                // IRefMaxLimit holds the larger 1.25-times value. The two are set separately, so
                // changing a module's current rating means editing both.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1L", VoltageCode = "N", OptionCode = "0", ID = 8, ProductName = "15V/400W", PartNumber = "83-011-0015L", Description = "NP MODULE, 400W 1S 0015L", CoveredSlot = 1, Voltage = 15.0, Current = 26.66, VRefMaxLimit = 18, IRefMaxLimit = 33.33, CVLimit = 15.0, PGOOD_ON = 98, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.75, VprogRescaleMax = 18.0, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 26.66, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                // PGOOD_ON and PGOOD_OFF vary by voltage: 90/80 at 5 V, 95/85 at 12 V and 98/85
                // from 15 V up in these rows. They cannot be derived from another field.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1L", VoltageCode = "Q", OptionCode = "0", ID = 9, ProductName = "24V/400W", PartNumber = "83-011-0024L", Description = "NP MODULE, 400W 1S 0024L", CoveredSlot = 1, Voltage = 24.0, Current = 16.66, VRefMaxLimit = 28.8, IRefMaxLimit = 20.83, CVLimit = 24.0, PGOOD_ON = 98, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 1.2, VprogRescaleMax = 28.8, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 16.66, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                // The fields not tied to voltage hold the same values in every row of this table.
                // These are the rescale points 0.41 and 10.0, the rise settings, the limit
                // multipliers and the mode and active-high flags.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1L", VoltageCode = "W", OptionCode = "0", ID = 10, ProductName = "48V/400W", PartNumber = "83-011-0048L", Description = "NP MODULE, 400W 1S 0048L", CoveredSlot = 1, Voltage = 48.0, Current = 8.33, VRefMaxLimit = 57.6, IRefMaxLimit = 10.41, CVLimit = 48.0, PGOOD_ON = 98, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 2.4, VprogRescaleMax = 57.6, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 8.33, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                // 200W Models - Dual Output
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "E", OptionCode = "0", ID = 11, ProductName = "5V/200W", ProductNameOutput2 = "5V/200W", PartNumber = "83-021-0505M", Description = "NP MODULE, 200W 1S 0505M", ModelID = "", CoveredSlot = 1, Voltage = 5.0, Current = 56.0, VRefMaxLimit = 6.0, IRefMaxLimit = 56.0, CVLimit = 5.0, PGOOD_ON = 90, PGOOD_OFF = 80, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.25, VprogRescaleMax = 6.0, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 56.0, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                // Dual-output rows 11 to 15 add ProductNameOutput2, which
                // GetDetectModuleModelsOutput2 returns. Voltage and the related fields follow the
                // first voltage in ProductName, so this 12V/200W row carries 12 V values although
                // its second output is 5V/200W. ModelID is empty in every dual-output row except
                // row 15.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "L", OptionCode = "0", ID = 12, ProductName = "12V/200W", ProductNameOutput2 = "5V/200W", PartNumber = "83-021-1205M", Description = "NP MODULE, 200W 1S 1205M", ModelID = "", CoveredSlot = 1, Voltage = 12.0, Current = 33.33, VRefMaxLimit = 14.4, IRefMaxLimit = 41.66, CVLimit = 12.0, PGOOD_ON = 95, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.6, VprogRescaleMax = 14.4, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 33.33, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "L", OptionCode = "0", ID = 13, ProductName = "12V/200W", ProductNameOutput2 = "12V/200W", PartNumber = "83-021-1212M", Description = "NP MODULE, 200W 1S 1212M", ModelID = "", CoveredSlot = 1, Voltage = 12.0, Current = 33.33, VRefMaxLimit = 14.4, IRefMaxLimit = 41.66, CVLimit = 12.0, PGOOD_ON = 95, PGOOD_OFF = 85, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 0.6, VprogRescaleMax = 14.4, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 33.33, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                // Unlike the other 24 V rows, this one has IRefMaxLimit 10.41, CVLimit 28.8,
                // PGOOD_OFF 90 and 250W in Description. Values copied from it into a new row will
                // differ from its neighbours.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "Q", OptionCode = "0", ID = 14, ProductName = "24V/200W", ProductNameOutput2 = "5V/200W", PartNumber = "83-021-2405M", Description = "NP MODULE, 250W 1S 2405M", ModelID = "", CoveredSlot = 1, Voltage = 24.0, Current = 16.66, VRefMaxLimit = 28.8, IRefMaxLimit = 10.41, CVLimit = 28.8, PGOOD_ON = 98, PGOOD_OFF = 90, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 1.2, VprogRescaleMax = 28.8, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 16.66, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });
                // PGOOD_ON and PGOOD_OFF here are 90 and 80, not the 98 and 85 of the
                // single-output 24 V rows. This is the only dual-output row with a ModelID.
                ModuleReferenceTable.Add(new ModuleNPModel() { StringCode = "1M", VoltageCode = "Q", OptionCode = "0", ID = 15, ProductName = "24V/200W", ProductNameOutput2 = "24V/200W", PartNumber = "83-021-2424M", Description = "NP MODULE, 200W 1S 2424M", ModelID = "S080", CoveredSlot = 1, Voltage = 24.0, Current = 16.66, VRefMaxLimit = 28.8, IRefMaxLimit = 20.83, CVLimit = 24.0, PGOOD_ON = 90, PGOOD_OFF = 80, VriseSetting = 20.0, IriseSetting = 20.0, VProgIProgProfile = 2, VprogRescaleMin = 1.2, VprogRescaleMax = 28.8, VprogRescalePt1 = 0.41, VprogRescalePt2 = 10.0, VProgTurnOnPoint = 0.41, IprogRescaleMin = 0.0, IprogRescaleMax = 16.66, IprogRescalePt1 = 0.41, IprogRescalePt2 = 10.0, IProgTurnOnPoint = 0.41, VoutOVFaultLimitMultiplier = 120.0, VoutOVWarnLimitMultiplier = 105.0, VoutUVFaultLimitMultiplier = 85.0, VoutUVWarnLimitMultiplier = 90.0, OCFaultLimitMultiplier = 105.0, OutputControlMode = 1, OutputOperationMode = 1, OverCurrentProtectionMode = 0, PGOODActiveHigh = 0, INHIBITActiveHigh = 1, VoutRelatedMultiplier = 100, IoutRelatedMultiplier = 100 });

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// UI VRef Output Voltage Reference Table
        /// </summary>
        public void CreateDummyOutputVoltageReferenceTable()
        {
            try
            {
                // Same null-or-clear refill as the other two tables, so repeated calls leave
                // exactly 25 codes, A to Y in order.
                if (OutputVoltageCodes == null)
                {
                    OutputVoltageCodes = new List<OutputVoltageCode>();
                }
                else
                {
                    OutputVoltageCodes.Clear();
                }
                // Each entry ties a nominal Voltage to a letter and to a
                // MinimumVoltageRange-to-MaximumVoltageRange band that contains it. The letters
                // match the VoltageCode values in the module table; for example, L is 12.0 V in
                // both.
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 2.0, VoltageCode = "A", MinimumVoltageRange = 1.8, MaximumVoltageRange = 2.09 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 2.2, VoltageCode = "B", MinimumVoltageRange = 2.1, MaximumVoltageRange = 2.4 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 3.0, VoltageCode = "C", MinimumVoltageRange = 2.41, MaximumVoltageRange = 3.15 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 3.3, VoltageCode = "D", MinimumVoltageRange = 3.16, MaximumVoltageRange = 3.6 });
                // E, 5.0 V with band 4.5 to 5.09, is the code carried by every 5 V module row.
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 5.0, VoltageCode = "E", MinimumVoltageRange = 4.5, MaximumVoltageRange = 5.09 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 5.2, VoltageCode = "F", MinimumVoltageRange = 5.1, MaximumVoltageRange = 5.34 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 5.5, VoltageCode = "G", MinimumVoltageRange = 5.35, MaximumVoltageRange = 6.1 });
                // The bands are not disjoint. H (5.4 to 6.6) overlaps G (5.35 to 6.1), so 5.5
                // falls in both; likewise M overlaps L, Q overlaps P and V overlaps U. Code
                // choosing a letter from a measured voltage must decide between them, since
                // nothing in this class does.
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 6.0, VoltageCode = "H", MinimumVoltageRange = 5.4, MaximumVoltageRange = 6.6 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 8.0, VoltageCode = "I", MinimumVoltageRange = 7.2, MaximumVoltageRange = 8.8 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 10.0, VoltageCode = "J", MinimumVoltageRange = 9.0, MaximumVoltageRange = 10.5 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 11.0, VoltageCode = "K", MinimumVoltageRange = 10.51, MaximumVoltageRange = 11.5 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 12.0, VoltageCode = "L", MinimumVoltageRange = 11.51, MaximumVoltageRange = 13.2 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 14.0, VoltageCode = "M", MinimumVoltageRange = 12.6, MaximumVoltageRange = 14.5 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 15.0, VoltageCode = "N", MinimumVoltageRange = 14.51, MaximumVoltageRange = 16.5 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 18.0, VoltageCode = "O", MinimumVoltageRange = 16.51, MaximumVoltageRange = 19.0 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 20.0, VoltageCode = "P", MinimumVoltageRange = 19.01, MaximumVoltageRange = 22.0 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 24.0, VoltageCode = "Q", MinimumVoltageRange = 21.0, MaximumVoltageRange = 26.0 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 28.0, VoltageCode = "R", MinimumVoltageRange = 26.1, MaximumVoltageRange = 29.0 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 30.0, VoltageCode = "S", MinimumVoltageRange = 29.01, MaximumVoltageRange = 31.5 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 33.0, VoltageCode = "T", MinimumVoltageRange = 31.51, MaximumVoltageRange = 34.5 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 36.0, VoltageCode = "U", MinimumVoltageRange = 34.51, MaximumVoltageRange = 39.6 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 42.0, VoltageCode = "V", MinimumVoltageRange = 37.8, MaximumVoltageRange = 46.0 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 48.0, VoltageCode = "W", MinimumVoltageRange = 46.01, MaximumVoltageRange = 51.0 });
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 54.0, VoltageCode = "X", MinimumVoltageRange = 51.01, MaximumVoltageRange = 57.0 });
                // Y is the only band whose maximum equals its nominal Voltage, so 60.0 tops the
                // table and a voltage above it has no code.
                OutputVoltageCodes.Add(new OutputVoltageCode() { Voltage = 60.0, VoltageCode = "Y", MinimumVoltageRange = 57.01, MaximumVoltageRange = 60.0 });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get EMP Product Model
        /// </summary>
        /// <param name="baseModel"></param>
        /// <returns></returns>
        public CaseNPModel GetCaseProductModel(string baseModel)
        {
            // NUL characters are removed before trimming because Trim does not treat them as
            // whitespace. Spaces hidden behind trailing NULs can then be trimmed. For example,
            // "83-108-0001W \0\0" becomes "83-108-0001W" and finds the ID 2 case. A null baseModel
            // throws NullReferenceException here.
            string cleanedString = baseModel.Replace("\0", string.Empty).Trim();
            // Trimming runs before this step, so whitespace next to a dropped non-ASCII character
            // stays in the string and the exact match below then finds nothing.
            cleanedString = GetASCIIString(cleanedString);
            // A null table, possible through the public setter, gives null rather than an
            // exception.
            if (CaseReferenceTable != null)
            {
                // Comparison is ordinal and case-sensitive on the whole PartNumber, so
                // "83-108-0001w" finds nothing. Part numbers in the filled table are distinct, so
                // at most one row matches. Where is lazy, so the filter runs once for Count and
                // again for First.
                var collectionModels = CaseReferenceTable.Where(model => model.PartNumber == cleanedString);

                if (collectionModels != null)
                {
                    int count = collectionModels.Count();
                    // No match returns null, the same result as a null or empty table, so callers
                    // cannot tell these cases apart.
                    if (count > 0)
                    {
                        return collectionModels.First();
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Get EMP Product Model
        /// </summary>
        /// <param name="baseModel"></param>
        /// <returns></returns>
        public ModuleNPModel GetModuleProductModel(string baseModel)
        {
            // Same cleaning and matching as GetCaseProductModel, run against the module table. For
            // example, "83-021-1205M" returns the ID 12 row and "SELECT MODULE" returns the ID 0
            // placeholder.
            string cleanedString = baseModel.Replace("\0", string.Empty).Trim();
            cleanedString = GetASCIIString(cleanedString);
            if (ModuleReferenceTable != null)
            {
                var collectionModels = ModuleReferenceTable.Where(model => model.PartNumber == cleanedString);

                if (collectionModels != null)
                {
                    int count = collectionModels.Count();
                    if (count > 0)
                    {
                        return collectionModels.First();
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Maps each raw slot string to a module ProductName. When no row matches, the raw string
        /// is kept uncleaned, NULs included. So "83-011-0024M" becomes "24V/400W" while an unknown
        /// code passes through as read.
        /// </summary>
        public string[] GetDetectModuleModels(string[] baseModel)
        {
            // The returned array has Device.MaxSlot entries. Positions past baseModel.Length stay
            // null, and an input longer than Device.MaxSlot throws IndexOutOfRangeException when i
            // reaches Device.MaxSlot.
            string[] returnStrings = new string[Device.MaxSlot];
            // A null input returns the all-null array. A null element inside it throws from the
            // Replace call in GetModuleProductModel.
            if (baseModel != null)
            {
                for (int i = 0; i < baseModel.Length; i++)
                {
                    // Only ProductName is read from the match, through the NPModel type.
                    NPModel ModuleModel = GetModuleProductModel(baseModel[i]);
                    if (ModuleModel != null)
                    {
                        // Both 83-011-0012M and 83-011-0012L give "12V/400W", so the M and L
                        // variants look the same in the result.
                        returnStrings[i] = ModuleModel.ProductName;
                    }
                    else
                    {
                        returnStrings[i] = baseModel[i];
                    }
                }
            }

            return returnStrings;
        }

        /// <summary>
        /// Like GetDetectModuleModels, but returns each module's second-output name. An unknown
        /// part number, or a row whose ProductNameOutput2 is null or blank, gives "EMPTY" instead
        /// of the raw string. For example, "83-021-2405M" gives "5V/200W" and "XYZ" gives "EMPTY".
        /// </summary>
        public string[] GetDetectModuleModelsOutput2(string[] baseModel)
        {
            // Sized like the first-output method: Device.MaxSlot entries, with trailing ones left
            // null rather than "EMPTY", and an input longer than that throws.
            string[] returnStrings = new string[Device.MaxSlot];
            if (baseModel != null)
            {
                for (int i = 0; i < baseModel.Length; i++)
                {
                    ModuleNPModel moduleModel = GetModuleProductModel(baseModel[i]);
                    if (moduleModel != null)
                    {
                        // Rows 0 to 10 set no ProductNameOutput2, so they reach this test with
                        // whatever default ModuleNPModel gives that property. A null or blank
                        // default yields "EMPTY".
                        if (moduleModel.ProductNameOutput2 != null && moduleModel.ProductNameOutput2 != "")
                        {
                            // For a dual-output row this is the second output's name; for example,
                            // 83-021-1212M gives "12V/200W".
                            returnStrings[i] = moduleModel.ProductNameOutput2;
                        }
                        else
                            returnStrings[i] = "EMPTY";
                    }
                    else
                    {
                        returnStrings[i] = "EMPTY";
                    }
                }
            }

            return returnStrings;
        }


        /// <summary>
        /// Remove extended (non-ASCII) characters.
        /// </summary>
        /// <param name="strInputString"></param>
        /// <returns></returns>
        public static string GetASCIIString(string strInputString)
        {
            // Turns the string into UTF-8 bytes and converts them to ASCII through an encoding
            // whose replacement fallback is empty, so each non-ASCII character is dropped. The
            // ASCII bytes are then decoded back, so "Café 12V" becomes "Caf 12V". A null input
            // throws from UTF8.GetBytes.
            return Encoding.ASCII.GetString(Encoding.Convert(
                        Encoding.UTF8,
                        Encoding.GetEncoding(Encoding.ASCII.EncodingName,
                                             new EncoderReplacementFallback(string.Empty),
                                             new DecoderExceptionFallback()),
                                             Encoding.UTF8.GetBytes(strInputString))
                                             );
        }

        public static bool IsAscii(string strInputString)
        {
            // True exactly when GetASCIIString drops nothing, so "12V" gives true and "12V µ"
            // gives false. A null input throws, as in GetASCIIString.
            if (GetASCIIString(strInputString) == strInputString)
            {
                return true;
            }
            else
                return false;
        }
    }
}
