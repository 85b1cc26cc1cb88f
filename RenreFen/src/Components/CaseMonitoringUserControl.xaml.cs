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
        internal static void RefreshStatusRegisterDisplay(ItemsControl statusTree, IBasicParameters basicParameters, ActiveStatusFault statusFan)
        {
            // Rebuilds the tree from scratch on each call, so faults that have cleared disappear
            // and nothing is added twice.
            try
            {
                if (basicParameters != null)
                { 
                // When the status word is missing, the tree is not cleared and keeps the previous
                // result.
                if (basicParameters.StatusWord != null)
                {
                    // Clear the fault
                    statusTree.Items.Clear();
                    // if faults present
                    if (basicParameters.StatusWord.IsFaultPresent)
                    {
                        // Populate status word
                        UpdateStatusRegisterTreeView(statusTree, basicParameters.StatusWord);
                        // Each register gets its own red branch, in this fixed order; null
                        // registers are skipped.
                        if(basicParameters.StatusInput!=null)  if (basicParameters.StatusInput.IsFaultPresent)  UpdateStatusRegisterTreeView(statusTree, basicParameters.StatusInput);
                        if (basicParameters.StatusVout != null) if (basicParameters.StatusVout.IsFaultPresent) UpdateStatusRegisterTreeView(statusTree, basicParameters.StatusVout);
                        if (basicParameters.StatusIout != null) if (basicParameters.StatusIout.IsFaultPresent) UpdateStatusRegisterTreeView(statusTree, basicParameters.StatusIout);
                        if (basicParameters.StatusMfrSpecific != null) if (basicParameters.StatusMfrSpecific.IsFaultPresent) UpdateStatusRegisterTreeView(statusTree, basicParameters.StatusMfrSpecific);
                        if (basicParameters.StatusTemperature != null) if (basicParameters.StatusTemperature.IsFaultPresent) UpdateStatusRegisterTreeView(statusTree, basicParameters.StatusTemperature);
                        if (statusFan != null) if (statusFan.IsFaultPresent) UpdateStatusRegisterTreeView(statusTree, statusFan);
                        if (basicParameters.StatusCML != null) if (basicParameters.StatusCML.IsFaultPresent) UpdateStatusRegisterTreeView(statusTree, basicParameters.StatusCML);
                    }
                    else
                    {
                        // Populate the good
                        TreeViewItem item = new TreeViewItem();
                        item.Header = "GOOD";
                        item.Foreground = Brushes.White;
                        statusTree.Items.Add(item);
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
        internal static void UpdateStatusRegisterTreeView(ItemsControl statusTree, ActiveStatusFault activeStatusFault)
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
                statusTree.Items.Add(treeviewstatusword);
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
