/*
 * Checks dashboard polling and the power and module enable controls against a TcpDevice. Each test
 * seeds registers before TcpDevice.Online, so detection and the first poll see those values. It
 * then runs PollDashboard and reads the parsed results from the static command lists on
 * MainCommandServices. The second test also writes enable states, checks the raw registers on the
 * device, and polls again to see the new values read back.
 */
using CytaLio;
using RenreFen.Services;
using RenreFen.ViewModels;
using Xunit;

namespace RenreFen.Tests
{
    /// <summary>
    /// Dashboard monitoring (J4), module enable (J5) and PSU power (J6) through the services the
    /// main loop calls, after detection against the stand-in. The dashboard models hold WPF brushes
    /// and cannot be made here, so the dashboard refresh is checked in the commands they parse.
    /// </summary>
    public class DashboardControlTests
    {
        /// <summary>
        /// ExecuteDashboardMonitoring: the case block with its monitoring and control commands, then
        /// every present module output.
        /// </summary>
        private static void PollDashboard(MainCommandServices services, AutoDetection detection)
        {
            // The four calls run in the same order as the main loop. The module call passes null
            // as its first argument, and detection's dual-output flags decide which output-2
            // commands are sent.
            services.ExecuteMonitoringAndConfigBlockData();
            services.UpdateCaseMonitoringCommand();
            services.UpdateControlCommand();
            services.ExecuteAllActiveSlotModuleMonitoringAndConfigBlockCommand(null, detection.IsDualOutputPresent);
        }

        /// <summary>
        /// First throws if no case monitoring command has that register, so a missing register
        /// fails the test at once.
        /// </summary>
        private static Command CaseMonitoring(ushort register) =>
            MainCommandServices.CaseCommandService.MonitoringCommands.First(c => c.Register == register);

        /// <summary>
        /// The slot is a zero-based index into the given list. Matching only the low byte ignores
        /// the high byte, which carries the module address.
        /// </summary>
        private static Command ModuleMonitoring(List<ModuleCommandService> services, int slot, byte lowByte) =>
            services[slot].MonitoringCommands.First(c => (c.Register & 0xFF) == lowByte);

        private static List<string> SetBits(Command command)
        {
            // The cast throws unless the command's DataFormat is a StatusRegister, so only status
            // commands can be passed here.
            StatusRegister status = (StatusRegister)command.DataFormat;
            status.UpdateCommandRegister(command.Data);
            // Returns the names of the set bits in bitmap order, so the assertions compare exact
            // sequences.
            return status.BitmapRegisters.Where(b => b.State).Select(b => b.BitName).ToList();
        }

