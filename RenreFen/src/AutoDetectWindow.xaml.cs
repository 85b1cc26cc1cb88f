/*
 * WPF window code-behind; all content comes from its XAML markup.
 */
using System.Windows;

namespace RenreFen
{
    public partial class AutoDetectWindow : Window
    {
        public AutoDetectWindow()
        {
            // Builds the XAML-defined controls; named elements are null before this.
            InitializeComponent();
        }
    }
}
