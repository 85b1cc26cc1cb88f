namespace CytaLio.ComInterface
{
    /// <summary>
    /// What DataCom needs of a link: the serial line (DeviceRS485) or the socket (DeviceTCPIP).
    /// </summary>
    public interface ICommInterface
    {
        string ErrMessage { get; set; }
        bool IsConnected { get; set; }
        bool Initialized();
        void Uninitialized();
        bool SendRequest(byte[] writeArray, ref byte[] readArray, ref string errorMessage, int timeIntervalms = 10);
    }
}
