/*
 * Base for view models. OnPropertyChanged raises PropertyChanged with the given name, so bound
 * controls read that property again.
 */
using System.ComponentModel;

namespace IXVEVO.SupportFramework.UI.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
