using CytaLio;
using RenreFen.Models;

namespace RenreFen.ViewModels
{
    /// <summary>
    /// View model for the device settings page: the application settings being edited, the
    /// device definition and the devices found by a scan.
    /// </summary>
    public class DeviceSettingViewModel : ViewModelBase, IPageViewModel
    {
        private bool m_IsAppOnline = false;

        public bool IsAppOnline
        {
            get
            {
                return m_IsAppOnline;
            }
            set
            {
                m_IsAppOnline = value;
                OnPropertyChanged("IsAppOnline");
            }
        }

        public AppSettings ApplicationSettings { get; set; }

        public Device ActiveDevice { get; set; }

        public ScanDevices ScannedDevices { get; set; }
    }
}
