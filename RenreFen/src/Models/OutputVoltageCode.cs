/*
 * Describes one output voltage option: its code string, nominal voltage, minimum and maximum range
 * values, and an integer multiplier.
 */
namespace RenreFen.Models
{
    public class OutputVoltageCode
    {
        public OutputVoltageCode()
        {

        }

        public string VoltageCode { get; set; }

        public double Voltage { get; set; }

        public double MinimumVoltageRange { get; set; }

        public double MaximumVoltageRange { get; set; }

        public int Multiplier { get; set; }

    }
}
