using System.Diagnostics;
using CytaLio;
using DeviceStandIn;
using RenreFen.Services;
using Xunit;

// DataCom is one link for the whole process: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenreFen.Tests
{
    /// <summary>
    /// The device stand-in on a free TCP port of 127.0.0.1, with DataCom pointed at it.
    /// </summary>
    public sealed class TcpDevice : IDisposable
    {
        public const byte Case = 0xC0;
        public readonly StandIn Device = new StandIn();
        public readonly TCPIPSettings Settings;

        public TcpDevice()
        {
            Settings = new TCPIPSettings() { IpAddress = "127.0.0.1", Port = Device.StartTcp() };
            DataCom.SetDevice(DataCom.ComType.TCPIP, Settings);
        }

        public void Dispose()
        {
            DataCom.Close();
            Device.Dispose();
        }

        /// <summary>
        /// The program online with the stand-in as the detection's completion leaves it: the device
        /// file loaded, the detection at the case's address with the services of what it found
        /// (slots 1, 2 and 4, slot 2 with a second output), then the case's start-up reads.
        /// </summary>
        internal static AutoDetection Online(out MainCommandServices services)
        {
            Device device = DeviceFileTests.LoadDevice();
            CommandGenerator.SetDevice(device);
            services = new MainCommandServices(Case);
            AutoDetection detection = new AutoDetection(device, Case, 0);
            StartupDetectionTests.Detect(detection, services);
            Assert.Equal(AutoDetection.UIMode.OnlineMode, detection.ActiveMode);
            ReadCase(services);
            return detection;
        }

        /// <summary>
        /// The case's start-up reads, also the read behind the case Refresh: every block, then the
        /// static, configuration and advance commands.
        /// </summary>
        internal static void ReadCase(MainCommandServices services)
        {
            services.ExecuteCaseBlockCommand();
            services.ExecuteAdditionalCaseBlockData();
            services.ExecuteModuleGroupCommandBlockData();
            services.ExecuteCaseModuleGroupBlockData();
            services.UpdateCaseStaticCommand();
            services.UpdateAllCaseBasicConfigurationCommand();
            services.UpdateCaseAdvanceConfigurationCommand();
        }

        /// <summary>
        /// Runs the action with a new empty folder as the working directory, where the program
        /// keeps AppConfig.mconfig.
        /// </summary>
        internal static void InWorkingDirectory(Action action)
        {
            string before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("renrefen").FullName);
            try { action(); }
            finally { Directory.SetCurrentDirectory(before); }
        }
    }

    /// <summary>
    /// A pair of linked pseudo-terminals made by socat: the stand-in serves one end, the test opens the other.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly Process socat;
        private readonly string folder = Directory.CreateTempSubdirectory("pty").FullName;
        public string ProgramEnd => Path.Combine(folder, "program");
        public string DeviceEnd => Path.Combine(folder, "device");

        public PtyPair()
        {
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ProgramEnd} pty,raw,echo=0,link={DeviceEnd}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(ProgramEnd) && File.Exists(DeviceEnd)); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
