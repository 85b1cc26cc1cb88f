// A plain stand-in for the Modbus power-supply device (the case) and the ITS relay unit, for the
// tests and for trying the program without hardware. It answers Modbus TCP on 127.0.0.1 and
// Modbus RTU on serial/pty paths from one register store per unit address, seeded from seed.txt.
// It is not a full Modbus implementation: only what the CytaLio client sends is served.
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace DeviceStandIn;

public sealed class StandIn : IDisposable
{
    private const ushort AddressRegister = 0x00AA;

    private sealed class Unit
    {
        /// <summary>
        /// Function codes 3 and 4 read this one table, and codes 5, 6 and 16 write it. Modbus keeps
        /// holding registers, input registers and coils apart, so here a value written with code 6
        /// also reads back with code 4.
        /// </summary>
        public readonly ushort[] Registers = new ushort[65536];
        public readonly Dictionary<ushort, ushort[]> Files = new();
        public readonly List<(int From, int To)> ReadOnly = new();

        public bool IsReadOnly(int start, int count) =>
            ReadOnly.Exists(r => start <= r.To && start + count - 1 >= r.From);
    }

    private readonly object sync = new();
    private readonly Dictionary<byte, Unit> units = new();
    private readonly CancellationTokenSource stop = new();
    private readonly List<Socket> sockets = new();   // listeners and open connections
    private readonly List<Thread> threads = new();

    public StandIn(string seedFile = null)
    {
        string path = seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.txt");
        if (seedFile != null || File.Exists(path))
            LoadSeed(path);
    }

    #region Register store

    public bool Serves(byte unit)
    {
        lock (sync) return units.ContainsKey(unit);
    }

    public ushort GetRegister(byte unit, ushort register)
    {
        lock (sync) return units.TryGetValue(unit, out var u) ? u.Registers[register] : (ushort)0;
    }

    public void SetRegister(byte unit, ushort register, ushort value)
    {
        lock (sync) GetOrAdd(unit).Registers[register] = value;
    }

    public void SetText(byte unit, ushort register, string ascii)
    {
        byte[] b = Encoding.ASCII.GetBytes(ascii ?? "");
        lock (sync)
        {
            var u = GetOrAdd(unit);
            for (int i = 0; i < b.Length; i += 2)
                u.Registers[(ushort)(register + i / 2)] = (ushort)(b[i] << 8 | (i + 1 < b.Length ? b[i + 1] : 0));
        }
    }

    /// <summary>Words of a file from record number on; words never seeded read 0.</summary>
    public ushort[] GetFileRecord(byte unit, ushort file, ushort record, ushort length)
    {
        var result = new ushort[length];
        lock (sync)
        {
            if (units.TryGetValue(unit, out var u) && u.Files.TryGetValue(file, out var words))
                for (int i = 0; i < length && record + i < words.Length; i++)
                    result[i] = words[record + i];
        }
        return result;
    }

    public void RemoveUnit(byte unit)
    {
        lock (sync) units.Remove(unit);
    }

    private Unit GetOrAdd(byte unit)
    {
        if (!units.TryGetValue(unit, out var u))
            units[unit] = u = new Unit();
        return u;
    }

