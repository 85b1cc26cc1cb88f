using System.Collections.Generic;
using System.IO.Ports;

namespace CytaLio
{
    /// <summary>
    /// Serial line settings of a link, saved with the application settings.
    /// </summary>
    public class Comports
    {
        public Comports()
        {
            // A zero timeout makes every ReadByte of a reply fail unless it is already buffered.
            ReadTimeOut = 1000;
            WriteTimeOut = 1000;
            UnitsInfo = new List<UnitInformation>();
        }
        public string PortName { get; set; }
        public int Baudrate { get; set; }
        public int DataBits { get; set; }
        public Parity PortParity { get; set; }
        public StopBits PortStopBits { get; set; }
        public int ReadTimeOut { get; set; }
        public int WriteTimeOut { get; set; }
        public List<UnitInformation> UnitsInfo { get; set; }
    }

    /// <summary>
    /// One unit of a multi-unit line and the port it is assigned to ("SELECT" or blank when none).
    /// </summary>
    public class UnitInformation
    {
        public bool IsUnitActive { get; set; }
        public string PortAssignment { get; set; }
    }
}
