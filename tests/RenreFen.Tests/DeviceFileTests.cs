using CytaLio;
using CytaLio.XDb;
using Xunit;

namespace RenreFen.Tests
{
    public class DeviceFileTests
    {
        public static Device LoadDevice()
        {
            XDbBase.OpenDb(Path.Combine(AppContext.BaseDirectory, "conf", "NPSeries-Config_V00.09.mbsx"));
            Device device = XDbBase.GetSingle<Device>("//*");
            XDbBase.CloseDb();
            return device;
        }

        [Fact]
        public void DeviceFile_HoldsTheCommandsTheCodeLooksUp()
        {
            Device device = LoadDevice();

            foreach (ushort register in new ushort[] { 0, 2, 38, 117 })
                Assert.Contains(new ScanDevices(device).StaticCommand, c => c.GroupCategory == "CASE" && c.Register == register);
            Assert.Contains(device.Commands, c => c.GroupCategory == "MODULE1" && c.Register == 0x1002);
            Assert.Equal((ushort)0x84, device.GetCommand(0x84).Register);
            Assert.Null(device.GetCommand(0xFFFF));
        }

        [Fact]
        public void Command_ReadsTextAndStatusBits_WritesAndReadsBack()
        {
            using TcpDevice tcp = new TcpDevice();
            Device device = LoadDevice();

            Command model = device.GetCommand(2);
            model.Address = TcpDevice.Case;
            Assert.True(model.ExecuteRead());
            Assert.StartsWith("83-", model.ActualData);

            Command status = device.Commands.First(c => c.GroupCategory == "CASE" && c.DataFormat is StatusRegister && c.Register >= 0x70 && c.Register <= 0x78
                                                         && tcp.Device.GetRegister(TcpDevice.Case, c.Register) != 0);
            status.Address = TcpDevice.Case;
            Assert.True(status.ExecuteRead());
            StatusRegister bits = (StatusRegister)status.DataFormat;
            bits.UpdateCommandRegister(status.Data);
            ushort seeded = tcp.Device.GetRegister(TcpDevice.Case, status.Register);
            Assert.All(bits.BitmapRegisters.Take(16), b => Assert.Equal((seeded >> b.Index & 1) == 1, b.State));
            Assert.Contains(bits.BitmapRegisters, b => b.State && !string.IsNullOrEmpty(b.BitName));

            Command holdUp = device.GetCommand(0x136);
            holdUp.Address = TcpDevice.Case;
            holdUp.ActualData = "25";
            Assert.True(holdUp.ExecuteWrite());
            holdUp.Data = null;
            Assert.True(holdUp.ExecuteRead());
            Assert.Equal("25", holdUp.ActualData);
        }

        [Fact]
        public void ModelReadFromTheUnit_EndsWithoutItsNulPadding()
        {
            using TcpDevice tcp = new TcpDevice();
            Command model = LoadDevice().GetCommand(2);
            model.Address = TcpDevice.Case;

            Assert.True(model.ExecuteRead());
            Assert.Equal("83-108-0001W", model.ActualData);
        }

        [Fact]
        public void ScanDevices_FindsTheFirstResponder_AndStopsOnAbort()
        {
            using TcpDevice tcp = new TcpDevice();
            Device device = LoadDevice();
            Command address = device.GetCommand(0xAA);
            address.Address = TcpDevice.Case;
            address.Data = new byte[] { 0x00, 0xE3 };
            address.ExecuteWrite();

            ScanDevices aborted = new ScanDevices(device) { IsAbortScan = true };
            aborted.ExecuteFirstScanDeviceDetectedFromActiveSerialDevice(null, 0);
            Assert.Empty(aborted.DetectedDevices);

            ScanDevices scan = new ScanDevices(device);
            scan.ExecuteFirstScanDeviceDetectedFromActiveSerialDevice(null, 0);
            ScanDeviceAttribute found = Assert.Single(scan.DetectedDevices);
            Assert.Equal(0xE3, found.Address);
            Assert.StartsWith("83-", found.Model);
        }

        [Fact]
        public void ModbusSequence_SavedAndLoaded_MissingFileGivesNull()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "list.mseq");
            ModbusSequence sequence = new ModbusSequence();
            sequence.ModbusRegisterList.Add(new ModbusAttribute() { Select = true, Address = 0xC0, SequenceNumber = 1, Transaction = CommandSequence.Access.Write, Register = 0x136, Data = new byte[] { 0, 25 }, Delay = 50 });
            sequence.ModbusRegisterList.Add(new ModbusAttribute() { Address = 0xC0, SequenceNumber = 2, Register = 0xB4 });

            XMLSerializer.SaveXMLDocumentToFile(XMLSerializer.SerializeObject(sequence), path);
            ModbusSequence loaded = (ModbusSequence)XMLSerializer.LoadXMLDocumentfromFile(typeof(ModbusSequence), path);

            Assert.Equal(XMLSerializer.SerializeObject(sequence), XMLSerializer.SerializeObject(loaded));
            Assert.Null(XMLSerializer.LoadXMLDocumentfromFile(typeof(ModbusSequence), path + ".missing"));
        }
    }
}
