using System.Windows.Controls;
using CytaLio;

namespace RenreFen.Components
{
    /// <summary>
    /// Edits the TCP/IP settings object it is handed, in place.
    /// </summary>
    public partial class TCPSettingUserControl : UserControl
    {
        TCPIPSettings m_TCPIPSettings;

        public TCPSettingUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The settings object that is edited, not a copy.
        /// </summary>
        public TCPIPSettings TCPIPSettings
        {
            get { return m_TCPIPSettings; }
            set
            {
                m_TCPIPSettings = value;
                this.DataContext = m_TCPIPSettings;
            }
        }
    }
}
