// Plain stand-in for the power-supply device and the ITS relay unit: the command line that starts StandIn.
namespace DeviceStandIn;

internal static class Program
{
    private const string Usage =
        "usage: DeviceStandIn [--tcp PORT] [--rtu PATH]... [--seed FILE]\n" +
        "  --tcp PORT   serve Modbus TCP on 127.0.0.1:PORT (0 picks a free port)\n" +
        "  --rtu PATH   serve Modbus RTU on a serial port or pty (may repeat)\n" +
        "  --seed FILE  register seed (default: seed.txt next to the program)\n" +
        "Runs until Enter, Ctrl+C or kill.";

    private static int Main(string[] args)
    {
        int? tcpPort = null;
        string seed = null;
        var rtuPaths = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--tcp" when int.TryParse(value, out int port): tcpPort = port; i++; break;
                case "--rtu" when value != null: rtuPaths.Add(value); i++; break;
                case "--seed" when value != null: seed = value; i++; break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }
        if (tcpPort == null && rtuPaths.Count == 0)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        using var standIn = new StandIn(seed);
        var served = Enumerable.Range(0, 256).Where(u => standIn.Serves((byte)u)).Select(u => u.ToString("X2"));
        Console.WriteLine("Units: " + string.Join(" ", served));
        if (tcpPort != null)
            Console.WriteLine($"Modbus TCP on 127.0.0.1:{standIn.StartTcp(tcpPort.Value)}");
        foreach (string path in rtuPaths)
        {
            standIn.StartRtu(path);
            Console.WriteLine("Modbus RTU on " + path);
        }

        var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        // Enter stops it; with no console input (stdin closed) it runs until killed.
        new Thread(() => { if (Console.ReadLine() != null) done.Set(); }) { IsBackground = true }.Start();
        done.Wait();
        return 0;
    }
}
