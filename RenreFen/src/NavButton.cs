/*
 * A button control that carries an image, a text and a URI as dependency properties, so each can
 * be set from XAML, styles or bindings. Its appearance comes from a default style keyed to its own
 * type. It only stores the URI and does no navigation itself.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RenreFen
{
    public class NavButton : ButtonBase
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(NavButton), new PropertyMetadata(null));

        public static readonly DependencyProperty NavUriProperty =
            DependencyProperty.Register("NavUri", typeof(Uri), typeof(NavButton), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(NavButton), new PropertyMetadata(null));

        static NavButton()
        {
            // Without this override, WPF would apply the ButtonBase style instead of a style keyed
            // by NavButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavButton), new FrameworkPropertyMetadata(typeof(NavButton)));
        }

        public ImageSource ImageSource
        {
            // The wrapper only forwards to GetValue/SetValue, because XAML and bindings set the
            // dependency property directly and skip any extra logic placed here.
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Uri NavUri
        {
            get { return (Uri)GetValue(NavUriProperty); }
            set { SetValue(NavUriProperty, value); }
        }
    }
}
