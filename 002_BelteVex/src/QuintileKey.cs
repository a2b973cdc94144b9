/*
 * Defines two serializable key records that describe an item by category, class, name, type, unit
 * and thickness. QuintileKey also carries an Absolute amount that CacheKey lacks. Either type can
 * be built empty and filled through its setters, or filled in one step through its full
 * constructor.
 */
namespace SeltaDex
{
    /// <summary>
    /// Every field is a string or a double, so the Serializable mark is enough for runtime
    /// serialization.
    /// </summary>
    [System.Serializable()]
    public class QuintileKey
    {
        private string _category;
        private string _class;
        private string _name;
        private string _type;
        private string _unit;
        private double _thickness;
        private double _absolute;

        public string Category { get => _category; set => _category = value; }
        public string Class { get => _class; set => _class = value; }
        public string Name { get => _name; set => _name = value; }
        public string Type { get => _type; set => _type = value; }
        public string Unit { get => _unit; set => _unit = value; }
        public double Thickness { get => _thickness; set => _thickness = value; }
        public double Absolute { get => _absolute; set => _absolute = value; }

        /// <summary>
        /// Leaves strings null and doubles zero for code that sets the properties afterwards.
        /// </summary>
        public QuintileKey() { }

        /// <summary>
        /// The parameter names equal the property names, so the this. prefix sends each value to
        /// the property instead of back to the parameter.
        /// </summary>
        public QuintileKey(string Category, string Class, string Name, string Type, string Unit, double Thickness, double Absolute)
        {
            this.Category = Category;
            this.Class = Class;
            this.Name = Name;
            this.Type = Type;
            this.Unit = Unit;
            this.Thickness = Thickness;
            this.Absolute = Absolute;
        }
    }

    /// <summary>
    /// Has the same layout as QuintileKey without Absolute, so items that differ only in absolute
    /// amount give equal field values here.
    /// </summary>
    [System.Serializable()]
    public class CacheKey
    {
        private string _category;
        private string _class;
        private string _name;
        private string _type;
        private string _unit;
        private double _thickness;

        public string Category { get => _category; set => _category = value; }
        public string Class { get => _class; set => _class = value; }
        public string Name { get => _name; set => _name = value; }
        public string Type { get => _type; set => _type = value; }
        public string Unit { get => _unit; set => _unit = value; }
        public double Thickness { get => _thickness; set => _thickness = value; }

        public CacheKey() { }

        public CacheKey(string Category, string Class, string Name, string Type, string Unit, double Thickness)
        {
            this.Category = Category;
            this.Class = Class;
            this.Name = Name;
            this.Type = Type;
            this.Unit = Unit;
            this.Thickness = Thickness;
        }
    }
}
