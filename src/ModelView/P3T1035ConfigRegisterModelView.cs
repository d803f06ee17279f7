/*
 * Keeps one configuration byte in step across three editable forms: six bit-field properties, the
 * byte with its hex text, and eight Bit objects in an observable collection mirrored by an int
 * array. Field setters go through UpdateConfigRegister, ConfRegisterVal and ConfRegisterHex go
 * through UpdateConfigBits, and a Bit's setter copies the collection into the array and re-splits
 * the byte. Each path writes the other forms' backing fields directly and then passes them to
 * UpdateProperty, so no setter re-enters another's recompute chain. InitBitCollection must have
 * filled the eight Bit entries before any path reaches ArrayToCollection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace I3CHub.ModelView
{
    class P3T1035ConfigRegisterModelView : ViewModelBase
    {

        private readonly KeyValuePair<int, string>[] _faultSettings = new KeyValuePair<int, string>[] {
            new KeyValuePair<int, string>(0, "Shoutdown Mode"),
            new KeyValuePair<int, string>(1, "One-Shot Mode"),
            new KeyValuePair<int, string>(2, "Continuous Conversion") };

        /// <summary>
        /// Both lists pair a stored number with its display text; here the keys run 0 to 3, which
        /// fits in two bits.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _conversionTimeSettings = new KeyValuePair<int, string>[] {
            new KeyValuePair<int, string>(0, "0.25 Hz"),
            new KeyValuePair<int, string>(1, "1 Hz"),
            new KeyValuePair<int, string>(2, "4 Hz"),
            new KeyValuePair<int, string>(3, "8 Hz")};

        /// <summary>
        /// Backing fields for the six register fields. Each setter rebuilds the byte from them, and
        /// computeConfBits overwrites all six whenever the byte changes.
        /// </summary>
        private int _CRBits = 0;
        private int _LCBit = 0;
        private int _FLBit = 0;
        private int _FHBit = 0;
        private int _SDMBits = 0;
        private int _IDBit = 0;

        private byte _ConfRegisterVal = 0x00;
        private string _ConfRegisterHex = "0x00";

        /// <summary>
        /// One int per register bit, with index 0 as the least significant; it mirrors
        /// RegisterBitsCollection entry by entry.
        /// </summary>
        private int[] _registerBits = new int[8];

        /// <summary>
        /// Wraps one register bit for binding and keeps a reference to its owner, so editing a
        /// single bit re-derives the owner's byte, hex text and fields.
        /// </summary>
        public class Bit : System.ComponentModel.INotifyPropertyChanged
        {
            P3T1035ConfigRegisterModelView _pc;
            public Bit( P3T1035ConfigRegisterModelView __pc)
            {
                _pc = __pc;
            }
            /// <summary>
            /// Public so that ArrayToCollection can set it without going through the bit setter,
            /// which would otherwise recompute the whole byte from a partly copied collection on
            /// each of the eight assignments.
            /// </summary>
            public int _bit;
            public int bit { get =>  _bit; 
                set
                {
                    this._bit = value;
                    // The whole collection is copied first because computeFromBitByBit reads only
                    // the array. For example, turning on bit 2 of 0x00 gives 0x04, after which
                    // computeConfBits sets LCBit to 1.
                    _pc.CollectionToArray();
                    _pc._ConfRegisterVal = _pc.computeFromBitByBit();
                    _pc.computeConfBits();
                    _pc._ConfRegisterHex = GeneralConfigurations.HexPrefix + _pc.ConfRegisterVal.ToString("X");

                    _pc.UpdateProperty(ref _pc._ConfRegisterVal, _pc._ConfRegisterVal, "ConfRegisterVal");
                    _pc.UpdateProperty(ref _pc._ConfRegisterHex, _pc._ConfRegisterHex, "ConfRegisterHex");

                    OnPropertyChanged("bit");
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public int LCBit
        {
            get => _LCBit; set
            {
                SetProperty(ref _LCBit, value);
                UpdateConfigRegister();
            }
        }
        public int FLBit { get => _FLBit; set
            {
                SetProperty(ref _FLBit, value);
                UpdateConfigRegister();
            }
        }
        public int FHBit { get => _FHBit; set
            {
                SetProperty(ref _FHBit, value);
                UpdateConfigRegister();
            }
        }
        public int IDBit { get => _IDBit; set
            {
                SetProperty(ref _IDBit, value);
                UpdateConfigRegister();
            }
        }

        public byte ConfRegisterVal
        {
            get => _ConfRegisterVal;
            set
            {
                SetProperty(ref _ConfRegisterVal, value);
                UpdateConfigBits();
                _ConfRegisterHex = GeneralConfigurations.HexPrefix + _ConfRegisterVal.ToString("X");
            }
        }

        public string ConfRegisterHex
        {
            get => (_ConfRegisterHex);
            set
            {
                SetProperty(ref _ConfRegisterHex, value);
                // Parsing runs first so that UpdateConfigBits splits the new byte. If parsing
                // fails, the old byte is kept and UpdateConfigBits rewrites the hex text from it,
                // which replaces the invalid text.
                computeConfRegisterFromHex( );
                UpdateConfigBits();
            }
        }

        public int SDMBits { get => _SDMBits; set
            {
                SetProperty(ref _SDMBits, value);
                UpdateConfigRegister();
            }
        }

        public int CRBits { get => _CRBits; set
            {
                SetProperty(ref _CRBits, value);
                UpdateConfigRegister();
            }
        }

        /// <summary>
        /// Packs SDM into bits 0–1, LC into 2, FL into 3, FH into 4, CR into 5–6 and ID into 7. For
        /// example, SDMBits 2, LCBit 1 and CRBits 3 give 2 + 4 + 96 = 0x66. A value wider than its
        /// field carries into the next field, and the sum is truncated to a byte.
        /// </summary>
        int computeConfRegister()
        {
            byte r = 0;
            r = (byte)(SDMBits + (LCBit << 2) + (FLBit << 3) + (FHBit << 4) + ( CRBits << 5) + (IDBit << 7));
            buildRegisterBits(r);
            return r;
        }

        void computeConfRegisterFromHex()
        {
            string hexStr = _ConfRegisterHex;
            int pos = hexStr.IndexOf("0x");
            if (pos >= 0)
                pos += 2;
            else
                pos = 0;
            string hexStrA = hexStr.Substring(pos);
            uint register;
            if( uint.TryParse(hexStrA, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out register))
            {
                // The cast keeps only the low eight bits, so "0x1A5" becomes 0xA5.
                _ConfRegisterVal = (byte)register;
            }
        }   

        void UpdateConfigBits()
        {
            // The six fields cover all eight bits, so the byte rebuilt from them equals the byte
            // that was split.
            _ConfRegisterVal = computeConfBits();
            buildRegisterBits(_ConfRegisterVal);
            ArrayToCollection();
            _ConfRegisterHex = GeneralConfigurations.HexPrefix + ConfRegisterVal.ToString("X");

            UpdateProperty(ref _ConfRegisterVal, _ConfRegisterVal, "ConfRegisterVal");
            UpdateProperty(ref _ConfRegisterHex, _ConfRegisterHex, "ConfRegisterHex");
        }

        /// <summary>
        /// computeConfRegister has already refilled the array, so only the collection still needs
        /// copying before the hex text is rebuilt.
        /// </summary>
        void UpdateConfigRegister()
        {
            _ConfRegisterVal = (byte)computeConfRegister();
            ArrayToCollection();
            _ConfRegisterHex = GeneralConfigurations.HexPrefix + ConfRegisterVal.ToString("X");

            UpdateProperty(ref _ConfRegisterVal, _ConfRegisterVal, "ConfRegisterVal");
            UpdateProperty(ref _ConfRegisterHex, _ConfRegisterHex, "ConfRegisterHex");
        }

        public KeyValuePair<int, string>[] FaultSettings
        {
            get
            {
                return _faultSettings;
            }
        }

        public KeyValuePair<int, string>[] ConversionTimeSettings
        {
            get
            {
                return _conversionTimeSettings;
            }
        }

        /// <summary>
        /// Splits _ConfRegisterVal into the fields and reassembles it. For example, 0xA5 gives
        /// SDMBits 1, LCBit 1, FLBit 0, FHBit 0, CRBits 1 (0xA5 &gt;&gt; 5 = 5, masked to 1) and
        /// IDBit 1, and it reassembles to 0xA5.
        /// </summary>
        byte computeConfBits()
        {
            _SDMBits = (_ConfRegisterVal & 0x03);
            _LCBit = (_ConfRegisterVal >> 2) & 0x01;
            _FLBit = (_ConfRegisterVal >> 3) & 0x01;
            _FHBit = (_ConfRegisterVal >> 4) & 0x01;
            _CRBits = (_ConfRegisterVal >> 5) & 0x03;
            _IDBit = (_ConfRegisterVal >> 7) & 0x01;

            byte r = (byte)((IDBit << 7) + (CRBits << 5) + (FHBit << 4) + (FLBit << 3) + (LCBit << 2) + SDMBits);

            UpdateProperty(ref _SDMBits, _SDMBits, "SDMBits");
            UpdateProperty(ref _LCBit, _LCBit, "LCBit");
            UpdateProperty(ref _CRBits, _CRBits, "CRBits");
            UpdateProperty(ref _FLBit, _FLBit, "FLBit");
            UpdateProperty(ref _FHBit, _FHBit, "FHBit");
            UpdateProperty(ref _IDBit, _IDBit, "IDBit");

            return r;
        }

        public int[] RegisterBits
        {
            get
            {
                return _registerBits;
            }
            set
            {
                SetProperty(ref _registerBits, value);
            }
        }

        /// <summary>
        /// Each entry is expected to be 0 or 1; a 2 at index 0 adds the same amount as a 1 at index
        /// 1.
        /// </summary>
        public byte computeFromBitByBit( )
        {
            byte r = 0x00;
            r += (byte)(0x00  +  (byte)(_registerBits[ 7] << 7) +
                                 (byte)(_registerBits[ 6] << 6) +
                                 (byte)(_registerBits[ 5] << 5) +
                                 (byte)(_registerBits[ 4] << 4) +
                                 (byte)(_registerBits[ 3] << 3) +
                                 (byte)(_registerBits[ 2] << 2) +
                                 (byte)(_registerBits[ 1] << 1) +
                                (byte) (_registerBits[ 0]));

            return r;
        }

        void buildRegisterBits(byte register)
        {
            _registerBits[ 7] = (register >> 7) & 0x01;
            _registerBits[6] = (register >> 6) & 0x01;
            _registerBits[5] = (register >> 5) & 0x01;
            _registerBits[4] = (register >> 4) & 0x01;
            _registerBits[3] = (register >> 3) & 0x01;
            _registerBits[2] = (register >> 2) & 0x01;
            _registerBits[1] = (register >> 1) & 0x01;
            _registerBits[0] = (register) & 0x01;
        }

        /// <summary>
        /// Must run once before any path reaches ArrayToCollection, which indexes entries 0 to 7. A
        /// second call would leave sixteen entries, more than CollectionToArray can copy into the
        /// eight-slot array.
        /// </summary>
        public void InitBitCollection()
        {
            for (int i = 0; i < 8; i++)
            {
                _RegisterBitsCollection.Add(new Bit(this));
            }
        }

        public ObservableCollection<Bit> _RegisterBitsCollection = new ObservableCollection<Bit>();
        public ObservableCollection<Bit> RegisterBitsCollection
        {
            get
            {
                return _RegisterBitsCollection;
            }
            set
            {
                SetProperty(ref _RegisterBitsCollection, value);
            }
        }

        public void CollectionToArray()
        {
            int i = 0;
            foreach (var p in RegisterBitsCollection)
            {
                _registerBits[i] =  p.bit;
                i++;
            }
        }

        public void ArrayToCollection()
        {
            int i = 0;
            foreach(var p in _registerBits)
            {
                RegisterBitsCollection[i]._bit = p;
                RegisterBitsCollection[i].OnPropertyChanged("bit");
                i++;
            }
        }
    }
}
