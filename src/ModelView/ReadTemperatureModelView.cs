/*
 * Holds the read view's settings: a CTBits value stored through SetProperty, and a fixed list of
 * read intervals whose keys are milliseconds, running from 10000 for "10 sec" down to 500 for "500
 * ms".
 */
using System.Collections.Generic;


namespace I3CHub.ModelView
{
    class ReadTemperatureModelView : ViewModelBase
    {
        private readonly KeyValuePair<int, string>[] _uiReadTimeSettings = new KeyValuePair<int, string>[] {
            new KeyValuePair<int, string>(10000, "10 sec"),
            new KeyValuePair<int, string>(1000, "1 sec"),
            new KeyValuePair<int, string>(500, "500 ms")};

        int _CTBits;
        public int CTBits
        {
            get => _CTBits;
            set
            {
                SetProperty(ref _CTBits, value);
            }
        }

        public KeyValuePair<int, string>[] UiReadTimeSettings
        {
            get
            {
                return _uiReadTimeSettings;
            }
        }
    }
}
