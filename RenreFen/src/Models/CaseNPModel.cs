/*
 * Extends NPModel's common identity fields with case-level settings: a string code, integer flags
 * and the baud rate.
 */
namespace RenreFen.Models
{
    public class CaseNPModel : NPModel
    {
        public string StringCode { get; set; }  
        public int ACOKActiveHigh { get; set; }
        public int PGOODActiveHigh { get; set; }
        public int ProgrammableHoldUp { get; set; }
        public int ModuleConfigValid { get; set; }
        public int BaudRate { get; set; }

    }
}
