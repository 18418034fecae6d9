/*
 * Lets derived objects raise PropertyChanged for a named property so bound views can refresh.
 */
using System.ComponentModel;

namespace GarsaNex.Model
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the handler between the
            // check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
