using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using CytaLio;
using RenreFen.Models;
using RenreFen.Services;
using RenreFen.ViewModels;
using Xunit;

namespace RenreFen.Tests
{
    /// <summary>
    /// Start-up, link settings and auto-detection (J1-J3) through MainViewModel, AutoDetection and
    /// MainCommandServices, joined as MainNPWindow joins them, against the stand-in over TCP.
    /// </summary>
    public class StartupDetectionTests
    {
        /// <summary>
        /// Window_Loaded after the settings load: the device to the command generator, the chosen
        /// link to DataCom, then the services and the detection at the configured address.
        /// </summary>
        internal static AutoDetection LoadLikeTheWindow(MainViewModel model, out MainCommandServices services)
        {
            AppSettings settings = model.MainAppSetting;
            CommandGenerator.SetDevice(model.ActiveDevice);
            // Only RS485 and TCPIP retarget DataCom; any other ComInterface value leaves the link
            // where it was, for example where the TcpDevice constructor put it.
            if (settings.ComInterface == DataCom.ComType.RS485)
                DataCom.SetDevice(settings.ComInterface, settings.PortSettings);
            else if (settings.ComInterface == DataCom.ComType.TCPIP)
                DataCom.SetDevice(settings.ComInterface, settings.TCPIPSettings);
            // The services get the settings' address here, but Detect later replaces it with the
            // address the detection actually found.
            services = new MainCommandServices(settings.DeviceAddress) { PollingDelay = settings.PollingDelay };
            return new AutoDetection(model.ActiveDevice, settings.DeviceAddress, settings.PollingDelay);
        }

        /// <summary>
        /// The auto-detect worker: scan, mode, and when online ExecuteCheckCaseModel's service set-up,
        /// the module models and the output 2 services of the completion.
        /// </summary>
        internal static void Detect(AutoDetection detection, MainCommandServices services)
        {
            // The scan runs before CheckActiveMode in every test here, and the mode is read only
            // after it.
            detection.ExecuteScannedDevice(new BackgroundWorker() { WorkerReportsProgress = true });
            detection.CheckActiveMode();
            // When offline, Detect stops here, so no module services are built and nothing is
            // marked polled; the no-device test checks that IsMainPolled stays false.
            if (detection.ActiveMode != AutoDetection.UIMode.OnlineMode)
                return;

            // The address comes from the detection, not the settings, because a sweep may find the
            // case elsewhere, such as 0xE5 in the wrong-address test.
            services.SetAddress(detection.DeviceAddress);
            services.SetModuleServices(detection.DeviceAddress, detection.ActiveModules);
            services.SetCaseIsPolled(true);
            // Module models are read after the case is marked polled and before the modules are.
            detection.ExecuteModuleModelCommand();
            services.SetModuleIsPolled(true);
            // Second-output services are set up only when a dual-output module was found;
            // ActiveDualOutputModule flags which slots have one.
            if (detection.IsDualOutputPresent)
            {
                services.SetModuleServicesForOutput2(detection.DeviceAddress, detection.ActiveModules, true, detection.ActiveDualOutputModule);
                services.SetModule2ndOutputIsPolled(true, true, detection.ActiveDualOutputModule);
            }
        }

        /// <summary>
        /// Sixteen slot flags, with indexes 0, 1 and 3 set for slots 1, 2 and 4; as bits that is 1
        /// + 2 + 8 = 0x000B, the ModuleDetected value asserted later.
        /// </summary>
        private static readonly bool[] SeededSlots = { true, true, false, true, false, false, false, false, false, false, false, false, false, false, false, false };

        [Fact]
        public void Start_SettingsFileSetToTcp_LoadsDeviceFile_DetectsTheCaseOnline()
        {
            using TcpDevice tcp = new TcpDevice();
            // In a fresh empty folder AppConfig.mconfig does not exist yet, so the first
            // MainViewModel writes the defaults there.
            TcpDevice.InWorkingDirectory(() =>
            {
                new MainViewModel();
                // As the README says: the first run writes the defaults, the user points them at TCP.
                string defaults = File.ReadAllText("AppConfig.mconfig");
                Assert.Contains("<ComInterface>RS485</ComInterface>", defaults);
                File.WriteAllText("AppConfig.mconfig", defaults.Replace("<ComInterface>RS485</ComInterface>",
                    $"<ComInterface>TCPIP</ComInterface><TCPIPSettings><IpAddress>127.0.0.1</IpAddress><Port>{tcp.Settings.Port}</Port></TCPIPSettings>"));

                // This second model reads the edited file, as a new start would.
                MainViewModel model = new MainViewModel();
                AutoDetection detection = LoadLikeTheWindow(model, out MainCommandServices services);
                Detect(detection, services);

                // The link type shows that the file, not the TcpDevice constructor, chose the
                // link.
                Assert.Equal(DataCom.ComType.TCPIP, DataCom.DeviceComType);
                Assert.Equal(AutoDetection.UIMode.OnlineMode, detection.ActiveMode);
                Assert.Equal(TcpDevice.Case, detection.DeviceAddress);
                Assert.StartsWith("83-108-0001W", detection.Model);
                Assert.StartsWith("06.02", detection.FWRevision);
                Assert.Equal(SeededSlots, detection.ActiveModules);
                Assert.StartsWith("83-011-0012M", detection.DetectModelModules[3]);
                // Only the first four slots are compared; only slot 2 (index 1) has a second
                // output.
                Assert.Equal(new[] { false, true, false, false }, detection.ActiveDualOutputModule.Take(4));
            });
        }

