/*
 * Holds two lists of change flags, basic and advanced, both typed BasicConfigurationChangeFlag and
 * null until assigned.
 */
using System.Collections.Generic;

namespace RenreFen.Models
{
    public class IConfigDataFile
    {
        public IConfigDataFile()
        {

        }

        public List<BasicConfigurationChangeFlag> BasicConfigurationChangeFlags { get; set; }

        public List<BasicConfigurationChangeFlag> AdvanceConfigurationChangeFlags { get; set; }


    }
}
