using System.ComponentModel;
using CytaLio;
using RenreFen.Services;
using RenreFen.ViewModels;
using Xunit;

namespace RenreFen.Tests
{
    /// <summary>
    /// J16 data logging: the pick-list, the sequence list and its .mseq file, and runs through the
    /// main loop's sequence service with the CSV log. The window's loop branch and its
    /// UpdateDataLogDisplay are WPF code; RunMainLoop below takes their steps with the same classes.
    /// </summary>
    public class DataLoggingTests
    {
        // Slots 1, 2 and 4 as the stand-in's module map says; slot 2 is dual output.
        private static readonly bool[] Modules = { true, true, false, true, false, false, false, false, false, false, false, false, false, false, false, false };
        private static readonly bool[] DualOutput = { false, true, false, false, false, false, false, false, false, false, false, false, false, false, false, false };

        /// <summary>
        /// What Window_Loaded and the detection do before the page is used: the command lists,
        /// the services (online), and the page's pick-list from the detected modules.
        /// </summary>
        private static (MainCommandServices, DataLoggingViewModel) StartPage()
        {
            CommandGenerator.SetDevice(DeviceFileTests.LoadDevice());
            MainCommandServices main = new MainCommandServices(TcpDevice.Case);
            main.SetCaseIsPolled(true);

            DataLoggingViewModel page = new DataLoggingViewModel();
            page.CommandSequenceList = new List<CommandSequence>();
            page.InitializedCommandList(Modules, DualOutput);
            return (main, page);
        }

        /// <summary>
        /// Add: the picked "HEX : Name" lines of the pick-list, read as BtnAddCommand_Click does.
        /// </summary>
        private static void Add(DataLoggingViewModel page, params string[] names)
        {
            int[] registers = names.Select(name => page.ModbusCommandList.Single(line => line.EndsWith(" : " + name)))
                                   .Select(line => int.Parse(line.Split(':')[0].Trim(), System.Globalization.NumberStyles.HexNumber))
                                   .ToArray();
            page.AddSelectedRegisterToSequenceList(registers);
        }

        /// <summary>
        /// The main loop's sequence branch and UpdateDataLogDisplay: one pass, then the row to the
        /// log; stop after a single run, or when Stop was pressed. stopAfterPass presses Stop.
        /// </summary>
        private static List<List<string>> RunMainLoop(MainCommandServices main, DataLoggingViewModel page, int stopAfterPass = -1)
        {
            SequenceCommandServices service = MainCommandServices.MainCommandSequenceService;
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
            List<List<string>> rows = new List<List<string>>();
            bool viewIsAbort = false;

            for (int loop = 0; loop < 10 && service.IsPolled; loop++)
            {
                main.ExecuteCommandSequenceService(worker);
                if (service.IsSingleExecutionComplete)
                {
                    rows.Add(service.DataLogString);
                    page.AppendDataToFile(string.Join(",", service.DataLogString));
                    if (service.IsSingleExecutionCommand || viewIsAbort)
                        service.IsPolled = false;
                    service.IsSingleExecutionComplete = false;
                }
                if (rows.Count == stopAfterPass)
                    service.IsAbort = viewIsAbort = true;
            }
            return rows;
        }

        /// <summary>
        /// BtnStart(Continuous)_Click: the header, and UpdateGridDataLogHeader's header line in the
        /// log file when the header changed.
        /// </summary>
        private static void Start(DataLoggingViewModel page, bool isSingle)
        {
            page.CreateHeaderForMultipleRegister();
            if (page.IsHeaderChangeDetected && page.EnableDataLogToFile)
                page.SaveHeaderToLogCSVFile();
            page.IsHeaderChangeDetected = false;
            SequenceCommandServices service = MainCommandServices.MainCommandSequenceService;
            service.IsAbort = false;
            service.IsSingleExecutionComplete = false;
            service.IsSingleExecutionCommand = isSingle;
            service.IsPolled = true;
        }

        [Fact]
        public void TwoReadsAndAWrite_RunOnce_LogsHeaderAndOneRow_WriteReachesDevice()
        {
            using TcpDevice tcp = new TcpDevice();
            var (main, page) = StartPage();
            Add(page, "CASE_READ_VIN", "CASE_READ_PIN", "CASE_PROGRAMMABLE_HOLD_UP");
            CommandSequence holdUp = page.CommandSequenceList[2];
            holdUp.IsWrite = true;
            holdUp.ActualData = "3";
            page.LogFileName = Path.Combine(Directory.CreateTempSubdirectory().FullName, "log.csv");
            page.EnableDataLogToFile = true;

            Start(page, true);
            List<List<string>> rows = RunMainLoop(main, page);

            string vin = Math.Round(tcp.Device.GetRegister(TcpDevice.Case, 0xB4) * 0.1, 6).ToString();
            string pin = tcp.Device.GetRegister(TcpDevice.Case, 0xB6).ToString();
            string[] lines = File.ReadAllLines(page.LogFileName);
            Assert.Equal(2, lines.Length);
            Assert.Equal("Date,Time,Loop,CASE_READ_VIN(192-00B4-R),CASE_READ_PIN(192-00B6-R),CASE_PROGRAMMABLE_HOLD_UP(192-0136-W)", lines[0]);
            Assert.Equal(new[] { vin, pin, "3" }, lines[1].Split(',').Skip(3));
            Assert.Equal(page.DataLogHeader.Count, Assert.Single(rows).Count);
            Assert.Equal(3, tcp.Device.GetRegister(TcpDevice.Case, 0x136));
        }

