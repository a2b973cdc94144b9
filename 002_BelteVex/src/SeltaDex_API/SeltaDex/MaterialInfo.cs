/*
 * Holds the data for one material entry: ids, classification text, quantity and unit, optional
 * cost and service-life figures, several thickness, length, area and volume values, and a string
 * dictionary of extra information. The copy constructor clones another instance through AssignTo,
 * which copies every field and gives the clone its own dictionary holding the same entries.
 * ConvertTons rewrites a ton-based unit and quantity in place.
 */
using System;
using System.Collections.Generic;

namespace SeltaDex {

    /*
     * NOTE: If a property is added, it will need to be added to the AssignTo method.
     * 
     */
    public class MaterialInfo {
        /// <summary>
        /// materialId and categoryId are set only by the constructors and AssignTo, because their
        /// property setters are private.
        /// </summary>
        private int materialId;
        private int categoryId;
        private string name;
        private string category;
        private string familyName;
        private string typeName;
        private string className;
        private string userClassification;
        private string materialGroup;
        private string material;
        private double quantity;
        private string unit;

        /// <summary>
        /// These nullable values can stay null to mean "no value", whereas the plain double fields
        /// default to 0.
        /// </summary>
        private double? unitCost;
        private double? serviceLife;
        private double? annualMaintanceCost;

        private string warning;
        private string resourceId;
        private double thickness;
        private double thicknessIn;
        private double? solidity;

        private bool isValidThickness;
        private bool composite;
        private bool structural;
        private double area;
        private double volume;
        private double length;
        private double lengthft;
        private double areasqft;
        private double volumecuft;
        private double volumecuyd;
        private double mass;
        private int pcs;
        private string comment;
        private string specificationKey;
        private double? specificationValue;

        /// <summary>
        /// Starts as an empty dictionary so AssignTo and callers can add entries without a null
        /// check.
        /// </summary>
        private Dictionary<String, String> extraInfo = new Dictionary<String, String>();

        /// <summary>
        /// Constructor used to populate a basic information on the material.
        /// </summary>
        /// <param name="materialId">Material identifier</param>
        /// <param name="categoryId">Category identifier</param>
        public MaterialInfo(int materialId, int categoryId) {
            this.MaterialId = materialId;
            this.CategorylId = categoryId;
        }

        /// <summary>
        /// A null baseMaterial leaves every field at its default: ids 0, numbers 0, strings null
        /// and an empty extraInfo.
        /// </summary>
        public MaterialInfo(MaterialInfo baseMaterial) {
            if (baseMaterial != null) {
                baseMaterial.AssignTo(this);
            }
        }

        public string Family {
            get { return this.familyName; }
            set { this.familyName = value; }
        }

        public string Type {
            get { return this.typeName; }
            set { this.typeName = value; }
        }

        public string Class {
            get { return this.className; }
            set { this.className = value; }
        }

        public string MaterialGroup {
            get { return this.materialGroup; }
            set { this.materialGroup = value; }
        }

        public string UserClassification {
            get { return this.userClassification; }
            set { this.userClassification = value; }
        }

        public string Material {
            get { return this.material; }
            set { this.material = value; }
        }

        public double Quantity {
            get { return this.quantity; }
            set { this.quantity = value; }
        }

        public string Unit {
            get { return this.unit; }
            set { this.unit = value; }
        }

        /// <summary>
        /// Thickness and ThicknessIn are two separate stored values; setting one does not update
        /// the other.
        /// </summary>
        public double Thickness {
            get { return this.thickness; }
            set { this.thickness = value; }
        }


        public double ThicknessIn {
            get { return this.thicknessIn; }
            set { this.thicknessIn = value; }
        }

        public bool Structural {
            get { return this.structural; }
            set { this.structural = value; }
        }

        public bool Composite {
            get { return this.composite; }
            set { this.composite = value; }
        }

        public double Area {
            get { return this.area; }
            set { this.area = value; }
        }

        public double Volume {
            get { return this.volume; }
            set { this.volume = value; }
        }

        public double Length {
            get { return this.length; }
            set { this.length = value; }
        }

        public double LengthFt {
            get { return this.lengthft; }
            set { this.lengthft = value; }
        }

        public double AreaSqFt {
            get { return this.areasqft; }
            set { this.areasqft = value; }
        }

        public double VolumeCuFt {
            get { return this.volumecuft; }
            set { this.volumecuft = value; }
        }

        public double VolumeCuYd {
            get { return this.volumecuyd; }
            set { this.volumecuyd = value; }
        }

        public double Mass {
            get { return this.mass; }
            set { this.mass = value; }
        }

        public int Pcs {
            get { return this.pcs; }
            set { this.pcs = value; }
        }

        public string Comment {
            get { return this.comment; }
            set { this.comment = value; }
        }

