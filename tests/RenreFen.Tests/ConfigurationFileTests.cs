/*
 * Drives .NPConf profiles from detection through to the unit. LinkProfile builds a profile from
 * detection, InitializedConfigFlagSettingsBaseFromCommandService copies the values the services
 * read into its flags, SaveConfig writes it and LoadConfig reads it into a new page. The first
 * test compares the saved and loaded profiles as serialized XML. The second edits a loaded profile
 * and applies it with ApplyProfile, which repeats the window's writes, read-backs and per-module
 * verifications and builds the result report. The third saves a profile made in simulation mode
 * from the model and module choices. ApplyProfile reaches the case and module services through
 * static members of MainCommandServices, so it works on whatever the test's detection set up.
 */
using System.Text.RegularExpressions;
using CytaLio;
using CytaLio.XDb;
using DeviceStandIn;
using RenreFen.Models;
using RenreFen.Services;
using RenreFen.ViewModels;
using Xunit;
using static RenreFen.Services.AutoDetection;

namespace RenreFen.Tests
{
    /// <summary>
    /// The configuration setup file page (.NPConf profiles). The window's and the page's own steps
    /// (MainNPWindow: detection completion, LinkConfigurationDataFileToUserControlsConfigFlags,
    /// ExecuteNPUpdateEnhanceConfiguration; ConfigurationSetupFileView: save, module update and
    /// verification) live in WPF types, so the tests take the same steps through the models,
    /// services and view model those call.
    /// </summary>
    public class ConfigurationFileTests
    {
        /// <summary>
        /// The profile as LinkConfigurationDataFileToUserControlsConfigFlags builds it.
        /// </summary>
        private static ConfigurationDataFile LinkProfile(AutoDetection detect, bool isSimulationMode)
        {
            // IsDualOutputPresent is set in the initializer, so it is already in place when
            // InitializedConfigFlags runs on the next line.
            ConfigurationDataFile file = new ConfigurationDataFile() { IsDualOutputPresent = detect.IsDualOutputPresent };
            file.InitializedConfigFlags(isSimulationMode);
            file.CaseConfigurationData.CaseModel = detect.Model;
            // Module presence, second outputs and module models are each copied from detection
            // into lists and handed over separately.
            file.UpdateDetectedModules(detect.ActiveModules.ToList());
            file.UpdateDetectedDualOutputModules(detect.ActiveDualOutputModule.ToList());
            file.UpdateModuleModels(detect.DetectModelModules.ToList());
            return file;
        }

        private static CommandSequence Flag(List<BasicConfigurationChangeFlag> flags, int register)
        {
            // Finds the flag kept for a register in one flag list and returns its command. The
            // tests read and edit that command's ActualData as the profile's value.
            return BasicConfigurationChangeFlag.GetConfigFlag(flags, register).CommandReference;
        }

        private static string NewProfilePath()
        {
            // Each call gets a fresh temporary folder. The file name Unit.NPConf is why a loaded
            // page reports the profile name Unit.
            return Path.Combine(Directory.CreateTempSubdirectory("npconf").FullName, "Unit.NPConf");
        }

