/*
 * Holds a target port's mode in a single private field with no accessors.
 */
namespace I3CHub.Devices
{
    public class TargetPort
    {
        ModelView.TPModeOptions mode;
    }
}
