/*
 * Hosts a CaseBasicParameters object as the control's data context, so the XAML bindings read from
 * it, and records whether its grid has been clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenreFen.Models;
using RenreFen.Services;
using CytaLio;

namespace RenreFen.Components
{
    /// <summary>
    /// Interaction logic for xaml
    /// </summary>
    public partial class CaseInputParameters : UserControl
    {
        public CaseInputParameters()
        {
            InitializeComponent();
            // Binds to the initial default instance, so the XAML bindings have a source before the
            // property is ever assigned.
            this.DataContext = BasicParameters;
        }

        #region Fields and Properties
        CaseBasicParameters m_BasicParameters = new CaseBasicParameters();
        public CaseBasicParameters BasicParameters
        {
            get { return m_BasicParameters; }
            set
            {
                m_BasicParameters = value;
                // Replacing the object also swaps the data context, so bindings follow the new
                // instance.
                this.DataContext = m_BasicParameters;
            }
        }

        public bool IsBasicParametersClicked { get; set; }

        #endregion


        private void ImgFaultButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only ever set to true here; nothing in this class clears it.
            IsBasicParametersClicked = true;
        }
    }
}
