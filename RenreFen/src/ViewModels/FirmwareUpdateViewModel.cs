using CytaLio;
using RenreFen.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace RenreFen.ViewModels
{
    /// <summary>
    /// View model for the firmware update page. The transfer itself is done by the firmware
    /// loader program the device file names: ConsoleFileName for a .hex file, BinConsoleFileName
    /// for a .bin file (a name without a folder is looked up beside this program). It is started
    /// as
    ///   loader --file "firmware" --target CASE|MODULEn --port COMx --baud n | --ip address
    ///          --address 0xNN [--option "bootloader option"]
    /// Every line it prints becomes the status text; a line holding "NN%" sets the progress, and
    /// while a module target's line mentions a reset, IsModuleResetOngoing is set. Exit code 0
    /// means the update succeeded.
    /// </summary>
    public class FirmwareUpdateViewModel : ViewModelBase, IPageViewModel
    {
        private static readonly Regex PercentPattern = new Regex(@"(\d{1,3})\s*%");

        private string m_BinaryFile = "";
        private string m_DirectoryPath = "";
        private string m_UpdateSummary = "";
        private int m_Progress = 0;
        private DateTime m_StartTime;
        private DateTime m_EndTime;

        #region Bound properties
        public string BinaryFile
        {
            get
            {
                return m_BinaryFile;
            }
            set
            {
                m_BinaryFile = value;
                OnPropertyChanged("BinaryFile");
            }
        }

        public string DirectoryPath
        {
            get
            {
                return m_DirectoryPath;
            }
            set
            {
                m_DirectoryPath = value;
                OnPropertyChanged("DirectoryPath");
            }
        }

        public string UpdateSummary
        {
            get
            {
                return m_UpdateSummary;
            }
            set
            {
                m_UpdateSummary = value;
                OnPropertyChanged("UpdateSummary");
            }
        }
        #endregion

        #region Update state
        public bool IsAppOnline { get; set; }
        /// <summary>
        /// Set by the view when an update is requested; the view clears it once the result is
        /// shown.
        /// </summary>
        public bool IsPolled { get; set; }
        public bool IsAbort { get; set; }
        public bool IsSuccessful { get; set; }
        public bool IsUpdateOngoing { get; set; }
        public bool IsUpdateCompleted { get; set; }
        public bool IsModuleResetOngoing { get; set; }
        /// <summary>
        /// Set when a case update succeeded, so the main window rereads the case information.
        /// </summary>
        public bool IsCaseFWUpdatePolled { get; set; }
        /// <summary>
        /// Set when a module update succeeded, so the main window rereads that module's
        /// information.
        /// </summary>
        public bool IsModuleFWUpdatePolled { get; set; }
        /// <summary>
        /// The last line of the firmware loader, shown as the status.
        /// </summary>
        public string UpdateStringholder { get; set; } = "";
        /// <summary>
        /// 0 or less is the case; otherwise the module slot number, from 1.
        /// </summary>
        public int ModuleForUpdate { get; set; }
        public bool IsBinFile { get; set; }
        #endregion

        #region Target and link
        public string ConsoleFileName { get; set; }
        public string BinConsoleFileName { get; set; }
        public byte Address { get; set; }
        public string Comport { get; set; }
        public int Baudrate { get; set; }
        public DataCom.ComType ComInterface { get; set; }
        public string IPAddress { get; set; }
        public List<BootloadOption> BootloadConfig { get; set; }
        public string ActiveBootloaderOptionName { get; set; }
        /// <summary>
        /// The occupied slots, from the online detection; none until then.
        /// </summary>
        public bool[] ActiveModules { get; set; } = new bool[Device.MaxModule];
        public string[] ModuleModels { get; set; }
        public string CaseModel { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the firmware loader until it ends or IsAbort is set (the loader is then stopped).
        /// Progress goes out through worker.ReportProgress with no user state. At the end
        /// IsSuccessful and IsUpdateCompleted are set and a last progress report is made.
        /// </summary>
        public void StartFWUpdate(BackgroundWorker worker)
        {
            m_StartTime = DateTime.Now;
            m_Progress = 0;
            IsSuccessful = false;
            IsModuleResetOngoing = false;
            IsUpdateOngoing = true;
            UpdateStringholder = "Firmware Update Started...";
            worker.ReportProgress(m_Progress);

            try
            {
                // The loader opens the port itself: the program's link lets go of it first.
                DataCom.Close();
                using (Process loader = new Process())
                {
                    string loaderName = IsBinFile ? BinConsoleFileName : ConsoleFileName;
                    loader.StartInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, loaderName), GetLoaderArguments())
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };
                    loader.OutputDataReceived += (sender, e) => ProcessLoaderOutput(e.Data, worker);
                    loader.ErrorDataReceived += (sender, e) => ProcessLoaderOutput(e.Data, worker);
                    loader.Start();
                    loader.BeginOutputReadLine();
                    loader.BeginErrorReadLine();

                    while (!loader.WaitForExit(100))
                    {
                        if (IsAbort)
                        {
                            loader.Kill(true);
                            break;
                        }
                    }
                    // Waits for the end of the loader and of its output.
                    loader.WaitForExit();

                    IsSuccessful = !IsAbort && loader.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                UpdateStringholder = "Firmware Loader Error: " + ex.Message;
                IsSuccessful = false;
            }

            m_EndTime = DateTime.Now;
            IsModuleResetOngoing = false;
            if (IsSuccessful)
            {
                m_Progress = 100;
                if (ModuleForUpdate <= 0)
                    IsCaseFWUpdatePolled = true;
                else
                    IsModuleFWUpdatePolled = true;
            }
            IsUpdateCompleted = true;
            worker.ReportProgress(m_Progress);
            IsUpdateOngoing = false;
        }

        /// <summary>
        /// Writes the summary of the last update: target, file, result and times.
        /// </summary>
        public void ProcessSummaryUpdate()
        {
            StringBuilder summary = new StringBuilder();
            summary.AppendLine("Target: " + GetTargetDescription());
            summary.AppendLine("Firmware File: " + BinaryFile);
            summary.AppendLine("Result: " + (IsAbort ? "Aborted" : (IsSuccessful ? "Successful" : "Failed")));
            summary.AppendLine("Last Status: " + UpdateStringholder);
            summary.AppendLine("Start Time: " + m_StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
            summary.AppendLine("End Time: " + m_EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
            summary.Append("Duration: " + (m_EndTime - m_StartTime).ToString(@"hh\:mm\:ss"));
            UpdateSummary = summary.ToString();
        }

        /// <summary>
        /// Reads the firmware revision of the target in ModuleForUpdate from the unit.
        /// </summary>
        public string ReadFirmwareRevision()
        {
            if (ModuleForUpdate <= 0)
                return MainCommandServices.CaseCommandService.ReadFWVersionCommand();
            return MainCommandServices.ModuleCommandService[ModuleForUpdate - 1].ReadFWVersionCommand();
        }

        private void ProcessLoaderOutput(string line, BackgroundWorker worker)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;

            UpdateStringholder = line.Trim();
            IsModuleResetOngoing = ModuleForUpdate > 0 && line.IndexOf("reset", StringComparison.OrdinalIgnoreCase) >= 0;

            Match percent = PercentPattern.Match(line);
            if (percent.Success)
                m_Progress = Math.Min(100, int.Parse(percent.Groups[1].Value));

            worker.ReportProgress(m_Progress);
        }

        private string GetLoaderArguments()
        {
            StringBuilder arguments = new StringBuilder();
            arguments.AppendFormat("--file \"{0}\"", BinaryFile);
            arguments.AppendFormat(" --target {0}", ModuleForUpdate <= 0 ? "CASE" : "MODULE" + ModuleForUpdate);
            if (ComInterface == DataCom.ComType.TCPIP)
                arguments.AppendFormat(" --ip {0}", IPAddress);
            else
                arguments.AppendFormat(" --port {0} --baud {1}", Comport, Baudrate);
            arguments.AppendFormat(" --address 0x{0:X2}", Address);
            if (!string.IsNullOrEmpty(ActiveBootloaderOptionName))
                arguments.AppendFormat(" --option \"{0}\"", ActiveBootloaderOptionName);
            return arguments.ToString();
        }

        private string GetTargetDescription()
        {
            if (ModuleForUpdate <= 0)
                return "NP Case " + CaseModel;

            string target = "Module Slot " + ModuleForUpdate;
            if (ModuleModels != null && ModuleForUpdate <= ModuleModels.Length)
                target += " " + ModuleModels[ModuleForUpdate - 1];
            return target;
        }
        #endregion
    }
}
