/*
 * Holds one data row: an identifier, a label, material and category numbers, status flags, and a
 * list of Property items that the constructor fills from its trailing arguments. The identifying
 * values and flags are fixed once built, while selection, display and summary flags stay writable.
 */
using System.Collections.ObjectModel;

namespace SeltaDex
{
    public class Record
    {
        /// <summary>
        /// Created once and never replaced; Properties hands out this same instance, so callers
        /// change its contents rather than swap the list.
        /// </summary>
        readonly ObservableCollection<Property> properties = new ObservableCollection<Property>();

        bool isSelected;
        bool isDisplay;

        public Record(string dataId, string dataLabel, int materialId, int builtInCategory, bool isCalculated, bool isValidThickness, params Property[] properties)
        {
            // Items are appended in argument order; with no trailing arguments the list stays
            // empty.
            foreach (Property p in properties)
            {
                this.Properties.Add(p);
            }

            this.BuiltInCategory = builtInCategory;
            this.MaterialId = materialId;
            this.Link = dataId;
            this.Label = dataLabel;
            this.IsCalculated = isCalculated;
            // Every new record starts visible; IsSummary is not set here, so it starts false.
            this.IsDisplay = true;
            this.IsValidThickness = isValidThickness;
        }

        public bool IsSummary { get; set; }
        public ObservableCollection<Property> Properties
        {
            get
            {
                return properties;
            }
        }
        public string Link { get; private set; }
        public string Label { get; private set; }
        public int BuiltInCategory { get; private set; }
        public int MaterialId { get; private set; }
        public bool IsSelected 
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
            }
        }
        public bool IsCalculated { get; private set; }
        public bool IsValidThickness { get; private set; }

        public bool IsDisplay
        {
            get
            {
                return isDisplay;
            }
            set
            {
                isDisplay = value;
            }
        }
    }
}