        /// <summary>
        /// An auto-property with no backing field of its own, yet AssignTo still copies it
        /// explicitly.
        /// </summary>
        public UnitTypes UnitType { get; set; }

        /// <summary>
        /// The setter replaces the dictionary reference itself, so the object shares whatever
        /// dictionary the caller passes in.
        /// </summary>
        public Dictionary<String, String> ExtraInfo {
            get { return this.extraInfo; }
            set { this.extraInfo = value; }
        }

        public String Category {
            get { return this.category; }
            set { this.category = value; }
        }

        public String Name {
            get { return this.name; }
            set { this.name = value; }
        }

        public double? UnitCost {
            get { return this.unitCost; }
            set { this.unitCost = value; }
        }

        public double? AnnualMaintanceCost {
            get { return this.annualMaintanceCost; }
            set { this.annualMaintanceCost = value; }
        }

        public double? ServiceLife {
            get { return this.serviceLife; }
            set { this.serviceLife = value; }
        }

        public string Warning {
            get { return this.warning; }
            set { this.warning = value; }
        }

        public String ResourceId {
            get { return this.resourceId; }
            set { this.resourceId = value; }
        }

        public double? Solidity {
            get { return this.solidity; }
            set { this.solidity = value; }
        }

        public String SpecificationKey {
            get { return this.specificationKey; }
            set { this.specificationKey = value; }
        }

        public double? SpecificationValue {
            get { return this.specificationValue; }
            set { this.specificationValue = value; }
        }

        public int MaterialId {
            get { return this.materialId; }
            private set { this.materialId = value; }
        }

        public int CategorylId {
            get { return this.categoryId; }
            private set { this.categoryId = value; }
        }

        /// <summary>
        /// Plain flag that is stored and copied, with no check against Thickness here.
        /// </summary>
        public bool IsValidThickness {
            get { return this.isValidThickness; }
            set { this.isValidThickness = value; }
        }

        /// <summary>
        /// Copies every field into clone, including the private-set ids. extraInfo entries are
        /// added one by one into clone's existing dictionary rather than copying the reference, so
        /// later additions to either object do not affect the other. Add throws on a duplicate key,
        /// which cannot happen for the empty dictionary a new copy starts with.
        /// </summary>
        private void AssignTo(MaterialInfo clone) {
            clone.area = this.area;
            clone.Category = this.Category;
            clone.Name = this.Name;
            clone.familyName = this.familyName;
            clone.typeName = this.typeName;
            clone.className = this.className;
            clone.materialGroup = this.materialGroup;
            clone.userClassification = this.userClassification;
            clone.comment = this.comment;
            clone.composite = this.composite;
            clone.material = this.material;
            clone.quantity = this.quantity;
            clone.structural = this.structural;
            clone.thickness = this.thickness;
            clone.thicknessIn = this.thicknessIn;
            clone.warning = this.warning;
            clone.isValidThickness = this.isValidThickness;
            clone.unit = this.unit;
            clone.UnitType = this.UnitType;
            clone.AnnualMaintanceCost = this.AnnualMaintanceCost;
            clone.UnitCost = this.UnitCost;
            clone.ServiceLife = this.ServiceLife;
            clone.ResourceId = this.ResourceId;
            clone.Volume = this.Volume;
            clone.Length = this.Length;
            clone.LengthFt = this.LengthFt;
            clone.AreaSqFt = this.AreaSqFt;
            clone.VolumeCuFt = this.VolumeCuFt;
            clone.VolumeCuYd = this.VolumeCuYd;
            clone.Mass = this.Mass;
            clone.Pcs = this.Pcs;
            clone.Solidity = this.Solidity;
            clone.SpecificationKey = this.SpecificationKey;
            clone.SpecificationValue = this.SpecificationValue;
            clone.MaterialId = this.MaterialId;
            clone.CategorylId = this.CategorylId;

            // The strings are shared between the two dictionaries, which is harmless because
            // strings cannot be changed.
            foreach (KeyValuePair<String, String> entry in this.extraInfo) {
                clone.extraInfo.Add(entry.Key, entry.Value);

            }
        }

        /// <summary>
        /// Converts any value with "Ton" unit to either LBS or KG.
        /// </summary>
        public void ConvertTons() {
            // The match ignores case, so "US TON" also converts: a Quantity of 3 "US ton" becomes
            // 6000 "LBS". Any other unit, such as "tonne", is left unchanged.
            if (String.Equals(this.Unit, "US ton", StringComparison.OrdinalIgnoreCase)) {
                this.Unit = "LBS";
                this.Quantity *= 2000.0;
            }

            // After the first branch the unit is already "LBS", so at most one conversion happens
            // per call; a Quantity of 2 "ton" becomes 2000 "KG".
            if (String.Equals(this.Unit, "ton", StringComparison.OrdinalIgnoreCase)) {
                this.Unit = "KG";
                this.Quantity *= 1000.0;
            }
        }
    }
}