        [Fact]
        public void ProfileSavedRightAfterDetection_HoldsTheUnitsModuleValues_AndLoadsAsItself()
        {
            using TcpDevice tcp = new TcpDevice();
            AutoDetection detect = TcpDevice.Online(out MainCommandServices services);
            ConfigurationSetupFileViewModel page = new ConfigurationSetupFileViewModel() { UIMode = UIMode.OnlineMode, GeneratedConfigurationDataFile = LinkProfile(detect, false) };
            string path = NewProfilePath();

            // SAVE online: the main loop reads every present module output's configuration, then
            // ConfigurationSetupFileView.SaveSetupFileConfiguration gives the flags the values the
            // unit holds now.
            services.ExecuteReadConfigAllActiveModuleCommand();
            // The read above must come first, because this copies what the services now hold into
            // the flags. That way the saved profile carries the unit's values.
            page.GeneratedConfigurationDataFile.InitializedConfigFlagSettingsBaseFromCommandService();
            page.SaveConfig(path);
            ConfigurationSetupFileViewModel loadPage = new ConfigurationSetupFileViewModel();
            // A second page loads the file, so nothing held by the saving page can make the
            // comparison pass.
            loadPage.LoadConfig(path, "", null, null);

            Assert.True(loadPage.IsLoadActivated);
            Assert.Equal("Unit", loadPage.ConfigFileName);
            // An empty slot has no flag lists; they load back as empty lists.
            string reloaded = Regex.Replace(XMLSerializer.SerializeObject(loadPage.GeneratedConfigurationDataFile), @"\s*<(Basic|Advance)ConfigurationChangeFlags />", "");
            Assert.Equal(XMLSerializer.SerializeObject(page.GeneratedConfigurationDataFile), reloaded);
            ConfigurationDataFile loaded = loadPage.GeneratedConfigurationDataFile;
            Assert.Equal("83-108-0001W", loaded.CaseConfigurationData.CaseModel);
            Assert.Equal("95", Flag(loaded.ModulesConfigurationData[0].BasicConfigurationChangeFlags, 0x10A4).ActualData);
            // Index 1 is slot 2. Its second output's value comes back from its own list, not from
            // the first output's.
            Assert.Equal("90", Flag(loaded.ModulesConfigurationDataForSecondOutput[1].BasicConfigurationChangeFlags, 0x61A4).ActualData);
            Assert.Equal("1", Flag(loaded.CaseConfigurationData.BasicConfigurationChangeFlags, 0x136).ActualData);
            // The load summary holds one line per flag, with the register in hex first and the
            // value last, as for 0x10A4 and 95 here.
            Assert.Contains(loadPage.ConfigurationSummaryDetails, line => line.StartsWith("10A4 | ") && line.EndsWith(" | 95"));
        }

