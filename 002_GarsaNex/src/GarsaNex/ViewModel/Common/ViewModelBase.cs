/*
 * Base for view models that raise PropertyChanged by property name.
 */
using System.ComponentModel;

namespace GarsaNex.ViewModel.Common
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected ViewModelBase() { }

        public virtual string DisplayName { get; protected set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so the handler cannot become null between the check and the call;
            // with no subscribers nothing is raised.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
    }
}
