using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenreFen.Models
{
    /// <summary>
    /// Base of the case configuration model.
    /// </summary>
    public abstract class IConfigCaseParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// Level at which an IO signal is active; the values are the register's bit values.
        /// </summary>
        public enum ActiveLevel { ActiveLow = 0, ActiveHigh = 1 }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
