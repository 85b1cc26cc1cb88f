/*
 * Shows black box records in a grid, either read from a connected device or loaded from a CSV
 * file, and can save them back to CSV. All state lives in a view model owned by this control,
 * which the properties here only forward to. Pressing the read button does not read: it clears
 * IsComplete, sets IsPolled and shows the progress bar. ExecuteReadBlackBox performs the read and
 * marks it complete, and RefreshBlackBoxDataGrid then binds the grid and clears IsPolled. Loading
 * from CSV is refused while a read is pending.
 */
using RenreFen.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace RenreFen.Views
{
    public partial class BlackBoxView : UserControl
    {
        BlackBoxViewModel blackBoxViewModel = new BlackBoxViewModel();

        public BlackBoxView()
        {
            InitializeComponent();

            DataContext = blackBoxViewModel;           
            // Selects the second record number at startup, so a record page is already chosen
            // before the first read.
            cmbFileRecordNumber.SelectedIndex = 1;
            progressBar.Visibility = Visibility.Hidden;
        }

        public bool IsAppOnline
        {
            // With no view model the control reports itself as offline and not polled, so the read
            // button only shows the offline warning.
            get { return (blackBoxViewModel != null) ? blackBoxViewModel.IsAppOnline :false ; }
            set {
                if (blackBoxViewModel != null) blackBoxViewModel.IsAppOnline = value;
                else blackBoxViewModel.IsAppOnline = false;
            }
        }

        public bool IsPolled
        {
            get { return (blackBoxViewModel != null) ? blackBoxViewModel.IsPolled : false; }
            set {
                if (blackBoxViewModel != null) blackBoxViewModel.IsPolled = value;
                else blackBoxViewModel.IsPolled = false;
            }
        }

        public bool IsComplete
        {
            // Unlike the other two flags, this one falls back to true, so no read ever looks
            // unfinished when there is no view model.
            get { return (blackBoxViewModel != null) ? blackBoxViewModel.IsComplete : true; }
            set {
                if (blackBoxViewModel != null) blackBoxViewModel.IsComplete = value;
                else blackBoxViewModel.IsComplete = true;
            }
        }

        public void InitializedBlackBoxParameters()
        {
            try
            {
                if (blackBoxViewModel != null)
                {
                    blackBoxViewModel.InitializedBlackBoxParameter();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ExecuteReadBlackBox(BackgroundWorker worker = null)
        {
            try
            {
                if (blackBoxViewModel != null)
                {
                    blackBoxViewModel.ExecuteReadBlackBox(worker);
                    // The flag is set only after the read returns. If the read throws, IsComplete
                    // stays false and RefreshBlackBoxDataGrid leaves the grid unchanged.
                    IsComplete = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void RefreshBlackBoxDataGrid()
        {
            try
            {
                if (blackBoxViewModel != null)
                {
                    // The grid is rebound only when a read was requested and has finished.
                    // Clearing IsPolled afterwards makes later calls no-ops until the next button
                    // press.
                    if (IsPolled)
                    {
                        if (IsComplete)
                        {
                            gridBlackBox.ItemsSource = blackBoxViewModel.BlackBoxParameters;
                            // Refresh makes the grid regenerate its rows even when ItemsSource was
                            // given the same collection instance as before.
                            gridBlackBox.Items.Refresh();
                            IsPolled = false;
                            progressBar.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ComboBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                Console.WriteLine("File Record Selected:" + cmbFileRecordNumber.SelectedIndex);
                // The item's number is the record page the next read selects.
                blackBoxViewModel.RecordNumber = int.Parse(((ComboBoxItem)sender).Content.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void BtnReadRecordFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (blackBoxViewModel != null)
                {
                    if (IsAppOnline)
                    {
                        // IsComplete is cleared before IsPolled is set, so a refresh running in
                        // between never sees a new poll marked as already finished by the previous
                        // read.
                        IsComplete = false;
                        IsPolled = true;
                        progressBar.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // No flags change here, so no read is queued while offline.
                        MessageBox.Show("Application is currently offline. Make sure that you are connected to device before try to read Black Box Record File.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void BtnLoadFromCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A CSV is not loaded while a device read is pending, so the read result cannot
                // overwrite or be overwritten by the file's data.
                if (IsPolled == false)
                {
                    OpenFileDialog fileDialog = new OpenFileDialog();
                    fileDialog.Filter = "*.* | *.csv";
                    fileDialog.FileName = "*.csv";
                    bool? result = fileDialog.ShowDialog();
                    if (result == true)
                    {
                        string fileName = fileDialog.FileName;
                        // The path is stored before the load, so it stays set even when the file
                        // is rejected.
                        blackBoxViewModel.CSVFilePath = fileName;
                        // False means the file was rejected as the wrong format. True with null
                        // parameters means the file held no records, and each case shows its own
                        // message.
                        if (blackBoxViewModel.LoadCSVFile(fileName))
                        {
                            if (blackBoxViewModel.BlackBoxParameters != null)
                            {
                                blackBoxViewModel.UpdateDisplayForBlackbox(null);
                                gridBlackBox.ItemsSource = blackBoxViewModel.BlackBoxParameters;
                                gridBlackBox.Items.Refresh();
                            }
                            else
                            {
                                lblCSVFileName.Text = "Error: " + fileName + " empty. No Data found.";
                            }
                        }
                        else
                        {
                            lblCSVFileName.Text = "Error: Incorrect Blackbox File Loaded. Please select the correct Blackbox CSV File.";
                        }
                    }
                    else
                    {
                        // User cancelled out of Open File Dialog Box.
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void BtnSaveToCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = "*.csv";
                saveFileDialog.Filter = "All Files (*.*)|*.csv";
                saveFileDialog.FileName = "BlackBoxDataRecord.csv";
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    if (blackBoxViewModel != null)
                    {
                        string fileName = saveFileDialog.FileName;
                        // The chosen path is kept in the view model as well as being passed to the
                        // save.
                        blackBoxViewModel.CSVFilePath = fileName;

                        Console.WriteLine("Save Filename: " + blackBoxViewModel.CSVFilePath);
                        blackBoxViewModel.SaveRecordToCSVFile(fileName);
                    }
                }
                else
                {
                    // User cancelled out of SaveFileDialog Box.
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
