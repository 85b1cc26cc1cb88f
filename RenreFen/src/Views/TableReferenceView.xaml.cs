using System.Windows.Controls;

namespace RenreFen.Views
{
    /// <summary>
    /// Read-only view of the case, module and output voltage reference tables of the application
    /// settings; it takes the main window's view model as DataContext.
    /// </summary>
    public partial class TableReferenceView : UserControl
    {
        public TableReferenceView()
        {
            InitializeComponent();
        }
    }
}
