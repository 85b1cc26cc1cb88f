/*
 * Code-behind for a flat button control that stores its colours, caption and icon as plain
 * auto-properties, which raise no change notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace RenreFen.UserControls
{
    /// <summary>
    /// Interaction logic for FlatButton.xaml
    /// </summary>
    public partial class FlatButton : UserControl
    {
        #region Public member properties 
        public Color BackgroundFill { get; set; }

        public Color FontColor { get; set; }

        public String Caption { get; set; }

        public Image ImageIcon { get; set; }
        #endregion
        public FlatButton()
        {
            InitializeComponent();
            // Caption starts as "Button" until a caller assigns another value.
            Caption = "Button";


        }
    }
}