        [Fact]
        public void DashboardPoll_BringsCaseAndModuleReadingsAndFaults_IncludingOutput2()
        {
            using TcpDevice tcp = new TcpDevice();
            // Readings where the case reports no module (slot 3) and no output 2 (slot 1).
            tcp.Device.SetRegister(TcpDevice.Case, 0x12B0, 0x04B0);
            // High byte 0x12 is module index 2 and 0x60 is output-2 index 0. The assertions at the
            // end expect both to stay unread.
            tcp.Device.SetRegister(TcpDevice.Case, 0x60B0, 0x04B0);
            AutoDetection detection = TcpDevice.Online(out MainCommandServices services);

            PollDashboard(services, detection);

            // ErrorMessage is passed as the failure text, so a failed poll shows its reason.
            Assert.False(services.IsError, services.ErrorMessage);
            Assert.Equal("230.2", CaseMonitoring(0xB4).ActualData);
            Assert.Equal("8.5", CaseMonitoring(0xB5).ActualData);
            Assert.Equal("1955", CaseMonitoring(0xB6).ActualData);
            Assert.Equal("52", CaseMonitoring(0xB8).ActualData);
            Assert.Equal("5200", CaseMonitoring(0xBE).ActualData);
            Assert.Equal(new[] { "FANS" }, SetBits(CaseMonitoring(0x70)));
            Assert.Equal(new[] { "FAN 1 WARNING" }, SetBits(CaseMonitoring(0x77)));

            Assert.Equal("12.01", ModuleMonitoring(MainCommandServices.ModuleCommandService, 0, 0xB0).ActualData);
            Assert.Equal("11.99", ModuleMonitoring(MainCommandServices.ModuleCommandService, 3, 0xB0).ActualData);
            Assert.Equal(new[] { "OT WARNING" }, SetBits(ModuleMonitoring(MainCommandServices.ModuleCommandService, 3, 0x76)));
            Assert.Equal("5.01", ModuleMonitoring(MainCommandServices.ModuleCommandServiceOutput2, 1, 0xB0).ActualData);
            // The 0x84 value is shown as sixteen binary digits. Only bit 7 is set here, which is
            // the ninth character from the left.
            Assert.Equal("0000000010000000", ModuleMonitoring(MainCommandServices.ModuleCommandService, 3, 0x84).ActualData);
            // Empty slot 3 and output 2 of single-output slot 1 are not read.
            Assert.Equal("0", ModuleMonitoring(MainCommandServices.ModuleCommandService, 2, 0xB0).ActualData);
            // Output-2 index 0 is a single-output slot, so its command keeps its initial "0".
            Assert.Equal("0", ModuleMonitoring(MainCommandServices.ModuleCommandServiceOutput2, 0, 0xB0).ActualData);
        }

        [Fact]
        public void PowerAndModuleEnable_ChangeBit7OnTheDevice_OtherBitsKept_ReadBackIntoTheToggles()
        {
            using TcpDevice tcp = new TcpDevice();
            // Seeds 0x0081, which sets bit 7 and bit 0, so the later checks can show that bit 0
            // survives the power toggle.
            tcp.Device.SetRegister(TcpDevice.Case, 0x0084, 0x0081);
            AutoDetection detection = TcpDevice.Online(out MainCommandServices services);
            PollDashboard(services, detection);

            TcpDevice.InWorkingDirectory(() =>
            {
                MainViewModel main = new MainViewModel();
                main.RefreshMainOperationControlCommand();
                Assert.True(main.IsPowerOn);

                services.EnableMainOperation(false);
                services.EnableModuleOperation(3, false);
                services.EnableModuleOperationOutput2(1, false);

                // 0x0081 becomes 0x0001: only bit 7 is cleared. Register 0x1384 is module index 3,
                // and 0x6184 is output 2 of index 1.
                Assert.Equal(0x0001, tcp.Device.GetRegister(TcpDevice.Case, 0x0084));
                Assert.Equal(0x0000, tcp.Device.GetRegister(TcpDevice.Case, 0x1384));
                Assert.Equal(0x0000, tcp.Device.GetRegister(TcpDevice.Case, 0x6184));
                // Module index 0 was not touched, so its 0x0080 must be unchanged.
                Assert.Equal(0x0080, tcp.Device.GetRegister(TcpDevice.Case, 0x1084));

                // Polling again first means the refresh and the module commands see the written
                // values, not the first poll's.
                PollDashboard(services, detection);
                main.RefreshMainOperationControlCommand();
                Assert.False(main.IsPowerOn);
                Assert.Equal("0000000000000000", ModuleMonitoring(MainCommandServices.ModuleCommandService, 3, 0x84).ActualData);
                Assert.Equal("0000000000000000", ModuleMonitoring(MainCommandServices.ModuleCommandServiceOutput2, 1, 0x84).ActualData);

                services.EnableMainOperation(true);
                services.EnableModuleOperation(3, true);
                // Enabling sets bit 7 again, which restores 0x0081, and module index 3 goes back
                // to 0x0080.
                Assert.Equal(0x0081, tcp.Device.GetRegister(TcpDevice.Case, 0x0084));
                Assert.Equal(0x0080, tcp.Device.GetRegister(TcpDevice.Case, 0x1384));
            });
        }
    }
}
