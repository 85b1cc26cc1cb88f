/*
 * Drives the firmware update view model end to end over TCP against a TcpDevice. NewUpdate writes
 * a firmware file into a fresh temporary directory and fills the view model from the device file.
 * Run calls StartFWUpdate with a BackgroundWorker that is never started with RunWorkerAsync, so
 * the update runs on the test thread and its reports arrive through ProgressChanged. The tests
 * cover a successful module update, three failed endings, the offline slot check, and the revision
 * read for the case and a module.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using CytaLio;
using RenreFen.Services;
using RenreFen.ViewModels;
using Xunit;

namespace RenreFen.Tests
{
    /// <summary>
    /// The firmware update page's view model with the FirmwareLoader stand-in the device file names
    /// (copied beside the program, here beside the tests).
    /// </summary>
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// This is Intel HEX text: two 16-byte data records at 0x0100 and 0x0110, then the
        /// end-of-file record. The last byte of each record is its checksum, which the corrupt case
        /// changes.
        /// </summary>
        private const string ValidHex =
            ":10010000214601360121470136007EFE09D2190140\n" +
            ":100110002146017E17C20001FF5F16002148011928\n" +
            ":00000001FF\n";

        /// <summary>
        /// The view model as InitializedParameters fills it from the device file and a TCP link.
        /// </summary>
        private static FirmwareUpdateViewModel NewUpdate(string fileName, string content, int target)
        {
            Device device = DeviceFileTests.LoadDevice();
            // CreateTempSubdirectory gives each call its own directory, so several updates in one
            // test can use the same file name without overwriting each other.
            string file = Path.Combine(Directory.CreateTempSubdirectory("fw").FullName, fileName);
            File.WriteAllText(file, content);
            // IsBinFile follows the extension, so NP_FW.bin takes the binary path and NP_FW.hex
            // the hex path. Target 0 selects the case and a nonzero target selects a module slot,
            // as the revision test shows.
            return new FirmwareUpdateViewModel()
            {
                ConsoleFileName = device.FWConsoleFileName,
                BinConsoleFileName = device.FWBinConsoleFileName,
                Address = TcpDevice.Case,
                ComInterface = DataCom.ComType.TCPIP,
                IPAddress = "127.0.0.1",
                ActiveBootloaderOptionName = device.BootloadConfig[0].OptionName,
                BinaryFile = file,
                IsBinFile = Path.GetExtension(file) == ".bin",
                ModuleForUpdate = target,
                ModuleModels = new string[16],
            };
        }

        /// <summary>
        /// Runs the update as the main loop does, collecting the progress it reports.
        /// </summary>
        private static List<int> Run(FirmwareUpdateViewModel update)
        {
            // The queue keeps reports in arrival order, and ToList keeps that order, so the last
            // element is the final report.
            ConcurrentQueue<int> progress = new ConcurrentQueue<int>();
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.ProgressChanged += (sender, e) =>
            {
                // Every report must carry only a percentage, never a UserState object.
                Assert.Null(e.UserState);
                progress.Enqueue(e.ProgressPercentage);
            };
            update.StartFWUpdate(worker);
            // ProcessSummaryUpdate runs after StartFWUpdate returns and builds the UpdateSummary
            // text the tests read.
            update.ProcessSummaryUpdate();
            return progress.ToList();
        }

        [Fact]
        public void ModuleUpdate_WithValidHex_EndsSuccessful_ReportsProgress_AsksForModuleReread()
        {
            FirmwareUpdateViewModel update = NewUpdate("NP_FW.hex", ValidHex, 2);

            List<int> progress = Run(update);

            Assert.True(update.IsSuccessful);
            Assert.True(update.IsUpdateCompleted);
            Assert.False(update.IsUpdateOngoing);
            // A module update marks the module for polling afterwards, not the case.
            Assert.True(update.IsModuleFWUpdatePolled);
            Assert.False(update.IsCaseFWUpdatePolled);
            // At least one intermediate percentage must appear, and the last report must be
            // exactly 100.
            Assert.Contains(progress, percent => percent > 0 && percent < 100);
            Assert.Equal(100, progress.Last());
            Assert.Contains("Module Slot 2", update.UpdateSummary);
            Assert.Contains("Result: Successful", update.UpdateSummary);
        }

        [Fact]
        public void Update_EndsFailed_OnCorruptHex_Abort_AndMissingLoader()
        {
            // Changing the final byte of the first record breaks that record's checksum, so the
            // update must end Failed.
            FirmwareUpdateViewModel corrupt = NewUpdate("NP_FW.hex", ValidHex.Replace("D2190140", "D2190141"), 0);
            Run(corrupt);
            Assert.False(corrupt.IsSuccessful);
            Assert.True(corrupt.IsUpdateCompleted);
            Assert.False(corrupt.IsCaseFWUpdatePolled);
            Assert.Contains("Result: Failed", corrupt.UpdateSummary);

            // A .bin of 20 × 256 = 5120 'x' characters gives the update data to send. IsAbort is
            // set before Run, so the summary must say Aborted.
            FirmwareUpdateViewModel aborted = NewUpdate("NP_FW.bin", new string('x', 20 * 256), 0);
            aborted.IsAbort = true;
            Run(aborted);
            Assert.False(aborted.IsSuccessful);
            Assert.Contains("Result: Aborted", aborted.UpdateSummary);

            FirmwareUpdateViewModel noLoader = NewUpdate("NP_FW.hex", ValidHex, 0);
            // A loader file name that does not exist causes a failure whose text is read from
            // UpdateStringholder.
            noLoader.ConsoleFileName = "NoSuchLoader";
            Run(noLoader);
            Assert.False(noLoader.IsSuccessful);
            Assert.StartsWith("Firmware Loader Error", noLoader.UpdateStringholder);
        }

        [Fact]
        public void OfflineStart_OnAModuleSlot_FindsTheSlotNotActive()
        {
            // No online detection: BtnStart_Click's check of the chosen slot (Module Slot 4).
            FirmwareUpdateViewModel update = new FirmwareUpdateViewModel();

            // ActiveModules is zero-based, so slot 4 is index 3. With no detection run, that entry
            // must be false.
            Assert.False(update.ActiveModules[4 - 1]);
        }

        [Fact]
        public void ReadVersion_ReadsTheChosenTarget_CaseOrModuleSlotFromOne()
        {
            using TcpDevice tcp = new TcpDevice();
            tcp.Device.SetRegister(TcpDevice.Case, 0x1326, 0x0407);
            CommandGenerator.SetDevice(DeviceFileTests.LoadDevice());
            MainCommandServices services = new MainCommandServices(TcpDevice.Case);
            // One flag per slot, with slots 1, 2 and 4 set, so ModuleForUpdate 4 points at an
            // active module.
            services.SetModuleServices(TcpDevice.Case, new bool[] { true, true, false, true, false, false, false, false, false, false, false, false, false, false, false, false });
            FirmwareUpdateViewModel update = new FirmwareUpdateViewModel();

            update.ModuleForUpdate = 0;
            // Target 0 reads the case, whose revision has six fields.
            Assert.Equal("06.02.00.00.00.00", update.ReadFirmwareRevision());
            update.ModuleForUpdate = 4;
            Assert.Equal("04.07.00.00", update.ReadFirmwareRevision());
        }
    }
}
