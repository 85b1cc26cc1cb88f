/*
 * WPF user control defined by its paired XAML markup.
 */
using System.Windows.Controls;

namespace RenreFen.Views
{
    public partial class StatusRegisterView : UserControl
    {
        public StatusRegisterView()
        {
            // Loads the XAML-declared controls for this view.
            InitializeComponent();
        }
    }
}
