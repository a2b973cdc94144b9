/*
 * One LCA construction: a list of materials plus class, comment, geometry, unit system and result
 * fields. The list constructor takes geometry, quantity and units from the first material, so it
 * needs a non-empty list. The copy constructor keeps the source Id but builds its own Material
 * objects. ToSI converts imperial quantities to SI in place and then syncs the component quantity
 * and units with the first element again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using SeltaDex.Utilities;

namespace SeltaDex.LCA
{
    [Serializable]
    public class Construction : ISeltaDex
    {
        public Construction()
        {
            // Generates a unique Id
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Precondition: elements must hold at least one item, since elements[0] is read for
        /// geometry, quantity, units and unit type.
        /// </summary>
        public Construction(List<Material> elements) : this()
        {
            // Elements is a new list of new Material(x) objects rather than the caller's list.
            Elements = elements.Select(x => new Material(x)).ToList();

            // Assumes geometrical object is associated with any element in the construction
            GeometryBase = elements[0].GeometryBase;

            // Assumes component quantity is equal to any element quantity in the construction
            ComponentQuantity = elements[0].Quantity;

            // Assumes component units are equal to any element unit in the construction
            ComponentUnits = elements[0].Units;

            // Checks units are all within the same set
            if (elements[0].UnitTypes == UnitTypes.METRIC)
            {
                // UnitTypes is set only when the first element is METRIC or IMPERIAL; any other
                // value leaves the property at its default.
                UnitTypes = UnitTypes.METRIC;
            }
            else if (elements[0].UnitTypes == UnitTypes.IMPERIAL)
            {
                UnitTypes = UnitTypes.IMPERIAL;
            }
        }

        /// <summary>
        /// Unlike the list constructor, this one does not chain to this(), so Id is taken from
        /// other and the copy shares the same Id.
        /// </summary>
        public Construction(Construction other)
        {
            //Complete copy constructor
            Elements = other.Elements.Select(x => new Material(x)).ToList();
            Id = other.Id;
            GeometryBase = other.GeometryBase;
            Class = other.Class;
            Comment = other.Comment;
            Status = other.Status;
            ResultAbsolute = other.ResultAbsolute;
            ResultByVolume = other.ResultByVolume;
            ResultShare = other.ResultShare;
            IntensityQuintile = other.IntensityQuintile;
            AbsoluteShareQuintile = other.AbsoluteShareQuintile;
            Warnings = other.Warnings;
            Index = other.Index;
            ComponentQuantity = other.ComponentQuantity;
            ComponentUnits = other.ComponentUnits;
            UnitTypes = other.UnitTypes;
        }

        public List<Material> Elements { get; set; }

        public IGH_GeometricGoo GeometryBaseOLD { get; set; }

        public GeometryBase GeometryBase { get; set; }

        public string Class { get; set; }

        public string Comment { get; set; }

        public string Status { get; set; }

        public double ResultAbsolute { get; set; }

        public double ResultByVolume { get; set; }

        public double ResultShare { get; set; }

        public double IntensityQuintile { get; set; }

        public double AbsoluteShareQuintile { get; set; }

        public string Warnings { get; set; }

        public UnitTypes UnitTypes { get; set; }

        public int Index { get; set; }

        public Guid Id { get; set; }

        public string ComponentUnits { get; set; }

        public double ComponentQuantity { get; set; }

        public override string ToString()
        {
            // Only the first element is described, so a grouped construction shows one profile,
            // quantity and unit.
            return "Construction \nLCA Profile: " + Elements[0].Resource.FullName + "\nClass: " + this.Class + "\nQuantity: " + this.Elements[0].Quantity + "\nUnits: " + this.Elements[0].Units + "\n";
        }

        public void ClearResults()
        {
            // Clears results in construction but does not change elemental level results

            this.Status = "";
            this.ResultAbsolute = 0;
            this.ResultByVolume = 0;
            this.ResultShare = 0;
            this.IntensityQuintile = 0;
            this.AbsoluteShareQuintile = 0;
            this.Warnings = "";
        }

        /// <summary>
        /// Converts each element's quantity and unit in place with fixed factors. For example, 10
        /// ft becomes 3.048 m and 100 lbs becomes 45.3592 kg. Units not listed are left unchanged.
        /// </summary>
        public void ToSI()
        {
            foreach (Material element in Elements)
            {
                if (element.Units == "lbs")
                {
                    element.Quantity = element.Quantity * 0.453592;
                    element.Units = "kg";
                }
                else if (element.Units == "US ton")
                {
                    element.Quantity = element.Quantity * 0.907185;
                    element.Units = "ton";
                }
                else if (element.Units == "ft")
                {
                    element.Quantity = element.Quantity * 0.3048;
                    element.Units = "m";
                }
                else if (element.Units == "sq ft")
                {
                    element.Quantity = element.Quantity * 0.092903;
                    element.Units = "m2";
                }
                else if (element.Units == "cu ft")
                {
                    element.Quantity = element.Quantity * 0.0283168;
                    element.Units = "m3";
                }
                else if (element.Units == "in")
                {
                    // Inches go to millimetres rather than metres, so 2 in becomes 50.8 mm.
                    element.Quantity = element.Quantity * 25.4;
                    element.Units = "mm";
                }
            }

            // Component quantity and units follow the first element, as in the constructor
            ComponentQuantity = Elements[0].Quantity;
            ComponentUnits = Elements[0].Units;
        }
    }
}
