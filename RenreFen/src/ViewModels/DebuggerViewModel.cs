using CytaLio;
using CytaLio.XDb;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenreFen.ViewModels
{
    /// <summary>
    /// View model for the debug utilities page: the case and module command lists for manual
    /// register reads and writes, and the serial output log with its CSV file.
    /// </summary>
    public class DebuggerViewModel : ViewModelBase, IPageViewModel
    {
        private bool m_EnableSerialOutputLog = false;
        private bool m_EnableSaveSerialOutputToCSVFile = false;

        public bool EnableSerialOutputLog
        {
            get
            {
                return m_EnableSerialOutputLog;
            }
            set
            {
                m_EnableSerialOutputLog = value;
                OnPropertyChanged("EnableSerialOutputLog");
            }
        }

        public bool EnableSaveSerialOutputToCSVFile
        {
            get
            {
                return m_EnableSaveSerialOutputToCSVFile;
            }
            set
            {
                m_EnableSaveSerialOutputToCSVFile = value;
                OnPropertyChanged("EnableSaveSerialOutputToCSVFile");
            }
        }

        /// <summary>
        /// The CSV file the log is appended to; empty while none is chosen.
        /// </summary>
        public string LogFileName { get; set; } = "";

        /// <summary>
        /// The log lines shown on the page.
        /// </summary>
        public ObservableCollection<string> SerialOutputBinding { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// The log lines as CSV rows not yet written to LogFileName.
        /// </summary>
        public string SerialOutputTemporaryString { get; set; } = "";

        public ObservableCollection<Command> CaseCommands { get; set; }

        /// <summary>
        /// The module commands of the device file (MODULE1, registers 0x10xx). The page moves
        /// them to the chosen module by replacing the register's high byte.
        /// </summary>
        public ObservableCollection<Command> ModuleCommands { get; set; }

        /// <summary>
        /// Fills the two lists with copies of the enabled CASE and MODULE1 commands, so the
        /// address and register the page writes on them never reach the device definition.
        /// Returns false when either list stays empty.
        /// </summary>
        public bool LoadCommands(List<Command> commandList)
        {
            CaseCommands = new ObservableCollection<Command>(commandList
                .Where(cmd => cmd.Enabled && cmd.GroupCategory.ToUpper() == "CASE")
                .Select(cmd => XMLSerializer.CreateObjectDeepCopy(cmd)));
            ModuleCommands = new ObservableCollection<Command>(commandList
                .Where(cmd => cmd.Enabled && cmd.GroupCategory.ToUpper() == "MODULE1")
                .Select(cmd => XMLSerializer.CreateObjectDeepCopy(cmd)));

            return CaseCommands.Count > 0 && ModuleCommands.Count > 0;
        }
    }
}
