/*
 * Keeps a 16-bit configuration register in step across four views: the raw value, its hex text,
 * the named fields and sixteen Bit items backed by _registerBits. Field setters go through
 * UpdateConfigRegister, which packs the fields into the value and splits it into bits. The value
 * and hex setters go through UpdateConfigBits, which unpacks the fields first. Setting one Bit
 * rebuilds the value from all sixteen items. Each path writes backing fields directly and then
 * calls UpdateProperty, so no setter is re-entered. InitBitCollection must run before any of these
 * paths, because they index the collection by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Ink;

namespace I3CHub.ModelView
{
    class P3T1108UKConfigRegisterModelView : ViewModelBase
    {
        /// <summary>
        /// Index i holds bit i of the register, with index 0 as the least significant bit. Each
        /// entry is expected to be 0 or 1, because computeFromBitByBit adds the shifted entries
        /// without masking them.
        /// </summary>
        private int[] _registerBits = new int[16];
        KeyValuePair<int, string>[] _functionalModesSettings = new KeyValuePair<int, string>[]
            {
                new KeyValuePair<int, string>(0, "Shutdown"),
                new KeyValuePair<int, string>(1, "One-Shot"),
                new KeyValuePair<int, string>(2, "Continuous Conversion"),
            };
        /// <summary>
        /// Key 3 is labelled 4 ºC, so the key is a code and not the hysteresis in degrees.
        /// </summary>
        KeyValuePair<int, string>[] _hysteresisControlSetting = new KeyValuePair<int, string>[]
            {
                new KeyValuePair<int, string>(0, "0 ºC"),
                new KeyValuePair<int, string>(1, "1 ºC"),
                new KeyValuePair<int, string>(2, "2 ºC"),
                new KeyValuePair<int, string>(3, "4 ºC"),
            };
        KeyValuePair<int, string>[] _conversionRateSettings = new KeyValuePair<int, string>[]
           {
                new KeyValuePair<int, string>(0, "0.25 Hz"),
                new KeyValuePair<int, string>(1, "1 Hz"),
                new KeyValuePair<int, string>(2, "4 Hz"),
                new KeyValuePair<int, string>(3, "16 Hz"),
           };
        public ObservableCollection<Bit> _RegisterBitsCollection = new ObservableCollection<Bit>();
        private int _IDBit;
        private int _TMBit;
        private int _CRBits;
        private int _FMBits;
        private int _POLBit;
        private int _HYSBits;
        private int _FHBit;
        private int _FLBit;
        /// <summary>
        /// After UpdateConfigBits, bits 0–3 and 6 of this value are zero, because computeConfBits
        /// repacks it from the named fields only. The Bit path keeps those bits.
        /// </summary>
        private ushort _ConfRegisterVal;
        private string _ConfRegisterHex;

        /// <summary>
        /// Uses the _registerBits array, not the Bit items, as its source, so a caller must fill
        /// RegisterBits first. UpdateConfigBits then refreshes the fields, the hex text and the
        /// collection, and drops bits 0–3 and 6 from the value.
        /// </summary>
        internal void UpdateAllByBitByBit()
        {
            _ConfRegisterVal = computeFromBitByBit();
            UpdateConfigBits();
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
        /// Like the other field setters, this stores the value and then repacks the whole register,
        /// so the value, the hex text and the bits follow the change.
        /// </summary>
        public int IDBit
        {
            get
            {
                return _IDBit;
            }
            set
            {
                SetProperty(ref _IDBit, value);
                UpdateConfigRegister();
            }
        }

        public int FHBit
        {
            get
            {
                return _FHBit;
            }
            set
            {
                SetProperty(ref _FHBit, value);
                UpdateConfigRegister();
            }
        }

        public int FLBit
        {
            get
            {
                return _FLBit;
            }
            set
            {
                SetProperty(ref _FLBit, value);
                UpdateConfigRegister();
            }
        }

        public int CRBits
        {
            get
            {
                return _CRBits;
            }
            set
            {
                SetProperty(ref _CRBits, value);
                UpdateConfigRegister();
            }
        }

        public KeyValuePair<int, string>[] ConversionRateSettings
        {
            get
            {
                return _conversionRateSettings;
            }
        }

        public int TMBit
        {
            get
            {
                return _TMBit;
            }
            set
            {
                SetProperty(ref _TMBit, value);
                UpdateConfigRegister();
            }
        }
        public int POLBit
        {
            get
            {
                return _POLBit;
            }
            set
            {
                SetProperty(ref _POLBit, value);
                UpdateConfigRegister();
            }
        }

        /// <summary>
        /// Unpacks the new value into fields and bits. For example, 0x00FF gives POL 1 and HYS 3
        /// and is stored back as 0x00B0, because bits 0–3 and 6 belong to no field.
        /// </summary>
        public ushort ConfRegisterVal
        {
            get
            {
                return _ConfRegisterVal;
            }
            set
            {
                SetProperty(ref _ConfRegisterVal, value);
                UpdateConfigBits();
                _ConfRegisterHex = GeneralConfigurations.HexPrefix + _ConfRegisterVal.ToString("X");
            }
        }

        /// <summary>
        /// The typed text is stored first so that computeConfRegisterFromHex can read it.
        /// UpdateConfigBits then replaces it with HexPrefix plus the uppercase value, so "0x1a0"
        /// becomes HexPrefix + "1A0". Text that fails to parse reverts to the previous value's hex.
        /// </summary>
        public string ConfRegisterHex
        {
            get
            {
                return _ConfRegisterHex;
            }
            set
            {
                SetProperty(ref _ConfRegisterHex, value);
                computeConfRegisterFromHex();
                UpdateConfigBits();
            }
        }

        public int FMBits
        {
            get
            {
                return _FMBits;
            }
            set
            {
                SetProperty(ref _FMBits, value);
                UpdateConfigRegister();
            }
        }
        public int HYSBits
        {
            get
            {
                return _HYSBits;
            }
            set
            {
                SetProperty(ref _HYSBits, value);
                UpdateConfigRegister();
            }
        }

        /// <summary>
        /// Packs the fields by shift-and-add: ID at bit 15, CR at 13–14, FH at 12, FL at 11, TM at
        /// 10, FM at 8–9, POL at 7 and HYS at 4–5. Values are not masked, so each is expected to
        /// fit its width. The method also refreshes _registerBits, which UpdateConfigRegister needs
        /// before it calls ArrayToCollection.
        /// </summary>
        ushort computeConfRegister()
        {
            ushort _reg = 0;
            _reg = (ushort)((IDBit << 15) + (CRBits << 13) + (FHBit << 12) + (FLBit << 11) + (TMBit << 10) + (FMBits << 8) + (POLBit << 7) + (HYSBits << 4));
            buildRegisterBits(_reg);
            return _reg;
        }

        /// <summary>
        /// Drops everything up to and including the first lowercase "0x" and parses the rest as
        /// hex. If parsing fails, it returns and _ConfRegisterVal is unchanged. The ushort cast
        /// keeps only the low 16 bits, so "12345" gives 0x2345.
        /// </summary>
        void computeConfRegisterFromHex()
        {
            string h = _ConfRegisterHex;
            int startPos = h.IndexOf("0x");
            if (startPos >= 0)
                startPos += 2;
            else
                startPos = 0;
            string sub = h.Substring(startPos);
            uint r = 0;
            if (! uint.TryParse(sub, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out r))
                return;
            _ConfRegisterVal = (ushort)r;
        }


        /// <summary>
        /// Unpacks _ConfRegisterVal into the backing fields and returns a value repacked from them,
        /// so the result has no bits 0–3 or 6. The fields are written directly so that their
        /// setters' UpdateConfigRegister calls don't run partway through the unpacking.
        /// </summary>
        ushort computeConfBits() // load register bits from register
        {
            _IDBit = (_ConfRegisterVal >> 15) & 0x01;
            _CRBits = (_ConfRegisterVal >> 13) & 0x03;
            _TMBit = (_ConfRegisterVal >> 10) & 0x01;
            _FMBits = (_ConfRegisterVal >> 8) & 0x03;
            _POLBit = (_ConfRegisterVal >> 7) & 0x01;
            _HYSBits = (_ConfRegisterVal >> 4) & 0x03;
            _FHBit = (_ConfRegisterVal >> 12) & 0x01;
            _FLBit = (_ConfRegisterVal >> 11) & 0x01;

            ushort _reg = (ushort)((IDBit << 15) + (CRBits << 13) + (FHBit << 12) + (FLBit << 11) + (TMBit << 10) + (FMBits << 8) +
                                (POLBit << 7) + (HYSBits << 4));
            UpdateProperty(ref _IDBit, _IDBit, "IDBit");
            UpdateProperty(ref _CRBits, _CRBits, "CRBits");
            UpdateProperty(ref _TMBit, _TMBit, "TMBit");
            UpdateProperty(ref _FMBits, _FMBits, "FMBits");
            UpdateProperty(ref _POLBit, _POLBit, "POLBit");
            UpdateProperty(ref _HYSBits, _HYSBits, "HYSBits");
            UpdateProperty(ref _FHBit, _FHBit, "FHBit");
            UpdateProperty(ref _FLBit, _FLBit, "FLBit");
            return _reg;
        }

        /// <summary>
        /// Rebuilds the value from _registerBits, including bits that belong to no named field. For
        /// example, with entries 7 and 4 set the result is 0x0090.
        /// </summary>
        public ushort computeFromBitByBit()
        {
            return (ushort)((ushort)(_registerBits[15] << 15)
              + (ushort)(_registerBits[14] << 14)
              + (ushort)(_registerBits[13] << 13)
              + (ushort)(_registerBits[12] << 12)
              + (ushort)(_registerBits[11] << 11)
              + (ushort)(_registerBits[10] << 10)
              + (ushort)(_registerBits[9] << 9)
              + (ushort)(_registerBits[8] << 8)
              + (ushort)(_registerBits[7] << 7)
              + (ushort)(_registerBits[6] << 6)
              + (ushort)(_registerBits[5] << 5)
              + (ushort)(_registerBits[4] << 4)
              + (ushort)(_registerBits[3] << 3)
              + (ushort)(_registerBits[2] << 2)
              + (ushort)(_registerBits[1] << 1)
              + (_registerBits[0]));
        }

        private void buildRegisterBits(ushort register)
        {
            _registerBits[15] = (register >> 15) & 0x01;
            _registerBits[14] = (register >> 14) & 0x01;
            _registerBits[13] = (register >> 13) & 0x01;
            _registerBits[12] = (register >> 12) & 0x01;
            _registerBits[11] = (register >> 11) & 0x01;
            _registerBits[10] = (register >> 10) & 0x01;
            _registerBits[9] = (register >> 9) & 0x01;
            _registerBits[8] = (register >> 8) & 0x01;
            _registerBits[7] = (register >> 7) & 0x01;
            _registerBits[6] = (register >> 6) & 0x01;
            _registerBits[5] = (register >> 5) & 0x01;
            _registerBits[4] = (register >> 4) & 0x01;
            _registerBits[3] = (register >> 3) & 0x01;
            _registerBits[2] = (register >> 2) & 0x01;
            _registerBits[1] = (register >> 1) & 0x01;
            _registerBits[0] = (register & 0x01);
        }

        /// <summary>
        /// Field-to-register path. computeConfRegister refreshes both the value and _registerBits,
        /// so ArrayToCollection can copy the bits to the items next. The hex text is then rebuilt
        /// from the new value.
        /// </summary>
        private void UpdateConfigRegister() // load register from bits
        {
            _ConfRegisterVal = (computeConfRegister());
            ArrayToCollection();
            _ConfRegisterHex = GeneralConfigurations.HexPrefix + ConfRegisterVal.ToString("X");
            UpdateProperty(ref _ConfRegisterVal, _ConfRegisterVal, "ConfRegisterVal");
            UpdateProperty(ref _ConfRegisterHex, _ConfRegisterHex, "ConfRegisterHex");
        }

        /// <summary>
        /// Register-to-field path. computeConfBits must run first, because it sets the fields and
        /// returns the masked value that buildRegisterBits then splits, which keeps the bits and
        /// the value in agreement.
        /// </summary>
        private void UpdateConfigBits()
        {
            _ConfRegisterVal = computeConfBits();
            buildRegisterBits(_ConfRegisterVal);
            ArrayToCollection();
            _ConfRegisterHex = GeneralConfigurations.HexPrefix + ConfRegisterVal.ToString("X");
            UpdateProperty(ref _ConfRegisterVal, _ConfRegisterVal, "ConfRegisterVal");
            UpdateProperty(ref _ConfRegisterHex, _ConfRegisterHex, "ConfRegisterHex");
        }

        public KeyValuePair<int, string>[] FunctionalModesSettings
        {
            get
            {
                return _functionalModesSettings;
            }
        }
        public KeyValuePair<int, string>[] HysteresisControlSettings
        {
            get
            {
                return _hysteresisControlSetting;
            }
        }
        /// <summary>
        /// Call this once, before any setter runs. ArrayToCollection indexes sixteen items, and a
        /// second call would give CollectionToArray more items than _registerBits has slots.
        /// </summary>
        public void InitBitCollection()
        {
            for (int i = 0; i < 16; i++)
                _RegisterBitsCollection.Add(new Bit(this));
        }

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

        /// <summary>
        /// One bindable register bit. It keeps a back-reference so that a change to any single item
        /// can rebuild the register from the whole collection.
        /// </summary>
        public class Bit : INotifyPropertyChanged
        {
            P3T1108UKConfigRegisterModelView _pc;
            public int _bit;

            public Bit(P3T1108UKConfigRegisterModelView __pc)
            {
                _pc = __pc;
            }
            public int bit   // This is the actual data
            {
                get { return _bit; }
                // Copies every item into the array and rebuilds the full value, keeping bits 0–3
                // and 6. It calls computeConfBits only to refresh the fields and discards that
                // method's masked result. The other items are not rewritten.
                set
                {
                    _bit = value;
                    _pc.CollectionToArray();
                    _pc._ConfRegisterVal = _pc.computeFromBitByBit();
                    _pc.computeConfBits();
                    _pc._ConfRegisterHex = GeneralConfigurations.HexPrefix + _pc.ConfRegisterVal.ToString("X");
                    _pc.UpdateProperty(ref _pc._ConfRegisterVal, _pc._ConfRegisterVal, "ConfRegisterVal");
                    _pc.UpdateProperty(ref _pc._ConfRegisterHex, _pc._ConfRegisterHex, "ConfRegisterHex");
                    OnPropertyChanged("bit");
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        public void CollectionToArray()
        {
            int i = 0;
            foreach (Bit b in RegisterBitsCollection)
            {
                _registerBits[i] = b.bit;
                i++;
            }
        }
        /// <summary>
        /// Writes _bit rather than bit, because the setter would call CollectionToArray partway
        /// through the loop and copy not-yet-updated items back over the array. The change
        /// notification is raised by hand instead.
        /// </summary>
        public void ArrayToCollection()
        {
            int i = 0;
            foreach (int b in _registerBits)
            {
                RegisterBitsCollection[i]._bit = b;
                RegisterBitsCollection[i].OnPropertyChanged("bit");
                i++;
            }
        }


    }

}
