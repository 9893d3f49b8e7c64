using System.ComponentModel;

namespace Manager.ViewModels
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the named property.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string a_property_name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(a_property_name));
        }
    }
}
