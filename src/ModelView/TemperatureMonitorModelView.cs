/*
 * Holds one Temperature string for display, stored through ViewModelBase's SetProperty when set.
 */
namespace I3CHub.ModelView
{
    class TemperatureMonitorModelView : ViewModelBase
    {
        string _temperature;
        public string Temperature
        {
            get => _temperature;
            set
            {
                SetProperty(ref _temperature, value);
            }
        }
    }
}
