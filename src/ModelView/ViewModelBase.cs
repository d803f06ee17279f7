/*
 * Base for the view models. SetProperty stores a value and raises PropertyChanged only when Equals
 * finds a difference, while UpdateProperty raises it unconditionally and leaves the field
 * untouched.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace I3CHub.ModelView
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Returns true when it stored the value and notified, and false when the values were
        /// equal. The name defaults to the calling property.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue,
        [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }

        protected bool UpdateProperty<T>(ref T field, T newValue,
       [CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
            return true;
        }

        
    }

}
