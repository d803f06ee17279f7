/*
 * Holds selection state for the view: a fixed list of four speed choices, a Tpmode value, a TpId
 * and a PagePointer byte. Setting PagePointer also copies its value into tpId, while setting TpId
 * leaves PagePointer as it is.
 */
using System.Collections.Generic;

namespace I3CHub.ModelView
{
    class P3H2840TPModelView : ViewModelBase
    {
        /// <summary>
        /// Keys 0 to 3 are the stored selections, and the strings are only display text.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _speedFrequencies = new KeyValuePair<int, string>[] {
            new KeyValuePair<int, string>(0, "100 KHz"),
            new KeyValuePair<int, string>(1, "200 KHz"),
            new KeyValuePair<int, string>(2, "400 KHz"),
            new KeyValuePair<int, string>(3, "1 MHz")};

        int tpId;
        TPModeOptions tpmode;
        public KeyValuePair<int, string>[] SpeedFrequencies
        {
            get
            {
                return _speedFrequencies;
            }
        }

        byte pagePointer;

        public byte PagePointer
        {
            get => pagePointer;
            set
            {
                SetProperty(ref pagePointer, value);
                // Written straight to the field, so the TpId setter and its notification do not
                // run here.
                tpId = value;
                UpdateProperty(ref pagePointer, pagePointer, "PagePointer");

            }
        }


        public TPModeOptions Tpmode { get => tpmode; set => tpmode = value; }
        public int TpId
        {
            get => tpId;
            set
            {
                SetProperty(ref tpId, value);

                tpId = value;
                UpdateProperty(ref tpId, tpId, "TpId");
            }
        }
    }
}
