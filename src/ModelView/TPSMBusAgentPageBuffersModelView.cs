/*
 * Holds the selected TP id and a page register pointer, and passes each TpId set on to the
 * SMBUFPageTpUpdate object given to the constructor.
 */
namespace I3CHub.ModelView
{
    class TPSMBusAgentPageBuffersModelView : ViewModelBase
    {
        int tpId = 0;
        public int TpId
        {
            get { return tpId; }
            set
            {
                // SetProperty notifies only on a change, then UpdateProperty notifies again
                // unconditionally. TPSelectionUpdated is called even when the id is unchanged.
                SetProperty(ref tpId, value);
                tpId = value;
                UpdateProperty(ref tpId, tpId);
                SMBPageTpObj.TPSelectionUpdated(tpId);
            }
        }
        byte pageRegistersPointer = 0x10;
        public byte PageRegistersPointer
        {
            get { return pageRegistersPointer; }
            set
            {
                SetProperty(ref pageRegistersPointer, value);
                pageRegistersPointer = value; 
                // The notice raised here is for TpId. This property's own notice comes from
                // SetProperty, and only on a change.
                UpdateProperty(ref tpId, tpId, "TpId");
            }
        }

        private SMBUFPageTpUpdate SMBPageTpObj;

        public TPSMBusAgentPageBuffersModelView(SMBUFPageTpUpdate _SMBPageTpObj)
        {
            SMBPageTpObj = _SMBPageTpObj;
        }
    }
}
