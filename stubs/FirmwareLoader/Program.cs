// Plain stand-in for the firmware loader console program the device file names
// (FWConsoleFileName / FWBinConsoleFileName = "FirmwareLoader"), an outside tool this project does
// not have. RenreFen (FirmwareUpdateViewModel) starts it beside its own executable as
//   FirmwareLoader --file "<file>" --target CASE|MODULE<n> (--port <COM> --baud <n> | --ip <addr>)
//                  --address 0xNN [--option "<bootloader option>"]
// It does not talk to the device: it checks the file (.hex: every Intel HEX record well formed with
// a correct checksum and an end-of-file record; .bin: readable and not empty), prints as "NN%"
// lines the share of the file checked, which the view model shows, and ends with exit code 0 when
// the file is good, 1 when it is not, 2 on wrong arguments.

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

        try
        {
            if (Path.GetExtension(file).Equals(".hex", StringComparison.OrdinalIgnoreCase))
                CheckHex(file);
            else
                CheckBin(file);
        }
        catch (Exception ex)
        {
            return Fail("Error: " + ex.Message, 1);
        }

        // A module restarts into its new firmware; the case has no such wait.
        if (target != "CASE")
            Console.WriteLine("Waiting for module reset...");
        Console.WriteLine("Firmware update done: 100%");
        return 0;
    }

    /// <summary>
    /// One "Checking: NN%" line each time the share of the file checked reaches another percent.
    /// </summary>
    private static void Report(long done, long total, ref int lastPercent)
    {
        int percent = (int)(done * 100 / total);
        if (percent != lastPercent)
        {
            Console.WriteLine($"Checking: {percent}%");
            lastPercent = percent;
        }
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
    /// Every record of an Intel HEX file checked: ':' start, hex digits, length matching the byte
    /// count, checksum (two's complement of the byte sum); an end-of-file record must close it,
    /// after at least one data record. Progress is the share of the records checked.
    /// </summary>
    private static void CheckHex(string file)
    {
        string[] lines = File.ReadAllLines(file).Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
        int dataRecords = 0;
        int lastPercent = -1;
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                throw new InvalidDataException($"record {i + 1} is not an Intel HEX record");

            byte[] record;
            try
            {
                record = Convert.FromHexString(line.AsSpan(1));
            }
            catch (FormatException)
            {
                throw new InvalidDataException($"record {i + 1} holds a character that is not hex");
            }
            if (record.Length != record[0] + 5)
                throw new InvalidDataException($"record {i + 1}: length {record[0]} does not match the record");
            if (record.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
                throw new InvalidDataException($"record {i + 1}: checksum error");

            if (record[3] == 0x01)
            {
                if (dataRecords == 0)
                    throw new InvalidDataException("no data records");
                Report(lines.Length, lines.Length, ref lastPercent);
                return;
            }
            if (record[3] == 0x00)
                dataRecords++;
            Report(i + 1, lines.Length, ref lastPercent);
        }
        throw new InvalidDataException("no end-of-file record");
    }

    /// <summary>
    /// A binary image read through in blocks of 256 bytes; it must not be empty. Progress is the
    /// share of the bytes read.
    /// </summary>
    private static void CheckBin(string file)
    {
        using FileStream image = File.OpenRead(file);
        if (image.Length == 0)
            throw new InvalidDataException("the file is empty");
        byte[] block = new byte[256];
        long done = 0;
        int lastPercent = -1;
        int read;
        while ((read = image.Read(block, 0, block.Length)) > 0)
        {
            done += read;
            Report(done, image.Length, ref lastPercent);
        }
    }
}
