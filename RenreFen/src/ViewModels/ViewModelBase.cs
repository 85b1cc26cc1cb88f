using System.ComponentModel;

namespace RenreFen.ViewModels
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the bindings of its view.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
