using System.Diagnostics;
using CytaLio;
using DeviceStandIn;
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
