/*
 * Runs a firmware update from a WPF view. The user picks a .hex or .bin file and chooses a target
 * in the microcontroller combo, where index 0 is the case and higher indexes are module slots.
 * Start checks the file name against that target, resets the view model's flags, locks the
 * controls and starts a BackgroundWorker whose DoWork hands the worker to the view model's
 * StartFWUpdate. Progress reported on that worker comes back through ProgressChanged into
 * RefreshProgressBarDisplay, which fills the bar and status label and, once the view model flags
 * completion, unlocks the controls and clears IsPolled. All of this runs only while IsAppOnline is
 * false.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenreFen.ViewModels;
using Microsoft.Win32;
using CytaLio;


namespace RenreFen.Views
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateView.xaml
    /// </summary>
    public partial class FirmwareUpdateView
    {

        public delegate void FWUpdateOfflineCompletedHandler(object sender, EventArgs e);
        public event FWUpdateOfflineCompletedHandler FWUpdateOfflineCompleted;
        /// <summary>
        /// Raised only from fwBackgroundWorker_RunWorkerCompleted, with the worker as sender and
        /// its completion args passed on. The null check skips the call when nobody has subscribed.
        /// </summary>
        protected virtual void OnFWUpdateOfflineCompleted(object sender, EventArgs e)
        {
            if (FWUpdateOfflineCompleted != null)
                FWUpdateOfflineCompleted(sender, e);
        }

        /// <summary>
        /// Each view has its own worker, made by its constructor.
        /// </summary>
        BackgroundWorker fwBackgroundWorker = new BackgroundWorker();

        private FirmwareUpdateViewModel firmwareUpdateViewModel;
        /// <summary>
        /// The constructor creates a fresh view model and makes it the DataContext, so bindings
        /// work before InitializedParameters or FirmwareUpdateParameters supplies real values.
        /// </summary>
        public FirmwareUpdateView()
        {
            InitializeComponent();
            // Initialize the viewmodel
            firmwareUpdateViewModel = new FirmwareUpdateViewModel();
            this.DataContext = firmwareUpdateViewModel;
            // Initialize the background workers
            fwBackgroundWorker = new BackgroundWorker();
            // ReportProgress on a BackgroundWorker throws InvalidOperationException unless this is
            // true, so progress from StartFWUpdate depends on it.
            fwBackgroundWorker.WorkerReportsProgress = true;
            fwBackgroundWorker.WorkerSupportsCancellation = true;
            fwBackgroundWorker.DoWork += new DoWorkEventHandler(this.fwBackgroundWorker_DoWork);
            fwBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.fwBackgroundWorker_ProgressChanged);
            fwBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fwBackgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// The setter replaces the view model and rebinds the DataContext. After that, every
        /// handler in this view reads its flags from the new instance, including during a run.
        /// </summary>
        public FirmwareUpdateViewModel FirmwareUpdateParameters
        {
            get { return firmwareUpdateViewModel; }
            set
            {
                firmwareUpdateViewModel = value;
                this.DataContext = firmwareUpdateViewModel;
            }
        }

        /// <summary>
        /// DoWork runs on a thread-pool thread, and StartFWUpdate runs synchronously inside it, so
        /// IsBusy stays true until StartFWUpdate returns.
        /// </summary>
        private void fwBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            try
            {
                if (firmwareUpdateViewModel != null)
                {
                    // Work runs only offline with IsPolled set. Otherwise DoWork returns at once
                    // and RunWorkerCompleted fires with no update done.
                    if (!firmwareUpdateViewModel.IsAppOnline)
                    {
                        if (firmwareUpdateViewModel.IsPolled == true)
                        {
                            // StartFWUpdate gets the worker itself. Any ReportProgress call made
                            // on it reaches fwBackgroundWorker_ProgressChanged on the UI thread.
                            firmwareUpdateViewModel.StartFWUpdate(fwBackgroundWorker);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // An exception leaving DoWork is caught by BackgroundWorker and handed to
                // RunWorkerCompleted in e.Error. The completed handler here decides only by
                // IsSuccessful.
                throw error;
            }

        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync, which is the UI
        /// thread here, so RefreshProgressBarDisplay may touch controls directly. Reports are
        /// ignored while the app is online.
        /// </summary>
        private void fwBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (firmwareUpdateViewModel != null)
                {
                    if (!firmwareUpdateViewModel.IsAppOnline)
                    {
                        RefreshProgressBarDisplay(e.ProgressPercentage);
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }
        }


        /// <summary>
        /// Only a successful offline run raises FWUpdateOfflineCompleted. Failed and aborted runs
        /// end silently here, and resetting the controls for them is left to
        /// RefreshProgressBarDisplay.
        /// </summary>
        void fwBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (firmwareUpdateViewModel != null)
                {
                    if (!firmwareUpdateViewModel.IsAppOnline)
                    {
                        if (firmwareUpdateViewModel.IsSuccessful == true)
                        {
                            OnFWUpdateOfflineCompleted(sender, e);

                        }
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// Detaches only the three handlers wired in the constructor. A later RunWorkerAsync on
        /// this worker would then do no update work and report nothing.
        /// </summary>
        public void Dispose()
        {
            fwBackgroundWorker.DoWork -= fwBackgroundWorker_DoWork;
            fwBackgroundWorker.ProgressChanged -= fwBackgroundWorker_ProgressChanged;
            fwBackgroundWorker.RunWorkerCompleted -= fwBackgroundWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Creates a view model only if none is set, then copies the file names and connection
        /// settings into it. Omitted arguments take the listed defaults, and comType defaults to
        /// the enum's zero value.
        /// </summary>
        public void InitializedParameters(string consoleHexFilename, string consoleBinFilename, byte address = 0xE0, string comport = "COM1", int baudrate = 9600, DataCom.ComType comType = default(DataCom.ComType), string iPAddress = "192.168.2.150")
        {
            try
            {

                if (firmwareUpdateViewModel == null)
                {
                    firmwareUpdateViewModel = new FirmwareUpdateViewModel();
                    this.DataContext = firmwareUpdateViewModel;
                }
                firmwareUpdateViewModel.ConsoleFileName = consoleHexFilename;
                firmwareUpdateViewModel.BinConsoleFileName = consoleBinFilename;
                firmwareUpdateViewModel.Address = address;
                firmwareUpdateViewModel.Comport = comport;
                firmwareUpdateViewModel.Baudrate = baudrate;
                firmwareUpdateViewModel.ComInterface = comType;
                firmwareUpdateViewModel.IPAddress = iPAddress;

            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// While IsUpdateOngoing is true, this writes the reported percentage to the bar and picks
        /// a status text. For example, with ModuleForUpdate 2, IsModuleResetOngoing true and
        /// progress 40, the bar shows 40 and the label shows the module reset wait message.
        /// </summary>
        public void RefreshProgressBarDisplay(int progress)
        {
            try
            {
                if (FirmwareUpdateParameters != null)
                {
                    if (FirmwareUpdateParameters.IsUpdateOngoing == true)
                    {
                        FirmwareProgressBar.Progress = progress;
                        // A target of 0 (the case), or below, never checks module reset and always
                        // shows the view model's current UpdateStringholder.
                        if (FirmwareUpdateParameters.ModuleForUpdate <= 0)
                            lblStatusDisplay.Content = FirmwareUpdateParameters.UpdateStringholder;
                        else
                        {
                             if (FirmwareUpdateParameters.IsModuleResetOngoing == true)
                            {
                                lblStatusDisplay.Content = "Please Wait... Module Reset is still Ongoing...";
                            }
                            else lblStatusDisplay.Content = FirmwareUpdateParameters.UpdateStringholder;

                        }

                        Console.WriteLine("Firmware Update Progress " + progress + "%");

                    }
                   {
                        // Once IsUpdateCompleted is true, the final text depends on IsAbort first
                        // and IsSuccessful second.
                        if (FirmwareUpdateParameters.IsUpdateCompleted == true)
                        {
                            // An abort keeps the bar where it was and names the last percentage: a
                            // report of 63 shows "Firmware Update Aborted at 63%". The label color
                            // stays as Start set it.
                            if (FirmwareUpdateParameters.IsAbort == true) //If user click abort.Immediately update the progress bar
                                lblStatusDisplay.Content = "Firmware Update Aborted at " + progress + "%";
                            else
                            {
                                // Success forces the bar to 100 whatever the last report was, so a
                                // final report of 97 still shows a full bar.
                                if (FirmwareUpdateParameters.IsSuccessful == true)
                                {
                                    FirmwareProgressBar.Progress = 100;
                                    lblStatusDisplay.Content = "Firmware Update Completed";
                                }
                                else lblStatusDisplay.Content = "Firmware Update Failed";

                                // Green for success and orange-red for failure. Only this
                                // non-abort branch changes the color.
                                ChangeStatusDisplayForeColor(FirmwareUpdateParameters.IsSuccessful);


                            }
                            // Summary, clearing IsPolled and re-enabling Start come after the
                            // success or failure branches, so they run for aborted, failed and
                            // successful runs alike.
                            FirmwareUpdateParameters.ProcessSummaryUpdate();
                            // Clearing IsPolled allows the next Start. BtnStart_Click refuses to
                            // run while it is true.
                            FirmwareUpdateParameters.IsPolled = false;
                            // Passing true unlocks Start, the file picker and the combo, and locks
                            // Abort again.
                            EnableStartButton(true);
                        }

                    }

                }
                else FirmwareUpdateParameters.IsPolled = false;


            }
            catch (Exception error)
            {
                // IsPolled is cleared before rethrowing, so an exception while refreshing does not
                // leave BtnStart_Click refusing every later start.
                FirmwareUpdateParameters.IsPolled = false;
                throw error;
            }
        }


        /// <summary>
        /// Sets only the label's foreground. Start resets it to white before each new run.
        /// </summary>
        private void ChangeStatusDisplayForeColor(bool isSuccessful)
        {
            try
            {
                if (isSuccessful == true)
                    lblStatusDisplay.Foreground = Brushes.LightGreen;
                else
                {
                    lblStatusDisplay.Foreground = Brushes.OrangeRed;
                }
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// Uses IsHitTestVisible rather than IsEnabled, so the controls keep their normal look but
        /// stop taking mouse clicks. Abort is always set to the opposite of Start.
        /// </summary>
        public void EnableStartButton(bool enable)
        {
            btnStart.IsHitTestVisible = enable;
            btnAbort.IsHitTestVisible = !enable;
            btnOpenFile.IsHitTestVisible = enable;
            cmbMicrocontroller.IsHitTestVisible = enable;

            // The same flag chooses the icon: true (idle) shows the plain abort icon, and false
            // (running) shows the red one.
            SetAbortButtonImage(enable);
        }

        public void SetAbortButtonImage(bool isAbort)
        {
            try
            {
                if (isAbort == true)
                {
                    // Relative URIs are resolved against the application's resources, so the
                    // images must be packaged under ImageIcon.
                    imgAbortIcon.Source = new BitmapImage(new Uri("/ImageIcon/abort_32x32.png", UriKind.Relative));

                }
                else
                {
                    imgAbortIcon.Source = new BitmapImage(new Uri("/ImageIcon/abort_Red_32x32.png", UriKind.Relative));
                }
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// Only sets the flag; CancelAsync is never called. Stopping the run therefore depends on
        /// the view model reading IsAbort, and the label later shows the abort text through
        /// RefreshProgressBarDisplay.
        /// </summary>
        private void BtnAbort_Click(object sender, RoutedEventArgs e)
        {

            firmwareUpdateViewModel.IsAbort = true;

        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order: no run in progress, a file chosen, a .hex or .bin
            // extension, then the target rules. Each failure shows its own message box and starts
            // nothing.
            if (!firmwareUpdateViewModel.IsPolled)
            {
                if (firmwareUpdateViewModel.BinaryFile != "")
                {
                    // The extension is lower-cased before comparing, so "FW.HEX" passes. The file
                    // content is never read here.
                    string fileExtension = Path.GetExtension(firmwareUpdateViewModel.BinaryFile).ToLower();
                    if (fileExtension == ".hex" || fileExtension == ".bin")
                    {

                        int selectedMicrocontroller = cmbMicrocontroller.SelectedIndex;
                        bool validfirmwarefile = false;
                        // Index 0 is the case, and each higher index is a module slot whose active
                        // flag sits one place lower: slot 1 reads ActiveModules[0].
                        if (selectedMicrocontroller > 0)
                        {
                            bool activemodule = firmwareUpdateViewModel.ActiveModules[selectedMicrocontroller - 1];

                            if (activemodule == true)
                            {
                                // File-to-target matching goes only by the file name, upper-cased.
                                // Any name containing "CASE" is refused for a module slot, so
                                // "NPCASE" is already covered by the second test.
                                if (Path.GetFileName(firmwareUpdateViewModel.BinaryFile).ToUpper().Contains("NPCASE") == true || Path.GetFileName(firmwareUpdateViewModel.BinaryFile).ToUpper().Contains("CASE") == true)
                                {
                                    MessageBox.Show(String.Format("Incorrect NP Module Firmware Binary File. \n\r{0} is for NP Case and not for NP Module.\n\rPlease load correct binary file.", firmwareUpdateViewModel.BinaryFile), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                else validfirmwarefile = true;
                            }
                            else
                            {
                                // The message shows the combo index itself as the slot number,
                                // matching the one-based slot numbering.
                                MessageBox.Show(String.Format("Module Slot {0} is not active. Firmware Update Not Possible.\n\r Please select other module slot that is active.", selectedMicrocontroller), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }


                        }
                        else
                        {
                            // For the case target, any file name containing "MODULE" is
                            // refused. Other names pass without a content check.
                            if (Path.GetFileName(firmwareUpdateViewModel.BinaryFile).ToUpper().Contains("MODULE") == true)
                            {
                                MessageBox.Show(String.Format("Incorrect NP Case Firmware Binary File. \n\r{0} is for NP Module and not for NP Case.\n\rPlease load correct binary file.", firmwareUpdateViewModel.BinaryFile), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            else validfirmwarefile = true;
                        }


                        if (validfirmwarefile == true)
                        {

                            // Reset order matters: the flags and display are cleared and the
                            // buttons locked before IsPolled is set and the worker starts, so the
                            // first progress report never sees last run's completion or abort
                            // state.
                            firmwareUpdateViewModel.IsSuccessful = false;
                            FirmwareProgressBar.Progress = 0;
                            lblStatusDisplay.Foreground = Brushes.White;
                            firmwareUpdateViewModel.UpdateSummary = "";
                            firmwareUpdateViewModel.IsUpdateCompleted = firmwareUpdateViewModel.IsAbort = false;
                            // The combo index is the target: 0 the case, N module slot N.
                            firmwareUpdateViewModel.ModuleForUpdate = selectedMicrocontroller;
                            EnableStartButton(false);
                            firmwareUpdateViewModel.IsPolled = true;
                            // Nothing is started when the app is online, yet the buttons are
                            // locked and IsPolled is set. This handler never releases them.
                            if (!firmwareUpdateViewModel.IsAppOnline)
                            {
                                // The worker is only started when idle. If it is still busy,
                                // IsPolled stays true and the buttons stay locked, and nothing is
                                // started.
                                if (!fwBackgroundWorker.IsBusy)
                                {
                                    fwBackgroundWorker.RunWorkerAsync();
                                }
                            }
                        }

                    }
                    else MessageBox.Show("You load Incorrect Binary File. Please select proper FW binary file first before starting firmware update.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Binary File not yet load. Please select Binary file first before starting firmware update.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("Firmware Update Still Ongoing... Please wait until its completed", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// The dialog filter offers only .hex and .bin files. The chosen path and its directory go
        /// into the view model, and IsBinFile is true only for a .bin extension in any letter case,
        /// so ".hex" gives false.
        /// </summary>
        private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "FW Files (*.hex;*.bin)| *.hex; *.bin";
                if (openFile.ShowDialog() == true)
                {
                    string filename = openFile.FileName;
                    // With no view model, the chosen file is dropped and nothing is stored.
                    if (firmwareUpdateViewModel != null)
                    {
                        firmwareUpdateViewModel.DirectoryPath = System.IO.Path.GetDirectoryName(filename);
                        firmwareUpdateViewModel.BinaryFile = filename;

                        string filenameextension= Path.GetExtension(filename).ToUpper() ;
                        firmwareUpdateViewModel.IsBinFile = filenameextension == ".BIN" ? true : false;

                    }
                }

            }
            catch (Exception error)
            {
                throw error;
            }


        }

        /// <summary>
        /// A module slot widens the model column to 150 and shows that slot's model name from
        /// ModuleModels[index - 1]. The name is only filled when the array holds at least
        /// Device.MaxModule entries. Choosing the case (index 0) collapses the column to width 0.
        /// </summary>
        private void CmbMicrocontroller_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            try
            {
                if (cmbMicrocontroller.SelectedIndex > 0)
                {
                    colSelectModule.Width = new GridLength(150);
                    if (firmwareUpdateViewModel.ModuleModels != null)
                    {
                        if (firmwareUpdateViewModel.ModuleModels.Length >= Device.MaxModule)
                        {
                            txtModuleModel.Text = firmwareUpdateViewModel.ModuleModels[(cmbMicrocontroller.SelectedIndex - 1)];
                        }
                    }
                }
                else
                {

                    colSelectModule.Width = new GridLength(0);

                }
            }
            catch (Exception error)
            {
                throw error;
            }

        }

        /// <summary>
        /// Reads only when no run is marked by IsPolled. ModuleForUpdate is set from the combo
        /// index first, as Start does, before ReadFirmwareRevision is called.
        /// </summary>
        private void BtnReadVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception is swallowed, so a failed read leaves the label as it was and
                // shows no message.
                if (!firmwareUpdateViewModel.IsPolled)
                {
                    firmwareUpdateViewModel.ModuleForUpdate = cmbMicrocontroller.SelectedIndex;
                    lblStatusDisplay.Foreground = Brushes.White;
                    lblStatusDisplay.Content = "Firmware Revision: " + firmwareUpdateViewModel.ReadFirmwareRevision();
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
