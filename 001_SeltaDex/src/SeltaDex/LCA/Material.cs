/*
 * Holds one material entry: a geometry, an LCA profile, and its quantity, thickness and units,
 * plus a multi-line text summary.
 */
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;

namespace SeltaDex.LCA
{
    [Serializable]
    public class Material : ISeltaDex
    {
        public Material()
        {

        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public Material(Material other)
        {
            GeometryBase = other.GeometryBase;
            // The copy gets its own LCAProfile built by that type's copy constructor, while
            // GeometryBase is assigned by reference, so both materials point at the same geometry.
            Resource = new LCAProfile(other.Resource);
            Quantity = other.Quantity;
            Thickness = other.Thickness;
            Units = other.Units;
            UnitTypes = other.UnitTypes;
        }



        /// <summary>
        /// Quantity and thickness start at zero and units empty; GeometryBase stays null and
        /// UnitTypes keeps its enum default.
        /// </summary>
        public Material(LCAProfile resource)
        {
            Resource = resource;
            Quantity = 0;
            Thickness = 0;
            Units = "";
        }

        public IGH_GeometricGoo GeometryBaseOLD { get; set; }
        public GeometryBase GeometryBase { get; set; }
        public LCAProfile Resource { get; set; }
        public double Quantity { get; set; }
        public double Thickness { get; set; }
        public string Units { get; set; }
        public UnitTypes UnitTypes { get; set; }

        public override string ToString()
        {
            // Throws if Resource is null, as it is after the parameterless constructor.
            return "Material " +
                "\nLCA Profile: " + this.Resource.FullName +
                "\nQuantity: " + this.Quantity +
                "\nUnits: " + this.Units +
                "\nThickness: " + this.Thickness;
        }
    }
}
