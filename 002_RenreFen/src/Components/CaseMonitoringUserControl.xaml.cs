using RenreFen.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenreFen.Components
{
    /// <summary>
    /// Interaction logic for CaseMonitoringUserControl.xaml
    /// </summary>
    public partial class CaseMonitoringUserControl : UserControl
    {
        #region Definition
        CaseBasicParameters m_BasicParameters = new CaseBasicParameters();

        #endregion
        #region Constructor
        public CaseMonitoringUserControl()
        {
            InitializeComponent();
            // Set the basic parameters as the datacontext
            this.DataContext = BasicParameters;
            // The last temperature column starts collapsed to zero width, so the DC-DC primary
            // cells take no space until something widens it.
            TempLastColumn.Width = new GridLength(0);
        }
        #endregion
        #region Members
        /// <summary>
        /// Get or set the basic case parameters
        /// </summary>
        public CaseBasicParameters BasicParameters {
            get { return m_BasicParameters; }
            set { 
                m_BasicParameters = value;  
                this.DataContext = m_BasicParameters; 
            }
        }
        /// <summary>
        /// Get or set the back ground event state
        /// </summary>
        public bool IsBackEndEventRunning { get; set; }
        /// <summary>
        /// update the status treeview
        /// </summary>
        public void RefreshStatusRegisterDisplay()
        {
            RefreshStatusRegisterDisplay(trvMainHeader, BasicParameters, BasicParameters?.StatusFan);
        }

        /// <summary>
        /// Fills a status tree from the status registers of a case or a module (a module has no
        /// fan status: statusFan is null).
        /// </summary>
        internal static void RefreshStatusRegisterDisplay(ItemsControl trvMainHeader, IBasicParameters BasicParameters, ActiveStatusFault statusFan)
        {
            // Rebuilds the tree from scratch on each call, so faults that have cleared disappear
            // and nothing is added twice.
            try
            {
                if (BasicParameters != null)
                { 
                // When the status word is missing, the tree is not cleared and keeps the previous
                // result.
                if (BasicParameters.StatusWord != null)
                {
                    // Clear the fault
                    trvMainHeader.Items.Clear();
                    // if faults present
                    if (BasicParameters.StatusWord.IsFaultPresent)
                    {
                        // Populate status word
                        UpdateStatusRegisterTreeView(trvMainHeader, BasicParameters.StatusWord);
                        // Each register gets its own red branch, in this fixed order; null
                        // registers are skipped.
                        if(BasicParameters.StatusInput!=null)  if (BasicParameters.StatusInput.IsFaultPresent)  UpdateStatusRegisterTreeView(trvMainHeader, BasicParameters.StatusInput);
                        if (BasicParameters.StatusVout != null) if (BasicParameters.StatusVout.IsFaultPresent) UpdateStatusRegisterTreeView(trvMainHeader, BasicParameters.StatusVout);
                        if (BasicParameters.StatusIout != null) if (BasicParameters.StatusIout.IsFaultPresent) UpdateStatusRegisterTreeView(trvMainHeader, BasicParameters.StatusIout);
                        if (BasicParameters.StatusMfrSpecific != null) if (BasicParameters.StatusMfrSpecific.IsFaultPresent) UpdateStatusRegisterTreeView(trvMainHeader, BasicParameters.StatusMfrSpecific);
                        if (BasicParameters.StatusTemperature != null) if (BasicParameters.StatusTemperature.IsFaultPresent) UpdateStatusRegisterTreeView(trvMainHeader, BasicParameters.StatusTemperature);
                        if (statusFan != null) if (statusFan.IsFaultPresent) UpdateStatusRegisterTreeView(trvMainHeader, statusFan);
                        if (BasicParameters.StatusCML != null) if (BasicParameters.StatusCML.IsFaultPresent) UpdateStatusRegisterTreeView(trvMainHeader, BasicParameters.StatusCML);
                    }
                    else
                    {
                        // Populate the good
                        TreeViewItem item = new TreeViewItem();
                        item.Header = "GOOD";
                        item.Foreground = Brushes.White;
                        trvMainHeader.Items.Add(item);
                    }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds one expanded red node named after the register, with one white child for each
        /// active fault text; an empty list leaves a childless node. The module monitoring tree
        /// uses it too.
        /// </summary>
        internal static void UpdateStatusRegisterTreeView(ItemsControl trvMainHeader, ActiveStatusFault activeStatusFault)
        {
            try
            {
                // Create a new tree view item
                TreeViewItem treeviewstatusword = new TreeViewItem();
                treeviewstatusword.Header = activeStatusFault.Name;
                treeviewstatusword.Foreground = Brushes.Red;
                // Expand by default
                treeviewstatusword.IsExpanded = true;
                // Add to the treeview
                trvMainHeader.Items.Add(treeviewstatusword);
                // Itterate int the list of errors
                foreach (string item in activeStatusFault.ActiveFaults)
                {
                    // Create sub status word
                    TreeViewItem treeviewSWitem = new TreeViewItem();
                    treeviewSWitem.Header = item;
                    // Display as white
                    treeviewSWitem.Foreground = Brushes.White;
                    treeviewstatusword.Items.Add(treeviewSWitem);
                    System.Console.WriteLine("Status Register: " + item);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion
    }
}
