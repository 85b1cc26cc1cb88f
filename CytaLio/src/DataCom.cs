using System;
using CytaLio.ComInterface;

namespace CytaLio
{
    /// <summary>
    /// The one link of the application, serial (RS485) or TCP/IP, that every ModBusInterface uses.
    /// </summary>
    public static class DataCom
    {
        public enum ComType { RS485 = 0, TCPIP = 1 }

        private static readonly object sync = new object();
        private static ICommInterface device;
        private static object deviceSettings;
        private static bool isOpen;

        public static bool isError;
        public static string ErrorMsg = string.Empty;
        public static string tempErrorLog = string.Empty;

        public static ComType DeviceComType { get; private set; }

        /// <summary>
        /// True while the link can be opened and has not been found broken; it stays true between
        /// the Close and the reopening that each block read does.
        /// </summary>
        public static bool IsConnected { get; private set; }

        public static void SetDevice(ComType comType, Comports comports)
        {
            SetDevice(comType, (object)comports);
        }

        public static void SetDevice(ComType comType, TCPIPSettings tcpSettings)
        {
            SetDevice(comType, (object)tcpSettings);
        }

        private static void SetDevice(ComType comType, object settings)
        {
            lock (sync)
            {
                Close();
                DeviceComType = comType;
                deviceSettings = settings;
                device = CreateDevice();
            }
        }

        private static ICommInterface CreateDevice()
        {
            if (DeviceComType == ComType.TCPIP)
                return new DeviceTCPIP() { Settings = deviceSettings as TCPIPSettings };
            return new DeviceRS485() { PortSettings = deviceSettings as Comports };
        }

        public static bool Initialized()
        {
            lock (sync)
            {
                if (isOpen)
                    return true;

                if (device == null)
                {
                    Fail("No communication device set.");
                    IsConnected = false;
                    return false;
                }

                isOpen = device.Initialized() && device.IsConnected;
                IsConnected = isOpen;
                if (!isOpen)
                {
                    Fail(device.ErrMessage);
                    // A socket whose connect failed cannot connect again: the next try gets a new one.
                    device = CreateDevice();
                }
                return isOpen;
            }
        }

        public static void Close()
        {
            lock (sync)
            {
                if (device != null && isOpen)
                    device.Uninitialized();
                isOpen = false;
            }
        }

        public static bool SendRequest(byte[] message, ref byte[] response, ref string status, int timeIntervalms)
        {
            lock (sync)
            {
                if (!Initialized())
                {
                    status = ErrorMsg;
                    return false;
                }

                bool ok = device.SendRequest(message, ref response, ref status, timeIntervalms);
                isError = !ok;
                if (ok)
                {
                    ErrorMsg = string.Empty;
                }
                else
                {
                    Fail(status);
                    // The reply is lost or partial: start the next request on a fresh link.
                    Close();
                }
                return ok;
            }
        }

        private static void Fail(string message)
        {
            isError = true;
            ErrorMsg = message;
            tempErrorLog = string.Format("{0:HH:mm:ss} {1} link: {2}", DateTime.Now, DeviceComType, message);
        }
    }
}
