/*
 * Tests the Modbus link layer through ModBusInterface on top of the static DataCom link. The peers
 * are a TcpDevice for TCP, a StandIn on a pseudo-terminal pair for RTU, and hand-written socket or
 * pty peers that split their replies. Each test sets up DataCom, either itself or through a
 * TcpDevice, before any Modbus call, and the tests that set it up themselves close it in finally.
 * The checks cover register reads and writes, reassembly of a split reply, a serial port opened
 * twice, a gateway exception for an unknown unit, an unreachable device, a device that drops the
 * connection, and file-record reads.
 */
using System.Net;
using System.Net.Sockets;
using CytaLio;
using CytaLio.ComInterface;
using CytaLio.ModbusProtocol;
using DeviceStandIn;
using Xunit;

namespace RenreFen.Tests
{
    public class LinkTests
    {
        /// <summary>
        /// Modbus data is big-endian, so word i is built from byte 2i (high) and byte 2i+1 (low).
        /// For example, 0x12 and 0x34 give 0x1234.
        /// </summary>
        private static ushort Word(byte[] data, int index) => (ushort)(data[2 * index] << 8 | data[2 * index + 1]);

        [Fact]
        public void Tcp_ReadsSeededRegisters_WritesSingleAndMultiple()
        {
            using TcpDevice tcp = new TcpDevice();
            ModBusInterface modbus = new ModBusInterface();
            Assert.True(DataCom.Initialized());

            // Six registers fill 12 bytes. Only the first word is compared, and it must be nonzero
            // so an unseeded zero cannot pass.
            byte[] data = new byte[12];
            Assert.True(modbus.Func03_ReadHoldingRegisters(TcpDevice.Case, 0x0002, 6, ref data));
            Assert.Equal(tcp.Device.GetRegister(TcpDevice.Case, 0x0002), Word(data, 0));
            Assert.NotEqual(0, Word(data, 0));
            // ReadBlockRegisters returns words directly and must agree with the byte-level read of
            // the same register.
            Assert.Equal(new ushort[] { Word(data, 0) }, modbus.ReadBlockRegisters(TcpDevice.Case, 0x0002, 1));

            short[] response = new short[8];
            Assert.True(modbus.Func06_WriteSingleRegister(TcpDevice.Case, 0x0136, 0x1234, ref response));
            Assert.True(modbus.Func03_ReadHoldingRegisters(TcpDevice.Case, 0x0136, 1, ref data));
            Assert.Equal(0x1234, Word(data, 0));

            // The two words go to consecutive registers 0x2100 and 0x2101 and are checked on the
            // device side, not by reading them back.
            Assert.True(modbus.Func16_WriteMultipleRegister(TcpDevice.Case, 0x2100, 2, new ushort[] { 0x0102, 0x0304 }, ref response));
            Assert.Equal(0x0102, tcp.Device.GetRegister(TcpDevice.Case, 0x2100));
            Assert.Equal(0x0304, tcp.Device.GetRegister(TcpDevice.Case, 0x2101));
        }

        [Fact]
        public void Rtu_ReadsAndWritesWithCrcChecked()
        {
            using PtyPair pty = new PtyPair();
            using StandIn device = new StandIn();
            device.StartRtu(pty.DeviceEnd);
            // The program end of the pty is opened as an RS485 port at 115200 baud, 8 data bits
            // and one stop bit, while the StandIn answers RTU on the device end.
            DataCom.SetDevice(DataCom.ComType.RS485, new Comports() { PortName = pty.ProgramEnd, Baudrate = 115200, DataBits = 8, PortStopBits = System.IO.Ports.StopBits.One });
            try
            {
                ModBusInterface modbus = new ModBusInterface();
                Assert.True(DataCom.Initialized(), DataCom.ErrorMsg);

                byte[] data = new byte[2];
                Assert.True(modbus.Func03_ReadHoldingRegisters(TcpDevice.Case, 0x0002, 1, ref data), modbus.ErrorMessageLog);
                Assert.Equal(device.GetRegister(TcpDevice.Case, 0x0002), Word(data, 0));

                short[] response = new short[8];
                Assert.True(modbus.Func06_WriteSingleRegister(TcpDevice.Case, 0x0136, 0x0042, ref response), modbus.modbusStatus);
                // modbusStatus holds the text of the last result, which here must be the success
                // text.
                Assert.Equal("Write successful", modbus.modbusStatus);
                Assert.Equal(0x0042, device.GetRegister(TcpDevice.Case, 0x0136));
            }
            finally
            {
                // DataCom is static, so closing it in finally keeps this port from staying open
                // into later tests.
                DataCom.Close();
            }
        }

