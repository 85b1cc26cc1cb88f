/*
 * Stores case and module-1 command code strings as lists on an XDbBase-derived record.
 */
using CytaLio.XDb;
using System.Collections.Generic;

namespace RenreFen.Models
{
    public class NPCodedConfigFile : XDbBase
    {
        public List<string> CaseCommandStringCode { get; set; }

        public List<string> Module1CommandStringCode { get; set; }

    }
}
