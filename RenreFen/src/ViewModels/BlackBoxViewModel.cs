using CytaLio;
using RenreFen.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace RenreFen.ViewModels
{
    /// <summary>
    /// One black-box entry as the grid shows it and the CSV file holds it.
    /// </summary>
    public class BlackBoxRecord
    {
        public string Category { get; set; }
        public string Register { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// View model for the black box page. The records are the case service's black-box commands
    /// (case entries and one set per detected module output), read from the unit one record page
    /// at a time, or loaded from a CSV file saved earlier.
    /// </summary>
    public class BlackBoxViewModel : ViewModelBase, IPageViewModel
    {
        private const string CSVHeader = "Category,Register,Name,Value";

        private List<BlackBoxRecord> m_Records = new List<BlackBoxRecord>();

        public bool IsAppOnline { get; set; }
        /// <summary>
        /// A read of the unit is requested; the main loop runs it.
        /// </summary>
        public bool IsPolled { get; set; }
        /// <summary>
        /// The requested read has finished and BlackBoxParameters holds its records.
        /// </summary>
        public bool IsComplete { get; set; }
        public string CSVFilePath { get; set; }
        /// <summary>
        /// The record page written to the unit before reading (page select register 0x01EF).
        /// </summary>
        public int RecordNumber { get; set; } = 1;

        /// <summary>
        /// The records shown in the grid.
        /// </summary>
        public List<BlackBoxRecord> BlackBoxParameters { get; set; }

        /// <summary>
        /// Lists the black-box commands of the detected layout, before any read.
        /// </summary>
        public void InitializedBlackBoxParameter()
        {
            ExtractRecordsFromCommands();
            UpdateDisplayForBlackbox(null);
        }

        /// <summary>
        /// Selects the record page, reads the black-box block, puts the unit back on its default
        /// page and refreshes the records. IsComplete is then set and a progress report with no
        /// user state lets the page show them.
        /// </summary>
        public void ExecuteReadBlackBox(BackgroundWorker worker)
        {
            CaseCommandService caseCommandService = MainCommandServices.CaseCommandService;
            caseCommandService.SetBlackboxPage(RecordNumber);
            caseCommandService.ExecuteBlackboxBlockData();
            caseCommandService.UpdateBlackBoxCommand();
            caseCommandService.SetBlackboxPageReset();

            ExtractRecordsFromCommands();
            UpdateDisplayForBlackbox(null);

            IsComplete = true;
            if (worker != null)
                worker.ReportProgress(100);
        }

        /// <summary>
        /// Shows every record.
        /// </summary>
        public void UpdateDisplayForBlackbox(string groupCategory)
        {
            BlackBoxParameters = m_Records;
        }

        /// <summary>
        /// Loads records saved by SaveRecordToCSVFile. Returns false when the file is not a
        /// black-box record file; BlackBoxParameters is null when it holds no record.
        /// </summary>
        public bool LoadCSVFile(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            if (lines.Length == 0 || lines[0].Trim() != CSVHeader)
                return false;

            List<BlackBoxRecord> records = new List<BlackBoxRecord>();
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim() == "")
                    continue;

                string[] fields = lines[i].Split(',');
                if (fields.Length != 4)
                    return false;

                records.Add(new BlackBoxRecord { Category = fields[0], Register = fields[1], Name = fields[2], Value = fields[3] });
            }

            m_Records = records;
            BlackBoxParameters = (records.Count > 0) ? records : null;
            return true;
        }

        public void SaveRecordToCSVFile(string fileName)
        {
            StringBuilder csv = new StringBuilder();
            csv.AppendLine(CSVHeader);
            foreach (BlackBoxRecord record in m_Records)
            {
                csv.AppendLine(string.Join(",", record.Category, record.Register, record.Name, record.Value));
            }
            File.WriteAllText(fileName, csv.ToString());
        }

        private void ExtractRecordsFromCommands()
        {
            List<BlackBoxRecord> records = new List<BlackBoxRecord>();
            if (MainCommandServices.CaseCommandService.BlackboxCommands != null)
            {
                foreach (CommandSequence command in MainCommandServices.CaseCommandService.BlackboxCommands)
                {
                    records.Add(new BlackBoxRecord
                    {
                        Category = command.GroupCategory,
                        Register = command.RegisterHex,
                        Name = command.Name,
                        Value = command.ActualData
                    });
                }
            }
            m_Records = records;
        }
    }
}