        [Fact]
        public void ChangedProfile_AppliedToUnit_WritesTheChanges_EachModuleVerifiedOnItsOwn()
        {
            // Slot 4's PGOOD ON register refuses writes, so only that module fails verification.
            string seed = Path.Combine(Directory.CreateTempSubdirectory("seed").FullName, "seed.txt");
            // The shipped seed file is copied to a fresh folder with one line added, so only this
            // test's device refuses the write.
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.txt")) + "\nreadonly C0 13A4 13A4\n");
            using StandIn device = new StandIn(seed);
            // This test makes its own device instead of TcpDevice and points DataCom at its TCP
            // port. The finally block closes the link whatever an assertion does.
            DataCom.SetDevice(DataCom.ComType.TCPIP, new TCPIPSettings() { IpAddress = "127.0.0.1", Port = device.StartTcp() });
            try
            {
                AutoDetection detect = TcpDevice.Online(out MainCommandServices services);
                ConfigurationDataFile file = LinkProfile(detect, false);
                services.ExecuteReadConfigAllActiveModuleCommand();
                file.InitializedConfigFlagSettingsBaseFromCommandService();
                string path = NewProfilePath();
                new ConfigurationSetupFileViewModel() { GeneratedConfigurationDataFile = file }.SaveConfig(path);

                ConfigurationSetupFileViewModel page = new ConfigurationSetupFileViewModel() { UIMode = UIMode.OnlineMode };
                page.LoadConfig(path, "", null, null);
                ConfigurationDataFile profile = page.GeneratedConfigurationDataFile;
                // Three edits in the loaded profile: case register 0x136 to 0, and both slot 1's
                // 0x10A4 and slot 4's 0x13A4 to 90.
                Flag(profile.CaseConfigurationData.BasicConfigurationChangeFlags, 0x136).ActualData = "0";
                Flag(profile.ModulesConfigurationData[0].BasicConfigurationChangeFlags, 0x10A4).ActualData = "90";
                Flag(profile.ModulesConfigurationData[3].BasicConfigurationChangeFlags, 0x13A4).ActualData = "90";

                // Update button, then the main loop's IsUpdateConfigPolled branch.
                page.InitializedCommandServiceDataForWriteToActualUnit();
                ApplyProfile(page, detect, services);

                Assert.Equal(0, device.GetRegister(TcpDevice.Case, 0x136));
                // The profile's 90 reaches slot 1's register as 900. Slot 4's register keeps 950
                // because its write is refused.
                Assert.Equal(900, device.GetRegister(TcpDevice.Case, 0x10A4));
                Assert.Equal(950, device.GetRegister(TcpDevice.Case, 0x13A4));
                Assert.True(profile.CaseConfigurationData.IsUpdateSuccessful);
                Assert.True(profile.ModulesConfigurationData[0].IsUpdateSuccessful);
                Assert.True(profile.ModulesConfigurationData[1].IsUpdateSuccessful);
                Assert.False(profile.ModulesConfigurationData[3].IsUpdateSuccessful);
                // ApplyProfile clears IsAutoUpdateRequired only for a slot that verified, so slot
                // 1's flag is cleared and slot 4's stays set.
                Assert.False(MainCommandServices.ModuleCommandService[0].IsAutoUpdateRequired);
                Assert.True(MainCommandServices.ModuleCommandService[3].IsAutoUpdateRequired);

                List<string> report = page.ConfigurationSummaryDetails;
                // Searching from the result header skips the load summary's sections of the same
                // names. Slot 4's section is then searched for after slot 1's, so Skip and Take
                // hold slot 1's lines only.
                int slot1 = report.IndexOf("MODULE 1 CONFIGURATION SETTINGS", report.IndexOf("CONFIGURATION UPDATE RESULT"));
                int slot4 = report.IndexOf("MODULE 4 CONFIGURATION SETTINGS", slot1);
                Assert.Contains(report.Skip(slot1).Take(slot4 - slot1), line => line.Contains("[10A4]") && line.EndsWith(" SUCCESSFUL."));
                Assert.Contains(report.Skip(slot4), line => line.Contains("[13A4]") && line.EndsWith(" FAILED."));
                Assert.Contains(report, line => line.Contains("[0136]") && line.EndsWith(" SUCCESSFUL."));
            }
            finally
            {
                DataCom.Close();
            }
        }

