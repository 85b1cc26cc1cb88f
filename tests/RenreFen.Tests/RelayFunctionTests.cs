/*
 * Runs RelayFunction's static serial operations against a StandIn that serves RTU on a
 * pseudo-terminal pair. The constructor gives each test a fresh pair and device and replaces
 * RelayFunction.settings. Dispose closes RelayFunction's ports before stopping the device and the
 * pair, so no serial handle carries over into the next test.
 */
using CytaLio;
using CytaLio.ITS;
using DeviceStandIn;
using Xunit;

namespace RenreFen.Tests
{
    public sealed class RelayFunctionTests : IDisposable
    {
        /// <summary>
        /// This is the unit address at which the tests read and write the relay registers.
        /// </summary>
        private const byte Relay = 0xD0;
        private readonly PtyPair pty = new PtyPair();
        private readonly StandIn device = new StandIn();

        public RelayFunctionTests()
        {
            device.StartRtu(pty.DeviceEnd);
            RelayFunction.settings = new Settings() { PortSettings = new Comports() { PortName = pty.ProgramEnd, Baudrate = 115200, DataBits = 8, PortStopBits = System.IO.Ports.StopBits.One } };
        }

        public void Dispose()
        {
            // RelayFunction's ports are closed first, while the device end still exists.
            RelayFunction.CloseAllSerial();
            device.Dispose();
            pty.Dispose();
        }

        [Fact]
        public void SetAllRelayModule_WritesRelayRegister()
        {
            RelayFunction.SetAllRelayModule(RelayFunction.RelayState.RelayB_ON);

            Assert.Equal((ushort)RelayFunction.RelayState.RelayB_ON, device.GetRegister(Relay, 172));
            Assert.Equal("Write successful", RelayFunction._MessageCommStatus);
        }

        [Fact]
        public void ModuleDetectAndStatus_ReturnWhatTheUnitHolds()
        {
            device.SetRegister(Relay, 85, 0x0021);
            // The register address comes from the Module3 enum value, and the status read must
            // turn the 0x0010 held there into 2.
            device.SetRegister(Relay, (ushort)RelayFunction.Modules.Module3, 0x0010);

            Assert.Equal(0x0021, RelayFunction.ModuleDetect());
            Assert.Equal(2, RelayFunction.ReadModuleStatus(RelayFunction.Modules.Module3));
        }

        [Fact]
        public void ChangeAddress_WritesAddressRegister()
        {
            RelayFunction.ChangeAddress(RelayFunction.DeviceAddress.DeviceAddress_D3);

            // After the change the StandIn serves 0xD3, and register 170 read at the new address
            // must hold 0xD3.
            Assert.True(device.Serves(0xD3));
            Assert.Equal(0xD3, device.GetRegister(0xD3, 170));
        }

        [Fact]
        public void ModuleDetectAll_ReadsEveryAssignedUnit()
        {
            using PtyPair second = new PtyPair();
            using StandIn other = new StandIn();
            other.StartRtu(second.DeviceEnd);
            // The first unit holds 0, a SELECT entry sits between the two units, and the third
            // unit holds 0x0005. The expected result is the third unit's value.
            device.SetRegister(Relay, 85, 0);
            other.SetRegister(Relay, 85, 0x0005);
            RelayFunction.settings.PortSettings.UnitsInfo.Add(new UnitInformation() { IsUnitActive = true, PortAssignment = pty.ProgramEnd });
            RelayFunction.settings.PortSettings.UnitsInfo.Add(new UnitInformation() { IsUnitActive = true, PortAssignment = "SELECT" });
            RelayFunction.settings.PortSettings.UnitsInfo.Add(new UnitInformation() { IsUnitActive = true, PortAssignment = second.ProgramEnd });

            Assert.Equal(0x0005, RelayFunction.ModuleDetectAll_ITS());
        }

        [Fact]
        public void PortThatCannotOpen_ReturnsZeroWithReason()
        {
            // A path beside the pty that does not exist makes the port fail to open. ModuleDetect
            // must then return 0 and record the open failure in _MessagesString.
            RelayFunction.settings.PortSettings.PortName = pty.ProgramEnd + ".missing";

            Assert.Equal(0, RelayFunction.ModuleDetect());
            Assert.Equal("Error: Serial Port Open Initialization Failed.", RelayFunction._MessagesString);
        }
    }
}
