/*
 * Holds the bindable state of a register table: a pointer offset, a page index and an observable
 * list of register rows. Both scalar setters notify through UpdateProperty on every assignment.
 * Each row raises its own change notices, so bindings see edits to single cells without the list
 * being replaced.
 */
using System;
using System.Collections.ObjectModel;

namespace I3CHub.ModelView
{
    class RegisterTableModelView : ViewModelBase
    {

        byte pointer_offset;
        public byte PointerOffset
        {
            get { return pointer_offset; }
            set
            {
                // The field is assigned first, so SetProperty then finds no change and raises
                // nothing. The notice comes from UpdateProperty, which fires under the name
                // PointerOffset on every set, including a set to the same value.
                pointer_offset = value;
                SetProperty(ref pointer_offset, value);
                UpdateProperty(ref pointer_offset, pointer_offset);
            }
        }

        /// <summary>
        /// Starts at -1 until a page index is set. The setter notifies the same way as
        /// PointerOffset.
        /// </summary>
        int page_index = -1;
        public int PageIndex
        {
            get { return page_index; }
            set
            {
                page_index = value;
                SetProperty(ref page_index, value);
                UpdateProperty(ref page_index, page_index);
            }
        }

        /// <summary>
        /// Public field: replacing it directly skips the notice that the RegisterList setter
        /// raises.
        /// </summary>
        public ObservableCollection<RegisterEntry> _RegisterList = new ObservableCollection<RegisterEntry>();
        
        
        public ObservableCollection<RegisterEntry> RegisterList
        {
            get { return _RegisterList; }
            set
            {
                SetProperty(ref _RegisterList, value);
            }
        }

        /// <summary>
        /// One row of the table. Name, address and value are held as text, while Index and
        /// RegisterLen are ints supplied by the creator. Every setter raises PropertyChanged on
        /// each assignment, and the constructor sets all five fields without any notice.
        /// </summary>
        public class RegisterEntry : System.ComponentModel.INotifyPropertyChanged
        {
            string register_name;
            string register_address;
            string register_value;
            int register_len;
            int idx;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public RegisterEntry(int _idx,string _name, string _address, string _value, int _len)
            {
                register_name = _name;
                register_address = _address;
                register_value = _value;
                register_len = _len;
                idx = _idx;
            }

            public string RegisterName
            {
                get { return register_name; }
                set { register_name = value; OnPropertyChanged("RegisterName"); }
            }
            public int RegisterLen
            {
                get { return register_len; }
                set { register_len = value; OnPropertyChanged("RegisterLen"); }
            }
            public int Index
            {
                get { return idx; }
                set { idx = value; OnPropertyChanged("Index"); }
            }
            public string RegisterValue
            {
                get { return register_value; }
                set { register_value = value; OnPropertyChanged("RegisterValue"); }
            }
            public string RegisterAddress
            {
                get { return register_address; }
                set { register_address = value; OnPropertyChanged("RegisterAddress"); }
            }

            public void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

        }

    }
}