        [Fact]
        public void Tcp_ReplyInTwoSegments_IsReadWhole()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // DataCom is set up.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task device = Task.Run(() =>
            {
                using Socket client = listener.AcceptSocket();
                // NoDelay turns off Nagle coalescing, so the two Send calls go out as separate
                // segments.
                client.NoDelay = true;
                byte[] request = new byte[12];
                // A Modbus TCP read request is 12 bytes: the 7-byte MBAP header, then the function
                // code, start address and count. The loop keeps receiving until all 12 bytes have
                // arrived.
                for (int got = 0; got < request.Length;)
                    got += client.Receive(request, got, request.Length - got, SocketFlags.None);
                // The reply echoes the transaction id from request bytes 0–1, then protocol id 0
                // and length 5 (unit, function, byte count and two data bytes), then the single
                // register 0x1234.
                byte[] reply = { request[0], request[1], 0, 0, 0, 5, TcpDevice.Case, 0x03, 2, 0x12, 0x34 };
                // The first 8 bytes end after the function code. The pause makes the reader see an
                // incomplete frame, which it must complete with the last 3 bytes.
                client.Send(reply, 0, 8, SocketFlags.None);
                Thread.Sleep(200);
                client.Send(reply, 8, 3, SocketFlags.None);
                // This keeps the connection open a little longer before the using block closes the
                // socket.
                Thread.Sleep(200);
            });
            DataCom.SetDevice(DataCom.ComType.TCPIP, new TCPIPSettings() { IpAddress = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port });
            try
            {
                Assert.True(DataCom.Initialized());
                byte[] data = new byte[2];
                Assert.True(new ModBusInterface().Func03_ReadHoldingRegisters(TcpDevice.Case, 0x0002, 1, ref data));
                Assert.Equal(0x1234, Word(data, 0));
            }
            finally
            {
                DataCom.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void Rtu_OpenedAgain_RecordReplyInTwoChunks_IsReadWhole()
        {
            using PtyPair pty = new PtyPair();
            DeviceRS485 link = new DeviceRS485() { PortSettings = new Comports() { PortName = pty.ProgramEnd, Baudrate = 115200, DataBits = 8, PortStopBits = System.IO.Ports.StopBits.One } };
            Assert.True(link.Initialized(), link.ErrMessage);
            // The second opening closes the first port: one handle holds the line.
            Assert.True(link.Initialized(), link.ErrMessage);
            // The pty path is resolved to its final target so it can be compared with the targets
            // of this process's descriptors under /proc/self/fd.
            string line = new FileInfo(pty.ProgramEnd).ResolveLinkTarget(true).FullName;
            int handles = 0;
            foreach (string handle in Directory.GetFiles("/proc/self/fd"))
                if (new FileInfo(handle).LinkTarget == line)
                    handles++;
            Assert.Equal(1, handles);
            using FileStream device = new FileStream(pty.DeviceEnd, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1, false);
            // The reply is written as its first 4 bytes and, 200 ms later, the remaining 5, so
            // SendRequestForRecord must keep reading until all 9 bytes are in the buffer.
            byte[] reply = { TcpDevice.Case, 0x14, 4, 3, 6, 0x12, 0x34, 0xAB, 0xCD };
            Task answer = Task.Run(() =>
            {
                // The request sent is the 8-byte array passed below, so the peer reads exactly 8
                // bytes before answering.
                byte[] request = new byte[8];
                for (int got = 0; got < request.Length;)
                    got += device.Read(request, got, request.Length - got);
                device.Write(reply, 0, 4);
                Thread.Sleep(200);
                device.Write(reply, 4, reply.Length - 4);
            });
            try
            {
                byte[] buffer = new byte[reply.Length];
                string error = string.Empty;
                Assert.True(link.SendRequestForRecord(new byte[8], ref buffer, ref error), error);
                Assert.Equal(reply, buffer);
            }
            finally
            {
                // This is called in finally so it runs even when an assertion fails.
                link.Uninitialized();
            }
        }

        [Fact]
        public void Tcp_UnknownUnit_GetsGatewayException()
        {
            using TcpDevice tcp = new TcpDevice();
            ModBusInterface modbus = new ModBusInterface();
            DataCom.Initialized();

            byte[] data = new byte[2];
            // Unit 0x01 gets Modbus exception 0x0B. Both the status and the log must carry
            // IdentifyError's text for it, and the connection must stay up.
            Assert.False(modbus.Func03_ReadHoldingRegisters(0x01, 0x0002, 1, ref data));
            Assert.Equal(ModbusException.IdentifyError(0x0B), modbus.modbusStatus);
            Assert.Contains(ModbusException.IdentifyError(0x0B), modbus.ErrorMessageLog);
            Assert.True(DataCom.IsConnected);
        }

        [Fact]
        public void NoDeviceListening_FailsAndDisconnects()
        {
            int port;
            // The StandIn is disposed as soon as its port is known, so nothing is listening there
            // when DataCom connects.
            using (StandIn device = new StandIn())
                port = device.StartTcp();
            DataCom.SetDevice(DataCom.ComType.TCPIP, new TCPIPSettings() { IpAddress = "127.0.0.1", Port = port });

            Assert.False(DataCom.Initialized());
            byte[] data = new byte[2];
            Assert.False(new ModBusInterface().Func03_ReadHoldingRegisters(TcpDevice.Case, 0x0002, 1, ref data));
            // The failed read must leave the link disconnected with an error message recorded.
            Assert.False(DataCom.IsConnected);
            Assert.False(string.IsNullOrEmpty(DataCom.ErrorMsg));
        }

        [Fact]
        public void Tcp_DeviceStopsWhileTheLinkIsOpen_NextReadAndWriteFail_DataComReportsTheLinkError()
        {
            using TcpDevice tcp = new TcpDevice();
            ModBusInterface modbus = new ModBusInterface();
            Assert.True(DataCom.Initialized());
            byte[] data = new byte[2];
            Assert.True(modbus.Func03_ReadHoldingRegisters(TcpDevice.Case, 0x0002, 1, ref data));

            // The device stops and closes the connection the link holds open.
            tcp.Device.Dispose();
            short[] response = new short[8];

            // The first call after the drop is a write. It must fail and set DataCom's error flag,
            // and once the following read fails, IsConnected must be false.
            Assert.False(modbus.Func16_WriteMultipleRegister(TcpDevice.Case, 0x2100, 2, new ushort[] { 0x0102, 0x0304 }, ref response));
            Assert.True(DataCom.isError);
            Assert.False(string.IsNullOrEmpty(DataCom.ErrorMsg));
            Assert.False(modbus.Func03_ReadHoldingRegisters(TcpDevice.Case, 0x0002, 1, ref data));
            Assert.False(DataCom.IsConnected);
        }

        [Fact]
        public void Tcp_ReadFileRecord_ReturnsSeededRecord()
        {
            using TcpDevice tcp = new TcpDevice();
            DataCom.Initialized();
            // This reads four words of record 0 in file 1, compared with the device's own record.
            // At least one word must be nonzero, so an all-zero answer cannot pass.
            RecordFile record = new RecordFile() { FileNumber = 1, RecordNumber = 0, Length = 4 };

            ushort[] words = new ModBusInterface().ReadSingleFileRecord(TcpDevice.Case, record);

            Assert.Equal(tcp.Device.GetFileRecord(TcpDevice.Case, 1, 0, 4), words);
            Assert.Contains(words, w => w != 0);
            // With the length cut to one, only the first word of the same record must come back.
            record.Length = 1;
            Assert.Equal(tcp.Device.GetFileRecord(TcpDevice.Case, 1, 0, 1), new ModBusInterface().ReadSingleFileRecord(TcpDevice.Case, record));
        }
    }
}
