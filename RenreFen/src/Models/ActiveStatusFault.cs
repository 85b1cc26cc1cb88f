/*
 * Holds a named entry, its list of active fault strings, and a fault-present flag.
 */
using System.Collections.Generic;


namespace RenreFen.Models
{

    public class ActiveStatusFault
    {
        public string Name { get; set; }
        public List<string> ActiveFaults { get; set; }
        public bool IsFaultPresent { get; set; }
    }
}
