/*
 * Keeps an 8-bit configuration register in step across its raw value, its hex text, six named
 * fields and eight Bit items backed by _registerBits. Field setters repack the register through
 * UpdateConfigRegister, and the value and hex setters unpack it through UpdateConfigBits. Setting
 * one Bit rebuilds the value from all eight items. The fields cover every bit, so a value comes
 * back unchanged after unpacking and repacking. InitBitCollection must run before any setter,
 * because the update paths index the collection by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Ink;

namespace I3CHub.ModelView
{
    class P3T1175ConfigRegisterModelView : ViewModelBase
    {
        /// <summary>
        /// The keys are codes, not counts: key 3 is labelled six consecutive faults.
        /// </summary>
        KeyValuePair<int, string>[] _faultSettings = new KeyValuePair<int, string>[]
                {
                    new KeyValuePair<int, string>(0, "1 consecutive faults"),
                    new KeyValuePair<int, string>(1, "2 consecutive faults"),
                    new KeyValuePair<int, string>(2, "4 consecutive faults"),
                    new KeyValuePair<int, string>(3, "6 consecutive faults"),
                };
    /// <summary>
    /// Each key step doubles the labelled time, from 27.5 ms at key 0 to 220 ms at key 3.
    /// </summary>
    KeyValuePair<int, string>[] _conversionTimeSettings = new KeyValuePair<int, string>[]
           {
                    new KeyValuePair<int, string>(0, "27.5 ms"),
                    new KeyValuePair<int, string>(1, "55 ms"),
                    new KeyValuePair<int, string>(2, "110 ms"),
                    new KeyValuePair<int, string>(3, "220 ms"),
           };
        /// <summary>
        /// Index i holds bit i, with index 0 as the least significant bit. Entries are expected to
        /// be 0 or 1.
        /// </summary>
        private int[] _registerBits = new int[8];
        public ObservableCollection<Bit> _RegisterBitsCollection = new ObservableCollection<Bit>();

        private int _SDBit;
        private int _TMBit;
        private int _POLBit;
        private int _OSBit;
        private int _FQBits;
        private int _CTBits;
        private byte _ConfRegisterVal;
        private string _ConfRegisterHex;

        public int SDBit
        {
            get
            {
                return _SDBit;
            }
            set
            {
                SetProperty(ref _SDBit, value);
                UpdateConfigRegister();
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

        public int OSBit
        {
            get
            {
                return _OSBit;
            }
            set
            {
                SetProperty(ref _OSBit, value);
                UpdateConfigRegister();
            }
        }
        /// <summary>
        /// Unpacks the new value into fields and bits. For example, 0x7A gives TM 1, FQ 3, CT 3 and
        /// every other field 0, and it repacks to 0x7A.
        /// </summary>
        public byte ConfRegisterVal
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
        /// The typed text is stored first so that the parser can read it. UpdateConfigBits then
        /// overwrites it with HexPrefix plus the uppercase value, and text that fails to parse
        /// falls back to the previous value's hex.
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

        public int FQBits
        {
            get
            {
                return _FQBits;
            }
            set
            {
                SetProperty(ref _FQBits, value);
                UpdateConfigRegister();
            }
        }
        public int CTBits
        {
            get
            {
                return _CTBits;
            }
            set
            {
                SetProperty(ref _CTBits, value);
                UpdateConfigRegister();
            }
        }

        /// <summary>
        /// Packs the fields with SD at bit 0, TM at 1, POL at 2, FQ at 3–4, CT at 5–6 and OS at 7.
        /// Values are not masked, so each is expected to fit its width. The method returns an int,
        /// which UpdateConfigRegister narrows to a byte. It also refreshes _registerBits for the
        /// ArrayToCollection call that follows.
        /// </summary>
        int computeConfRegister()
        {
            byte _reg = 0;
            _reg = (byte)(SDBit + (TMBit << 1) + (POLBit << 2) + (FQBits << 3) + (CTBits << 5) + (OSBit << 7));
            buildRegisterBits(_reg);

            return _reg;
        }

        /// <summary>
        /// Skips past the first lowercase "0x" and parses the rest as hex. If parsing fails, the
        /// value is left untouched. The byte cast keeps only the low eight bits, so "0x1FF" becomes
        /// 0xFF.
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
            _ConfRegisterVal = (byte)r;
        }

        /// <summary>
        /// computeConfBits runs first, so the fields are set and its repacked value feeds
        /// buildRegisterBits. The hex text is rebuilt last, from the final value.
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
        /// <summary>
        /// Field-to-register path. computeConfRegister has already split the new value into
        /// _registerBits, which ArrayToCollection then copies to the Bit items.
        /// </summary>
        private void UpdateConfigRegister()
        {
            _ConfRegisterVal = (byte)(computeConfRegister());
            ArrayToCollection();
            _ConfRegisterHex =  GeneralConfigurations.HexPrefix + ConfRegisterVal.ToString("X");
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
        /// Writes the backing fields directly so that their setters don't repack the register
        /// partway through the unpacking, then calls UpdateProperty for each one. The returned
        /// byte, rebuilt from the fields, equals the input because every bit belongs to a field.
        /// </summary>
        byte computeConfBits() // load register bits from register
        {
            _SDBit = (_ConfRegisterVal & 0x01);
            _TMBit = ((_ConfRegisterVal >> 1) & 0x01);
            _POLBit = (_ConfRegisterVal >> 2) & 0x01;
            _FQBits = ((_ConfRegisterVal >> 3) & 0x03);
            _CTBits = ((_ConfRegisterVal >> 5 ) & 0x03);
            _OSBit = ((_ConfRegisterVal >> 7) & 0x01);

            byte _reg = (byte)((OSBit << 7) + (CTBits << 5) + (FQBits << 3) +
                                (POLBit << 2) + (TMBit << 1) + SDBit);
            UpdateProperty(ref _SDBit, _SDBit, "SDBit");
            UpdateProperty(ref _TMBit, _TMBit, "TMBit");
            UpdateProperty(ref _POLBit, _POLBit, "POLBit");
            UpdateProperty(ref _FQBits, _FQBits, "FQBits");
            UpdateProperty(ref _CTBits, _CTBits, "CTBits");
            UpdateProperty(ref _OSBit, _OSBit, "OSBit");
            return _reg;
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
        /// Shifts entry i to bit i and adds the results. For example, with entries 1, 3 and 4 set
        /// the result is 0x1A.
        /// </summary>
        public byte computeFromBitByBit()
        {
            return (byte)(
                (byte)(_registerBits[7] << 7)
              + (byte)(_registerBits[6] << 6)
              + (byte)(_registerBits[5] << 5)
              + (byte)(_registerBits[4] << 4)
              + (byte)(_registerBits[3] << 3)
              + (byte)(_registerBits[2] << 2)
              + (byte)(_registerBits[1] << 1)
              + ((byte)_registerBits[0]));
        }

        private void buildRegisterBits(byte register)
        {
            _registerBits[7] = (register >> 7)      & 0x01;
            _registerBits[6] = (register >> 6)      & 0x01;
            _registerBits[5] = (register >> 5)      & 0x01;
            _registerBits[4] = (register >> 4)      & 0x01;
            _registerBits[3] = (register >> 3)      & 0x01;
            _registerBits[2] = (register >> 2)      & 0x01;
            _registerBits[1] = (register >> 1)      & 0x01;
            _registerBits[0] = (register)           & 0x01;
        }
        /// <summary>
        /// Call this once, before any setter runs. The update paths index eight items, and a second
        /// call would give CollectionToArray more items than the array holds.
        /// </summary>
        public void InitBitCollection()
        {
            for (int i = 0; i < 8; i++)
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

        public class Bit : INotifyPropertyChanged
        {
            P3T1175ConfigRegisterModelView _pc;
            public int _bit;
            
            public Bit(P3T1175ConfigRegisterModelView __pc)
            {
                _pc = __pc;
            }
            public int bit   // This is the actual data
            {
                get { return _bit; }
                // Copies all items into the array, rebuilds the value from them and refreshes the
                // fields. The return value of computeConfBits is not used here, and the other Bit
                // items are not rewritten.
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
            // Create the OnPropertyChanged method to raise the event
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
        /// Sets _bit rather than bit, because the setter would copy partly updated items back into
        /// the array partway through the loop. The change notification is raised by hand instead.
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