    private void LoadSeed(string path)
    {
        int lineNo = 0;
        foreach (string raw in File.ReadAllLines(path))
        {
            lineNo++;
            try { SeedLine(raw); }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                throw new FormatException($"{path}:{lineNo}: {ex.Message} in \"{raw.Trim()}\"", ex);
            }
        }
    }

    private void SeedLine(string raw)
    {
        // Cut a # comment that is outside quotes.
        int quote = raw.IndexOf('"'), hash = raw.IndexOf('#');
        if (hash >= 0 && (quote < 0 || hash < quote)) raw = raw.Substring(0, hash);
        string line = raw.Trim();
        if (line.Length == 0) return;

        string text = null;
        quote = line.IndexOf('"');
        if (quote >= 0)
        {
            int end = line.LastIndexOf('"');
            if (end <= quote) throw new FormatException("unterminated text");
            text = line.Substring(quote + 1, end - quote - 1);
            line = line.Substring(0, quote);
        }
        string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        ushort Hex(int i) => Convert.ToUInt16(t[i], 16);
        byte UnitAt(int i) => Convert.ToByte(t[i], 16);

        lock (sync)
        {
            if (t[0] == "readonly")
                GetOrAdd(UnitAt(1)).ReadOnly.Add((Hex(2), Hex(3)));
            else if (t[0] == "file")
            {
                var u = GetOrAdd(UnitAt(1));
                ushort file = Hex(2), record = Hex(3);
                u.Files.TryGetValue(file, out var words);
                words ??= Array.Empty<ushort>();
                int needed = record + t.Length - 4;
                if (words.Length < needed) Array.Resize(ref words, needed);
                for (int i = 4; i < t.Length; i++) words[record + i - 4] = Hex(i);
                u.Files[file] = words;
            }
            else if (text != null)
                SetText(UnitAt(0), Hex(1), text);
            else
            {
                var u = GetOrAdd(UnitAt(0));
                ushort start = Hex(1);
                for (int i = 2; i < t.Length; i++) u.Registers[(ushort)(start + i - 2)] = Hex(i);
            }
        }
    }

    #endregion

    #region Modbus requests

    /// <summary>
    /// Answers one request [unit][fc][...] (no CRC, no MBAP header) through send, which gets the
    /// reply in the same form. No call for no answer.
    /// </summary>
    private void Respond(byte[] q, bool tcp, Action<byte[]> send)
    {
        byte[] reply;
        lock (sync)
        {
            reply = Handle(q, tcp, out int moveTo);
            if (moveTo >= 0)
            {
                // Address change: the reply still comes from the old address, and the unit moves
                // before anyone (another connection, a test) can see the store again.
                try { send(reply); }
                finally { if (q[0] != moveTo && units.Remove(q[0], out var u)) units[(byte)moveTo] = u; }
                return;
            }
        }
        if (reply != null) send(reply);
    }

    /// <summary>Reply to q, or null for no answer. moveTo >= 0: the unit's new address.</summary>
    private byte[] Handle(byte[] q, bool tcp, out int moveTo)
    {
        moveTo = -1;
        byte unitId = q[0], fc = q[1];
        // Unit 0, the Modbus serial broadcast address, is handled as an ordinary unit here. A
        // request to it reaches only a unit seeded at address 0, and that unit answers like any
        // other. On a Modbus serial line, every device applies a broadcast write and none replies.
        if (!units.TryGetValue(unitId, out var u))
            return tcp ? Error(q, 0x0B) : null;
        switch (fc)
        {
            case 0x03:
            case 0x04:
            {
                if (q.Length < 6) return Error(q, 3);
                int start = Word(q, 2), qty = Word(q, 4);
                if (qty < 1 || qty > 125) return Error(q, 3);
                if (start + qty > 0x10000) return Error(q, 2);
                var r = new byte[3 + 2 * qty];
                r[0] = unitId; r[1] = fc; r[2] = (byte)(2 * qty);
                for (int i = 0; i < qty; i++) Put(r, 3 + 2 * i, u.Registers[start + i]);
                return r;
            }
            // Code 5 here stores its value word in the register table with no check on the value.
            // Modbus defines code 5 as a single coil write that accepts only 0xFF00 or 0x0000 and
            // answers exception 3 for anything else.
            case 0x05:
            case 0x06:
            {
                if (q.Length < 6) return Error(q, 3);
                int reg = Word(q, 2);
                if (u.IsReadOnly(reg, 1)) return Error(q, 2);
                u.Registers[reg] = (ushort)Word(q, 4);
                if (fc == 0x06 && reg == AddressRegister) moveTo = q[5];
                return q[..6];
            }
            case 0x10:
            {
                if (q.Length < 7) return Error(q, 3);
                int start = Word(q, 2), qty = Word(q, 4), count = q[6];
                if (qty < 1 || qty > 123 || count != 2 * qty || q.Length < 7 + count) return Error(q, 3);
                if (start + qty > 0x10000 || u.IsReadOnly(start, qty)) return Error(q, 2);
                for (int i = 0; i < qty; i++) u.Registers[start + i] = (ushort)Word(q, 7 + 2 * i);
                if (start <= AddressRegister && AddressRegister < start + qty)
                    moveTo = (byte)u.Registers[AddressRegister];
                return q[..6];
            }
            case 0x14:
                return ReadFileRecords(q, u);
            case 0x00:
            {
                // Direct write: [unit][00][regLo][data...], register 0x00regLo, data as words.
                if (q.Length < 3) return Error(q, 3);
                int reg = q[2], count = (q.Length - 2) / 2;
                if (count > 0 && u.IsReadOnly(reg, count)) return Error(q, 2);
                for (int i = 0; i < count; i++)
                {
                    int at = 3 + 2 * i;
                    u.Registers[reg + i] = (ushort)(q[at] << 8 | (at + 1 < q.Length ? q[at + 1] : 0));
                }
                return (byte[])q.Clone();
            }
            default:
                return Error(q, 1);
        }
    }

    private static byte[] ReadFileRecords(byte[] q, Unit u)
    {
        if (q.Length < 3) return Error(q, 3);
        int count = q[2];
        if (count < 7 || count > 0xF5 || count % 7 != 0 || q.Length < 3 + count) return Error(q, 3);
        var data = new List<byte>();
        for (int at = 3; at < 3 + count; at += 7)
        {
            int file = Word(q, at + 1), record = Word(q, at + 3), length = Word(q, at + 5);
            if (q[at] != 6 || !u.Files.TryGetValue((ushort)file, out var words) || record + length > words.Length)
                return Error(q, 2);
            data.Add((byte)(1 + 2 * length));
            data.Add(6);
            for (int i = 0; i < length; i++) { data.Add((byte)(words[record + i] >> 8)); data.Add((byte)words[record + i]); }
        }
        if (data.Count > 0xF5) return Error(q, 3);
        data.InsertRange(0, new[] { q[0], q[1], (byte)data.Count });
        return data.ToArray();
    }

    private static byte[] Error(byte[] q, byte code) => new byte[] { q[0], (byte)(q[1] | 0x80), code };

    private static int Word(byte[] b, int at) => b[at] << 8 | b[at + 1];

    private static void Put(byte[] b, int at, ushort value)
    {
        b[at] = (byte)(value >> 8);
        b[at + 1] = (byte)value;
    }

    /// <summary>Modbus CRC-16: init 0xFFFF, reflected polynomial 0xA001; sent low byte first.</summary>
    private static ushort Crc(byte[] b, int count)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < count; i++)
        {
            crc ^= b[i];
            for (int j = 0; j < 8; j++)
                crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
        }
        return crc;
    }

    #endregion

    #region Modbus TCP

    public int StartTcp(int port = 0)
    {
        var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
        listener.Listen(64);
        lock (sockets) sockets.Add(listener);
        _ = AcceptLoop(listener);
        return ((IPEndPoint)listener.LocalEndPoint).Port;
    }

    private async Task AcceptLoop(Socket listener)
    {
        try
        {
            while (!stop.IsCancellationRequested)
            {
                Socket client = await listener.AcceptAsync(stop.Token);
                client.NoDelay = true;
                lock (sockets) sockets.Add(client);
                _ = Task.Run(() => ServeTcp(client));
            }
        }
        catch (Exception) { /* stopped */ }
    }

    private async Task ServeTcp(Socket client)
    {
        try
        {
            var header = new byte[7];   // transaction id, protocol id, length, unit id
            while (await ReadExactly(client, header))
            {
                // Header bytes 2 and 3, the protocol identifier, are never checked, and replies
                // always carry 0 there. Modbus TCP defines that field as 0 and discards frames
                // that do not carry it.
                int length = header[4] << 8 | header[5];   // unit id + PDU
                if (length < 2 || length > 256) break;
                var request = new byte[length];
                request[0] = header[6];
                if (!await ReadExactly(client, request.AsMemory(1))) break;

                Respond(request, true, reply =>
                {
                    var frame = new byte[6 + reply.Length];
                    frame[0] = header[0]; frame[1] = header[1];
                    Put(frame, 4, (ushort)reply.Length);
                    reply.CopyTo(frame, 6);
                    client.Send(frame);   // the whole reply in one send
                });
            }
        }
        catch (Exception) { /* connection closed or stopped */ }
        finally
        {
            lock (sockets) sockets.Remove(client);
            client.Dispose();
        }
    }

    private async Task<bool> ReadExactly(Socket s, Memory<byte> buffer)
    {
        for (int got = 0; got < buffer.Length;)
        {
            int n = await s.ReceiveAsync(buffer[got..], SocketFlags.None, stop.Token);
            if (n == 0) return false;
            got += n;
        }
        return true;
    }

    #endregion

    #region Modbus RTU

    public void StartRtu(string path)
    {
        var port = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1, false);
        int fd = (int)port.SafeFileHandle.DangerousGetHandle();
        var thread = new Thread(() => ServeRtu(port, fd)) { IsBackground = true, Name = "StandIn RTU " + path };
        lock (threads) threads.Add(thread);
        thread.Start();
    }

    private void ServeRtu(FileStream port, int fd)
    {
        var pending = new List<byte>();
        var chunk = new byte[512];
        try
        {
            while (!stop.IsCancellationRequested)
            {
                // Poll with a short timeout so Dispose is noticed; 20 ms of silence ends a frame.
                var p = new PollFd { Fd = fd, Events = PollIn };
                // Modbus RTU ends a frame after 3.5 character times of silence. Here FrameLength
                // mostly cuts frames by the length their function code implies. A 20 ms gap only
                // closes frames of other codes, or drops the first byte of an incomplete one.
                int ready = poll(ref p, 1, 20);
                if (ready < 0) { Thread.Sleep(20); continue; }
                if (ready > 0 && (p.Revents & PollIn) == 0) break;   // hang-up or error
                int n = ready > 0 ? port.Read(chunk, 0, chunk.Length) : 0;
                if (n == 0 && ready > 0) Thread.Sleep(20);           // end of a plain file
                for (int i = 0; i < n; i++) pending.Add(chunk[i]);
                if (pending.Count > 1024) pending.Clear();

                bool silent = n == 0;
                int length;
                while (pending.Count > 0 && (length = FrameLength(pending, silent)) != 0)
                {
                    if (length < 0) { pending.RemoveAt(0); continue; }   // bad CRC or junk: resync
                    byte[] request = pending.GetRange(0, length - 2).ToArray();
                    pending.RemoveRange(0, length);
                    Respond(request, false, reply =>
                    {
                        var frame = new byte[reply.Length + 2];
                        reply.CopyTo(frame, 0);
                        ushort crc = Crc(reply, reply.Length);
                        frame[^2] = (byte)crc;          // CRC low byte first
                        frame[^1] = (byte)(crc >> 8);
                        port.Write(frame, 0, frame.Length);
                        port.Flush();
                    });
                }
            }
        }
        catch (Exception) { /* port gone */ }
        finally { port.Dispose(); }
    }

    /// <summary>
    /// Length of the frame at the start of b when it is complete and its CRC is right; 0 to wait
    /// for more bytes; -1 to drop the first byte. Frames of unknown length end with silence.
    /// </summary>
    private static int FrameLength(List<byte> b, bool silent)
    {
        int n = b.Count;
        int length = n < 3 ? 0 : b[1] switch
        {
            0x03 or 0x04 or 0x05 or 0x06 => 8,
            0x10 => n >= 7 ? 9 + b[6] : 0,
            0x14 => 5 + b[2],
            _ => silent ? n : 0,
        };
        if (length == 0 || length > n) return silent ? -1 : 0;
        if (length < 4) return -1;
        byte[] frame = b.GetRange(0, length).ToArray();
        ushort crc = Crc(frame, length - 2);
        return frame[length - 2] == (byte)crc && frame[length - 1] == (byte)(crc >> 8) ? length : -1;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd { public int Fd; public short Events; public short Revents; }

    private const short PollIn = 0x0001;

    [DllImport("libc", SetLastError = true)]
    private static extern int poll(ref PollFd fds, nuint count, int timeoutMs);

    #endregion

    public void Dispose()
    {
        if (stop.IsCancellationRequested) return;
        stop.Cancel();
        lock (sockets)
        {
            foreach (var s in sockets) s.Dispose();
            sockets.Clear();
        }
        lock (threads)
        {
            foreach (var t in threads) t.Join(1000);
            threads.Clear();
        }
    }
}
