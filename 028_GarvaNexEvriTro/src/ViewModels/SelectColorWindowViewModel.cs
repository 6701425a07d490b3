/*
 * Holds a colour picker's state in two HSV colours and mirrors it into hue, saturation, value,
 * red, green, blue and a final brush. SpectrumColor carries hue and saturation at full value, and
 * SliderColor carries only the value. UpdateAllProperties combines the two, writes the backing
 * fields directly and raises change notifications. Setting Red, Green or Blue works the other way:
 * UpdateFromRgb converts to HSV and assigns both colours, which in turn recompute the RGB fields.
 */
using Avalonia.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarvaNex.EvriTro.ViewModels
{
    public class SelectColorWindowViewModel : INotifyPropertyChanged
    {
        #region Свойства

        public HsvColor _sliderColor = new HsvColor(1, 0, 0, 1);


        public HsvColor SliderColor
        {
            get => _sliderColor;
            set
            {
                // Only value.V is kept; the hue comes from SpectrumColor and the saturation is
                // forced to 0. Example: assigning (1, 200, 0.5, 0.3) while the spectrum hue is 120
                // stores (1, 120, 0, 0.3).
                _sliderColor = new HsvColor(1, SpectrumColor.H, 0, value.V);
                OnPropertyChanged();
                UpdateAllProperties();
            }
        }

        public HsvColor _spectrumColor = new HsvColor(1, 0, 1, 1);
        public HsvColor SpectrumColor
        {
            get => _spectrumColor;
            set
            {
                // Value is forced to 1 and the slider takes the new hue while keeping its own
                // value. The slider field is written directly, so its setter does not run.
                _spectrumColor = new HsvColor(1, value.H, value.S, 1);
                _sliderColor = new HsvColor(1, value.H, 0, SliderColor.V);
                OnPropertyChanged(nameof(SliderColor));
                OnPropertyChanged();
                UpdateAllProperties();

            }
        }


        public SolidColorBrush _finalColor;
        public SolidColorBrush FinalColor
        {
            get => _finalColor;
            set
            {
                _finalColor = value;
                OnPropertyChanged();
            }
        }

        public double _hue = 359;

        public double Hue
        {
            get => _hue;
            set
            {
                _hue = value;
                // Goes through the SpectrumColor setter, which calls UpdateAllProperties and so
                // refreshes RGB and FinalColor.
                SpectrumColor = new HsvColor(1, value, this.SpectrumColor.S, 1);
                OnPropertyChanged();
            }
        }



        public double _saturation = 100;
        public double Saturation
        {
            get => _saturation;
            set
            {
                _saturation = value;
                OnPropertyChanged(nameof(Saturation));
                // Saturation is kept on a 0–100 scale here but 0–1 in HsvColor, hence the
                // division: 50 becomes 0.5.
                SpectrumColor = new HsvColor(1, SpectrumColor.H, value / 100, 1);
            }
        }

        public double _value = 100;
        public double Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged(nameof(_value));
                SliderColor = new HsvColor(1, SpectrumColor.H, 0, value / 100);
            }
        }

        public byte _red = 255;
        public byte Red
        {
            get => _red;
            set
            {
                _red = value;
                UpdateFromRgb();
                OnPropertyChanged(nameof(Red));
            }
        }

        public byte _green;
        public byte Green
        {
            get => _green;
            set
            {
                _green = value;
                UpdateFromRgb();
                OnPropertyChanged(nameof(Green));
            }
        }

        public byte _blue;
        public byte Blue
        {
            get => _blue;
            set
            {
                _blue = value;
                UpdateFromRgb();
                OnPropertyChanged(nameof(Blue));
            }
        }

        #endregion


        public SelectColorWindowViewModel()
        {

        }


        public SelectColorWindowViewModel(HsvColor hsvColor) : this()
        {
            // The spectrum takes the hue and saturation, and the slider takes the value. Example:
            // (1, 120, 0.5, 0.8) gives Hue 120, Saturation 50 and Value 80. Without this
            // constructor, FinalColor stays null until a setter runs UpdateAllProperties.
            SpectrumColor = hsvColor;
            SliderColor = hsvColor;
        }


        void UpdateFromRgb()
        {
            var color = Color.FromRgb(Red, Green, Blue);
            var hsvColor = color.ToHsv();
            // The backing fields are written directly so the Hue, Saturation and Value setters do
            // not start their own updates. Example: red 255, green 0, blue 0 gives Hue 0,
            // Saturation 100 and Value 100.
            _hue = hsvColor.H;
            OnPropertyChanged(nameof(Hue));
            _saturation = hsvColor.S * 100;
            OnPropertyChanged(nameof(Saturation));
            _value = hsvColor.V * 100;
            OnPropertyChanged(nameof(Value));
            // Both setters call UpdateAllProperties, so the RGB fields are rewritten from the HSV
            // result.
            SpectrumColor = new HsvColor(1, hsvColor.H, hsvColor.S, 1);
            SliderColor = new HsvColor(1, hsvColor.H, 0, hsvColor.V);
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null) 
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));

        void UpdateAllProperties()
        {
            // Hue and saturation come from the spectrum and value from the slider, with alpha
            // fixed at 1.
            var color = new HsvColor(1, SpectrumColor.H, SpectrumColor.S, SliderColor.V);

            this._hue = color.H;
            OnPropertyChanged(nameof(Hue));
            this._saturation = color.S * 100;
            OnPropertyChanged(nameof(Saturation));
            this._value = color.V * 100;
            OnPropertyChanged(nameof(Value));
            var rgbColor = color.ToRgb();
            this._red = rgbColor.R;
            OnPropertyChanged(nameof(Red));
            this._green = rgbColor.G;
            OnPropertyChanged(nameof(Green));
            this._blue = rgbColor.B;
            OnPropertyChanged(nameof(Blue));
            FinalColor = new SolidColorBrush(rgbColor);
        }
    }
}
