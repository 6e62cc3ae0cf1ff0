// Stand-in for Prism.Core (Prism.Mvvm.BindableBase): only the members this program calls.
using System.ComponentModel;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base of the view models: tells bindings that a property has changed.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
