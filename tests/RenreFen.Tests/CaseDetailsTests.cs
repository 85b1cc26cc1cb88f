using System.Runtime.CompilerServices;
using CytaLio;
using RenreFen.Models;
using RenreFen.Services;
using RenreFen.ViewModels;
using Xunit;

namespace RenreFen.Tests
{
    /// <summary>
    /// Case details (J7-J10) through the services the main loop calls and the models the Details
    /// view shows, joined as MainNPWindow and DetailsView join them, against the stand-in. The
    /// loop's steps live in MainNPWindow and the monitoring model holds a WPF brush, so neither
    /// can run here: the tests take the same calls in the same order, and decode the status
    /// registers through IBasicParameters, where CaseBasicParameters decodes them.
    /// </summary>
    public class CaseDetailsTests
    {
        /// <summary>
        /// The detection's completion after the start-up reads: the change flags of the
        /// configuration file handed to the Details view's model, and
        /// RefreshCaseConfigurableParameters.
        /// </summary>
        private static CaseConfigurableParameters ReadConfiguration()
        {
            ConfigurationDataFile file = new ConfigurationDataFile();
            file.InitializedConfigFlags(false);
            CaseConfigurableParameters configuration = new CaseConfigurableParameters
            {
                BasicConfigurationChangeFlags = file.CaseConfigurationData.BasicConfigurationChangeFlags,
                AdvanceConfigurationChangeFlags = file.CaseConfigurationData.AdvanceConfigurationChangeFlags,
                AddressConfigChangeFlags = file.CaseConfigurationData.AddressConfigChangeFlags,
                BaudRateConfigChangeFlags = file.CaseConfigurationData.BaudRateConfigChangeFlags,
            };
            configuration.RefreshBasicConfigParameters(true);
            configuration.RefreshAdvanceConfigParameters();
            return configuration;
        }

        /// <summary>
        /// BtnUpdate_Click, then ExecuteCaseWriteConfiguration of the main loop: the write, the read
        /// back of every block and the verification.
        /// </summary>
        private static void Write(MainCommandServices services, CaseConfigurableParameters configuration)
        {
            configuration.UpdateConfigFlagToConfigurableCommandParameters();
            configuration.UpdateAdvanceConfigFlagToAdvanceConfigurableCommandParameters();
            configuration.IsUpdateSuccessful = true;

            MainCommandServices.CaseCommandService.EnableAdvanceConfigurationUpdate = configuration.IsAdvanceConfigUpdateEnable;
            services.ExecuteCaseConfigurableWriteCommand(null, false);
            TcpDevice.ReadCase(services);
            configuration.ExecuteConfigVerification();
        }

        private static CommandSequence Monitoring(ushort register) =>
            MainCommandServices.CaseCommandService.MonitoringCommands.First(c => c.Register == register);

        [Fact]
        public void CaseMonitoring_DecodesStatusBitsIntoFaultNames_AndReadings()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);

            // The Case Details page of the main loop.
            services.ExecuteCaseBlockCommand();
            services.UpdateCaseMonitoringCommand();

