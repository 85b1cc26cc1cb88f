/*
 * Code-behind for a Modbus data-logging screen. The user builds a register sequence list from a
 * selection list, then edits, reorders, saves or loads it as .mseq files, and starts a single or
 * continuous run. A run is started by setting flags on the shared
 * MainCommandServices.MainCommandSequenceService, and result rows come back through
 * AppendDataLogStringToGrid into a DataTable grid and, optionally, a CSV file. Every handler works
 * through one DataLoggingViewModel, which is also the DataContext. List edits set its
 * IsHeaderChangeDetected flag, and a start consumes that flag: CreateHeaderForMultipleRegister
 * runs first, then UpdateGridDataLogHeader, and only after both does IsPolled go true. Stop and
 * file-write failures only raise IsAbort.
 */
using CytaLio;
using Microsoft.Win32;
using RenreFen.Components;
using RenreFen.Services;
using RenreFen.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace RenreFen.Views
{
    /// <summary>
    /// Interaction logic for DataLoggingView.xaml
    /// </summary>
    public partial class DataLoggingView : UserControl
    {

        enum modbusRequest
        {
            SendActiveRequest,
            SendSelectedRequest,
            SendAllRequest,
            None
        }

        /// <summary>
        /// The single view model for this view, created in the constructor and set as DataContext,
        /// so XAML bindings and this code-behind read and change the same sequence list, header,
        /// data table and flags.
        /// </summary>
        private DataLoggingViewModel dataLoggingViewModel;
        /// <summary>
        /// True while the command selection column is shrunk to defaultMinimumWidth;
        /// cmdSelectionCollapse_MouseDown flips it on each click.
        /// </summary>
        private bool isCommandSelectionCollapsed = false;
        /// <summary>
        /// Starts at 350 and is overwritten in the constructor with the column's ActualWidth once
        /// the named controls exist.
        /// </summary>
        private GridLength oldLength = new GridLength(350);
        /// <summary>
        /// Width the command selection column is set to when collapsed, in WPF device-independent
        /// units.
        /// </summary>
        private double defaultMinimumWidth = 95;
        modbusRequest request = modbusRequest.SendActiveRequest;

        /// <summary>
        /// Backing field for IsPolled; writing through the property instead keeps the button states
        /// and progress display in step with it.
        /// </summary>
        private bool m_IsPolled = false;

        public DataLoggingView()
        {
            // Must run first: it creates the named controls (commandSelectionColumn, the buttons,
            // the grids) that the next line and every handler touch.
            InitializeComponent();
            oldLength = new GridLength(commandSelectionColumn.ActualWidth);
            // The view model is created before it is assigned as DataContext, so bindings resolve
            // against a live instance from the start.
            dataLoggingViewModel = new DataLoggingViewModel();
            this.DataContext = dataLoggingViewModel;
        }



        /// <summary>
        /// Running state of this view. Setting it turns the editing and start buttons off and the
        /// stop button on, and shows the progress bar.
        /// </summary>
        public bool IsPolled
        {
            get { return m_IsPolled; }
            set
            {
                // The field is set before the helpers run. Polled gives
                // EnableSequenceFunctionButtons(false), which disables editing and start and
                // enables Stop, and EnableProgressDisplay(true), which shows progress; clearing it
                // reverses both.
                m_IsPolled = value;
                EnableSequenceFunctionButtons(!m_IsPolled);
                EnableProgressDisplay(m_IsPolled);
            }
        }

        /// <summary>
        /// Passes straight through to the view model's IsAppOnline; the getter reports false when
        /// there is no view model.
        /// </summary>
        public bool IsAppOnline
        {
            get
            {
                if (dataLoggingViewModel != null)
                    return dataLoggingViewModel.IsAppOnline;
                else
                    return false;

            }
            set
            {
                if (dataLoggingViewModel != null)
                    dataLoggingViewModel.IsAppOnline = value;
                else
                    dataLoggingViewModel.IsAppOnline = false;

            }
        }

        /// <summary>
        /// Abort request for the running sequence. It is set true by BtnStop_Click and by a failed
        /// CSV append, and reset to false at each start. Each of these writes is copied to
        /// MainCommandSequenceService.IsAbort at the same time.
        /// </summary>
        public bool IsAbort
        {
            get;
            set;
        }

        /// <summary>
        /// Rebuilds DataLogTable only when IsHeaderChangeDetected is set; otherwise the existing
        /// table and its rows are kept for the next run. It always rebinds the grid. It returns
        /// false after reporting an exception, and both start handlers then leave every run flag
        /// untouched.
        /// </summary>
        private bool UpdateGridDataLogHeader()
        {
            bool retVal = true;
            try
            {
                if (dataLoggingViewModel != null)
                {
                    if (dataLoggingViewModel.IsHeaderChangeDetected == true)
                    {
                        // The old table is replaced, not cleared, so its rows and columns are
                        // dropped together; this is why the grid has to be rebound to the new
                        // table's DefaultView further down.
                        dataLoggingViewModel.DataLogTable = new DataTable();

                        if (dataLoggingViewModel.DataLogHeader != null)
                        {
                            // i counts header entries. The first three (i = 0..2) become column
                            // names as they are. From the fourth on, the name gets a 1-based
                            // prefix: a header [A, B, C, Reg, Reg] yields columns A, B, C,
                            // 1-(Reg), 2-(Reg). The prefix keeps those names distinct when header
                            // texts repeat, because Columns.Add throws DuplicateNameException on a
                            // repeated name.
                            int i = 0;
                            string colName = "";
                            foreach (string colString in dataLoggingViewModel.DataLogHeader)
                            {
                                if(i<3)
                                    colName = colString;
                                else
                                    colName = string.Format("{0}-({1})", i-2, colString);

                                DataColumn dc= dataLoggingViewModel.DataLogTable.Columns.Add(colName);
                                // Caption keeps the plain header text while ColumnName carries the
                                // numbered form built above.
                                dc.Caption= colString;
                                i++;
                            }

                            // The CSV header line is written only when the table is rebuilt with
                            // file logging on, so a run that reuses the table appends rows under
                            // the header already in the file.
                            if (dataLoggingViewModel.EnableDataLogToFile == true)
                            {
                                dataLoggingViewModel.SaveHeaderToLogCSVFile();
                            }
                        }
                        // The table now matches the header: the next run reuses it unless the
                        // list is edited again, also while this run goes on.
                        dataLoggingViewModel.IsHeaderChangeDetected = false;
                    }
                    
                }

                // Rebinding is required because the table may be a new instance; the grid would
                // otherwise stay bound to the discarded table's view.
                gridDataLog.DataContext = dataLoggingViewModel.DataLogTable.DefaultView;
                gridDataLog.Items.Refresh();

            }
            catch (Exception ex)
            {
                // Failure is reported twice, in the status line and in a modal box; retVal false
                // then stops the caller from starting the run.
                txtStatusLog.Text = "Error: " + ex.Message;
                System.Windows.MessageBox.Show("Error: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Leaves the status line unchanged for a null command; otherwise shows the command's
        /// RegisterHex and Name in brackets.
        /// </summary>
        public void UpdateStatusLog(Command activeCmd)
        {
            if (activeCmd != null)
                txtStatusLog.Text = string.Format("Send Request Successful for [{0}][{1}]... Please Wait..", activeCmd.RegisterHex, activeCmd.Name);
        }

        /// <summary>
        /// Appends one result row: entry i of dataStrings goes into column i of DataLogTable, so
        /// entries must be in header order. Fewer entries than columns leave the remaining cells
        /// DBNull. More entries make the DataRow indexer throw IndexOutOfRangeException before the
        /// row is added, and the catch below shows only the message.
        /// </summary>
        public void AppendDataLogStringToGrid(List<string> dataStrings)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    // NewRow takes the table's current column layout, which
                    // UpdateGridDataLogHeader set when the run started.
                    DataRow newRow = dataLoggingViewModel.DataLogTable.NewRow();

                    for (int i = 0; i < dataStrings.Count; i++)
                    {
                        newRow[i] = dataStrings[i];
                    }
                    dataLoggingViewModel.DataLogTable.Rows.Add(newRow);
                    // The grid is bound to the table's DefaultView, so the row just added is its
                    // last item and is scrolled into view.
                    gridDataLog.ScrollIntoView(gridDataLog.Items[gridDataLog.Items.Count-1]);

                    if (dataLoggingViewModel.EnableDataLogToFile == true)
                    {
                        // The same values, comma-joined in column order, form one CSV line under
                        // the header SaveHeaderToLogCSVFile wrote.
                        String dataString = string.Join(",", dataStrings);

                        // The grid row is already added by this point. If the file append fails,
                        // only the abort flag and a message box follow, and nothing is undone.
                        if(dataLoggingViewModel.AppendDataToFile(dataString) == false)
                            {
                            // Raises abort on this view and on the shared service in one
                            // statement, just as BtnStop_Click does, so both copies of the flag
                            // agree.
                            MainCommandServices.MainCommandSequenceService.IsAbort = IsAbort = true;
                            MessageBox.Show(dataLoggingViewModel.StatusMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        }                 
                    }

                    // Checked after the append. With a limit of 1000, the 1000th row is added,
                    // shown, and then every row is cleared, and the next row starts an empty grid.
                    // The grid therefore never keeps more rows than the limit, while the CSV file,
                    // when enabled, keeps all of them.
                    if (gridDataLog.Items.Count >= dataLoggingViewModel.DataLogGridRowDisplayLimit)
                    {
                        dataLoggingViewModel.DataLogTable.Rows.Clear();
                    }

                }

               
            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;

            }

        }

        /// <summary>
        /// Writes the view model's Visible value; Hidden instead of Collapsed keeps the space of
        /// whatever binds to it reserved in the layout.
        /// </summary>
        public void EnableProgressDisplay(bool enable)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    if (enable)
                        dataLoggingViewModel.Visible = Visibility.Visible;
                    else
                        dataLoggingViewModel.Visible = Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;

            }
        }

        /// <summary>
        /// Reassigning ItemsSource and calling Refresh makes the command grid re-read
        /// CommandSequenceList; every list-editing handler calls this after the view model changes
        /// the list.
        /// </summary>
        private void RefreshSelectionGridDisplay()
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    cmdSelectDataGrid.ItemsSource = dataLoggingViewModel.CommandSequenceList;
                    cmdSelectDataGrid.Items.Refresh();
                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }
        }
        /// <summary>
        /// Rebuilds the view model's command list from a covered slot count.
        /// </summary>
        public void SetCommandList(int coveredSlot)
        {
            if (dataLoggingViewModel != null)
            {
                dataLoggingViewModel.InitializedCommandList(coveredSlot);

            }
        }

        /// <summary>
        /// Rebuilds the view model's command list from per-module detection flags, one array for
        /// modules and one for dual-output modules.
        /// </summary>
        public void SetCommandList(bool[] detectedModule, bool[] detectedDualOutputModule)
        {
            if (dataLoggingViewModel != null)
            {
                dataLoggingViewModel.InitializedCommandList(detectedModule, detectedDualOutputModule);

            }
        }

        public void SetDeviceAddress(int address)
        {
            if (dataLoggingViewModel != null)
            {
                // The address becomes uppercase hex, padded to at least two digits: 10 gives "0A",
                // 255 gives "FF", and 300 gives "12C", because PadLeft never shortens.
                dataLoggingViewModel.Address = address.ToString("X").PadLeft(2, '0');


            }
        }

        /// <summary>
        /// Chooses the icon by the flag: true gives abort_32x32, false gives abort_Red_32x32.
        /// EnableSequenceFunctionButtons passes its status here, so the red icon shows while a run
        /// is active.
        /// </summary>
        public void SetAbortButtonImage(bool isAbort)
        {
            if (isAbort == true)
            {

                this.imgAbortIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ImageIcon/abort_32x32.png", UriKind.Relative));

            }
            else
            {

                this.imgAbortIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ImageIcon/abort_Red_32x32.png", UriKind.Relative));

            }
        }


        /// <summary>
        /// status true is the idle layout: editing, file and start buttons on, Stop off. false is
        /// the running layout and reverses every one of them.
        /// </summary>
        private void EnableSequenceFunctionButtons(bool status)
        {
            try
            {
                btnAddCommand.IsEnabled = status;
                btnOpenFile.IsEnabled = status;
                btnSaveFile.IsEnabled = status;
                btnClearCommand.IsEnabled = status;
                btnDuplicateCommand.IsEnabled = status;
                btnMoveDownCommand.IsEnabled = status;
                btnMoveUpCommand.IsEnabled = status;
                btnStart.IsEnabled = status;
                btnStartContinuous.IsEnabled = status;
                btnRemoveCommand.IsEnabled = status;
                btnStop.IsEnabled = !status;

                SetAbortButtonImage(status);
            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Filter predicate over string items. An empty search box passes every item; otherwise an
        /// item passes when it contains the search text anywhere, ignoring case, so "TEMP" matches
        /// "1A:Temperature".
        /// </summary>
        bool UserFilter(object item)
        {
            if (String.IsNullOrEmpty(txtCommandSearch.Text))
                return true;
            else
                return ((item as String).IndexOf(txtCommandSearch.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }


        /// <summary>
        /// Only writes a console line; the register selection itself is held in the grid's bound
        /// data.
        /// </summary>
        private void chkSelectRegister_OnChecked(object sender, RoutedEventArgs e)
        {
           
            try
            {
                Console.WriteLine("Select Changed");

            }
            catch (Exception ex)
            {
                throw ex;

            }
        }


        private void CbxLogToFile_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
               
            }

            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

            }


        /// <summary>
        /// Asks for a log file only when the box has just been checked. Cancelling the dialog
        /// leaves the box checked and LogFileName at its earlier value. Unchecking does nothing in
        /// this handler.
        /// </summary>
        private void CbxLogToFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (cbxLogToFile.IsChecked == true)
                {

                    Console.WriteLine("Log to File enable");
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.DefaultExt = "*.csv";                                  // Default file extension
                    // The filter pattern lists .csv files only, and the default name is
                    // DebugLogFile.csv.
                    dlg.Filter = "All Files (*.*)|*.csv";                            // Filter files by extension
                    dlg.FileName = "DebugLogFile.csv";
                    bool? result = dlg.ShowDialog();

                    // Process save file dialog box results
                    if (result == true)
                    {
                        if (dataLoggingViewModel != null)
                        {
                            // The chosen path is stored in the view model first, and the text box
                            // then shows the stored value.
                            dataLoggingViewModel.LogFileName = dlg.FileName;

                            txtLogFileName.Text = dataLoggingViewModel.LogFileName;
                            Console.WriteLine("Save Filename: " + dataLoggingViewModel.LogFileName);

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                txtStatusLog.Text = string.Format("Error: [{0}]", ex.Message);

            }

        }


        /// <summary>
        /// Toggles between a fixed 350 and defaultMinimumWidth. A width set by dragging the
        /// splitter is not remembered: expanding returns to 350 every time.
        /// </summary>
        private void cmdSelectionCollapse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
            if (isCommandSelectionCollapsed)
            {
                    commandSelectionColumn.Width = new GridLength(350); 
                    isCommandSelectionCollapsed = false;

            }
            else
            {
                   commandSelectionColumn.Width = new GridLength(defaultMinimumWidth); // Collapsing
                    isCommandSelectionCollapsed = true;

 
            }
            

        }

        private void ImgRefreshButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void GridSplitter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                Console.WriteLine("Splitter Size changed");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void CmdListSelection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                Console.WriteLine("DataGrid Size changed");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Ignored while a run is active. After a successful load the header definition is rebuilt,
        /// the command grid refreshed and IsHeaderChangeDetected set, so the next start builds a
        /// new data table. On a failed load nothing else changes, but SequenceFileName already
        /// holds the new path.
        /// </summary>
        private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsPolled == false)
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();

                    openFileDialog.DefaultExt = "mseq";
                    openFileDialog.Filter = "Sequence File(*.mseq)|*.mseq";
                    openFileDialog.FileName = "*.mseq";
                    // Show open file dialog box
                    bool? result = openFileDialog.ShowDialog();

                    // Process open file dialog box results
                    if (result == true)
                    {
                        string filename = openFileDialog.FileName;
                        dataLoggingViewModel.SequenceFileName = filename;

                        if (dataLoggingViewModel.LoadSequenceListFromFile() == true)
                        {
                            if (dataLoggingViewModel != null)
                            {
                                dataLoggingViewModel.CreateHeaderForMultipleRegister();
                                RefreshSelectionGridDisplay();
                                // Set after the header is recreated, so the table rebuild at the
                                // next start uses the loaded list's header.
                                dataLoggingViewModel.IsHeaderChangeDetected = true;

                            }

                            lblSequenceFileName.Text = dataLoggingViewModel.SequenceFileName;
                        }
                    }

                }




            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        /// <summary>
        /// Saves only a non-empty list. The dialog is pre-filled with the last sequence file name,
        /// and a chosen name is accepted only if its extension is .mseq, in any case. With
        /// AddExtension on, "seq1" is saved as "seq1.mseq", while "seq1.txt" gets the warning and
        /// nothing is written.
        /// </summary>
        private void BtnSaveFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {

                    if (dataLoggingViewModel.CommandSequenceList != null)
                    {
                        if (dataLoggingViewModel.CommandSequenceList.Count > 0)
                        {
                            SaveFileDialog saveFileDialog = new SaveFileDialog();

                            saveFileDialog.Filter = "Sequence File(*.mseq)|*.mseq";
                            saveFileDialog.DefaultExt = "mseq";
                            saveFileDialog.AddExtension = true;
                            saveFileDialog.Title = "Save To File";

                            if (dataLoggingViewModel.SequenceFileName != "")
                                saveFileDialog.FileName = dataLoggingViewModel.SequenceFileName;

                            bool? result = saveFileDialog.ShowDialog();

                            if (result == true)
                            {
                                String ext = Path.GetExtension(saveFileDialog.FileName);
                                if (ext.ToLower() == ".mseq")
                                {
                                    // The name is stored before SaveSequenceListToFile runs, since
                                    // the save takes its target from SequenceFileName.
                                    dataLoggingViewModel.SequenceFileName = saveFileDialog.FileName;

                                    dataLoggingViewModel.SaveSequenceListToFile();

                                    lblSequenceFileName.Text = dataLoggingViewModel.SequenceFileName;
                                }
                                else
                                {
                                    string filename = Path.GetFileName(saveFileDialog.FileName);
                                    System.Windows.MessageBox.Show(string.Format("{0} Incorrect file format. It only allow mseq file \n\r ", filename), "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                                }

                            }
                        }
                        else
                        {

                            System.Windows.MessageBox.Show("No Registers to Save. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                        }

                    }
                    else
                    {

                        System.Windows.MessageBox.Show("No Registers to Save. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                    }

                }


            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Duplicating needs a non-empty list and a selected grid row. The view model acts on its
        /// ActiveIndex, which CmdSelectDataGrid_SelectionChanged keeps equal to this grid's
        /// SelectedIndex.
        /// </summary>
        private void BtnDuplicateCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    if (dataLoggingViewModel.CommandSequenceList != null)
                    {

                        if (dataLoggingViewModel.CommandSequenceList.Count > 0)
                        {
                            if (cmdSelectDataGrid.SelectedIndex >= 0)
                            {
                                // Unlike add and open, duplicating does not set
                                // IsHeaderChangeDetected; only Select and Is Write cell edits,
                                // adds and loads do.
                                dataLoggingViewModel.DuplicateSequenceCommand();
                                RefreshSelectionGridDisplay();
                            }
                            else
                                System.Windows.MessageBox.Show("Register to duplicate not selected. Please Select Register First.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);


                        }
                        else
                        {
                            System.Windows.MessageBox.Show("No Registers to Duplicate. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                        }

                    }
                   else
                    {

                        System.Windows.MessageBox.Show("No Registers to Duplicate. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                    }

                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        /// <summary>
        /// Same guards as duplicate: a non-empty list and a selected row, after which the view
        /// model removes the entry at ActiveIndex and the grid is refreshed.
        /// </summary>
        private void BtnRemoveCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    if (dataLoggingViewModel.CommandSequenceList != null)
                    {

                        if (dataLoggingViewModel.CommandSequenceList.Count > 0)
                        {
                            if (cmdSelectDataGrid.SelectedIndex >= 0)
                            {
                                dataLoggingViewModel.RemoveSelectedSequenceCommand();
                                RefreshSelectionGridDisplay();
                            }
                            else
                                System.Windows.MessageBox.Show("Register to Remove not selected. Please Select Register First.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);


                        }
                        else
                        {
                            System.Windows.MessageBox.Show("No Registers to Remove. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                        }

                    }
                    else
                    {

                        System.Windows.MessageBox.Show("No Registers to Remove. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                    }


                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        /// <summary>
        /// Empties the sequence list through the view model; on a null or empty list it only warns.
        /// </summary>
        private void BtnClearCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    if (dataLoggingViewModel.CommandSequenceList != null)
                    {
                        if (dataLoggingViewModel.CommandSequenceList.Count > 0)
                        {
                            dataLoggingViewModel.ClearCommandSequenceList();
                            RefreshSelectionGridDisplay();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Command Registers List is Already Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                        }

                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Command Registers List is Already Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                    }

                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }
        }


        /// <summary>
        /// Starts a single execution of the selected registers. The checks run in order: the
        /// service exists, main polling is on (otherwise the offline warning), the service is not
        /// already polled, the list is non-empty, and at least one row is selected. A missing
        /// service or a run already in progress returns without any message.
        /// </summary>
        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainCommandServices.MainCommandSequenceService != null)
                {
                    if (MainCommandServices.IsMainPolled == true)
                    {


                        if (MainCommandServices.MainCommandSequenceService.IsPolled == false)
                        {
                            if (dataLoggingViewModel.CommandSequenceList != null)
                            {
                                if (dataLoggingViewModel.CommandSequenceList.Count > 0)
                                {

                                    // Counts the rows whose Select box is ticked; only these are
                                    // meant to run.
                                    int selectedCount = dataLoggingViewModel.CommandSequenceList.Where(s => s.Select).Count();

                                    if (selectedCount > 0)
                                    {
                                        txtStatusLog.Text = "Modbus Register Execution On-going . . .";

                                        // Order matters: the header definition comes from the
                                        // current list, and UpdateGridDataLogHeader then builds
                                        // the table from it if the list was flagged as changed.
                                        dataLoggingViewModel.CreateHeaderForMultipleRegister();
                                        bool retVal = UpdateGridDataLogHeader();

                                        if (retVal == true)
                                        {
                                            // IsAbort is derived from IsPolled, so it is always
                                            // false when a run starts.
                                            IsPolled = true;
                                            IsAbort = !IsPolled;

                                            // Visible was already set through the IsPolled setter;
                                            // it is assigned again directly here.
                                            dataLoggingViewModel.Visible = Visibility.Visible;
                                            MainCommandServices.MainCommandSequenceService.IsAbort = IsAbort;
                                            MainCommandServices.MainCommandSequenceService.IsSingleExecutionComplete = false;
                                            // true marks a single pass; BtnStartContinuous_Click
                                            // sets false here and is otherwise identical.
                                            MainCommandServices.MainCommandSequenceService.IsSingleExecutionCommand = true;
                                            // The service's IsPolled is written last, so the abort
                                            // flag, completion flag and execution mode are already
                                            // set when it becomes true.
                                            MainCommandServices.MainCommandSequenceService.IsPolled = IsPolled;

                                        }

                                    }
                                    else

                                    {
                                        System.Windows.MessageBox.Show("No Sequence Registers Selected. Please Select Registers to execute.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                                    }

                                }
                                else

                                {
                                    System.Windows.MessageBox.Show("Sequence List Empty. Make sure that you already added registers in the Sequence List.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                                }

                            }
                            else

                            {
                                System.Windows.MessageBox.Show("Sequence List Empty. Make sure that you already added registers in the Sequence List.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                            }
                        }

                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Data Logging feature is not supported at Offline mode.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }


            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }



        }

        /// <summary>
        /// Continuous counterpart of BtnStart_Click: the same checks, header rebuild and flag
        /// order, with IsSingleExecutionCommand set to false instead of true.
        /// </summary>
        private void BtnStartContinuous_Click(object sender, RoutedEventArgs e)
        {
           
            try
            {
                if (MainCommandServices.MainCommandSequenceService != null)
                {
                    if (MainCommandServices.IsMainPolled == true)
                    {

                        if (MainCommandServices.MainCommandSequenceService.IsPolled == false)
                        {
                            if (dataLoggingViewModel.CommandSequenceList != null)
                            {
                                if (dataLoggingViewModel.CommandSequenceList.Count > 0)
                                {
                                    int selectedCount = dataLoggingViewModel.CommandSequenceList.Where(s => s.Select).Count();

                                    if (selectedCount > 0)
                                    {
                                        txtStatusLog.Text = "Modbus Register Execution On-going . . .";
                                        // As for a single run, the header definition is rebuilt
                                        // from the current list (Select, Is Write and address
                                        // edits change it) before the table is made from it.
                                        dataLoggingViewModel.CreateHeaderForMultipleRegister();
                                        bool retVal = UpdateGridDataLogHeader();

                                        if (retVal == true)
                                        {
                                            // IsPolled goes true only after the table is ready, so
                                            // AppendDataLogStringToGrid fills a table that matches
                                            // this run's header.
                                            IsPolled = true;
                                            IsAbort = !IsPolled;

                                            dataLoggingViewModel.Visible = Visibility.Visible;
                                            MainCommandServices.MainCommandSequenceService.IsAbort = IsAbort;
                                            MainCommandServices.MainCommandSequenceService.IsSingleExecutionComplete = false;
                                            MainCommandServices.MainCommandSequenceService.IsSingleExecutionCommand = false;
                                            MainCommandServices.MainCommandSequenceService.IsPolled = IsPolled;

                                        }


                                    }
                                    else

                                    {
                                        System.Windows.MessageBox.Show("No Sequence Registers Selected. Please Select Registers to execute.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                                    }

                                }
                                else

                                {
                                    System.Windows.MessageBox.Show("Sequence List Empty. Make sure that you already added registers in the Sequence List.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                                }

                            }
                            else

                            {
                                System.Windows.MessageBox.Show("Sequence List Empty. Make sure that you already added registers in the Sequence List.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                            }
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Data Logging feature is not supported at Offline mode.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        /// <summary>
        /// Acts only while running and not already aborting, so repeated clicks change nothing.
        /// </summary>
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    if (IsPolled == true)
                    {
                        if (IsAbort == false)
                        {
                            // Stop only raises the abort flag. Running state and the buttons are
                            // restored when IsPolled is cleared later, not here.
                            MainCommandServices.MainCommandSequenceService.IsAbort = IsAbort = true;


                        }
                   }
                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Moves the entry at ActiveIndex up one place in the view model's list, then refreshes; it
        /// needs a non-empty list and a selected row.
        /// </summary>
        private void BtnMoveUpCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    if (dataLoggingViewModel.CommandSequenceList != null)
                    {

                        if (dataLoggingViewModel.CommandSequenceList.Count > 0)
                        {
                            if (cmdSelectDataGrid.SelectedIndex >= 0)
                            {
                                dataLoggingViewModel.MoveSequenceUp();
                                RefreshSelectionGridDisplay();
                            }
                            else
                                System.Windows.MessageBox.Show("Please Select Register to Move Up", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);


                        }
                        else
                        {
                            System.Windows.MessageBox.Show("No Registers to Move Up. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                        }

                    }
                    else
                    {

                        System.Windows.MessageBox.Show("No Registers to Move Up. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                    }

                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        /// <summary>
        /// Moves the entry at ActiveIndex down one place in the view model's list, then refreshes;
        /// it has the same guards as move up.
        /// </summary>
        private void BtnMoveDownCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    if (dataLoggingViewModel.CommandSequenceList != null)
                    {

                        if (dataLoggingViewModel.CommandSequenceList.Count > 0)
                        {
                            if (cmdSelectDataGrid.SelectedIndex >= 0)
                            {
                                dataLoggingViewModel.MoveSequenceDown();
                                RefreshSelectionGridDisplay();
                            }
                            else
                                System.Windows.MessageBox.Show("Please Select Register to Move Down", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);


                        }
                        else
                        {
                            System.Windows.MessageBox.Show("No Registers to Move Down. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                        }

                    }
                    else
                    {

                        System.Windows.MessageBox.Show("No Registers to Move Down. Command Register List is Empty.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);

                    }

                }


            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Each selected item is text whose part before the first colon is a hex register. "
        /// 1A:Voltage" trims to "1A:Voltage", and "1A" parses to 26. Split returns at least one
        /// element, so an item without a colon is parsed whole. All registers are collected before
        /// any is added, so a non-hex item makes Int32.Parse throw, and nothing from that selection
        /// is added.
        /// </summary>
        private void BtnAddCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                IList selectedItem = lsvListSelection.SelectedItems;
                if (selectedItem.Count > 0)
                {
                    List<int> regList = new List<int>();

                    // Items are read as strings, so a non-string item throws InvalidCastException,
                    // which the catch shows in the status line.
                    foreach (String item in selectedItem)
                    {
                        string regString = item.Trim();

                        string[] s_reg = regString.Split(':');
                        if (s_reg.Length > 0)
                        {
                            int RegHex = Int32.Parse(s_reg[0], System.Globalization.NumberStyles.HexNumber);

                            regList.Add(RegHex);

                            Console.WriteLine("Register Conversion : " + s_reg[0] + "|" + RegHex);
                        }
                        Console.WriteLine("Selected Regiters: " + item);
                    }

                    if (dataLoggingViewModel != null)
                    {
                        // Same sequence as a file load: add the registers, rebuild the header
                        // definition, refresh the grid, then flag the header change for the next
                        // start.
                        dataLoggingViewModel.AddSelectedRegisterToSequenceList(regList.ToArray());
                        dataLoggingViewModel.CreateHeaderForMultipleRegister();
                        RefreshSelectionGridDisplay();
                        dataLoggingViewModel.IsHeaderChangeDetected = true;

                    }
                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        private void BtnStartAll_Click(object sender, RoutedEventArgs e)
        {
          
            try
            {

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        private void BtnStartSelected_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        /// <summary>
        /// Keeps the view model's ActiveIndex equal to the grid's SelectedIndex, which is -1 when
        /// no row is selected.
        /// </summary>
        private void CmdSelectDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataGrid Grid = sender as DataGrid;
                if (Grid == null) return;

                if (dataLoggingViewModel != null)
                {
                    dataLoggingViewModel.ActiveIndex = Grid.SelectedIndex;
                    Console.WriteLine("Change Row: " + dataLoggingViewModel.ActiveIndex);

                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }

        }

        private void BtnSetAddressAndPollingDelay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Applies the view model's address to every sequence command, then redraws the grid to
        /// show the changed values.
        /// </summary>
        private void BtnSetAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    dataLoggingViewModel.SetAddressToAllSequenceCommand();
                    RefreshSelectionGridDisplay();
                }

            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Applies the view model's polling delay to every sequence command, then redraws the grid
        /// to show the changed values.
        /// </summary>
        private void BtnSetPollingDelay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    dataLoggingViewModel.SetPollingToAllSequenceCommand();
                    RefreshSelectionGridDisplay();
                }
            }
            catch (Exception ex)
            {
                txtStatusLog.Text = "Error: " + ex.Message;
            }
        }

        private void BtnSaveAsFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

       private void CmdSelectDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            Console.WriteLine("Begin Editing");
        }

        /// <summary>
        /// Flags a header rebuild only for edits in the columns at positions 5 and 0, which the log
        /// text calls Is Write and Select. Each display index belongs to exactly one column, so
        /// comparing DisplayIndex values picks the same two columns even after the user reorders
        /// them. Edits in other columns leave the flag alone.
        /// </summary>
        private void CmdSelectDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                Console.WriteLine("Cell Edit Ending");

                if (e.Column.DisplayIndex == cmdSelectDataGrid.Columns[5].DisplayIndex ||
                    e.Column.DisplayIndex == cmdSelectDataGrid.Columns[0].DisplayIndex ) 
                {
                    dataLoggingViewModel.IsHeaderChangeDetected = true;

                    Console.WriteLine("Select Column or Is Write Column was Changed");
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        private void CmdSelectDataGrid_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            try
            {
                Console.WriteLine("Row Edit Ending");


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void CmdSelectDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            try
            {

                Console.WriteLine("Cell changed");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Empties the rows but keeps the columns and leaves IsHeaderChangeDetected untouched, so
        /// the next run reuses this table; a CSV file already written is not affected.
        /// </summary>
        private void BtnClearLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel.DataLogTable.Rows.Count > 0)
                {
                    dataLoggingViewModel.DataLogTable.Rows.Clear();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Resets the view model's SeachCommandString to an empty string.
        /// </summary>
        private void btnClearSeachText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataLoggingViewModel != null)
                {
                    dataLoggingViewModel.SeachCommandString = String.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private void TxtCommandSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
           try
           {
               
           }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// Input filtering for the polling-delay box is handed to
        /// baseControlFilter.AllowDecimalValueOnly, which receives the same sender and event args.
        /// </summary>
        private void TxtAllPollingDelay_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
               baseControlFilter.AllowDecimalValueOnly(sender, e);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
