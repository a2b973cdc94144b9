/*
 * Carries one calculation result as a flat set of settable properties with no logic. Nothing links
 * the fields, so pairs such as Thickness and IsValidThickness, or ResultAbsolute and
 * PercentOfTotal, stay consistent only if callers set them that way.
 */
namespace SeltaDex
{
    public class CalculationResult
    {
        /// <summary>
        /// Unset strings stay null and unset numbers stay zero.
        /// </summary>
        public string Class { get; set; }
        public string IFCMaterial { get; set; }
        public string ResultStatus { get; set; }
        public double ResultAbsolute { get; set; }
        public double ResultByVolume { get; set; }
        public string IdData { get; set; }
        public string DataLabel { get; set; }
        public double PercentOfTotal { get; set; }
        public double IntensityQuintile { get; set; }
        public double AbsoluteShareQuintile { get; set; }
        public string Warning { get; set; }
        public double Thickness { get; set; }
        public bool IsValidThickness { get; set; }
        public string Unit { get; set; }
        public string Type { get; set; }
        public string UserClassification { get; set; }
        public string Category { get; set; }
        public double ResultByUnit { get; set; }
    }
}
