/*
 * Holds one result row: an id, the material's naming and classification strings, five numeric
 * result values, a warning, a resource id, a mapped material name and a composite flag. Every
 * value is set through the constructor, and each property is a plain get/set over its own backing
 * field, so values can also be replaced one at a time after construction.
 */
using System.ComponentModel;

namespace SeltaDex
{
    public class CacheResultInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {

        }

        private int _id;
        public int Id { get => _id; set => _id = value; }

        private string _material;
        public string Material { get => _material; set => _material = value; }

        private string _class;
        public string Class { get => _class; set => _class = value; }

        private string _category;
        public string Category { get => _category; set => _category = value; }

        private string _family;
        public string Family { get => _family; set => _family = value; }

        private string _type;
        public string Type { get => _type; set => _type = value; }

        /// <summary>
        /// The five double values are stored exactly as passed in; nothing in this class computes,
        /// rounds or range-checks them.
        /// </summary>
        private double _resultabsolute;
        public double ResultAbsolute { get => _resultabsolute; set => _resultabsolute = value; }

        private double _resultbyvolume;
        public double ResultByVolume { get => _resultbyvolume; set => _resultbyvolume = value; }

        private double _percentoftotal;
        public double PercentOfTotal { get => _percentoftotal; set => _percentoftotal = value; }

        private double _intensityquintile;
        public double IntensityQuintile { get => _intensityquintile; set => _intensityquintile = value; }

        private double _absolutesharequintile;
        public double AbsoluteShareQuintile { get => _absolutesharequintile; set => _absolutesharequintile = value; }

        private string _warning;
        public string Warning { get => _warning; set => _warning = value; }

        /// <summary>
        /// ResourceId and MappedMaterial are free strings; null or empty are accepted as they are.
        /// </summary>
        private string _resourceid;
        public string ResourceId { get => _resourceid; set => _resourceid = value; }
        private string _mappedmaterial;
        public string MappedMaterial { get => _mappedmaterial; set => _mappedmaterial = value; }

        private bool _composite;
        public bool Composite { get => _composite; set => _composite = value; }

        /// <summary>
        /// Positional callers must follow this parameter order, which differs from the declaration
        /// order: Category, Family and Type come before Class here. Because the parameters share
        /// the property names, each assignment uses this. to reach the property rather than the
        /// parameter.
        /// </summary>
        public CacheResultInfo(int Id, string Material, string Category, string Family, string Type, string Class, double ResultAbsolute,
                                double ResultByVolume, double PercentOfTotal, double IntensityQuintile, double AbsoluteShareQuintile, string Warning, string ResourceId, string MappedMaterial, bool Composite)
        {
            this.Id = Id;
            this.Material = Material;
            this.Category = Category;
            this.Family = Family;
            this.Type = Type;
            this.Class = Class;
            this.ResultAbsolute = ResultAbsolute;
            this.ResultByVolume = ResultByVolume;
            this.PercentOfTotal = PercentOfTotal;
            this.IntensityQuintile = IntensityQuintile;
            this.AbsoluteShareQuintile = AbsoluteShareQuintile;
            this.Warning = Warning;
            this.ResourceId = ResourceId;
            this.MappedMaterial = MappedMaterial;
            this.Composite = Composite;
        }
    }
}
