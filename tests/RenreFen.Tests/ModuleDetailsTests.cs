using CytaLio;
using CytaLio.XDb;
using RenreFen.Models;
using RenreFen.Services;
using Xunit;

namespace RenreFen.Tests
{
    /// <summary>
    /// Module details (J11-J15) through the services the main loop calls and the models the Module
    /// Details view shows, joined as MainNPWindow and ModuleDetailsView join them, against the
    /// stand-in. The loop's steps and the controls that build the change flags are WPF classes, so
    /// the tests take their calls in the same order; the monitoring model holds a WPF brush, so the
    /// status registers are decoded through IBasicParameters, where it decodes them.
    /// </summary>
    public class ModuleDetailsTests
    {
        /// <summary>
        /// ExecuteModuleMonitoring of the main loop for the slot (0-based) and output shown,
        /// including the first visit's configuration parse.
        /// </summary>
        private static void Monitor(MainCommandServices services, int slot, bool isSecondOutput)
        {
            services.ExecuteActiveSlotModuleBlockCommand(slot, isSecondOutput);
            services.UpdateModuleMonitoring(slot, isSecondOutput);
            services.UpdateModuleStaticInformation(slot);
            services.UpdateModuleBasicConfiguration(slot, isSecondOutput);
            services.UpdateModuleAdvanceConfiguration(slot, isSecondOutput);
        }

        /// <summary>
        /// The change flags ModuleConfigurationUserControl.InitializedChangeFlag builds: a copy of
        /// every command of the list (the trim part of ModuleMonitoringUserControl keeps the two
        /// trim registers only).
        /// </summary>
        private static List<BasicConfigurationChangeFlag> Flags(List<CommandSequence> commands, params byte[] lowBytes) =>
            commands.Where(c => lowBytes.Length == 0 || lowBytes.Contains((byte)c.Register))
                    .Select(c => new BasicConfigurationChangeFlag { CommandReference = XMLSerializer.CreateObjectDeepCopy(c) }).ToList();

        private static CommandSequence Monitoring(ModuleCommandService service, byte lowByte) =>
            service.MonitoringCommands.First(c => (byte)c.Register == lowByte);

        /// <summary>
        /// Module Details opened on output 1 of a slot (0-based) as SetActiveModule opens it: the
        /// change flags made first, then the loop's first read and the refresh the page shows.
        /// </summary>
        private static ModuleConfigurableParameters Open(MainCommandServices services, int slot)
        {
            ModuleCommandService service = MainCommandServices.ModuleCommandService[slot];
            ModuleConfigurableParameters configuration = new ModuleConfigurableParameters()
            {
                SlotNumber = slot + 1,
                BasicConfigurationChangeFlags = Flags(service.ConfigurableCommands),
                AdvanceConfigurationChangeFlags = Flags(service.AdvanceConfigurableCommands),
            };
            Monitor(services, slot, false);
            configuration.RefreshBasicConfigParameters(slot, false);
            configuration.RefreshAdvanceConfigParameters(slot, false);
            return configuration;
        }

        /// <summary>
        /// BtnUpdate_Click of the configuration part, then ExecuteModuleWriteConfiguration of the
        /// main loop for an output 1: the write, the read back and the verification.
        /// </summary>
        private static void Write(ModuleCommandService service, ModuleConfigurableParameters configuration)
        {
            configuration.UpdateBasicConfigParameters(false);
            if (configuration.IsAdvanceConfigUpdateEnable)
            {
                configuration.UpdateAdvanceConfigFlagsBaseOnGeneratedCommandSequenceList();
                configuration.UpdateAdvanceConfigParameters();
            }
            configuration.IsUpdateSuccessful = true;

            service.EnableAdvanceConfigurationUpdate = configuration.IsAdvanceConfigUpdateEnable;
            service.ExecuteBasicAndAdvanceWriteModuleConfigurableCommand(null, 100, 0);
            service.ExecuteStandardBlockData(300);
            service.UpdateConfigurationCommand();
            service.UpdateAdvanceConfiguration();
            configuration.ExecuteConfigVerification(false, false);
        }

        [Fact]
        public void SlotFromTheDetailsMenu_ShowsItsReadingsFaultsAndInformation()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);