        /// <summary>
        /// The steps of MainNPWindow.ExecuteNPUpdateEnhanceConfiguration with the page's module
        /// update (ExecuteModuleUpdate(BelongsToGroup)ConfigurationFile) and
        /// ExecuteModuleVerification, which take each module's own result.
        /// </summary>
        private static void ApplyProfile(ConfigurationSetupFileViewModel page, AutoDetection detect, MainCommandServices services)
        {
            // Verification compares the profile's values with what the services read back. Every
            // write here is therefore followed by a read of the same blocks before the matching
            // ExecuteConfigVerification.
            CaseCommandService caseService = MainCommandServices.CaseCommandService;
            ConfigurationDataFile file = page.GeneratedConfigurationDataFile;
            // A fresh case model, refreshed from the services, supplies the active module group
            // and the slots selected from a group. The module loop below needs these to choose
            // between group and single writes.
            CaseConfigurableParameters caseConfig = new CaseConfigurableParameters();
            caseConfig.RefreshBasicConfigParameters(true);
            caseConfig.RefreshAdvanceConfigParameters();
            caseService.ActiveModuleGroup = caseConfig.ActiveModuleGroup;
            caseService.SelectedModuleFromGroup = caseConfig.SelectedModuleFromGroup;
            // The report of results starts from this header, and the test looks for module
            // sections only after it.
            page.ConfigurationSummaryDetails.Add("CONFIGURATION UPDATE RESULT");

            caseService.EnableAdvanceConfigurationUpdate = true;
            caseService.ExecuteAutoCaseBasicConfigurableWriteCommand(null, false, 10, 0);
            caseService.ExecuteCaseAutoAdvanceConfigurableWriteCommand(null, false, 10, 10);
            // The case blocks are read back and their commands refreshed after both writes, so the
            // case verification at the end compares against the unit.
            services.ExecuteCaseBlockCommand();
            services.ExecuteAdditionalCaseBlockData();
            services.ExecuteCaseModuleGroupBlockData();
            services.UpdateCaseStaticCommand();
            services.UpdateCaseAdvanceConfigurationCommand();
            services.UpdateBasicConfigurationCommandOnly();
            caseService.SetModuleGroupEnable(false);

            for (int i = 0; i < MainCommandServices.ModuleCommandService.Count; i++)
            {
                ModuleCommandService module = MainCommandServices.ModuleCommandService[i];
                // A slot that is not polled or not present gets no write, no verification and no
                // report section.
                if (!module.IsPolled || !module.IsPresent)
                    continue;

                bool isDualOutput = detect.ActiveDualOutputModule[i];
                // Only a slot still marked for an update is written. A slot already cleared is
                // still verified and reported below.
                if (module.IsAutoUpdateRequired)
                {
                    List<ModuleCommandService> outputs = new List<ModuleCommandService>() { module };
                    // A dual-output slot writes both outputs. For a single-output slot the advance
                    // flag is set on the file, not per slot, so it stays true for every later
                    // slot.
                    if (isDualOutput)
                        outputs.Add(MainCommandServices.ModuleCommandServiceOutput2[i]);
                    else
                        file.IsModuleAdvanceConfigEnable = true;
                    foreach (ModuleCommandService output in outputs)
                    {
                        // Advance settings go only to single-output modules; for a dual-output
                        // slot this is false for both outputs.
                        output.EnableAdvanceConfigurationUpdate = !isDualOutput && file.IsModuleAdvanceConfigEnable;
                        // A slot selected from a group takes the group write, and any other slot
                        // takes the plain module write.
                        if (caseService.SelectedModuleFromGroup[i])
                            output.ExecuteAutoWriteModuleConfigBelongsToGroup(null);
                        else
                            output.ExecuteAutoWriteModuleConfigurableCommand(null);
                        // Each output's block is read back and its commands refreshed right after
                        // its write, so the verification below sees the unit's values.
                        output.ExecuteStandardBlockData(0);
                        output.UpdateConfigurationCommand();
                        output.UpdateAdvanceConfiguration();
                    }
                }

                bool isSuccessful;
                // The two outputs are verified separately, and the slot counts as successful only
                // when both pass.
                if (isDualOutput)
                {
                    file.ModulesConfigurationData[i].ExecuteConfigVerification(false, true, false);
                    file.ModulesConfigurationDataForSecondOutput[i].ExecuteConfigVerification(false, true, true);
                    isSuccessful = file.ModulesConfigurationData[i].IsUpdateSuccessful && file.ModulesConfigurationDataForSecondOutput[i].IsUpdateSuccessful;
                }
                else
                {
                    file.ModulesConfigurationData[i].ExecuteConfigVerification(file.IsModuleAdvanceConfigEnable, false, false);
                    isSuccessful = file.ModulesConfigurationData[i].IsUpdateSuccessful;
                }
                // A failing slot keeps IsAutoUpdateRequired set, which the test checks on slot 4.
                if (isSuccessful)
                    module.IsAutoUpdateRequired = false;
                // A report section is made for every polled, present slot, whether it succeeded or
                // not.
                page.GenerateModuleConfigUpdateResultSummaryReport(i);
            }

            // The group settings are written after all modules and read back before the case
            // verification, so that verification also covers them. The case summary comes last.
            caseService.ExecuteAutoGroupConfigurableWriteCommand(null, false, 10, 90);
            services.ExecuteModuleGroupCommandBlockData();
            services.UpdateGroupCommandConfiguration();
            file.CaseConfigurationData.ExecuteConfigVerification();
            page.GenerateCaseConfigUpdateResultSummaryReport();
        }

