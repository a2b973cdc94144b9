/*
 * Holds one material's cached quantity data: its name, family, type, class and category strings, a
 * unit string, area, volume and length as doubles, and a whole-number piece count. It also carries
 * a composite flag, a resource id and a mapped material name. All values are set through the
 * constructor and exposed as plain get/set properties over backing fields, with no validation or
 * derived values. Pcs is an int, so fractional piece counts cannot be stored.
 */
using System.ComponentModel;

namespace SeltaDex
{
    public class CacheMaterialInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
        }

        private string _name;
        public string Name { get => _name; set => _name = value; }

        private string _family;
        public string Family { get => _family; set => _family = value; }

        private string _type;
        public string Type { get => _type; set => _type = value; }

        private string _class;
        public string Class { get => _class; set => _class = value; }

        private string _category;
        public string Category { get => _category; set => _category = value; }

        private string _unit;
        public string Unit { get => _unit; set => _unit = value; }

        private double _area;
        public double Area { get => _area; set => _area = value; }

        private double _volume;
        public double Volume { get => _volume; set => _volume = value; }

        private double _length;
        public double Length { get => _length; set => _length = value; }

        private int _pcs;
        public int Pcs { get => _pcs; set => _pcs = value; }

        private bool _composite;
        public bool Composite { get => _composite; set => _composite = value; }

        private string _resourceid;
        public string ResourceId { get => _resourceid; set => _resourceid = value; }

        private string _mappedmaterial;
        public string MappedMaterial { get => _mappedmaterial; set => _mappedmaterial = value; }

        /// <summary>
        /// Positional callers must follow this order, with Family and Type before Class and
        /// Category; CacheResultInfo's constructor orders the same fields differently. Null strings
        /// and zero or negative quantities are stored unchanged.
        /// </summary>
        public CacheMaterialInfo(string Name, string Family, string Type, string Class, string Category, string Unit, double Area, double Volume, double Length, int Pcs, bool Composite, string ResourceId, string MappedMaterial)
        {
            this.Name = Name;
            this.Class = Class;
            this.Family = Family;
            this.Type = Type;
            this.Category = Category;
            this.Unit = Unit;
            this.Area = Area;
            this.Volume = Volume;
            this.Length = Length;
            this.Pcs = Pcs;
            this.Composite = Composite;
            this.ResourceId = ResourceId;
            this.MappedMaterial = MappedMaterial;
        }         
    }
}
