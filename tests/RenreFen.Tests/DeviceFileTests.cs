/*
 * Loads the device description from the configuration file beside the test binaries and checks two
 * behaviours against a TcpDevice: a model read that ends without NUL padding, and a device scan
 * that finds nothing when it is aborted before it starts. The firmware tests also build their view
 * model from LoadDevice.
 */
using CytaLio;
using CytaLio.XDb;
using Xunit;

namespace RenreFen.Tests
{
    public class DeviceFileTests
    {
        public static Device LoadDevice()
        {
            // OpenDb, GetSingle and CloseDb run in that order. The Device is taken before CloseDb,
            // so the database is open for this one query only.
            XDbBase.OpenDb(Path.Combine(AppContext.BaseDirectory, "conf", "NPSeries-Config_V00.09.mbsx"));
            Device device = XDbBase.GetSingle<Device>("//*");
            XDbBase.CloseDb();
            return device;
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
        public void ScanDevices_StopsOnAbort()
        {
            using TcpDevice tcp = new TcpDevice();
            Device device = LoadDevice();
            // The case moved into the swept range, where a sweep would find it.
            Command address = device.GetCommand(0xAA);
            address.Address = TcpDevice.Case;
            address.Data = new byte[] { 0x00, 0xE3 };
            address.ExecuteWrite();
            ScanDevices aborted = new ScanDevices(device) { IsAbortScan = true };

            // IsAbortScan is already set when the scan is called, so DetectedDevices must stay
            // empty even though the case now sits in the swept range.
            aborted.ExecuteFirstScanDeviceDetectedFromActiveSerialDevice(null, 0);

            Assert.Empty(aborted.DetectedDevices);
        }
    }
}
