// Plain stand-in for the firmware loader console program the device file names
// (FWConsoleFileName / FWBinConsoleFileName = "FirmwareLoader"), an outside tool this project does
// not have. RenreFen (FirmwareUpdateViewModel) starts it beside its own executable as
//   FirmwareLoader --file "<file>" --target CASE|MODULE<n> (--port <COM> --baud <n> | --ip <addr>)
//                  --address 0xNN [--option "<bootloader option>"]
// It does not talk to the device: it checks the file (.hex: every Intel HEX record well formed with
// a correct checksum and an end-of-file record; .bin: readable and not empty), prints its progress
// as "NN%" lines, which the view model shows, and ends with exit code 0 when the file is good,
// 1 when it is not, 2 on wrong arguments.

namespace FirmwareLoader;

internal static class Program
{
    private const string Usage =
        "usage: FirmwareLoader --file FILE --target CASE|MODULEn (--port COM --baud N | --ip ADDRESS) --address 0xNN [--option NAME]";

    private static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (!args[i].StartsWith("--"))
                return Fail(Usage, 2);
            options[args[i]] = args[i + 1];
        }

        if (args.Length % 2 != 0 || !options.TryGetValue("--file", out string file) || !options.TryGetValue("--target", out string target)
            || !options.ContainsKey("--address") || !(options.ContainsKey("--ip") || (options.ContainsKey("--port") && options.ContainsKey("--baud")))
            || !(target == "CASE" || (target.StartsWith("MODULE") && int.TryParse(target.Substring(6), out int slot) && slot >= 1 && slot <= 16)))
            return Fail(Usage, 2);

        string link = options.TryGetValue("--ip", out string ip) ? ip : options["--port"] + " " + options["--baud"] + " baud";
        Console.WriteLine($"Firmware loader: {Path.GetFileName(file)} to {target} at {options["--address"]} over {link}");

        byte[][] blocks;
        try
        {
            blocks = Path.GetExtension(file).Equals(".hex", StringComparison.OrdinalIgnoreCase) ? ReadHex(file) : ReadBin(file);
        }
        catch (Exception ex)
        {
            return Fail("Error: " + ex.Message, 1);
        }

        // At most 20 steps, so a large image does not take long.
        int steps = Math.Min(blocks.Length, 20);
        Console.WriteLine($"Programming {blocks.Sum(block => block.Length)} bytes: 0%");
        for (int i = 1; i <= steps; i++)
        {
            Thread.Sleep(20);
            Console.WriteLine($"Programming: {i * 100 / steps}%");
        }
        if (target != "CASE")
            Console.WriteLine("Waiting for module reset...");
        Console.WriteLine("Firmware update done: 100%");
        return 0;
    }

    /// <summary>
    /// On the output like the progress, so the message is the last line the caller reads.
    /// </summary>
    private static int Fail(string message, int exitCode)
    {
        Console.WriteLine(message);
        return exitCode;
    }

    /// <summary>
    /// The data records of an Intel HEX file, each checked: ':' start, hex digits, length matching
    /// the byte count, checksum (two's complement of the byte sum); an end-of-file record must close it.
    /// </summary>
    private static byte[][] ReadHex(string file)
    {
        var records = new List<byte[]>();
        int lineNumber = 0;
        foreach (string rawLine in File.ReadLines(file))
        {
            lineNumber++;
            string line = rawLine.Trim();
            if (line.Length == 0)
                continue;
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                throw new InvalidDataException($"line {lineNumber} is not an Intel HEX record");

            byte[] record;
            try
            {
                record = Convert.FromHexString(line.AsSpan(1));
            }
            catch (FormatException)
            {
                throw new InvalidDataException($"line {lineNumber} holds a character that is not hex");
            }
            if (record.Length != record[0] + 5)
                throw new InvalidDataException($"line {lineNumber}: length {record[0]} does not match the record");
            if (record.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
                throw new InvalidDataException($"line {lineNumber}: checksum error");

            byte type = record[3];
            if (type == 0x01)
                return records.Count > 0 ? records.ToArray() : throw new InvalidDataException("no data records");
            if (type == 0x00)
                records.Add(record[4..^1]);
        }
        throw new InvalidDataException("no end-of-file record");
    }

    /// <summary>
    /// A binary image in blocks of 256 bytes.
    /// </summary>
    private static byte[][] ReadBin(string file)
    {
        byte[] image = File.ReadAllBytes(file);
        if (image.Length == 0)
            throw new InvalidDataException("the file is empty");
        return image.Chunk(256).ToArray();
    }
}
