namespace I3CHub.ModelView
{
    /// <summary>
    /// Pin settings of one target port in IO mode. IOSCL and IOSDA are 0 to read the pin and 1 to
    /// drive it; SCLVal and SDAVal hold the level read or to drive.
    /// </summary>
    class P3H2840TPIOModeModelView : ViewModelBase
    {
        int tpId;
        int ioscl;
        int iosda;
        bool sclVal;
        bool sdaVal;

        public int TpId { get => tpId; set => SetProperty(ref tpId, value); }
        public int IOSCL { get => ioscl; set => SetProperty(ref ioscl, value); }
        public int IOSDA { get => iosda; set => SetProperty(ref iosda, value); }
        public bool SCLVal { get => sclVal; set => SetProperty(ref sclVal, value); }
        public bool SDAVal { get => sdaVal; set => SetProperty(ref sdaVal, value); }
    }
}