        [Fact]
        public void DeviceSettings_TcpChosenAndSaved_ReadBackAtNextStart_AndRetargetDataCom()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.InWorkingDirectory(() =>
            {
                MainViewModel model = new MainViewModel();
                LoadLikeTheWindow(model, out MainCommandServices services);
                AppSettings settings = model.MainAppSetting;

                // What the Device Settings page writes into the settings object: combo index 1,
                // the TCP panel (created by SetApplicationSettings), address and polling delay.
                settings.ComInterface = (DataCom.ComType)1;
                settings.TCPIPSettings = new TCPIPSettings() { IpAddress = "127.0.0.1", Port = tcp.Settings.Port };
                settings.DeviceAddress = 0xC0;
                settings.PollingDelay = 15;

                // DeviceSettingViewUserControl_DeviceSettingSaved
                model.ApplicationSettingSave();
                // The save itself does not retarget the link; the handler does that afterwards
                // with the saved settings.
                DataCom.SetDevice(settings.ComInterface, settings.TCPIPSettings);
                services.SetAddress(settings.DeviceAddress);
                services.PollingDelay = settings.PollingDelay;
                services.ExecuteCaseBlockCommand();
                services.UpdateCaseStaticCommand();

                Assert.False(model.IsError);
                Assert.False(services.IsError, services.ErrorMessage);
                // Static command register 2 holds the model string that the case read returned.
                Assert.StartsWith("83-108-0001W", MainCommandServices.CaseCommandService.StaticCommands.First(c => c.Register == 2).ActualData);

                // A new model reads the file back from the working directory, which shows that the
                // save reached disk.
                AppSettings reread = new MainViewModel().MainAppSetting;
                Assert.Equal(DataCom.ComType.TCPIP, reread.ComInterface);
                Assert.Equal("127.0.0.1", reread.TCPIPSettings.IpAddress);
                Assert.Equal(tcp.Settings.Port, reread.TCPIPSettings.Port);
                Assert.Equal(0xC0, reread.DeviceAddress);
                Assert.Equal(15, reread.PollingDelay);
            });
        }

        [Fact]
        public void Detection_WrongAddress_SweepFindsTheCase_AndReadsItsMapModelAndFirmwareThere()
        {
            using TcpDevice tcp = new TcpDevice();
            Device device = DeviceFileTests.LoadDevice();
            // Writing 229 (0xE5) to command 0xAA at 0xC0 moves the case, so it no longer answers
            // at the address the detection is given.
            Command address = device.GetCommand(0xAA);
            address.Address = TcpDevice.Case;
            address.ActualData = "229";
            Assert.True(address.ExecuteWrite());

            CommandGenerator.SetDevice(device);
            MainCommandServices services = new MainCommandServices(TcpDevice.Case);
            // Starting at the old address 0xC0 makes the first try fail, so the sweep has to find
            // the case.
            AutoDetection detection = new AutoDetection(device, TcpDevice.Case, 0);
            Detect(detection, services);

            Assert.Equal(AutoDetection.UIMode.OnlineMode, detection.ActiveMode);
            Assert.Equal(0xE5, detection.DeviceAddress);
            Assert.StartsWith("83-108-0001W", detection.Model);
            Assert.StartsWith("06.02", detection.FWRevision);
            // 0x000B sets bits 0, 1 and 3, which means modules in slots 1, 2 and 4.
            Assert.Equal(0x000B, detection.ModuleDetected);
            Assert.StartsWith("83-021-1205M", detection.DetectModelModules[1]);

            // The services send to the address found.
            services.ExecuteMonitoringAndConfigBlockData();
            Assert.False(services.IsError, services.ErrorMessage);
            // Slot 4's module service (index 3) was given the found address through
            // SetModuleServices in Detect.
            Assert.Equal(0xE5, MainCommandServices.ModuleCommandService[3].DeviceAddress);

            // The case moves once more: a refresh sweeps again and follows it, not the first find.
            address.Address = 0xE5;
            // 231 is 0xE7; the command's address was first changed to 0xE5, where the case now
            // answers.
            address.ActualData = "231";
            Assert.True(address.ExecuteWrite());
            // Only the scan and the mode check run again, so the services keep 0xE5 while the
            // detection follows the case to 0xE7.
            detection.ExecuteScannedDevice(new BackgroundWorker() { WorkerReportsProgress = true });
            detection.CheckActiveMode();
            Assert.Equal(0xE7, detection.DeviceAddress);
            Assert.Equal(AutoDetection.UIMode.OnlineMode, detection.ActiveMode);
        }

