using System.Globalization;

namespace BelroLia.Model.DataObjects
{
    /// <summary>
    /// A numeric point. Its value is text in the current culture, of DataType "Float", "Int" or
    /// "Uint" with DecimalDigits decimals, limited by MinValue and MaxValue and, where a screen links
    /// a pair, by the value of its partner: a minimum may not exceed its maximum.
    /// </summary>
    public class AnalogObj : DataObj
    {
        private AnalogObj _minValueObject;
        private AnalogObj _maxValueObject;

        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string DefaultValue { get; set; }
        public string DataType { get; set; }
        public int DecimalDigits { get; set; }
        public string EnglishUnits { get; set; }
        public string MetricUnits { get; set; }

        /// <summary>
        /// The point whose value this one may not fall below.
        /// </summary>
        public AnalogObj MinValueObject
        {
            get => _minValueObject;
            set { _minValueObject = value; OnPropertyChanged(nameof(HasError)); }
        }

        /// <summary>
        /// The point whose value this one may not exceed.
        /// </summary>
        public AnalogObj MaxValueObject
        {
            get => _maxValueObject;
            set { _maxValueObject = value; OnPropertyChanged(nameof(HasError)); }
        }

        /// <summary>
        /// True when the value is not a number, lies outside MinValue..MaxValue, or crosses its
        /// partner's value. Limits that are not numbers are not checked.
        /// </summary>
        public bool HasError
        {
            get
            {
                if (!TryParse(PresentValue, out double value)) return true;
                if (TryParse(MinValue, out double min) && value < min) return true;
                if (TryParse(MaxValue, out double max) && value > max) return true;
                if (MinValueObject != null && TryParse(MinValueObject.PresentValue, out double low) && value < low) return true;
                if (MaxValueObject != null && TryParse(MaxValueObject.PresentValue, out double high) && value > high) return true;
                return false;
            }
        }

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(HasError));
            _minValueObject?.OnPropertyChanged(nameof(HasError));
            _maxValueObject?.OnPropertyChanged(nameof(HasError));
        }

        private static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }
}
