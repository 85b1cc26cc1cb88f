using CytaLio;
using RenreFen.Models;
using RenreFen.ViewModels;
using Xunit;

namespace RenreFen.Tests
{
    /// <summary>
    /// J18 debug utilities. The page's Send handlers (DebuggerView, WPF) take the chosen command of
    /// the view model's lists, set the device address (and for a module the register's high byte
    /// from the chosen entry of ModuleAddress), then read or write it and log its TX/RX strings;
    /// these tests take the same steps.
    /// </summary>
    public class DebugUtilitiesTests
    {
        [Fact]
        public void CaseAndModuleRegister_ReadAndWritten_ThroughTheDevice_WithTheirFrames()
        {
            using TcpDevice tcp = new TcpDevice();
            Device device = DeviceFileTests.LoadDevice();
            DebuggerViewModel page = new DebuggerViewModel();
            Assert.True(page.LoadCommands(device.Commands));

            // Case: hold-up 0x0136.
            Command holdUp = page.CaseCommands.Single(c => c.Register == 0x136);
            holdUp.Address = TcpDevice.Case;
            Assert.True(holdUp.ExecuteRead());
            Assert.Equal(tcp.Device.GetRegister(TcpDevice.Case, 0x136).ToString(), holdUp.ActualData);
            Assert.StartsWith("TX: C0 03 01 36 00 01", holdUp._SendString);
            Assert.StartsWith("RX: C0 03 02 00 01", holdUp._ResponseString);

            holdUp.ActualData = "9";
            Assert.True(holdUp.ExecuteWrite());
            Assert.Equal(9, tcp.Device.GetRegister(TcpDevice.Case, 0x136));
            Assert.StartsWith("TX: C0 06 01 36 00 09", holdUp._SendString);

            // Module: Vref trim of "Module 2 Output 2", the 18th entry of the page's module list.
            Command vref = page.ModuleCommands.Single(c => c.Register == 0x1085);
            DeviceConfiguration.ModuleAddress[] modules = Enum.GetValues<DeviceConfiguration.ModuleAddress>();
            vref.Register = (ushort)((byte)modules[17] * 256 + (vref.Register & 0xFF));
            vref.Address = TcpDevice.Case;
            Assert.Equal(0x6185, vref.Register);
            Assert.True(vref.ExecuteRead());
            Assert.Equal((tcp.Device.GetRegister(TcpDevice.Case, 0x6185) * 0.01).ToString(), vref.ActualData);

            ushort output1 = tcp.Device.GetRegister(TcpDevice.Case, 0x1185);
            vref.ActualData = "6";
            Assert.True(vref.ExecuteWrite());
            Assert.Equal(600, tcp.Device.GetRegister(TcpDevice.Case, 0x6185));
            Assert.Equal(output1, tcp.Device.GetRegister(TcpDevice.Case, 0x1185));
            Assert.StartsWith("TX: C0 06 61 85 02 58", vref._SendString);

            // The page's lists are copies: the device definition keeps its own address and register.
            Assert.Equal(0x1085, device.GetCommand(0x1085).Register);
            Assert.NotEqual(TcpDevice.Case, device.GetCommand(0x136).Address);
        }
    }
}