        [Fact]
        public void ContinuousRun_RepeatsUntilStop()
        {
            using TcpDevice tcp = new TcpDevice();
            var (main, page) = StartPage();
            Add(page, "CASE_READ_VIN");
            page.PollingDelay = 1;
            page.SetPollingToAllSequenceCommand();
            page.LogFileName = Path.Combine(Directory.CreateTempSubdirectory().FullName, "log.csv");
            page.EnableDataLogToFile = true;

            Start(page, false);
            List<List<string>> rows = RunMainLoop(main, page, stopAfterPass: 2);

            // Two full passes, then the pass that met the abort logs no value and ends the run.
            Assert.Equal(3, rows.Count);
            Assert.All(rows.Take(2), row => Assert.Equal(4, row.Count));
            Assert.Equal(3, rows[2].Count);
            Assert.Equal(4, File.ReadAllLines(page.LogFileName).Length);
            Assert.False(MainCommandServices.MainCommandSequenceService.IsPolled);
        }

        [Fact]
        public void LogFileTickedAfterAScreenOnlyRun_StartsWithTheHeader()
        {
            using TcpDevice tcp = new TcpDevice();
            var (main, page) = StartPage();
            Add(page, "CASE_READ_VIN");
            page.IsHeaderChangeDetected = true;
            Start(page, true);
            RunMainLoop(main, page);

            // Log to File ticked for the same list: CbxLogToFile_Click names the file.
            page.LogFileName = Path.Combine(Directory.CreateTempSubdirectory().FullName, "log.csv");
            page.EnableDataLogToFile = true;
            Start(page, true);
            RunMainLoop(main, page);

            string[] lines = File.ReadAllLines(page.LogFileName);
            Assert.Equal(2, lines.Length);
            Assert.Equal("Date,Time,Loop,CASE_READ_VIN(192-00B4-R)", lines[0]);
        }

        [Fact]
        public void SequenceFile_SavedAndLoaded_KeepsTheList_DropsRegistersTheDeviceLacks()
        {
            using TcpDevice tcp = new TcpDevice();
            var (main, page) = StartPage();
            Add(page, "CASE_READ_VIN", "CASE_PROGRAMMABLE_HOLD_UP", "MODULE4_READ_VOUT");
            page.CommandSequenceList[0].Select = false;
            page.CommandSequenceList[1].IsWrite = true;
            page.CommandSequenceList[1].ActualData = "7";
            page.CommandSequenceList[2].Delay = 120;
            List<CommandSequence> saved = page.CommandSequenceList;
            page.SequenceFileName = Path.Combine(Directory.CreateTempSubdirectory().FullName, "list.mseq");
            page.SaveSequenceListToFile();

            Assert.True(page.LoadSequenceListFromFile());

            List<CommandSequence> loaded = page.CommandSequenceList;
            Assert.NotSame(saved, loaded);
            Assert.Equal(saved.Select(Entry), loaded.Select(Entry));
            Assert.Equal("7", loaded[1].ActualData);

            // A case without the module: the module entry is dropped and named.
            page.InitializedCommandList(0);
            Assert.False(page.LoadSequenceListFromFile());
            Assert.Equal(new ushort[] { 0xB4, 0x136 }, page.CommandSequenceList.Select(c => c.Register));
            Assert.Contains("0x13B0", page.StatusMessage);
        }

        private static string Entry(CommandSequence c)
        {
            return string.Join("|", c.SequenceNumber, c.Select, c.Address, c.Register, c.Name, c.CommandTransaction, c.Delay, c.Multiplier,
                               c.DataSize, c.DataFormatMode, c.ReadFunctionCode, c.WriteFunctionCode, c.DisableTwosComplement);
        }

        [Fact]
        public void PickList_Output2EntriesUseTheOutput2ModuleAddress_BothBuilders()
        {
            CommandGenerator.SetDevice(DeviceFileTests.LoadDevice());

            Command fromDetected = CommandGenerator.GetAllCommandList(Modules, DualOutput).First(c => c.GroupCategory == "MODULE2_OUTPUT2");
            Command fromSlots = CommandGenerator.GetAllCommandList(2, true).First(c => c.GroupCategory == "MODULE2_V2");

            Assert.Equal(0x61, fromDetected.Register >> 8);
            Assert.Equal(0x61, fromSlots.Register >> 8);
        }

        [Fact]
        public void LogFile_WithoutAName_IsRefusedWithItsMessage()
        {
            DataLoggingViewModel page = new DataLoggingViewModel() { LogFileName = "" };

            Assert.False(page.AppendDataToFile("a,b"));
            Assert.StartsWith("Error: LogFileName is Empty", page.StatusMessage);
        }
    }
}
