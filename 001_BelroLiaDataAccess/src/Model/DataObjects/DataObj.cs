using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelroLia.Model.DataObjects
{
    /// <summary>
    /// A point of the unit, addressed by its GID as text. PresentValue, Visibility and ReadWrite
    /// raise PropertyChanged when they change, so screens follow values read from the unit.
    /// </summary>
    public class DataObj : INotifyPropertyChanged
    {
        private string _presentValue;
        private bool _visibility;
        private bool _readWrite;

        public string Address { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Password level needed to see the point (0 guest, 1, 2 or 4).
        /// </summary>
        public int ReadLevel { get; set; }
        /// <summary>
        /// Password level needed to change the point; -1 when it is read only.
        /// </summary>
        public int WriteLevel { get; set; }
        /// <summary>
        /// True for points a configuration backup holds.
        /// </summary>
        public bool Saved { get; set; }

        public string PresentValue
        {
            get => _presentValue;
            set
            {
                if (_presentValue == value) return;
                _presentValue = value;
                OnPropertyChanged();
                OnValueChanged();
            }
        }

        public bool Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility == value) return;
                _visibility = value;
                OnPropertyChanged();
            }
        }

        public bool ReadWrite
        {
            get => _readWrite;
            set
            {
                if (_readWrite == value) return;
                _readWrite = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs after PresentValue changed, for kinds whose error state follows the value.
        /// </summary>
        protected virtual void OnValueChanged()
        {
        }
    }
}
