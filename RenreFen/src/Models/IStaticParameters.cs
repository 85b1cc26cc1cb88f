/*
 * Holds the seven identity strings of a case or module as bindable properties, and each setter
 * stores its value and raises PropertyChanged under the property's name through CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenreFen.Models
{
    /// <summary>
    /// Base of the case and module information models: the identity strings both read from their
    /// static registers. Each starts empty, never null.
    /// </summary>
    public abstract class IStaticParameters : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Nothing is raised while no handler is attached, so values set before a view binds
            // are simply stored.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These start as empty strings, so a bound view shows blanks before the first read of the
        /// static registers.
        /// </summary>
        private string m_Model = "";
        private string m_ModelID = "";
        private string m_ManufacturingLocation = "";
        private string m_ManufacturingDate = "";
        private string m_SerialNumber = "";
        private string m_HWRevision = "";
        private string m_FWRevision = "";

        public string Model
        {
            get => m_Model;
            set
            {
                // The value is stored as given, with no check or trimming, and PropertyChanged is
                // raised even when the value equals the current one; every setter in this class
                // works the same way.
                m_Model = value;
                OnPropertyChanged();
            }
        }

        public string ModelID
        {
            get => m_ModelID;
            set
            {
                m_ModelID = value;
                OnPropertyChanged();
            }
        }

        public string ManufacturingLocation
        {
            get => m_ManufacturingLocation;
            set
            {
                m_ManufacturingLocation = value;
                OnPropertyChanged();
            }
        }

        public string ManufacturingDate
        {
            get => m_ManufacturingDate;
            set
            {
                m_ManufacturingDate = value;
                OnPropertyChanged();
            }
        }

        public string SerialNumber
        {
            get => m_SerialNumber;
            set
            {
                m_SerialNumber = value;
                OnPropertyChanged();
            }
        }

        public string HWRevision
        {
            get => m_HWRevision;
            set
            {
                m_HWRevision = value;
                OnPropertyChanged();
            }
        }

        public string FWRevision
        {
            get => m_FWRevision;
            set
            {
                m_FWRevision = value;
                OnPropertyChanged();
            }
        }
    }
}
