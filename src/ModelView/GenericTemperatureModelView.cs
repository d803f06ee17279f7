/*
 * Holds one temperature reading in linked forms: a raw register integer, its hex text, a signed
 * slider count and the temperature in ºC. Setting RegisterValue, RegisterValueHex or SliderValue
 * runs ComputeByValue, ComputeByRegisterHex or ComputeBySlider. That method derives the other
 * forms by writing their backing fields directly and then passing each to UpdateProperty. The
 * reading sits above four low register bits, bit 0x800 of the shifted value is its sign, and each
 * step is 0.0625 ºC.
 */
using System;
using System.Globalization;
using System.Linq;

namespace I3CHub.ModelView
{
    class GenericTemperatureModelView: ViewModelBase
    {
        string _registerValueHex;
        /// <summary>
        /// Signed count of 0.0625 ºC steps for the slider; a negative count is the negated one's
        /// complement of the low 11 reading bits, so -7 stands for -0.5 ºC because the temperature
        /// uses the magnitude plus one.
        /// </summary>
        int _sliderValue;
        float _temperatureValue;
        int _registerValue;
        public string RegisterValueHex
        {
            get => _registerValueHex;
            set
            {
                SetProperty(ref _registerValueHex, value);
                ComputeByRegisterHex();
            }
        }

        string _registerTitle = "Register Title";
        string _temperatureValueString = "";
        float _coeficient = 0.0625f;

        public GenericTemperatureModelView() { }

        public string Title
        {
            get
            {
                return _registerTitle;
            }
            set
            {
                SetProperty(ref _registerTitle, value);
            }
        }

        public int SliderValue
        {
            get
            {
                return _sliderValue;
            }
            set
            {
                SetProperty(ref _sliderValue, value);
                ComputeBySlider();
            }
        }

        public string TemperatureValue
        {
            get
            {
                return _temperatureValue.ToString() + "ºC";
            }
            set
            {
                SetProperty(ref _temperatureValueString, value);
            }
        }

        public int RegisterValue
        {
            get => _registerValue;
            set
            {
                SetProperty(ref _registerValue, value);
                ComputeByValue();
            }
        }

        /// <summary>
        /// Splits RegisterValue into the other forms. For example, 0x1900 shifts to 0x190 = 400
        /// with the sign clear, giving slider 400 and 25 ºC. 0xFF80 shifts to 0xFF8 with the sign
        /// set, and ~0xFF8 &amp; 0x7FF = 7, giving -(7+1) × 0.0625 = -0.5 ºC and slider -7.
        /// </summary>
        void ComputeByValue()
        {
           uint reading = (uint)_registerValue >> 4;
            if( (reading & 0x800) != 0x800)
            {
                _sliderValue = (int)reading;
                _registerValueHex = GeneralConfigurations.HexPrefix + RegisterValue.ToString("X");
                _temperatureValue = SliderValue * _coeficient;
            }
            else
            {
                _sliderValue = ~(int)reading & 0x7ff;
                _registerValueHex = GeneralConfigurations.HexPrefix + RegisterValue.ToString("X");
                _temperatureValue = -1 * ((SliderValue+1) * _coeficient);
                _sliderValue *= -1;
            }

            // The fields were assigned directly above, because going through the setters would
            // re-enter ComputeBySlider or ComputeByRegisterHex and recompute from half-updated
            // state.
            UpdateProperty(ref _registerValueHex, _registerValueHex, "RegisterValueHex");
            UpdateProperty(ref _sliderValue, _sliderValue, "SliderValue");
            UpdateProperty(ref _temperatureValue, _temperatureValue, "TemperatureValue");
        }

        /// <summary>
        /// Inverse of ComputeByValue. For example, slider -7 has magnitude 7, and ~7 &amp; 0x7FF =
        /// 0x7F8, plus 0x800 is 0xFF8, shifted to 0xFF80. The temperature is -(7+1) × 0.0625 = -0.5
        /// ºC, which matches what ComputeByValue gives for 0xFF80.
        /// </summary>
        void ComputeBySlider()
        {
            if(_sliderValue >= 0)
            {
                _registerValue = _sliderValue << 4;
                _registerValueHex = GeneralConfigurations.HexPrefix + _registerValue.ToString("X");
                _temperatureValue = _sliderValue * _coeficient;
            }
            else
            {
                uint _sliderValuePositive = (uint)Math.Abs(_sliderValue);
                uint _invertedVal = (~_sliderValuePositive);
                _invertedVal = (_invertedVal & 0x7ff);
                _registerValue = (int)_invertedVal + 0x800;
                _registerValue <<= 4;
                _registerValueHex = GeneralConfigurations.HexPrefix + RegisterValue.ToString("X");

                _temperatureValue = ((_sliderValuePositive + 1) * _coeficient) * -1.0f;
            }

            UpdateProperty(ref _registerValue, _registerValue, "RegisterValue");
            UpdateProperty(ref _registerValueHex, _registerValueHex , "RegisterValueHex");
            UpdateProperty(ref _temperatureValue, _temperatureValue, "TemperatureValue");
        }

        /// <summary>
        /// Parses the hex text after its first lowercase "0x", or the whole text if there is none.
        /// A "0X" prefix or any non-hex character makes TryParse fail, which leaves every value
        /// unchanged while the text itself stays as set.
        /// </summary>
        public void ComputeByRegisterHex( )
        {
            string hexStr = _registerValueHex;
            int pos = hexStr.IndexOf("0x");
            if (pos >= 0)
                pos += 2;
            else
                pos = 0;
            string hexStrA = hexStr.Substring(pos);
            uint register;
            if (uint.TryParse(hexStrA, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out register))
            {
                register = register >> 4; // remove undefined  bits from I3C hub LSB
                if ((register & 0x800) != 0x800) // temperature is positive
                {
                    _sliderValue = (int)register;
                    // RegisterValue keeps the register form, with the four undefined low bits
                    // cleared.
                    _registerValue = (int)(register << 4);
                    _temperatureValue = SliderValue * _coeficient;
                }
                else
                {
                    // Same sign handling as ComputeByValue, so "0xFF80" yields slider -7 and -0.5
                    // ºC.
                    _sliderValue = (~((int)register >> 0) & 0x7ff) & 0x7ff;
                    _registerValue = (int)(register << 4);
                    _temperatureValue = -1 * ((SliderValue + 1) * _coeficient);
                    _sliderValue *= -1;
                }

                // RegisterValueHex is not refreshed, so "0x1905" stays as typed while
                // RegisterValue becomes 0x1900.
                UpdateProperty(ref _registerValue, _registerValue, "RegisterValue");
                UpdateProperty(ref _sliderValue, _sliderValue, "SliderValue");
                UpdateProperty(ref _temperatureValue, _temperatureValue, "TemperatureValue");
            }
        }

        private float LPS22HHHexToTemp(uint regTemp)
        {
            return (regTemp / 100.0f);
        }
    }
}
