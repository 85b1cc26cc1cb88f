/*
 * Runs the black box page against the test device reached through TcpDevice. One test reads record
 * 3 with ExecuteReadBlackBox and checks the page registers written and several decoded values. It
 * then saves the grid to CSV and loads it into a new view model. The other test hands LoadCSVFile
 * three files of the wrong shape. The round trip is compared through Row, which joins category,
 * register, name and value, so losing any of the four fields or changing the row order fails it.
 */
using System.ComponentModel;
using RenreFen.Services;
using RenreFen.ViewModels;
using Xunit;

namespace RenreFen.Tests
{
    /// <summary>
    /// J20 black box. The page (BlackBoxView, WPF) hands the chosen record number to the view model
    /// and raises IsPolled; the main loop then calls ExecuteReadBlackBox, and its progress report
    /// refreshes the grid once IsComplete is set. These tests take the same steps.
    /// </summary>
    public class BlackBoxTests
    {
        /// <summary>
        /// Slots 1, 2 and 4 are present, with one flag for each of the sixteen slots.
        /// </summary>
        private static readonly bool[] Modules = { true, true, false, true, false, false, false, false, false, false, false, false, false, false, false, false };
        /// <summary>
        /// Only slot 2 has a second output, which matches the MODULE2_SLAVE category expected
        /// below.
        /// </summary>
        private static readonly bool[] DualOutput = { false, true, false, false, false, false, false, false, false, false, false, false, false, false, false, false };

        [Fact]
        public void ChosenRecord_Read_GivesTheDeviceRecords_SavedToCSVAndLoadedBack()
        {
            using TcpDevice tcp = new TcpDevice();
            CommandGenerator.SetDevice(DeviceFileTests.LoadDevice());
            MainCommandServices main = new MainCommandServices(TcpDevice.Case);
            main.SetModuleBlackboxServices(Modules, DualOutput);
            BlackBoxViewModel page = new BlackBoxViewModel();
            page.InitializedBlackBoxParameter();

            page.RecordNumber = 3;
            page.IsComplete = false;
            page.IsPolled = true;
            bool completeWhenReported = false;
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
            // The handler copies IsComplete at the moment progress is reported. The assertion
            // below therefore proves ExecuteReadBlackBox set it before reporting, which is when
            // the page refreshes its grid.
            worker.ProgressChanged += (sender, e) => completeWhenReported = page.IsComplete;
            page.ExecuteReadBlackBox(worker);

            Assert.True(completeWhenReported);
            // Page 3 selected, then the page reset, both at the case's address.
            Assert.Equal(3, tcp.Device.GetRegister(TcpDevice.Case, 0x01EF));
            Assert.Equal(1, tcp.Device.GetRegister(TcpDevice.Case, 0x01EE));

            List<BlackBoxRecord> records = page.BlackBoxParameters;
            // The input voltage is the raw register times 0.1, rounded to six places before
            // ToString. A raw 2302 gives 230.20000000000002 as a double, and the rounding turns it
            // into "230.2".
            Assert.Equal(Math.Round(tcp.Device.GetRegister(TcpDevice.Case, 0x5005) * 0.1, 6).ToString(), records.Single(r => r.Name == "CASE_BB_READ_VIN").Value);
            // Operating time spans two registers, 0x5001 as the high word and 0x5002 as the low
            // word. Raw 0x0001 and 0x0010 would give 65552.
            Assert.Equal((tcp.Device.GetRegister(TcpDevice.Case, 0x5001) << 16 | tcp.Device.GetRegister(TcpDevice.Case, 0x5002)).ToString(), records.Single(r => r.Name == "CASE_BB_OPERATING_TIME").Value);
            Assert.Equal(tcp.Device.GetRegister(TcpDevice.Case, 0x5039).ToString(), records.Single(r => r.Name == "MODULE4_BB_TEMPERATURE_MAX").Value);
            // Distinct keeps first-seen order, so this also fixes the order: case first, then the
            // present slots in slot order, then the second output of slot 2.
            Assert.Equal(new[] { "CASE", "MODULE1", "MODULE2", "MODULE4", "MODULE2_SLAVE" }, records.Select(r => r.Category).Distinct());

            // A fresh temporary folder per run keeps the file from meeting one left by an earlier
            // run.
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "BlackBoxDataRecord.csv");
            page.SaveRecordToCSVFile(file);
            BlackBoxViewModel loaded = new BlackBoxViewModel();
            Assert.True(loaded.LoadCSVFile(file));
            // Comparing the joined text of each row checks both content and order without relying
            // on how BlackBoxRecord defines equality.
            Assert.Equal(records.Select(Row), loaded.BlackBoxParameters.Select(Row));
        }

        private static string Row(BlackBoxRecord r)
        {
            return string.Join("|", r.Category, r.Register, r.Name, r.Value);
        }

        [Fact]
        public void LoadCSV_RefusesFilesThatAreNotBlackBoxRecords()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string dataLog = Path.Combine(folder, "DataLog.csv");
            // A data log file, whose header is not Category,Register,Name,Value.
            File.WriteAllLines(dataLog, new[] { "Date,Time,Loop,CASE_READ_VIN(192-00B4-R)", "1/1/2025,10:00:00,0,230.2" });
            string shortRow = Path.Combine(folder, "short.csv");
            // The header is right, but the row has three fields instead of four.
            File.WriteAllLines(shortRow, new[] { "Category,Register,Name,Value", "CASE,5000,CASE_BB_RECORD_NUMBER" });
            string empty = Path.Combine(folder, "empty.csv");
            File.WriteAllText(empty, "");

            BlackBoxViewModel page = new BlackBoxViewModel();

            Assert.False(page.LoadCSVFile(dataLog));
            Assert.False(page.LoadCSVFile(shortRow));
            Assert.False(page.LoadCSVFile(empty));
            // None of the three loads fills the grid, so the list on the new page stays null.
            Assert.Null(page.BlackBoxParameters);
        }
    }
}