        [Fact]
        public void Detection_TenSlotCase_GivesEachSlotItsOwnState()
        {
            // No link is used; ActiveModuleStates is worked out from Model and ModuleDetected
            // alone.
            AutoDetection detection = new AutoDetection(DeviceFileTests.LoadDevice(), TcpDevice.Case, 0);
            detection.Model = "83-110-0001W";
            // Modules in slots 1 and 12: the second row of five is at indexes 8-12.
            detection.ModuleDetected = 0x0801;

            // With 0x0801, bits 0 and 11 are set, so indexes 0 and 11 are Active. Indexes 1 and 8
            // are empty slots of the case, and 5 and 13 fall outside its two rows.
            DeviceConfiguration.ModuleState[] states = detection.ActiveModuleStates;

            Assert.Equal(DeviceConfiguration.ModuleState.Active, states[0]);
            Assert.Equal(DeviceConfiguration.ModuleState.EmptySlot, states[1]);
            Assert.Equal(DeviceConfiguration.ModuleState.Unused, states[5]);
            Assert.Equal(DeviceConfiguration.ModuleState.EmptySlot, states[8]);
            Assert.Equal(DeviceConfiguration.ModuleState.Active, states[11]);
            Assert.Equal(DeviceConfiguration.ModuleState.Unused, states[13]);
        }

        [Fact]
        public void Detection_RefreshAfterTheDualOutputModuleIsTakenOut_ReportsItsSlotEmpty()
        {
            using TcpDevice tcp = new TcpDevice();
            // Online leaves the case detected with slots 1, 2 and 4 and with slot 2's dual output.
            AutoDetection detection = TcpDevice.Online(out MainCommandServices services);
            Assert.True(detection.IsDualOutputPresent);

            // Slot 2's dual-output module taken out; the refresh icon runs the detection again.
            tcp.Device.SetRegister(TcpDevice.Case, 117, 0x0009);
            // 0x0009 sets bits 0 and 3, so only slots 1 and 4 remain and slot 2 should read EMPTY.
            Detect(detection, services);

            Assert.Equal(0x0009, detection.ModuleDetected);
            Assert.False(detection.IsDualOutputPresent);
            Assert.Equal("EMPTY", detection.DetectModelModules[1]);
            Assert.StartsWith("83-011-0012M", detection.DetectModelModules[3]);
        }

        [Fact]
        public void Detection_RefreshWhenTheCaseNoLongerAnswers_SweepFindsNothing_EndsOffline()
        {
            using TcpDevice tcp = new TcpDevice();
            AutoDetection detection = TcpDevice.Online(out MainCommandServices services);

            // The refresh icon runs the detection again; now every address answers exception 0x0B.
            tcp.Device.RemoveUnit(TcpDevice.Case);
            detection.ExecuteScannedDevice(new BackgroundWorker() { WorkerReportsProgress = true });
            detection.CheckActiveMode();

            Assert.True(DataCom.IsConnected);
            Assert.Empty(detection.ScannedDevices.DetectedDevices);
            Assert.Equal(AutoDetection.UIMode.OfflineMode, detection.ActiveMode);
            // ModuleDetected goes back to 0, which drops the modules found in the earlier run.
            Assert.Equal(0, detection.ModuleDetected);
        }

        [Fact]
        public void Detection_NoDeviceListening_EndsOfflineWithoutSweep()
        {
            // Binding port 0 gets a free port from the system; stopping the listener straight away
            // leaves nothing listening there.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // DataCom now points at a closed port, so every connection attempt fails.
            DataCom.SetDevice(DataCom.ComType.TCPIP, new TCPIPSettings() { IpAddress = "127.0.0.1", Port = port });

            Device device = DeviceFileTests.LoadDevice();
            CommandGenerator.SetDevice(device);
            MainCommandServices services = new MainCommandServices(TcpDevice.Case);
            AutoDetection detection = new AutoDetection(device, TcpDevice.Case, 0);
            Detect(detection, services);

            Assert.Equal(AutoDetection.UIMode.OfflineMode, detection.ActiveMode);
            Assert.False(DataCom.IsConnected);
            Assert.Empty(detection.ScannedDevices.DetectedDevices);
            // IsMainPolled stays false because Detect returned at the offline check before any
            // service was marked polled.
            Assert.False(MainCommandServices.IsMainPolled);
        }
    }
}
