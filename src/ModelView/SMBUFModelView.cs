/*
 * Three mode options, and a callback that receives a selection as an int.
 */
namespace I3CHub.ModelView
{
    public enum TPModeOptions
    {
        TP_MODE_I3C,
        TP_MODE_SMBUS,
        TP_MODE_IOMODE
    };

    internal interface SMBUFPageTpUpdate
    {
        void TPSelectionUpdated(int tp);
    }
}
