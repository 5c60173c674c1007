using System.Collections.Generic;

namespace BelroLia.Model.DataObjects
{
    /// <summary>
    /// An enumerated point: its value is the index of one of its States, from 0 to MaxValue.
    /// </summary>
    public class MultistateObj : DataObj
    {
        public string MaxValue { get; set; }
        public List<string> States { get; set; }

        /// <summary>
        /// True when the value is not an index from 0 to MaxValue.
        /// </summary>
        public bool HasError
        {
            get
            {
                if (!int.TryParse(PresentValue, out int index) || index < 0) return true;
                return int.TryParse(MaxValue, out int max) && index > max;
            }
        }

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(HasError));
        }
    }
}
