/*
 * Looks for devices that answer by reading, at each address of a range, copies of the reference
 * device's static-info commands in group CASE at offsets 0, 2 and 38. The first of these commands
 * present in the list (model, then model ID, then firmware revision) is the probe; only when its
 * read succeeds are the others read and an entry added to DetectedDevices. One entry point stops
 * at the first device over several ranges on the current link; the other points DataCom at a given
 * link and records every device in one range. IsAbortScan is checked before each address.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CytaLio.XDb;

namespace CytaLio
{
    /// <summary>
    /// Finds devices on the link by reading the case model at each address of a range.
    /// </summary>
    public class ScanDevices
    {
        /// <summary>
        /// These offsets equal MODEL_ID, MODEL_NO and FIRMWARE_REV_CODE of CommandRegistry's
        /// ModuleCmd.
        /// </summary>
        private const ushort ModelIDRegister = 0;
        private const ushort ModelRegister = 2;
        private const ushort FWRevisionRegister = 38;

        public ScanDevices()
        {
            DetectedDevices = new List<ScanDeviceAttribute>();
            StaticCommand = new List<Command>();
        }

        public ScanDevices(Device reference) : this()
        {
            DeviceReference = reference;
            if (reference != null && reference.Commands != null)
                StaticCommand = reference.Commands.Where(c => c.ServicesCategory == Command.CommandServicesCategory.staticinfo).ToList();
        }

        public Device DeviceReference { get; set; }
        public List<Command> StaticCommand { get; set; }
        public List<ScanDeviceAttribute> DetectedDevices { get; set; }
        public bool IsAbortScan { get; set; }

        public void ClearDetectedDeviceList()
        {
            DetectedDevices.Clear();
        }

        public void AddDetectedDeviceToList(ScanDeviceAttribute device)
        {
            DetectedDevices.Add(device);
        }

        /// <summary>
        /// The entry of a device from case commands already read at the address.
        /// </summary>
        public ScanDeviceAttribute GetActiveDeviceInformation(byte address, List<Command> staticCommands)
        {
            return new ScanDeviceAttribute()
            {
                Address = address,
                Model = ReadText(staticCommands, ModelRegister),
                ModelID = ReadText(staticCommands, ModelIDRegister),
                FWRevision = ReadText(staticCommands, FWRevisionRegister)
            };
        }

        private static string ReadText(List<Command> commands, ushort register)
        {
            // GroupCategory matches CASE in any letter case; a null category never matches.
            Command command = commands?.FirstOrDefault(c => c.Register == register && c.GroupCategory?.ToUpper() == "CASE");
            return command == null ? string.Empty : command.ActualData;
        }

        /// <summary>
        /// Sweeps the device's address ranges (0xE0 to 0xFF when it names none) on the link set
        /// in DataCom and keeps the first device that answers.
        /// </summary>
        public void ExecuteFirstScanDeviceDetectedFromActiveSerialDevice(BackgroundWorker worker, int delayMs)
        {
            List<AddressRange> ranges = DeviceReference?.AssignAddressRange;
            if (ranges == null || ranges.Count == 0)
                ranges = new List<AddressRange>() { new AddressRange() { StartAddress = 0xE0, EndAddress = 0xFF } };

            foreach (AddressRange range in ranges)
                if (Scan(range, worker, delayMs, true))
                    return;
        }

        /// <summary>
        /// Points DataCom at the link given, then keeps every device that answers in the range.
        /// </summary>
        public void ExecuteScanDevicesFromSerialDevice(AddressRange range, BackgroundWorker worker, DataCom.ComType comType, object commSettings, int delayMs)
        {
            // SetDevice closes the current link first; settings of the wrong type reach the device
            // as null.
            if (comType == DataCom.ComType.TCPIP)
                DataCom.SetDevice(comType, commSettings as TCPIPSettings);
            else
                DataCom.SetDevice(comType, commSettings as Comports);
            Scan(range, worker, delayMs, false);
        }

        private bool Scan(AddressRange range, BackgroundWorker worker, int delayMs, bool stopAtFirst)
        {
            // Deep copies, so setting Address for each probe leaves the reference device's
            // commands untouched.
            List<Command> commands = new List<ushort> { ModelRegister, ModelIDRegister, FWRevisionRegister }
                .Select(r => XMLSerializer.CreateObjectDeepCopy(StaticCommand.FirstOrDefault(c => c.Register == r && c.GroupCategory?.ToUpper() == "CASE")))
                .Where(c => c != null).ToList();
            if (commands.Count == 0)
                return false;

            // The counter is an int, not a byte, so an EndAddress of 0xFF ends the loop instead of
            // wrapping to 0; a start above the end scans nothing.
            for (int address = range.StartAddress; address <= range.EndAddress && !IsAbortScan; address++)
            {
                commands.ForEach(c => c.Address = (byte)address);
                if (worker != null && worker.WorkerReportsProgress)
                    worker.ReportProgress(address, commands[0]);

                if (commands[0].ExecuteRead())
                {
                    commands.Skip(1).ToList().ForEach(c => c.ExecuteRead());
                    AddDetectedDeviceToList(GetActiveDeviceInformation((byte)address, commands));
                    // A first-device scan returns before the pause; a full scan pauses delayMs
                    // after every address, found or not.
                    if (stopAtFirst)
                        return true;
                }
                Thread.Sleep(delayMs);
            }
            return false;
        }
    }

    public class ScanDeviceAttribute
    {
        public string Model { get; set; }
        public byte Address { get; set; }
        public string ModelID { get; set; }
        public string FWRevision { get; set; }
    }
}
