/*
 * Two parameterless notifications: a sensor update, and setting a dynamic address.
 */
namespace I3CHub
{
    internal interface GlobalControlsNotifiations
    {
       void SensorUpdated();
       void SetDynamicAddress();

    }
}