            Assert.False(services.IsError);
            FaultTree tree = new FaultTree();
            ActiveStatusFault word = tree.Decode("Status Word", Monitoring(0x70));
            Assert.True(word.IsFaultPresent);
            Assert.Equal(new[] { "FANS" }, word.ActiveFaults);
            Assert.Equal(new[] { "FAN 1 WARNING" }, tree.Decode("Fan", Monitoring(0x77)).ActiveFaults);
            Assert.False(tree.Decode("Input", Monitoring(0x71)).IsFaultPresent);
            Assert.Equal(230.2, double.Parse(Monitoring(0xB4).ActualData));
            Assert.Equal(8.5, double.Parse(Monitoring(0xB5).ActualData));
            Assert.Equal(1955, double.Parse(Monitoring(0xB6).ActualData));
            Assert.Equal(5200, int.Parse(Monitoring(0xBE).ActualData));
            Assert.Equal(32, double.Parse(Monitoring(0xC0).ActualData));
        }

        [Fact]
        public void CaseInformation_ShowsTheSeededModelSerialAndFirmware()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);
            services.ExecuteCaseBlockCommand();
            services.UpdateCaseStaticCommand();
            // The view model's constructor also makes the monitoring model, whose brush needs WPF;
            // the information part is made as the constructor makes it.
            DetailsViewModel details = (DetailsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(DetailsViewModel));
            details.CaseStaticParameters = new CaseStaticParameters();

            // DetailsView.RefreshStaticInformation
            details.RefreshStaticInformation();

            CaseStaticParameters information = details.CaseStaticParameters;
            Assert.Equal("83-108-0001W", information.Model);
            Assert.Equal("C108", information.ModelID);
            Assert.Equal("NP08W1A-24010001", information.SerialNumber);
            Assert.Equal("PH-FAB01", information.ManufacturingLocation);
            Assert.Equal("06.02.00.00.00.00", information.FWRevision);
        }

        [Fact]
        public void CaseConfiguration_ChangedHoldUp_IsWrittenVerifiedAndSavedToEeprom()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);
            CaseConfigurableParameters configuration = ReadConfiguration();
            Assert.Equal(1, configuration.ProgrammableHoldUp);
            Assert.Equal(IConfigCaseParameters.ActiveLevel.ActiveHigh, configuration.PGOODActiveHigh);
            Assert.Equal(12.0, configuration.ModuleGroupCommand.Group1VRef_Trim);
            Assert.True(configuration.ModuleGroupCommand.Group1IsModuleEnable);

            // The hold-up box edited: its TextChanged handler.
            configuration.ProgrammableHoldUp = 0;
            configuration.UpdateConfigFlagNumericParameters(310);
            Write(services, configuration);

            Assert.False(services.IsError);
            Assert.True(configuration.IsUpdateSuccessful);
            Assert.Equal(0, tcp.Device.GetRegister(TcpDevice.Case, 0x136));
            string summary = Assert.Single(configuration.GetUpdateSummaryStatus().Split(Environment.NewLine));
            Assert.Contains("SUCCESSFUL", summary);

            // Save: the control commands come from the dashboard poll, then the save request.
            services.ExecuteMonitoringAndConfigBlockData();
            services.UpdateControlCommand();
            Assert.Contains("SUCCESSFUL", MainCommandServices.CaseCommandService.ExecuteSaveCommand());
            Assert.Equal(1, tcp.Device.GetRegister(TcpDevice.Case, 0x8A));
        }

        [Fact]
        public void IOPolarityChangeAfterRefresh_StartsFromTheValueTheRefreshRead()
        {
            using TcpDevice tcp = new TcpDevice();
            tcp.Device.SetRegister(TcpDevice.Case, 0x96, 0x0001);
            TcpDevice.Online(out MainCommandServices services);
            CaseConfigurableParameters configuration = ReadConfiguration();

            // The unit changes; the Refresh button's read and RefreshCaseConfigurableParameters.
            tcp.Device.SetRegister(TcpDevice.Case, 0x96, 0x0006);
            TcpDevice.ReadCase(services);
            configuration.RefreshBasicConfigParameters(true);
            configuration.RefreshAdvanceConfigParameters();

            // The ACOK active high radio.
            configuration.ACOKActiveHigh = IConfigCaseParameters.ActiveLevel.ActiveHigh;
            configuration.UpdateIOPolarityConfigFlagACOK();
            Write(services, configuration);

            Assert.True(configuration.IsUpdateSuccessful);
            Assert.Equal(0x0007, tcp.Device.GetRegister(TcpDevice.Case, 0x96));
        }

        [Fact]
        public void ModuleGroupAndOneFaultShutdownEdits_AreWrittenAsAdvanceSettings_AndRegroupTheModules()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);
            CaseConfigurableParameters configuration = ReadConfiguration();
            Assert.Equal(1, configuration.ModuleAssignedGroup[0]);
            Assert.Equal(0, configuration.ModuleAssignedGroup[1]);
            Assert.False(configuration.IsAdvanceConfigUpdateEnable);

            // Slot 2 checked in group 1, and group 2 given one-fault shutdown.
            configuration.ModuleGroups[0].ModuleBitmap[1].State = true;
            configuration.UpdateModuleGroupConfigFlag(0);
            configuration.OneFaultShutdownGroupEnable[1].Select = true;
            configuration.UpdateOneFaultShutdownConfigFlag();
            Write(services, configuration);
            configuration.RefreshAdvanceConfigParameters();

            Assert.True(configuration.IsUpdateSuccessful);
            Assert.Equal(0x000B, tcp.Device.GetRegister(TcpDevice.Case, 0x4000));
            Assert.Equal(0x0003, tcp.Device.GetRegister(TcpDevice.Case, 0x4008));
            Assert.Equal(1, configuration.ModuleAssignedGroup[1]);
            Assert.Equal(2, configuration.GetUpdateSummaryStatus().Split(Environment.NewLine).Count(line => line.EndsWith("SUCCESSFUL.")));
        }

        [Fact]
        public void AddressChange_MovesTheUnit_VerifiesAtTheNewAddress_AndTheProgramFollows()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.InWorkingDirectory(() =>
            {
                MainViewModel main = new MainViewModel();
                TcpDevice.Online(out MainCommandServices services);
                CaseConfigurableParameters configuration = ReadConfiguration();
                Assert.Equal(TcpDevice.Case, configuration.DeviceAddress);

                // BtnSetAddress_Click with E5 in the address box.
                configuration.DeviceAddress = 0xE5;
                configuration.UpdateAddressFlag();
                configuration.UpdateCaseAddressParameters();
                configuration.IsUpdateSuccessful = true;
                // ExecuteSetAddressToDevice: the write, the services to the new address, the verify read.
                services.ExecuteCaseConfigurableWriteCommand(null, false);
                Assert.False(services.IsError);
                services.SetAddress(configuration.DeviceAddress);
                services.ExecuteCaseBlockCommand();
                services.UpdateAllCaseBasicConfigurationCommand();
                configuration.ExecuteAddressUpdateVerification();
                // UpdateUIDefaultDeviceAddress
                main.MainAppSetting.DeviceAddress = main.ActiveDevice.Address = configuration.DeviceAddress;
                main.ApplicationSettingSave();

                Assert.True(configuration.IsUpdateSuccessful);
                Assert.EndsWith("SUCCESSFUL.", configuration.GetUpdateAddressSummaryStatus());
                Assert.True(tcp.Device.Serves(0xE5));
                Assert.False(tcp.Device.Serves(TcpDevice.Case));
                services.ExecuteActiveSlotModuleBlockCommand(0, false);
                Assert.False(services.IsError);
                Assert.Equal((byte)0xE5, new MainViewModel().MainAppSetting.DeviceAddress);
            });
        }
    }

    /// <summary>
    /// The status decoding of the monitoring models (IBasicParameters.SetActiveStatusFault), which
    /// CaseBasicParameters and ModuleBasicParameters call for each status register.
    /// </summary>
    internal sealed class FaultTree : IBasicParameters
    {
        public ActiveStatusFault Decode(string name, Command command) => SetActiveStatusFault(name, command);
    }
}