        [Fact]
        public void SimulatedModelAndModules_SavedToNPConf_AreInTheProfile()
        {
            // Offline detection: the window makes services for every slot at address 192.
            Device device = DeviceFileTests.LoadDevice();
            CommandGenerator.SetDevice(device);
            MainCommandServices services = new MainCommandServices(192);
            // The model starts empty; the model combo's choice is put in below, before saving.
            AutoDetection detect = new AutoDetection(device, 192, 0) { ActiveMode = UIMode.SimulationMode, Model = "" };
            // All Device.MaxModule slots are flagged, so both outputs get services for every slot,
            // whatever the checkboxes pick later.
            bool[] everySlot = Enumerable.Repeat(true, Device.MaxModule).ToArray();
            services.SetModuleServices(192, everySlot);
            services.SetModuleServicesForOutput2(192, everySlot, true, detect.ActiveDualOutputModule);
            ConfigurationDataFile file = LinkProfile(detect, true);
            ConfigurationSetupFileViewModel page = new ConfigurationSetupFileViewModel() { UIMode = UIMode.SimulationMode, GeneratedConfigurationDataFile = file };

            // Case Information: the model combo writes the part number into CaseStaticParameters,
            // the module checkboxes their Bitmapped.State; the window's handlers take them from there.
            NPCaseModuleTables tables = new NPCaseModuleTables();
            tables.CreateDummyCaseReferenceTable();
            CaseStaticParameters caseInformation = new CaseStaticParameters();
            // First throws InvalidOperationException if the dummy table lacks this part number,
            // which fails the test here.
            caseInformation.Model = tables.CaseReferenceTable.First(c => c.PartNumber == "83-110-0001W").PartNumber;
            detect.Model = caseInformation.Model;
            file.CaseConfigurationData.CaseModel = detect.Model;
            caseInformation.ActiveModuleSelection.ModuleBitmap[0].State = true;
            caseInformation.ActiveModuleSelection.ModuleBitmap[5].State = true;
            StatusRegister statusRegister = new StatusRegister();
            foreach (Bitmapped bit in caseInformation.ActiveModuleSelection.ModuleBitmap)
                statusRegister.BitmapRegisters.Add(new Bitmapped() { BitName = bit.Index.ToString(), Index = bit.Index, State = bit.State });
            // The checkbox states are packed into one bitmap value and stored as hex in
            // ModuleDetected. The file's ModuleDetected is then taken from detect.ActiveModules,
            // so the two lines must stay in this order.
            detect.ModuleDetected = Command.ConvertDataByteToHex(statusRegister.GetBitmapValue());
            file.CaseConfigurationData.ModuleDetected = detect.ActiveModules.ToList();

            string path = NewProfilePath();
            // The profile is saved without reading any unit values into the flags, unlike the
            // online tests.
            page.SaveConfig(path);
            ConfigurationSetupFileViewModel loadPage = new ConfigurationSetupFileViewModel();
            loadPage.LoadConfig(path, "", null, null);

            CaseConfigData loaded = loadPage.GeneratedConfigurationDataFile.CaseConfigurationData;
            Assert.Equal("83-110-0001W", loaded.CaseModel);
            // Select with an index turns each present flag into its slot index and the rest into
            // -1, so checkboxes 0 and 5 give 0 and 5.
            Assert.Equal(new[] { 0, 5 }, loaded.ModuleDetected.Select((present, slot) => present ? slot : -1).Where(slot => slot >= 0));
            // Index 5 is reported as MODULE 6, since the summary counts slots from 1.
            Assert.Contains(loadPage.ConfigurationSummaryDetails, line => line == "MODULE 6 CONFIGURATION SETTINGS");
        }
    }
}
