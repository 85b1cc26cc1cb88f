using System;
using System.Windows;

namespace RenreFen
{
    public partial class App : Application
    {
        public App()
        {
            // Number boxes update their value on every keystroke; this keeps a typed decimal point.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
        }

        /// <summary>
        /// Opens the main window in code instead of through StartupUri, so a failure in its
        /// constructor is shown in a message box.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                MainNPWindow mainWindow = new MainNPWindow();
                mainWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }
    }
}