            // Slot 4 from the Details menu.
            Monitor(services, 3, false);
            ModuleStaticParameters information = new ModuleStaticParameters();
            information.RefreshParameters(3);

            ModuleCommandService slot4 = MainCommandServices.ModuleCommandService[3];
            Assert.False(services.IsError);
            Assert.All(slot4.MonitoringCommands, c => Assert.Equal(0x13, c.Register >> 8));
            FaultTree tree = new FaultTree();
            Assert.Equal(new[] { "TEMPERATURE" }, tree.Decode("Status Word", Monitoring(slot4, 0x70)).ActiveFaults);
            Assert.Equal(new[] { "OT WARNING" }, tree.Decode("Temperature", Monitoring(slot4, 0x76)).ActiveFaults);
            Assert.Equal(11.99, double.Parse(Monitoring(slot4, 0xB0).ActualData));
            Assert.Equal(14.0, double.Parse(Monitoring(slot4, 0xB1).ActualData));
            Assert.Equal("83-011-0012M", information.Model);
            Assert.Equal("M0012-23110051", information.SerialNumber);
            Assert.Equal("03.01.00.00", information.FWRevision);
            Assert.Equal(14.4, information.MfrVoutMax);
            Assert.Equal("15000", information.OperationTimeTotal);
            Assert.Equal("120", information.OperationTimePresent);
        }

        [Fact]
        public void DualOutputSlot_Output2_IsReadAndTrimmedAt0x61_AndShowsTheModulesInformation()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);
            // Slot 2 from the Details menu (output 1), then the Output 2 toggle.
            Monitor(services, 1, false);
            Monitor(services, 1, true);
            ModuleCommandService output2 = MainCommandServices.ModuleCommandServiceOutput2[1];
            ModuleStaticParameters information = new ModuleStaticParameters();
            information.RefreshParameters(1);
            ModuleBasicConfigParameters trim = new ModuleBasicConfigParameters() { SlotNumber = 2 };
            trim.RefreshOutputTrimConfigParameters(1, true);

            Assert.False(services.IsError);
            Assert.All(output2.MonitoringCommands, c => Assert.Equal(0x61, c.Register >> 8));
            Assert.Equal(5.01, double.Parse(Monitoring(output2, 0xB0).ActualData));
            Assert.Equal("83-021-1205M", information.Model);
            Assert.Equal(5.0, trim.VRefTrim);

            // The output 2 trim edited and updated: ExecuteWriteOutputTrimConfiguration on output 2.
            trim.BasicConfigurationChangeFlags = Flags(output2.ConfigurableCommands, 133, 134);
            trim.VRefTrim = 5.1;
            trim.UpdateBasicConfigFlagNumericParameters(133, true);
            trim.UpdateBasicConfigParameters(true);
            services.ExecuteModuleConfigurableWriteCommandOutput2(null, 1);

            Assert.False(services.IsError);
            Assert.Equal(510, tcp.Device.GetRegister(TcpDevice.Case, 0x6185));
            Assert.Equal(0x04B0, tcp.Device.GetRegister(TcpDevice.Case, 0x1185));
        }

        [Fact]
        public void ModuleConfigurationChange_IsWrittenToTheModuleAndVerified()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);
            ModuleConfigurableParameters configuration = Open(services, 0);
            ModuleCommandService slot1 = MainCommandServices.ModuleCommandService[0];
            Assert.Equal(95.0, configuration.PGOOD_ON);
            Assert.Equal(ModuleBasicConfigParameters.ControlMode.Analog, configuration.OutputControlMode);
            Assert.Equal(2, configuration.VProgIProgProfile);

            // The PGOOD on box edited.
            configuration.PGOOD_ON = 96.5;
            configuration.UpdateBasicConfigFlagNumericParameters(164, false);
            Write(slot1, configuration);

            Assert.False(slot1.IsError);
            Assert.True(configuration.IsUpdateSuccessful);
            Assert.Equal(965, tcp.Device.GetRegister(TcpDevice.Case, 0x10A4));
            Assert.EndsWith("SUCCESSFUL.", Assert.Single(configuration.GetUpdateSummaryStatus().Split(Environment.NewLine)));
        }

        [Fact]
        public void IOActiveLevelChange_KeepsTheOtherBitsReadFromTheModule()
        {
            using TcpDevice tcp = new TcpDevice();
            tcp.Device.SetRegister(TcpDevice.Case, 0x1096, 0x0101);
            TcpDevice.Online(out MainCommandServices services);
            ModuleConfigurableParameters configuration = Open(services, 0);

            // The INHIBIT active high radio.
            configuration.INHIBITActiveHigh = 1;
            configuration.UpdateConfigFlagModule_IO_ACTIVE(false);
            Write(MainCommandServices.ModuleCommandService[0], configuration);

            Assert.Equal(0x0103, tcp.Device.GetRegister(TcpDevice.Case, 0x1096));
        }

        [Fact]
        public void ProfileChange_SendsTheUneditedProfileRegistersAsRead()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);
            ModuleConfigurableParameters configuration = Open(services, 0);

            // Only the Vprog min box edited: TxtVprogRescaleMin_TextChanged.
            configuration.VprogRescaleMin = 0.75;
            configuration.UpdateAdvanceConfigFlagNumericParameters(139);
            configuration.UpdateAdvanceConfigFlagNumericParameters(140);
            configuration.UpdateAdvanceConfigFlagNumericParameters(141);
            configuration.SetAdvanceCommandListBaseOnActiveProfile();
            Write(MainCommandServices.ModuleCommandService[0], configuration);

            Assert.True(configuration.IsUpdateSuccessful);
            ushort[] profile = new ushort[6];
            for (int i = 0; i < profile.Length; i++)
                profile[i] = tcp.Device.GetRegister(TcpDevice.Case, (ushort)(0x108B + i));
            Assert.Equal(new ushort[] { 0x0002, 75, 0x05A0, 0x0029, 0x03E8, 0x0029 }, profile);
        }

        [Fact]
        public void OutputTrimChange_IsWrittenAlone_AndReadBack()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);
            Monitor(services, 0, false);
            ModuleBasicConfigParameters trim = new ModuleBasicConfigParameters() { SlotNumber = 1 };
            trim.BasicConfigurationChangeFlags = Flags(MainCommandServices.ModuleCommandService[0].ConfigurableCommands, 133, 134);
            trim.RefreshOutputTrimConfigParameters(0, false);
            Assert.Equal(12.0, trim.VRefTrim);
            // Slot 1 switched off from the dashboard after the read.
            services.EnableModuleOperation(0, false);

            // The VREF trim box edited and Update clicked, then ExecuteWriteOutputTrimConfiguration.
            trim.VRefTrim = 12.25;
            trim.UpdateBasicConfigFlagNumericParameters(133, false);
            trim.UpdateBasicConfigParameters(false);
            services.ExecuteModuleConfigurableWriteCommand(null, 0, true);
            services.ExecuteReadConfigActiveModuleCommand(null, 0);
            trim.RefreshOutputTrimConfigParameters(0, false);

            Assert.False(services.IsError);
            Assert.Equal(1225, tcp.Device.GetRegister(TcpDevice.Case, 0x1085));
            Assert.Equal(12.25, trim.VRefTrim);
            Assert.Equal(0x0000, tcp.Device.GetRegister(TcpDevice.Case, 0x1084));
        }

        [Fact]
        public void WriteTheModuleRefuses_IsReportedAsFailed_AndStaysMarked()
        {
            using TcpDevice tcp = new TcpDevice();
            TcpDevice.Online(out MainCommandServices services);
            ModuleConfigurableParameters configuration = Open(services, 3);

            // The stand-in refuses writes to slot 4's PGOOD off (seed.txt).
            configuration.PGOOD_OFF = 90.0;
            configuration.UpdateBasicConfigFlagNumericParameters(166, false);
            Write(MainCommandServices.ModuleCommandService[3], configuration);

            Assert.False(configuration.IsUpdateSuccessful);
            Assert.EndsWith("FAILED.", Assert.Single(configuration.GetUpdateSummaryStatus().Split(Environment.NewLine)));
            Assert.Equal(850, tcp.Device.GetRegister(TcpDevice.Case, 0x13A6));
        }
    }
}
